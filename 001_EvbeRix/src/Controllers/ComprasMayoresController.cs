/*
 * Runs the "Mayores compras" (top purchases) query screens. The query object lives in the session
 * under "Consulta", while the view model lives only on this controller instance, so every action
 * assigns Modelo before calling helpers that read it. Form values pass from the model into the
 * query through display-text switches in CargarParametrosEnObjetoConsulta, and back out through
 * CargarParametrosEnModeloVista. GenerarConsulta then fetches the rows through a persistor whose
 * strategy depends on TipoConsulta, and pages the breakdown table into the model. Actions also
 * cover favorites, e-mailing the result, and paging.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Mvc;
using BrilalinCompras;
using BrilalinComun;
using EvbeRix.ViewModels;
using System.Globalization;
using BrilalinComunMVC.Controllers;

namespace EvbeRix.Controllers
{
    public class ComprasMayoresController : TmspConsultaControllerBase, ImspControllerConsultaCompras
    {
        /// <summary>
        /// Not kept between requests: each action either builds a new model or takes the posted one
        /// before calling ConfigurarListas, CargarParametrosEnModeloVista or GenerarConsulta, all
        /// of which dereference it.
        /// </summary>
        public EvbeRix.ViewModels.TmspComprasMayoresModel Modelo { get; set; }
        /// <summary>
        /// Shared with CargarParametrosEnObjetoConsulta, which reads the same session key directly,
        /// so both must keep using "Consulta"; the as cast yields null when the entry is missing or
        /// holds another type.
        /// </summary>
        public virtual TmspConsComprasMayores Consulta
        {
            get { return Session["Consulta"] as TmspConsComprasMayores; }
            set { Session["Consulta"] = value; }
        }

        protected override void ConfigurarListas()
        {
            // The offered options depend on whether the query is scoped to an article or a
            // supplier, which is why the stored breakdown is checked against DetallarPor further
            // down before it is selected.
            Modelo.LlenarListas(ListasSeleccion, this.EsConsultaArticulo, this.EsConsultaProveedor);
        }

        protected override void CargarParametrosEnModeloVista()
        {
            TmspConsComprasMayores lqConsulta = Consulta;
            // The server clock, not the client, supplies the default dates for a query that has
            // never had dates set.
            DateTime ldFechaServidor = TmspInfoServerBd.GetFechaHoraServer();

            // A freshly created query still has DateTime.MinValue, so both fields show the
            // server's current day in dd/MM/yyyy form.
            if (lqConsulta.FechaInicial == DateTime.MinValue)
            {
                Modelo.FechaInicial = ldFechaServidor.ToString("dd/MM/yyyy");
                Modelo.FechaFinal = ldFechaServidor.ToString("dd/MM/yyyy");
            }
            else
            {
                Modelo.FechaInicial = lqConsulta.FechaInicial.ToString("dd/MM/yyyy");
                Modelo.FechaFinal = lqConsulta.FechaFinal.ToString("dd/MM/yyyy");
            }

            // These labels must match, character for character, the cases in
            // CargarParametrosEnObjetoConsulta, because the enum survives the form round trip only
            // as this text; an unlisted enum value leaves PeriodoSeleccionado as it was.
            switch (lqConsulta.TipoFiltroPeriodo)
            {
                case TmspConsComprasMayores.TmspPeriodoConsulta.tpDia:
                    Modelo.PeriodoSeleccionado = "Del día";
                    break;
                case TmspConsComprasMayores.TmspPeriodoConsulta.tpSemana:
                    Modelo.PeriodoSeleccionado = "De la semana";
                    break;
                case TmspConsComprasMayores.TmspPeriodoConsulta.tpMes:
                    Modelo.PeriodoSeleccionado = "Del mes";
                    break;
                case TmspConsComprasMayores.TmspPeriodoConsulta.tpAnio:
                    Modelo.PeriodoSeleccionado = "Del año";
                    break;
                // For a custom range the stored dates are shown even when FechaInicial is still
                // MinValue, which replaces the server-date default with 01/01/0001.
                case TmspConsComprasMayores.TmspPeriodoConsulta.tpOtro:
                    Modelo.PeriodoSeleccionado = "Otro";
                    Modelo.FechaInicial = lqConsulta.FechaInicial.ToString("dd/MM/yyyy");
                    Modelo.FechaFinal = lqConsulta.FechaFinal.ToString("dd/MM/yyyy");
                    break;
            }

            // Stays empty for an unlisted breakdown, so FindDetallarPor fails and the first
            // available option is used instead.
            string lcDesglose = string.Empty;
            switch (lqConsulta.TipoDesglose)
            {
                case TmspConsComprasMayores.TmspDesgloseConsulta.tdLinea:
                    lcDesglose = "Línea de artículos";
                    break;
                case TmspConsComprasMayores.TmspDesgloseConsulta.tdGrupoLineas:
                    lcDesglose = "Grupo de líneas";
                    break;
                case TmspConsComprasMayores.TmspDesgloseConsulta.tdTipoProveedor:
                    lcDesglose = "Tipo de proveedores";
                    break;
                case TmspConsComprasMayores.TmspDesgloseConsulta.tdAlmacen:
                    lcDesglose = "Almacén";
                    break;
                case TmspConsComprasMayores.TmspDesgloseConsulta.tdArticulo:
                    lcDesglose = "Artículo";
                    break;
                case TmspConsComprasMayores.TmspDesgloseConsulta.tdProveedor:
                    lcDesglose = "Proveedor";
                    break;
            }

            // If the list is empty as well, DetallarPorSeleccionado keeps whatever value the model
            // already had.
            if (Modelo.FindDetallarPor(lcDesglose))
            {
                Modelo.DetallarPorSeleccionado = lcDesglose;
            }
            else if (Modelo.DetallarPor.Count > 0)
            {
                Modelo.DetallarPorSeleccionado = Modelo.DetallarPor[0];
            }

            // Formatted with the current culture; the int.Parse in
            // CargarParametrosEnObjetoConsulta also uses the current culture, so the value
            // round-trips.
            Modelo.NumMaximoElementos = lqConsulta.NumMaximoElementos.ToString(CultureInfo.CurrentCulture);

            // Copied into a local and back because a property cannot be passed by ref; the
            // behaviour object may replace the selection based on the query.
            string lcComprasEn = Modelo.ComprasEnSeleccionado;
            GetObjetoComportamientoCompras().CargarTipoDatosEnSelector(lqConsulta, ref lcComprasEn);
            Modelo.ComprasEnSeleccionado = lcComprasEn;

            // Puts the controller's scope back into the model so the form keeps the article or
            // supplier the query is limited to.
            if (EsConsultaArticulo)
            {
                Modelo.ArticuloId = ArticuloId;
            }
            if (EsConsultaProveedor)
            {
                Modelo.ProveedorId = ProveedorId;
            }
        }

        /// <summary>
        /// Inverse of CargarParametrosEnModeloVista. It requires a query already in the session,
        /// created by CrearObjetosConsulta or loaded from a saved record, because liConsulta is
        /// dereferenced without a null check.
        /// </summary>
        protected override void CargarParametrosEnObjetoConsulta()
        {
            TmspConsComprasMayores liConsulta = Session["Consulta"] as TmspConsComprasMayores;

            // Dates are read from the form only for "Otro"; for the preset periods the query keeps
            // the dates it already holds. A label that matches no case leaves TipoFiltroPeriodo
            // unchanged.
            switch (Modelo.PeriodoSeleccionado)
            {
                case "Del día":
                    liConsulta.TipoFiltroPeriodo = TmspConsComprasMayores.TmspPeriodoConsulta.tpDia;
                    break;
                case "De la semana":
                    liConsulta.TipoFiltroPeriodo = TmspConsComprasMayores.TmspPeriodoConsulta.tpSemana;
                    break;
                case "Del mes":
                    liConsulta.TipoFiltroPeriodo = TmspConsComprasMayores.TmspPeriodoConsulta.tpMes;
                    break;
                case "Del año":
                    liConsulta.TipoFiltroPeriodo = TmspConsComprasMayores.TmspPeriodoConsulta.tpAnio;
                    break;
                case "Otro":
                    liConsulta.TipoFiltroPeriodo = TmspConsComprasMayores.TmspPeriodoConsulta.tpOtro;
                    liConsulta.FechaInicial = TmspStrings.StrToDateTimeddMMyyyy(Modelo.FechaInicial);
                    liConsulta.FechaFinal = TmspStrings.StrToDateTimeddMMyyyy(Modelo.FechaFinal);
                    break;
            }

            // Links the query to its saved record. For a favorite, new Guid throws if
            // ConsultaFavoritaId is null or not a GUID string.
            if (EsConsultaPredefinida)
            {
                liConsulta.Id = TmspPersConsulta.cIdConsultaPredefinida;
            }
            else
            {
                liConsulta.Id = new Guid(ConsultaFavoritaId);
            }

            switch (Modelo.DetallarPorSeleccionado)
            {
                case "Línea de artículos":
                    liConsulta.TipoDesglose = TmspConsComprasMayores.TmspDesgloseConsulta.tdLinea;
                    break;
                case "Grupo de líneas":
                    liConsulta.TipoDesglose = TmspConsComprasMayores.TmspDesgloseConsulta.tdGrupoLineas;
                    break;
                case "Tipo de proveedores":
                    liConsulta.TipoDesglose = TmspConsComprasMayores.TmspDesgloseConsulta.tdTipoProveedor;
                    break;
                case "Almacén":
                    liConsulta.TipoDesglose = TmspConsComprasMayores.TmspDesgloseConsulta.tdAlmacen;
                    break;
                case "Artículo":
                    liConsulta.TipoDesglose = TmspConsComprasMayores.TmspDesgloseConsulta.tdArticulo;
                    break;
                case "Proveedor":
                    liConsulta.TipoDesglose = TmspConsComprasMayores.TmspDesgloseConsulta.tdProveedor;
                    break;
            }

            // Always all purchase types, whatever the form sent.
            liConsulta.TipoCompra = TmspConsComprasMayores.TmspTipoCompra.tcTodas;
            // Throws on an empty or non-numeric value. This path is reached only from
            // ActionProcesarParametros, after ValidarParametros has run.
            liConsulta.NumMaximoElementos = int.Parse(Modelo.NumMaximoElementos);
            GetObjetoComportamientoCompras().CargarTipoDatosEnConsulta(liConsulta, Modelo.ComprasEnSeleccionado);
        }

        protected override string GetNombrePredefinida()
        {
            return "Mayores compras";
        }

        /// <summary>
        /// Used as the page title: the fixed name for the predefined query, otherwise the
        /// favorite's name from the session query, which must therefore exist.
        /// </summary>
        protected override string ObtenerNombreConsulta()
        {
            string lcNombre;
            if (this.EsConsultaPredefinida)
            {
                lcNombre = GetNombrePredefinida();
            }
            else
            {
                lcNombre = Consulta.NombreConsultaFavorita;
            }
            return lcNombre;
        }

        /// <summary>
        /// Runs after the data fetch, so the header shows the dates the query actually used, not
        /// the posted text.
        /// </summary>
        protected void LlenarEncabezado()
        {
            Modelo.FechaInicial = Consulta.FechaInicial.ToString("dd/MM/yyyy");
            Modelo.FechaFinal = Consulta.FechaFinal.ToString("dd/MM/yyyy");
            Modelo.PeriodoEnc = MostrarPeriodo(DateTime.Parse(Modelo.FechaInicial), DateTime.Parse(Modelo.FechaFinal));
            string lcNombreElemento = Modelo.NombreElemento;
            GetObjetoComportamientoCompras().MostrarNombreElemento(ref lcNombreElemento);
        }

        /// <summary>
        /// A new behaviour object bound to this controller is built on every call, so nothing set
        /// on one instance carries over to the next call.
        /// </summary>
        protected TmspComportamientoConsCompras GetObjetoComportamientoCompras()
        {
            return new TmspComportamientoConsCompras(this);
        }

        /// <summary>
        /// tpNoAsignado and any unlisted type fall back to the all-purchases strategy, the same as
        /// tpTodos; the persistor delegates data retrieval to the chosen strategy.
        /// </summary>
        protected override ImspPersConsulta GetPersistorConsulta()
        {
            ImspStrtgyConsComprasMayores liestrategia;
            if (TipoConsulta != TmspConsultaControllerBase.TmspTipoConsulta.tpNoAsignado)
            {
                switch (TipoConsulta)
                {
                    case TmspConsultaControllerBase.TmspTipoConsulta.tpTodos:
                        liestrategia = new TmspStrtgyConsComprasMayoresTodas();
                        break;
                    case TmspConsultaControllerBase.TmspTipoConsulta.tpProveedores:
                        liestrategia = new TmspStrtgyConsComprasMayoresProveedor();
                        break;
                    case TmspConsultaControllerBase.TmspTipoConsulta.tpArticulos:
                        liestrategia = new TmspStrtgyConsComprasMayoresArticulo();
                        break;
                    default:
                        liestrategia = new TmspStrtgyConsComprasMayoresTodas();
                        break;
                }
            }
            else
            {
                liestrategia = new TmspStrtgyConsComprasMayoresTodas();
            }
            return new TmspPersConsComprasMayores(liestrategia);
        }

        /// <summary>
        /// Builds a default query whose type mirrors the controller's; the supplier or article id
        /// is copied only for those scoped types. The load methods use it as a fallback when saved
        /// options cannot be recovered.
        /// </summary>
        protected override ImspConsulta GetConsulta()
        {
            TmspConsComprasMayores liConsultaCompras = new TmspConsComprasMayores();

            if (TipoConsulta != TmspConsultaControllerBase.TmspTipoConsulta.tpNoAsignado)
            {
                switch (TipoConsulta)
                {
                    case TmspConsultaControllerBase.TmspTipoConsulta.tpTodos:
                        liConsultaCompras.TipoConsulta = TmspTiposComunesCompras.TmspTipoConsultaCompras.tcTodos;
                        break;
                    case TmspConsultaControllerBase.TmspTipoConsulta.tpProveedores:
                        liConsultaCompras.TipoConsulta = TmspTiposComunesCompras.TmspTipoConsultaCompras.tcProveedor;
                        liConsultaCompras.ProveedorId = ProveedorId;
                        break;
                    case TmspConsultaControllerBase.TmspTipoConsulta.tpArticulos:
                        liConsultaCompras.TipoConsulta = TmspTiposComunesCompras.TmspTipoConsultaCompras.tcArticulo;
                        liConsultaCompras.ArticuloId = ArticuloId;
                        break;
                    default:
                        liConsultaCompras.TipoConsulta = TmspTiposComunesCompras.TmspTipoConsultaCompras.tcTodos;
                        break;
                }
            }
            else
            {
                liConsultaCompras.TipoConsulta = TmspTiposComunesCompras.TmspTipoConsultaCompras.tcTodos;
            }
            return liConsultaCompras;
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

        /// <summary>
        /// Rebuilds the selection lists for the posted model and returns only the parameters
        /// partial, without touching the session query.
        /// </summary>
        public ActionResult ActionRefrescarFiltros(TmspComprasMayoresModel AModel)
        {
            Modelo = AModel;
            ConfigurarListas();
            return PartialView("Parametros", Modelo);

        }

        /// <summary>
        /// Any failure while loading the favorite (bad id, missing record, wrong type in the cast)
        /// is swallowed, and a default query takes its place.
        /// </summary>
        protected override void CargarConsultaFavorita()
        {
            try
            {
                Consulta = (TmspConsComprasMayores)RecuperarOpciones(new Guid(ConsultaFavoritaId));
            }
            catch
            {
                Consulta = GetConsulta() as TmspConsComprasMayores;
            }
        }

        public ActionResult ActionAgregarFavorita()
        {
            Modelo = new TmspComprasMayoresModel { TituloPagina = cTituloAddFav, FocoId = "txtbxNombreFav" };
            return PartialView("AgregarFavorita", Modelo);
        }

        /// <summary>
        /// Any exception in the base start-up sequence sends the user to the home page.
        /// FRedirigirAConsulta is set only by CargarConsultaPredefinida, for article- or
        /// supplier-scoped queries, and skips the parameters page so the query runs at once.
        /// </summary>
        public ActionResult ActionParametros()
        {
            try
            {
                AccionesInicialesConsulta();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }
            Modelo.TituloPagina = ObtenerNombreConsulta();
            Modelo.FocoId = "drpdnPeriodo";
            if (this.FRedirigirAConsulta)
            {
                return RedirectToAction("ActionConsultaDirecta");
            }
            return View("Index", Modelo);
        }

        /// <summary>
        /// Relies on the ObjEnviarCorreo object that ActionEnviarCorreo assigns. ModelState is
        /// cleared so the partial renders the model's values rather than the posted ones.
        /// TmspException gets its own message and focus handling; any other exception shows its raw
        /// message.
        /// </summary>
        public ActionResult ActionProcesarEnviarCorreo(TmspComprasMayoresModel AModelo)
        {
            Modelo = AModelo;
            try
            {
                ObjEnviarCorreo.Vista = Modelo;
                ObjEnviarCorreo.EnviarSelected();
            }
            catch (TmspException ex)
            {
                ModelState.Clear();
                FocoErrorEnviarCorreo(ex, Modelo);
                Modelo.Error.Add(ex.MessageBrilalin);
                return PartialView("EnviarCorreo", Modelo);
            }
            catch (Exception ex)
            {
                ModelState.Clear();
                Modelo.Error.Add(ex.Message);
                return PartialView("EnviarCorreo", Modelo); ;
            }
            return RedirectToAction("ActionConsulta");
        }

        /// <summary>
        /// Names the session query with the posted favorite name and saves it. On success it
        /// redirects to ActionConsulta, which redraws the results from the session.
        /// </summary>
        public ActionResult ActionProcesarFavorita(TmspComprasMayoresModel AModel)
        {
            AModel.TituloPagina = cTituloAddFav;
            try
            {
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
            // Reset first, so the flag is true only when the saved options load successfully and
            // the query is scoped; on failure the default query runs without redirecting.
            this.FRedirigirAConsulta = false;
            try
            {
                Consulta = (TmspConsComprasMayores)RecuperarOpciones(TmspPersConsulta.cIdConsultaPredefinida);
                if (EsConsultaProveedor || EsConsultaArticulo)
                {
                    this.FRedirigirAConsulta = true;
                }
            }
            catch
            {
                Consulta = GetConsulta() as TmspConsComprasMayores;
            }
        }

        protected override TmspViewModelCEO GetModelo()
        {
            return Modelo;
        }

        /// <summary>
        /// With ACrearConsulta false, the existing session query is kept. The lists are configured
        /// before the title, and for a favorite the title reads the session query.
        /// </summary>
        protected override void CrearObjetosConsulta(bool ACrearConsulta)
        {
            Modelo = new TmspComprasMayoresModel();
            ConfigurarListas();
            if (ACrearConsulta)
            {
                Consulta = new TmspConsComprasMayores();
            }
            Modelo.CancelarVisible = CancelarVisible;
            Modelo.TituloPagina = ObtenerNombreConsulta();
        }

        /// <summary>
        /// The scope ids are overwritten from the controller, so the article or supplier limit
        /// never comes from the posted form.
        /// </summary>
        public ActionResult ActionProcesarParametros(TmspComprasMayoresModel AModelo)
        {
            Modelo = AModelo;

            if (this.EsConsultaArticulo)
            {
                Modelo.ArticuloId = ArticuloId;
            }
            if (EsConsultaProveedor)
            {
                Modelo.ProveedorId = ProveedorId;
            }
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
            //Validar fechas y mover dia de la fecha final
            string lcFechaFinal = Modelo.FechaFinal;
            // Copied in and out because a model property cannot be passed by ref;
            // CorregirFechasPeriodo may change the final date.
            CorregirFechasPeriodo(Modelo.FechaInicial, ref lcFechaFinal);
            Modelo.FechaFinal = lcFechaFinal;
            ConvertirFavoritaAPredefinida();
            // Copies the form into the query, fetches the data and shows page one.
            GenerarConsulta(true, cNumRegistrosPorPagina, true, 1);

            if (HayDatos)
            {
                ModelState.Clear();
                return PartialView("Consulta", Modelo);
            }
            else
            {
                // When there are no rows, the parameters form comes back with an error and the
                // cancel option hidden, instead of an empty result.
                Modelo.Error.Add(cErrorNoHayDatos);
                ConfigurarListas();
                Modelo.CancelarVisible = false;
                ModelState.Clear();
                return PartialView("Parametros", Modelo);
            }
        }


        /// <summary>
        /// Redraws the results from the rows already held in the session query: no refetch and no
        /// form copy. Used as the target after e-mail and favorite redirects.
        /// </summary>
        public ActionResult ActionConsulta()
        {
            Modelo = new TmspComprasMayoresModel();
            ConfigurarListas();
            CargarParametrosEnModeloVista();
            GenerarConsulta(false, cNumRegistrosPorPagina, false, 1);
            return PartialView("Consulta", Modelo);
        }

        /// <summary>
        /// Target of the redirect for scoped queries: it fetches with the stored parameters and
        /// returns the full page, or the parameters page when there are no rows.
        /// </summary>
        public ActionResult ActionConsultaDirecta()
        {

            Modelo = new TmspComprasMayoresModel();
            ModelState.Clear();
            ConfigurarListas();
            CargarParametrosEnModeloVista();
            GenerarConsulta(true, cNumRegistrosPorPagina, false, 1);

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

        /// <summary>
        /// Order matters. Parameters are copied into the query before the fetch, and the fetch
        /// fills TblDesglose and TblTotales before the lists and header read them. Removing
        /// TituloPagina from ModelState lets the computed title win over any posted value. The
        /// predefined query is saved after the fetch, so it is stored with the parameters it ran
        /// with.
        /// </summary>
        protected void GenerarConsulta(bool AObtenerDatosConsulta, int ANumRegistrosPorPagina, bool ACargarParamsEnConsulta, int APaginaActual)
        {
            Modelo.TituloPagina = ObtenerNombreConsulta();
            ModelState.Remove("TituloPagina");

            if (ACargarParamsEnConsulta)
            {
                CargarParametrosEnObjetoConsulta();
            }

            if (AObtenerDatosConsulta)
            {
                GetPersistorConsulta().ObtenerDatos(Consulta);
            }
            LlenarListasModelo(ANumRegistrosPorPagina, APaginaActual);
            LlenarEncabezado();

            if (EsConsultaPredefinida)
            {
                GuardarConsulta(false, "", Consulta);
            }

            Modelo.EsConsultaDefault = EsConsultaPredefinida;
        }

        private void LlenarListasModelo(int ANumRegistrosPorPagina, int APaginaActual)
        {
            LlenarListaTotales();
            LlenarListaDetalles(APaginaActual, ANumRegistrosPorPagina);
        }

        /// <summary>
        /// ObtenerPaginaDataTable returns the requested slice along with the total pages and the
        /// page it actually used, which can differ from the one asked for. The columns NOMBRE,
        /// COMPRA_CANTIDAD and PERC must exist in the breakdown table.
        /// </summary>
        private void LlenarListaDetalles(int APagina, int ARegistrosPorPagina)
        {
            int lnTotalPaginas;
            int lnPaginaActual;
            DataTable ldttablaResultado = ObtenerPaginaDataTable(APagina, Consulta.TblDesglose, ARegistrosPorPagina, out lnTotalPaginas, out lnPaginaActual);
            Modelo.PaginaActual = lnPaginaActual;
            Modelo.TotalPaginas = lnTotalPaginas;

            // Cleared so that a posted model being refreshed does not keep its old rows alongside
            // the new page.
            Modelo.ListaDet.Clear();
            foreach (DataRow liDataRow in ldttablaResultado.Rows)
            {
                var liDetalle = new TmspComprasItemListaDet2
                {
                    Nombre = liDataRow["NOMBRE"].ToString(),
                    CompraCantidad = liDataRow["COMPRA_CANTIDAD"].ToString(),
                    Perc = liDataRow["PERC"].ToString()
                };
                Modelo.ListaDet.Add(liDetalle);
            }
            if (Consulta.TblDesglose != null)
            {
                // Counts the whole breakdown table, not just the page shown.
                Modelo.NumTotalElementos = Consulta.TblDesglose.Rows.Count;
            }
        }

        private void LlenarListaTotales()
        {
            // Only the first totals row is read; when there is none, the model's total fields keep
            // their prior values.
            if (Consulta.TblTotales != null && Consulta.TblTotales.Rows.Count > 0)
            {
                DataRow ldRow = Consulta.TblTotales.Rows[0];
                Modelo.CompraCantidadTotal = ldRow["CANTIDAD_TOTAL"].ToString();
                Modelo.PorcentajeTotal = ldRow["PERC"].ToString();
                Modelo.CompraNElementos = ldRow["CANTIDAD_N_ELEMENTOS"].ToString();
            }
        }

        public ActionResult ActionRefrescarLista(TmspComprasMayoresModel AModelo)
        {
            Modelo = AModelo;
            ConfigurarListas();
            CargarParametrosEnModeloVista();
            // Paging reuses the fetched rows and only moves to the posted PaginaActual.
            GenerarConsulta(false, cNumRegistrosPorPagina, false, AModelo.PaginaActual);

            return PartialView("Consulta", Modelo);
        }

        public ActionResult ActionRegresarAParametros()
        {
            try
            {
                AccionesRegresarAParametros();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }
            return View("Index", Modelo);
        }

        /// <summary>
        /// Opening a favorite from the menu runs it straight away with its stored parameters and
        /// fetches fresh data.
        /// </summary>
        public ActionResult ActionMostrarConsultaFavorita()
        {
            try
            {
                AccionesInicialesConsulta();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }

            Modelo.TituloPagina = ObtenerNombreConsulta();
            GenerarConsulta(true, cNumRegistrosPorPagina, false, 1);
            return View("IndexConsulta", Modelo);
        }

        public ActionResult ActionEnviarCorreo()
        {
            Modelo = new TmspComprasMayoresModel();
            ConfigurarListas();
            CargarParametrosEnModeloVista();
            // int.MaxValue as the page size puts every row on one page, so the e-mailed body holds
            // the full result.
            GenerarConsulta(false, int.MaxValue, false, 1);
            // The non-printable items are hidden only while the body is rendered, then shown again
            // for the screen.
            Modelo.OcultarItemsNoImprimibles = true;

            string lcBody = RenderRazorViewToString("Consulta.mobile", Modelo);

            Modelo.OcultarItemsNoImprimibles = false;
            string filename = GetNombreArchivoAnexo(Consulta.NombreConsultaFavorita);
            
            EscribirHTMLPagina(lcBody, filename, ObtenerNombreConsulta());

            PrepararEnviarCorreo("ComprasMayores", Consulta.NombreConsultaFavorita);

            TmspCompControllerEnviarCorreo lObjEnviarCorreo = new TmspCompControllerEnviarCorreo(Modelo)
            {
                PersDatosPageCorreo = this.PersDatosCorreo
            };
            try
            {
                lObjEnviarCorreo.AccionesIniciales();
            }
            catch (TmspException ex)
            {
                Modelo.Error.Add(ex.MessageBrilalin);
                // Flags the case where the exception's Referencia is "ExistenPreferencias", so the
                // view can treat that error separately.
                Modelo.ErrorRecuperarPrefsCorreo = ex.Referencia == "ExistenPreferencias";
                Modelo.TituloPagina = cTituloEnviarCorreo;
                ModelState.Remove("TituloPagina");
                return PartialView("EnviarCorreo", Modelo);
            }
            // Assigned only after AccionesIniciales succeeds, so ActionProcesarEnviarCorreo works
            // with an e-mail object whose preparation completed.
            this.ObjEnviarCorreo = lObjEnviarCorreo;
            Modelo.TituloPagina = cTituloEnviarCorreo;
            ModelState.Remove("TituloPagina");
            return PartialView("EnviarCorreo", Modelo);
        }
    }
}
