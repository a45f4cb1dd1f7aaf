/*
 * Runs a yearly purchases query across requests, with the query object kept in Session and a fresh
 * view model built on each request. Parameters travel from the posted model into the query
 * (CargarParametrosEnObjetoConsulta) and back from the query into the model
 * (CargarParametrosEnModeloVista). GenerarConsulta sets the title, can load those parameters and
 * fetch data through a persistor picked by query type, then copies the result tables into the
 * model's totals and detail list. Grafica and the e-mail action build a chart from the same stored
 * breakdown table, so the data must be fetched before they run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI.WebControls;
using BrilalinComun;
using BrilalinCompras;
using BrilalinComunMVC.Controllers;
using BrilalinConsultas;
using EvbeRix.ViewModels;
using System.Web.UI.DataVisualization.Charting;
using System.Globalization;
using BrilalinComunMVC.ViewModels;
using BrilalinComunWeb;


namespace EvbeRix.Controllers
{
	
	public class ComprasAnioController : TmspConsultaControllerBase, ImspControllerConsultaCompras
	{
		
        /// <summary>
        /// Built per request: most actions assign it at their start, before calling helpers such as
        /// ConfigurarListas or GenerarConsulta that read it.
        /// </summary>
        public TmspComprasAnioModel Modelo { get; set; }

		
        /// <summary>
        /// Backed by Session, so the query and its fetched tables survive between requests; the
        /// `as` cast yields null when nothing or another type is stored under the key.
        /// </summary>
        public virtual TmspConsComprasAnio Consulta
		{
			get { return Session["Consulta"] as TmspConsComprasAnio; }
			set { Session["Consulta"] = value; }
		}

		
        //******************Métodos protegidos

		
        protected override void ConfigurarListas()
		{
			Modelo.LlenarListas(ListasSeleccion, EsConsultaArticulo, EsConsultaProveedor);
		}

		
        protected override void CargarParametrosEnModeloVista()
		{
			TmspConsComprasAnio consulta = Consulta;
			string analizarPorDescripcion = string.Empty;

			// An Anio of 0 means no year was saved, so the server's current year is shown instead;
			// a saved 2023 is shown as "2023".
			if (consulta.Anio != 0)
				Modelo.AnioConsulta = consulta.Anio.ToString(CultureInfo.CurrentCulture);
			else
				Modelo.AnioConsulta = TmspInfoServerBd.GetFechaHoraServer().Year.ToString(CultureInfo.CurrentCulture);
			// Any filter type not listed here leaves the description empty.
			switch (consulta.TipoFiltro)
			{
				  case TmspConsComprasAnio.TmspFiltroConsulta.ftPorApLinea:
					analizarPorDescripcion = "Línea de artículos";
					  break;
				  case TmspConsComprasAnio.TmspFiltroConsulta.ftPorApGL:
					analizarPorDescripcion = "Grupo de líneas";
					  break;
				  case TmspConsComprasAnio.TmspFiltroConsulta.ftPorTipoProv:
					analizarPorDescripcion = "Tipo de proveedores";
					  break;
 				  case TmspConsComprasAnio.TmspFiltroConsulta.ftPorAlmacen:
					analizarPorDescripcion = "Almacén";
					  break;
			}
			// The stored description becomes the selection only when the model's options contain
			// it.
			if (Modelo.FindAnalizarPor(analizarPorDescripcion))
				Modelo.AnalizarPorSeleccionado = analizarPorDescripcion;
			Modelo.IdFiltroSeleccionado = consulta.IdFiltro;
			Modelo.LlenarListas(ListasSeleccion, EsConsultaArticulo, EsConsultaProveedor);
			Modelo.CompararAnioAnterior = consulta.CompararAnioAnterior;
			// The checkbox is ticked only when there is at least one option and the saved query
			// was filtered.
			Modelo.AnalizarPorChecked = Modelo.AnalizarPor.Count > 0 && consulta.FiltrarConsulta;
			string comprasEnSeleccionado = string.Empty;
			// The behaviour object writes the selected data type back through the ref argument,
			// which starts empty.
			GetObjetoComportamientoCompras().CargarTipoDatosEnSelector(consulta, ref comprasEnSeleccionado);
			Modelo.ComprasEnSeleccionado = comprasEnSeleccionado;
			if (EsConsultaArticulo)
				Modelo.ArticuloId = ArticuloId;
			if (EsConsultaProveedor)
				Modelo.ProveedorId = ProveedorId;
        }

		
        protected override void CargarParametrosEnObjetoConsulta()
		{
			TmspConsComprasAnio consulta = Consulta;
			// int.Parse throws on text that is not a number; ActionProcesarParametros runs
			// ValidarParametros before this method is reached.
			consulta.Anio = int.Parse(Modelo.AnioConsulta);
			consulta.CompararAnioAnterior = Modelo.CompararAnioAnterior;
			consulta.FiltrarConsulta = Modelo.AnalizarPorChecked;
			if (EsConsultaPredefinida)
				consulta.Id = TmspPersConsulta.cIdConsultaPredefinida;
			else
				consulta.Id = new Guid(ConsultaFavoritaId);
			// When the box is unticked, TipoFiltro, IdFiltro and NombreFiltro keep whatever values
			// the stored query already had.
			if (Modelo.AnalizarPorChecked)
			{
				// These strings must match the ones used in CargarParametrosEnModeloVista; any
				// other text leaves TipoFiltro unchanged.
				switch (Modelo.AnalizarPorSeleccionado)
				{
					  case "Línea de artículos":
						consulta.TipoFiltro = TmspConsComprasAnio.TmspFiltroConsulta.ftPorApLinea;
						  break;
					  case "Grupo de líneas":
						consulta.TipoFiltro = TmspConsComprasAnio.TmspFiltroConsulta.ftPorApGL;
						  break;
					  case "Tipo de proveedores":
						consulta.TipoFiltro = TmspConsComprasAnio.TmspFiltroConsulta.ftPorTipoProv;
						  break;
					  case "Almacén":
						consulta.TipoFiltro = TmspConsComprasAnio.TmspFiltroConsulta.ftPorAlmacen;
						  break;
				}
				consulta.IdFiltro = Modelo.IdFiltroSeleccionado;
				consulta.NombreFiltro = Modelo.AnalizarPorSeleccionado;
			}
			// TipoCompra is reset to tcTodas before the behaviour object applies the selected data
			// type.
			consulta.TipoCompra = TmspConsComprasAnio.TmspTipoCompra.tcTodas;
			GetObjetoComportamientoCompras().CargarTipoDatosEnConsulta(consulta, Modelo.ComprasEnSeleccionado);
		}

		
        protected void ConfigurarGrafica(Chart AGrafica)
		{
			TmspConsComprasAnio consulta = Consulta;  
			// Without breakdown rows the method returns at once and the chart is left
			// unconfigured.
			if (consulta.TblDesglose == null || consulta.TblDesglose.Rows.Count <= 0) 
                return;
			
            // The named area is looked up by name on the next statement, so it has to exist before
            // the format is set.
            if (AGrafica.Series.Count == 0)
			{
				AGrafica.Series.Add("Series1");
				AGrafica.Series.Add("Series2");
			}
			if (AGrafica.ChartAreas.Count == 0)
				AGrafica.ChartAreas.Add("ChartArea1");
			// Thousands separators and no decimals: 1234567.8 becomes "1,234,568" under a culture
			// that uses commas.
			AGrafica.ChartAreas["ChartArea1"].AxisY.LabelStyle.Format = "#,##0";
			object[] parametros = new object[3];
			parametros[0] = consulta.TblDesglose;
			parametros[1]= consulta.Anio;
			// The third parameter is the comparison year, or 0 when there is none: Anio 2023 with
			// comparison on gives 2022.
			if (consulta.CompararAnioAnterior)
				parametros[2]= consulta.Anio - 1;
			else
				parametros[2] = 0;
			new TmspGraficaConsComprasAnio().ConfigurarGrafica(AGrafica, parametros);
			
            // The parameter array, with the table and both years, is kept in Session after the
            // chart is configured.
            Session["TablasGrafica"] = parametros;
		}

		
        protected override string GetNombrePredefinida()
		{
			return "Compras del año";
		}

		
        /// <summary>
        /// Predefined queries use the fixed name; favourites use the name saved with the query.
        /// </summary>
        protected override string ObtenerNombreConsulta()
		{
			string nombreConsulta;
			if (EsConsultaPredefinida)
                nombreConsulta = GetNombrePredefinida();
            else
                nombreConsulta = Consulta.NombreConsultaFavorita;
		    return nombreConsulta;
		}

		
        protected void LlenarEncabezado()
		{
			string nombreElemento = Modelo.NombreElemento;
			GetObjetoComportamientoCompras().MostrarNombreElemento(ref nombreElemento);
			Modelo.NombreFiltro = ObtenerNombreFiltro(Modelo.AnalizarPorSeleccionado, Modelo.IdFiltroSeleccionado);
		}

		
        protected TmspComportamientoConsCompras GetObjetoComportamientoCompras()
		{
			// A new behaviour object is created on each call and is handed this controller.
			return new TmspComportamientoConsCompras(this);
		}

		
        protected override ImspPersConsulta GetPersistorConsulta()
		{
			ImspStrtgyConsComprasAnio estrategia;
			// Both tpNoAsignado and any unlisted type fall back to the all-purchases strategy.
			if (TipoConsulta != TmspConsultaControllerBase.TmspTipoConsulta.tpNoAsignado)
			{
				switch (TipoConsulta)
				{
					  case TmspConsultaControllerBase.TmspTipoConsulta.tpTodos:
						estrategia = new TmspStrtgyConsComprasAnioTodas();
						break;
					  case TmspConsultaControllerBase.TmspTipoConsulta.tpProveedores:
						estrategia = new TmspStrtgyConsComprasAnioProveedor();
						break;
					  case TmspConsultaControllerBase.TmspTipoConsulta.tpArticulos:
						estrategia = new TmspStrtgyConsComprasAnioArticulo();
						break;
					  default:
						estrategia = new TmspStrtgyConsComprasAnioTodas();
						break;
				}
			}
			else
				estrategia = new TmspStrtgyConsComprasAnioTodas();
			return new TmspPersConsComprasAnio(estrategia);
			
		}

		
        protected override ImspConsulta GetConsulta()
		{
			// Supplier and article queries also carry the current ProveedorId or ArticuloId; every
			// other case queries all purchases.
			TmspConsComprasAnio consulta = new TmspConsComprasAnio();
			if (TipoConsulta != TmspConsultaControllerBase.TmspTipoConsulta.tpNoAsignado)
			{
				switch (TipoConsulta)
				{
					  case TmspConsultaControllerBase.TmspTipoConsulta.tpTodos:
						consulta.TipoConsulta = TmspTiposComunesCompras.TmspTipoConsultaCompras.tcTodas;
						  break;
					  case TmspConsultaControllerBase.TmspTipoConsulta.tpProveedores:
						consulta.TipoConsulta = TmspTiposComunesCompras.TmspTipoConsultaCompras.tcProveedor;
						consulta.ProveedorId = ProveedorId;
						  break;
					  case TmspConsultaControllerBase.TmspTipoConsulta.tpArticulos:
						consulta.TipoConsulta = TmspTiposComunesCompras.TmspTipoConsultaCompras.tcArticulo;
						consulta.ArticuloId = ArticuloId;
						  break;
					  default:
						consulta.TipoConsulta = TmspTiposComunesCompras.TmspTipoConsultaCompras.tcTodas;
						  break;
				}
			}
			else
				consulta.TipoConsulta = TmspTiposComunesCompras.TmspTipoConsultaCompras.tcTodas;
			return consulta;
		}

		
        protected override void ConfigurarConsultaRecuperada(ImspConsulta AConsulta)
		{
			// The cast throws InvalidCastException if the recovered query does not implement
			// ImspConsultaComprasArtProv.
			GetObjetoComportamientoCompras().ConfigurarConsultaRecuperada((ImspConsultaComprasArtProv)AConsulta);
		}

		
        protected override void ValidarPermisos()
		{
			GetObjetoComportamientoCompras().ValidarPermisosConsultaCompras();
		}

		
        //******************Métodos públicos

		
        public ActionResult ActionRefrescarFiltros(TmspComprasAnioModel AModel)
		{
			// The posted model is only used to rebuild its selection lists; no query is run.
			Modelo = AModel;
			ConfigurarListas();
			return PartialView("Parametros", Modelo);
		}

		
        protected override void CargarConsultaFavorita()
		{
			try
			{
                // If the favourite cannot be recovered, its Guid text does not parse or the stored
                // object is of another type, a fresh default query replaces it.
                Consulta = (TmspConsComprasAnio)RecuperarOpciones(new Guid(ConsultaFavoritaId));
			}
            catch
			{
                // This is the same fallback that CargarConsultaPredefinida uses when recovery
                // fails.
                Consulta = (TmspConsComprasAnio)GetConsulta();
			}
		}

		
        public ActionResult ActionAgregarFavorita()
		{
			Modelo = new TmspComprasAnioModel
			{
				TituloPagina = cTituloAddFav,
				FocoId = "txtbxNombreFav"
			};
			return PartialView("AgregarFavorita", Modelo);
		}

		
        public ActionResult ActionParametros()
		{
			try
			{
				// Any failure during setup sends the user back to the home page.
				AccionesInicialesConsulta();
			}
			catch (Exception)
			{
				return RedirectToAction("Index", "Home");
			}
			Modelo.TituloPagina = ObtenerNombreConsulta();
			Modelo.FocoId = "spnbxAnio";
			// The flag is set by CargarConsultaPredefinida for supplier and article queries, which
			// skip the parameter page.
			if (FRedirigirAConsulta)
				return RedirectToAction("ActionConsultaDirecta");
			return View("Index", Modelo);
		}

		
        public ActionResult ActionProcesarEnviarCorreo(TmspComprasAnioModel AModelo)
		{
			Modelo = AModelo;
			try
			{
				ObjEnviarCorreo.Vista = Modelo;
				ObjEnviarCorreo.EnviarSelected();
			}
			catch (TmspException ex)
			{
				// Clearing ModelState makes the re-rendered form show the model's values and
				// errors instead of the posted values.
				ModelState.Clear();
				FocoErrorEnviarCorreo(ex, Modelo);
				Modelo.Error.Add(ex.MessageBrilalin);
				return PartialView("EnviarCorreo", Modelo);
			}
			catch (Exception ex)
			{
				ModelState.Clear();
				Modelo.Error.Add(ex.Message);
				return PartialView("EnviarCorreo", Modelo);
			}
			return RedirectToAction("ActionConsulta");
		}

		
        public ActionResult ActionProcesarFavorita(TmspComprasAnioModel AModel)
		{
			AModel.TituloPagina = cTituloAddFav;
			try
			{
				// The name is set on the Session query before saving, so it stays there even when
				// AltaFavorita throws.
				Consulta.NombreConsultaFavorita = AModel.NombreFavorita;
				AltaFavorita(Consulta);
			}
			catch (TmspException ex)
			{
				AModel.Error.Add(ex.MessageBrilalin);
				return PartialView("AgregarFavorita", AModel);
			}
			catch (Exception ex)
			{
				AModel.Error.Add(ex.Message);
				return PartialView("AgregarFavorita", AModel);
			}
			AModel.TituloPagina = Consulta.NombreConsultaFavorita;
			return RedirectToAction("ActionConsulta");
		}

		
        protected override void CargarConsultaPredefinida()
		{
			// The flag is reset first, so a failed recovery never redirects.
			FRedirigirAConsulta = false;
			try
			{
				Consulta = (TmspConsComprasAnio)RecuperarOpciones(TmspPersConsulta.cIdConsultaPredefinida);
				if (EsConsultaProveedor || EsConsultaArticulo)
					FRedirigirAConsulta = true;
			}
			catch
			{
				Consulta = (TmspConsComprasAnio)GetConsulta();
			}
		}

		
        protected override TmspViewModelCEO GetModelo()
		{
			return Modelo;
		}

		
        protected override void CrearObjetosConsulta(bool ACrearConsulta)
		{
			Modelo = new TmspComprasAnioModel();
			ConfigurarListas();
			// With false, the query already in Session is kept and only the model is rebuilt.
			if (ACrearConsulta)
				Consulta = new TmspConsComprasAnio();
			Modelo.CancelarVisible = CancelarVisible;
			Modelo.TituloPagina = ObtenerNombreConsulta();
		}

		
        public ActionResult ActionProcesarParametros(TmspComprasAnioModel AModelo)
		{
			Modelo = AModelo;
			// Article and supplier ids come from the controller, not from the posted form.
			if (EsConsultaArticulo)
				Modelo.ArticuloId = ArticuloId;
			if(EsConsultaProveedor)
				Modelo.ProveedorId = ProveedorId;
			try
			{
				Modelo.ValidarParametros();
			}
			catch (TmspException ex)
			{
				ConfigurarListas();
				Modelo.Error.Add(ex.MessageBrilalin);
				ModelState.Clear();
				return PartialView("Parametros", Modelo);
			}
			ConvertirFavoritaAPredefinida();
			// The first true loads the posted parameters into the query; the last true fetches
			// fresh data.
			GenerarConsulta(true, cNumRegistrosPorPagina, true);
			if (HayDatos)
			{
				ModelState.Clear();
				return PartialView("Consulta", Modelo);
			}
			// With no data, the parameter form comes back with an error and without its cancel
			// button.
			Modelo.Error.Add(cErrorNoHayDatos);
			ConfigurarListas();
			Modelo.CancelarVisible = false;
			ModelState.Clear();
			return PartialView("Parametros", Modelo);
		}

		
        public ActionResult ActionRegresarAParametros()
		{
			try
			{
				AccionesRegresarAParametros();
			}
			catch(Exception)
			{
				return RedirectToAction("Index", "Home");
			}
			return View("Index", Modelo);
		}

		
        public ActionResult Grafica()
		{
			// A new chart is built on each request from the query stored in Session.
			Chart grafica = new Chart();
			ConfigurarGrafica(grafica);
			return GraficaToMemStream(grafica);
		}

		
        public ActionResult ActionConsulta()
		{
			Modelo = new TmspComprasAnioModel();
			ConfigurarListas();
			CargarParametrosEnModeloVista();
			// Neither the parameters nor the data are reloaded; the view is built from the tables
			// already on the Session query.
			GenerarConsulta(false, cNumRegistrosPorPagina, false);
			return PartialView("Consulta", Modelo);
		}

		
        public ActionResult ActionConsultaDirecta()
		{
			Modelo = new TmspComprasAnioModel();
			ModelState.Clear();
			ConfigurarListas();
			CargarParametrosEnModeloVista();
			// Data is fetched using the parameters already saved on the query, without reading any
			// form.
			GenerarConsulta(true, cNumRegistrosPorPagina, false);
			if (!HayDatos)
			{
				Modelo.Error.Add(cErrorNoHayDatos);
				return View("Index", Modelo);
			}
			return View("IndexConsulta", Modelo);
		}

		
        public ActionResult ActionEliminarFavorita()
		{
			EliminarFavorita();
			return JSRedirect("MenuBrowse", "MenuConsultas");
		}

		
        protected void GenerarConsulta(bool AObtenerDatosConsulta, int ANumRegistrosPorPagina, bool ACargarParamsEnConsulta)
		{
			Modelo.TituloPagina = ObtenerNombreConsulta();
			// Removing the posted entry lets the title set just above be the one that renders.
			ModelState.Remove("TituloPagina");
			if(ACargarParamsEnConsulta)
				CargarParametrosEnObjetoConsulta();
			if(AObtenerDatosConsulta)
				GetPersistorConsulta().ObtenerDatos(Consulta);
			LlenarListasModelo();
            LlenarEncabezado(); //Se llena el encabezado despues de llamar a LlenarListasModelo porque este método trae los elementos
			if (EsConsultaPredefinida)
				GuardarConsulta(false, "", Consulta);
			Modelo.EsConsultaDefault = EsConsultaPredefinida;
		}

		
        private void LlenarListasModelo()
		{
			LlenarListaTotales();
			LlenarListaDetalles();
		}

		
        private void LlenarListaDetalles()
		{
			// TblDesglose must not be null here, since its rows are read with no check; each row
			// becomes one detail item.
			foreach (DataRow r in Consulta.TblDesglose.Rows)
			{
				TmspComprasItemListaDet1 item1 = new TmspComprasItemListaDet1
				{
					Nombre = r["NOMBRE"].ToString(),
					VentaCantidadActual = r["COMPRA_CANTIDAD_ACTUAL"].ToString(),
					VentaCantidadAnterior = r["COMPRA_CANTIDAD_ANTERIOR"].ToString(),
					Perc = r["PERC"].ToString()
				};
				Modelo.ListaDet.Add(item1);
			}
		}
		private void LlenarListaTotales()
		{
			// Only the first totals row is read; a missing or empty table leaves the totals
			// unchanged.
			if (Consulta.TblTotales != null && Consulta.TblTotales.Rows.Count > 0)
			{
				DataRow r = Consulta.TblTotales.Rows[0];
				Modelo.VentaCantidadActual = r["COMPRA_CANTIDAD_ACTUAL"].ToString();
				Modelo.PorcentajeTotal = r["PERC"].ToString();
				Modelo.VentaAnteriorTot = r["COMPRA_CANTIDAD_ANTERIOR"].ToString();
			}
		}

		
        //Enviar Correo

		public ActionResult ActionEnviarCorreo()
        {
            Modelo = new TmspComprasAnioModel();
            ConfigurarListas();
            CargarParametrosEnModeloVista();
            GenerarConsulta(false, Int32.MaxValue, false);
            // The non-printable items are hidden only while the HTML is rendered, then shown
            // again.
            Modelo.OcultarItemsNoImprimibles = true;
            string paginaHTML = RenderRazorViewToString("Consulta.mobile", Modelo);
            Modelo.OcultarItemsNoImprimibles = false;
            List<Chart> graficas = new List<Chart>();
            Chart grafica = new Chart();
            ConfigurarGrafica(grafica);
            graficas.Add(grafica);
            // The chart is inserted into the rendered HTML as Base64 through the ref string.
            InsertarGraficasBase64(ref paginaHTML, graficas);
            string anexo = GetNombreArchivoAnexo(Consulta.NombreConsultaFavorita);
            EscribirHTMLPagina(paginaHTML, anexo, ObtenerNombreConsulta());

            PrepararEnviarCorreo("ComprasAnio", Consulta.NombreConsultaFavorita);
            TmspCompControllerEnviarCorreo objEnviarCorreo =
                new TmspCompControllerEnviarCorreo(Modelo) {PersDatosPageCorreo = PersDatosCorreo};

            try
            {
                objEnviarCorreo.AccionesIniciales();
            }
            catch (TmspException ex)
            {
                Modelo.Error.Add(ex.MessageBrilalin);
                // The flag is set only when the error's Referencia is "ExistenPreferencias".
                if (ex.Referencia == "ExistenPreferencias")
                    Modelo.ErrorRecuperarPrefsCorreo = true;
                else
                    Modelo.ErrorRecuperarPrefsCorreo = false;
                Modelo.TituloPagina = cTituloEnviarCorreo;
                ModelState.Remove("TituloPagina");
                return PartialView("EnviarCorreo", Modelo);
            }
            // The e-mail object is kept only when its setup succeeds; on error the form is shown
            // without it.
            ObjEnviarCorreo = objEnviarCorreo;
            Modelo.TituloPagina = cTituloEnviarCorreo;
            ModelState.Remove("TituloPagina");
            return PartialView("EnviarCorreo", Modelo);
        }

		
        public ActionResult ActionMostrarConsultaFavorita()
		{
			try
			{
				AccionesInicialesConsulta();
			}
			catch (Exception)
			{
				return RedirectToAction("Index", "Home");
			}
			Modelo.TituloPagina = ObtenerNombreConsulta();
			// The favourite's stored parameters are used as they are; only the data is fetched
			// again.
			GenerarConsulta(true, cNumRegistrosPorPagina, false);
			return View("IndexConsulta", Modelo);
		}
	}
}
