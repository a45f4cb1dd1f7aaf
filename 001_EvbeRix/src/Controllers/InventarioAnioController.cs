/*
 * Drives a yearly inventory-value query in an ASP.NET MVC app: it collects parameters, fetches
 * data through a persistor, and renders the results as a table, a chart or an email attachment.
 * The query object lives in the session under "Consulta", so it survives between requests. A new
 * view model is built on each request. The Cargar methods copy values between the view model and
 * the query in both directions, using matching sets of display strings. GenerarConsulta is the
 * shared pipeline: it loads the parameters, fetches data, fills the result lists and saves a
 * predefined query, and most actions finish with it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Web.Mvc;
using System.Web.UI.DataVisualization.Charting;
using BrilalinComun;
using BrilalinComunMVC.Controllers;
using BrilalinConsultas;
using EvbeRix.ViewModels;
using DorreRel;

namespace EvbeRix.Controllers
{
    /// <summary>
    /// Controller general para las consultas Inventario en el año.
    /// </summary>
    public class InventarioAnioController : TmspConsultaControllerBase, ImspControllerConsultaInventarios
    {
        /// <summary>
        /// Consulta.
        /// </summary>
        public virtual TmspConsInvValorAnio Consulta 
        { 
            // The session holds one instance per user session, so every action of this controller
            // reads and changes the same query object; the getter returns null when nothing has
            // been stored yet or the stored value is of another type.
            get { return Session["Consulta"] as TmspConsInvValorAnio; }
            set { Session["Consulta"] = value; } 
        }

        /// <summary>
        /// Modelo de Inventario en el año.
        /// </summary>
        public TmspInventarioAnioModel Modelo { get; set; }

        /// <summary>
        /// Llena las listas del Model de los catálogos.
        /// </summary>
        protected override void ConfigurarListas()
        {
            // Requires Modelo to be assigned first, which is why CrearObjetosConsulta and the
            // actions create the model before calling this.
            Modelo.LlenarListas(ListasSeleccion, EsConsultaArticulo);
        }

        /// <summary>
        /// Carga los parámetros del objeto de Consulta en el Model.
        /// </summary>
        protected override void CargarParametrosEnModeloVista()
        {
            var vConsulta = Consulta;
            var vTipoFiltro = string.Empty;
            
            // A year of 0 means the query has no year yet, so the form defaults to the server's
            // current year rather than the client's clock.
            if (vConsulta.Anio != 0)
                Modelo.AnioConsulta = vConsulta.Anio.ToString(CultureInfo.CurrentCulture);
            else
                Modelo.AnioConsulta = TmspInfoServerBd.GetFechaHoraServer().Year.ToString(CultureInfo.CurrentCulture);

            // The checkbox is shown as checked only when there is at least one analysis option and
            // the query was saved with filtering enabled.
            Modelo.AnalizarPorChecked = (Modelo.AnalizarPor.Count > 0) && vConsulta.FiltrarConsulta;
            // These display strings must match exactly the case labels in
            // CargarParametrosEnObjetoConsulta, because that method turns the same text back into
            // the enum value. Any filter type not listed leaves vTipoFiltro empty.
            switch (vConsulta.TipoFiltro)
            {
                case TmspConsInvValorAnio.TmspFiltroConsulta.fltGrupo:
                    vTipoFiltro = "Línea de artículos";
                    break;
                case TmspConsInvValorAnio.TmspFiltroConsulta.fltLinea:
                    vTipoFiltro = "Grupo de líneas";
                    break;
                case TmspConsInvValorAnio.TmspFiltroConsulta.fltAlmacen:
                    vTipoFiltro = "Almacén";
                    break;
            }

            // If the saved filter type is not among the model's options (or was empty), the first
            // option is selected instead. With an empty option list, AnalizarPorSeleccionado is
            // left untouched.
            if (Modelo.FindAnalizarPor(vTipoFiltro))
                Modelo.AnalizarPorSeleccionado = vTipoFiltro;
            else if (Modelo.AnalizarPor.Count > 0)    
                Modelo.AnalizarPorSeleccionado = Modelo.AnalizarPor[0];
            Modelo.IdFiltroSeleccionado = vConsulta.IdFiltro;
            // The lists are filled a second time now that AnalizarPorSeleccionado and
            // IdFiltroSeleccionado have been set on the model.
            Modelo.LlenarListas(ListasSeleccion, EsConsultaArticulo);

            Modelo.CompararAnioAnterior = vConsulta.CompararAnioAnterior;
            // The valuation labels are the reverse mapping of the switch in
            // CargarParametrosEnObjetoConsulta. An unlisted valuation leaves the model's selection
            // as it was.
            switch (vConsulta.TipoValuacion)
            {
                case TmspConsInvValorAnio.TmspValuacionConsulta.valPEPS:
                    Modelo.TipoValuacionSeleccionado = "PEPS";
                    break;
                case TmspConsInvValorAnio.TmspValuacionConsulta.valCostoPromedio:
                    Modelo.TipoValuacionSeleccionado = "Costo promedio";
                    break;
                case TmspConsInvValorAnio.TmspValuacionConsulta.valUEPS:
                    Modelo.TipoValuacionSeleccionado = "UEPS";
                    break;
                case TmspConsInvValorAnio.TmspValuacionConsulta.valUltimoCosto:
                    Modelo.TipoValuacionSeleccionado = "Último costo";
                    break;
            }

            string vTipoDatos;
            // The data-type selection is filled through the shared inventory helper, which writes
            // its display text into the out parameter.
            GetObjetoComportamientoInventarios().CargarTipoDatosEnSelector(vConsulta, out vTipoDatos);
            Modelo.InventarioEnSeleccionado = vTipoDatos;

            if (EsConsultaArticulo)
                Modelo.ArticuloId = ArticuloId;
        }

        /// <summary>
        /// Carga los parámetros del model en el objeto de consulta.
        /// </summary>
        protected override void CargarParametrosEnObjetoConsulta()
        {
            var vConsulta = Consulta;
            // Int32.Parse throws FormatException for a year that is empty or not numeric, so
            // ValidarParametros is expected to run before this in ActionProcesarParametros.
            vConsulta.Anio = Int32.Parse(Modelo.AnioConsulta);
            vConsulta.CompararAnioAnterior = Modelo.CompararAnioAnterior;

            vConsulta.FiltrarConsulta = Modelo.AnalizarPorChecked;
            if (EsConsultaPredefinida)
                vConsulta.Id = TmspPersConsulta.cIdConsultaPredefinida;
            else
                vConsulta.Id = new Guid(ConsultaFavoritaId);
            // Filter type, id and name are written only when filtering is checked. When it is
            // unchecked, FiltrarConsulta is false and the earlier filter values stay on the
            // session query.
            if (Modelo.AnalizarPorChecked)
            {
                // Text that matches no case leaves TipoFiltro unchanged, while IdFiltro and
                // NombreFiltro are still overwritten.
                switch (Modelo.AnalizarPorSeleccionado)
                {
                    case "Línea de artículos":
                        vConsulta.TipoFiltro = TmspConsInvValorAnio.TmspFiltroConsulta.fltGrupo;
                        break;
                    case "Grupo de líneas":
                        vConsulta.TipoFiltro = TmspConsInvValorAnio.TmspFiltroConsulta.fltLinea;
                        break;
                    case "Almacén":
                        vConsulta.TipoFiltro = TmspConsInvValorAnio.TmspFiltroConsulta.fltAlmacen;
                        break;
                }
                vConsulta.IdFiltro = Modelo.IdFiltroSeleccionado;
                vConsulta.NombreFiltro = Modelo.AnalizarPorSeleccionado;
            }

            switch (Modelo.TipoValuacionSeleccionado)
            {
                case "PEPS":
                    vConsulta.TipoValuacion = TmspConsInvValorAnio.TmspValuacionConsulta.valPEPS;
                    break;
                case "Costo promedio":
                    vConsulta.TipoValuacion = TmspConsInvValorAnio.TmspValuacionConsulta.valCostoPromedio;
                    break;
                case "UEPS":
                    vConsulta.TipoValuacion = TmspConsInvValorAnio.TmspValuacionConsulta.valUEPS;
                    break;
                case "Último costo":
                    vConsulta.TipoValuacion = TmspConsInvValorAnio.TmspValuacionConsulta.valUltimoCosto;
                    break;
            }

            GetObjetoComportamientoInventarios().CargarTipoDatosEnConsulta(vConsulta, Modelo.InventarioEnSeleccionado);
        }

        /// <summary>
        /// Procedimiento para configurar la gráfica.
        /// </summary>
        /// <param name="AGrafica">Referencia a la gráfica.</param>
        protected void ConfigurarGrafica(Chart AGrafica)
        {
            var vConsulta = Consulta;
            // Nothing is drawn when there is no breakdown data, so the chart stays empty.
            if (vConsulta.TblDesglose != null && vConsulta.TblDesglose.Rows.Count > 0)
            {
                // The series and chart area are created only when missing, so a Chart that already
                // has them is reused as it is.
                if (AGrafica.Series.Count == 0)
                {
                    AGrafica.Series.Add("Series1");
                    AGrafica.Series.Add("Series2");
                }

                if (AGrafica.ChartAreas.Count == 0)
                    AGrafica.ChartAreas.Add("ChartArea1");

                // The indexer requires an area named exactly "ChartArea1"; an area with another
                // name added earlier would make this lookup fail.
                AGrafica.ChartAreas["ChartArea1"].AxisY.LabelStyle.Format = "#,##0";
                // The third element is the comparison year or 0 when no comparison is wanted. For
                // example, with Anio = Y and CompararAnioAnterior true, the array is {table, Y, Y
                // - 1}; with it false, it is {table, Y, 0}.
                var vTablas = new object[]
                                  {
                                      vConsulta.TblDesglose, vConsulta.Anio,
                                      vConsulta.CompararAnioAnterior ? vConsulta.Anio - 1 : 0
                                  };
                new TmspGraficaConsInvValorAnio().ConfigurarGrafica(AGrafica, vTablas);
                // The same array is kept in the session under "TablasGrafica" after the chart is
                // configured.
                Session["TablasGrafica"] = vTablas;
            }
        }

        /// <summary>
        /// Obtiene el título de la consulta en caso de que sea predefinida.
        /// </summary>
        /// <returns>Título de la consulta.</returns>
        protected override string GetNombrePredefinida()
        {
            return "Inventario en el año";
        }

        /// <summary>
        /// Obtiene el nombre de la consulta.
        /// </summary>
        /// <returns>Título de la consulta.</returns>
        protected override string ObtenerNombreConsulta()
        {
            string vResultado;
            // A favorite query takes its title from the session query, so Consulta must already be
            // set when this runs for a non-predefined query.
            if (EsConsultaPredefinida)
                vResultado = GetNombrePredefinida();
            else
                vResultado = Consulta.NombreConsultaFavorita;
            return vResultado;
        }

        /// <summary>
        /// Obtiene la referencia al objeto que contiene métodos utilitarios para las consultas dependientes 
        /// en el componente DorreRel.
        /// </summary>
        /// <returns>Valor de regreso.</returns>
        protected TmspComportamientoConsInventarios GetObjetoComportamientoInventarios()
        {
            // A new helper is built on every call and is given this controller, so it can read the
            // controller's state; no instance is cached.
            return new TmspComportamientoConsInventarios(this);
        }

        /// <summary>
        /// Obtiene el persistor de la consulta.
        /// </summary>
        /// <returns>Persistor correspondiente.</returns>
        protected override ImspPersConsulta GetPersistorConsulta()
        {
            ImspStrtgyConsInvValorAnio vStrategy;
            // The strategy picks between all-inventory and single-article retrieval. Any other
            // query type falls back to the all-inventory strategy.
            switch (TipoConsulta)
            {
                case TmspTipoConsulta.tpTodos:
                    vStrategy = new TmspStrtgyConsInvValorAnioTodos();
                    break;
                case TmspTipoConsulta.tpArticulos:
                    vStrategy = new TmspStrtgyConsInvValorAnioArticulo();
                    break;
                default:
                    vStrategy = new TmspStrtgyConsInvValorAnioTodos();
                    break;
            }
            return new TmspPersConsInvValorAnio(vStrategy);
        }

        /// <summary>
        /// Obtiene la consulta.
        /// </summary>
        /// <returns>Objeto que representa la consulta.</returns>
        protected override ImspConsulta GetConsulta()
        {
            // Builds a fresh, unsaved query. Only article queries receive ArticuloId; every other
            // type becomes a total-inventory query.
            var vConsulta = new TmspConsInvValorAnio();
            switch (TipoConsulta)
            {
                case TmspTipoConsulta.tpTodos:
                    vConsulta.TipoConsulta = TmspTiposComunesInventarios.TmspTipoConsultaInventarios.tpTotalInventario;
                    break;
                case TmspTipoConsulta.tpArticulos:
                    vConsulta.TipoConsulta = TmspTiposComunesInventarios.TmspTipoConsultaInventarios.tpArticulo;
                    vConsulta.ArticuloId = ArticuloId;
                    break;
                default:
                    vConsulta.TipoConsulta = TmspTiposComunesInventarios.TmspTipoConsultaInventarios.tpTotalInventario;
                    break;
            }
            return vConsulta;
        }

        /// <summary>
        /// Este método llama a la configuración de la consulta recuperada
        /// </summary>
        /// <param name="AConsulta">La consulta recuperada.</param>
        /// <remarks>Este método se sobreescribe para obtener la interface específica</remarks>
        protected override void ConfigurarConsultaRecuperada(ImspConsulta AConsulta)
        {
            // The cast throws InvalidCastException when the retrieved query does not implement
            // ImspConsultaInvArt.
            GetObjetoComportamientoInventarios().ConfigurarConsultaRecuperada((ImspConsultaInvArt)AConsulta);
        }

        /// <summary>
        /// Se validan los permisos para la consulta
        /// </summary>
        protected override void ValidarPermisos()
        {
            GetObjetoComportamientoInventarios().ValidarPermisosConsultaInventarios();
        }

        /// <summary>
        /// Método interno que carga los objetos necesarios para la consulta
        /// </summary>
        /// <param name="ACrearConsulta">Bandera para crear o no la consulta</param>
        protected override void CrearObjetosConsulta(bool ACrearConsulta)
        {
            // A new model is created before ConfigurarListas, which needs it. The session query is
            // replaced only when ACrearConsulta is true, so a false flag keeps the existing one.
            Modelo = new TmspInventarioAnioModel();
            ConfigurarListas();
            if (ACrearConsulta) Consulta = new TmspConsInvValorAnio();
            Modelo.CancelarVisible = CancelarVisible;
            // Runs last because, for favorites, ObtenerNombreConsulta reads the session query that
            // may have just been created.
            Modelo.TituloPagina = ObtenerNombreConsulta();
        }

        /// <summary>
        /// Obtiene el ViewModel de la consulta.
        /// </summary>
        /// <returns>ViewModel correspondiente.</returns>
        protected override TmspViewModelCEO GetModelo()
        {
            return Modelo;
        }

        /// <summary>
        /// Cargar consulta favorita en la sesión.
        /// </summary>
        protected override void CargarConsultaFavorita()
        {
            // Any failure, such as an invalid GUID, a failed retrieval or a cast error, silently
            // falls back to a new default query, so the user gets an empty query instead of an
            // error.
            try
            {
                Consulta = (TmspConsInvValorAnio)RecuperarOpciones(new Guid(ConsultaFavoritaId));
            }
            catch
            {
                Consulta = GetConsulta() as TmspConsInvValorAnio;
            }
        }

        /// <summary>
        /// Acción que aparece cuando se agrega una consulta favorita.
        /// </summary>
        /// <returns>Acción correspondiente.</returns>
        public ActionResult ActionAgregarFavorita()
        {
            // The favorite dialog gets a new model with no query data, and focus is set on the
            // name text box.
            Modelo = new TmspInventarioAnioModel {TituloPagina = cTituloAddFav, FocoId = "txtbxNombreFav"};
            return PartialView("AgregarFavorita", Modelo);
        }

        /// <summary>
        /// Acción que aparece cuando se obtienen los parámetros de la consulta.
        /// </summary>
        /// <returns>Acción correspondiente.</returns>
        public ActionResult ActionParametros()
        {
            // Any exception during the initial setup sends the user to the home page with no error
            // message.
            try
            {
                AccionesInicialesConsulta();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }
            Modelo.TituloPagina = ObtenerNombreConsulta();
            Modelo.FocoId = "spnbxAnio";
            // In the code shown, this flag is set only by CargarConsultaPredefinida, when a saved
            // predefined query for an article was found; the user then goes straight to the
            // results.
            if (FRedirigirAConsulta)
            {
                return RedirectToAction("ActionConsultaDirecta");
            }
            return View("Index", Modelo);
        }

        /// <summary>
        /// Acción para procesar la consulta favorita.
        /// </summary>
        /// <param name="AModel">Modelo de entrada.</param>
        /// <returns>Acción correspondiente.</returns>
        public ActionResult ActionProcesarFavorita(TmspInventarioAnioModel AModel)
        {
            AModel.TituloPagina = cTituloAddFav;
            try
            {
                // The name is set on the session query before AltaFavorita, so the favorite is
                // saved under that name.
                Consulta.NombreConsultaFavorita = AModel.NombreFavorita;
                AltaFavorita(Consulta);
            }
            catch (TmspException vEx)
            {
                // Application exceptions show their MessageBrilalin text, while any other
                // exception shows its raw Message; in both cases the dialog is rendered again.
                AModel.Error.Add(vEx.MessageBrilalin);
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

        /// <summary>
        /// Carga la consulta predefinida.
        /// </summary>
        protected override void CargarConsultaPredefinida()
        {
            // The flag is reset first so that a redirect from an earlier request cannot carry
            // over. It becomes true only after an article query was retrieved without error.
            FRedirigirAConsulta = false;
            try
            {
                Consulta = (TmspConsInvValorAnio) RecuperarOpciones(TmspPersConsulta.cIdConsultaPredefinida);
                if (EsConsultaArticulo)
                    FRedirigirAConsulta = true;
            }
            catch
            {
                // When retrieval fails, a default query for the current query type is used.
                Consulta = (TmspConsInvValorAnio) GetConsulta();
            }
        }

        /// <summary>
        /// Acción para procesar los parámetros de la consulta.
        /// </summary>
        /// <param name="AModelo">Modelo que se recibe como parámetro.</param>
        /// <returns>Valor de regreso.</returns>
        public ActionResult ActionProcesarParametros(TmspInventarioAnioModel AModelo)
        {
            Modelo = AModelo;
            // ArticuloId is set before validation, so that ValidarParametros sees it.
            if (EsConsultaArticulo)
                Modelo.ArticuloId = ArticuloId;
            try
            {
                Modelo.ValidarParametros();
            }
            catch (TmspException ex)
            {
                // The lists are rebuilt because the posted model does not bring back its selection
                // lists. ModelState.Clear makes the helpers render the model's values instead of
                // the posted ones.
                ConfigurarListas();
                Modelo.Error.Add(ex.MessageBrilalin);
                ModelState.Clear();
                return PartialView("Parametros", Modelo);
            }
            // True passed as the last argument of GenerarConsulta copies the form into the session
            // query before fetching.
            ConvertirFavoritaAPredefinida();
            GenerarConsulta(true, cNumRegistrosPorPagina, true);
            if (HayDatos)
            {
                ModelState.Clear();
                return PartialView("Consulta", Modelo);
            }
            // When there are no rows, the parameters form is shown again with an error, and the
            // cancel button is hidden.
            Modelo.Error.Add(cErrorNoHayDatos);
            ConfigurarListas();
            Modelo.CancelarVisible = false;
            ModelState.Clear();
            return (PartialView("Parametros", Modelo));
        }

        /// <summary>
        /// Acción para refrescar los filtros.
        /// </summary>
        /// <param name="AModel">Modelo a regresar.</param>
        /// <returns>Valor de regreso.</returns>
        public ActionResult ActionRefrescarFiltros(TmspInventarioAnioModel AModel)
        {
            // Re-renders the parameters with lists built from the posted selections, for example
            // after the analysis type has changed.
            Modelo = AModel;
            ConfigurarListas();
            return PartialView("Parametros", Modelo);
        }

        /// <summary>
        /// Genera la gráfica.
        /// </summary>
        /// <returns></returns>
        public ActionResult Grafica()
        {
            // A new chart is built on each request from the session query. When there is no
            // breakdown data, an empty chart is streamed.
            var vGrafica = new Chart();
            ConfigurarGrafica(vGrafica);
            return GraficaToMemStream(vGrafica);
        }

        /// <summary>
        /// Acción para generar la consulta.
        /// </summary>
        /// <returns>Acción correspondiente.</returns>
        public ActionResult ActionConsulta()
        {
            // The data is not fetched again: the table is rebuilt from what the session query
            // already holds.
            Modelo = new TmspInventarioAnioModel();
            ConfigurarListas();
            CargarParametrosEnModeloVista();
            GenerarConsulta(false, cNumRegistrosPorPagina, false);
            return PartialView("Consulta", Modelo);
        }

        /// <summary>
        /// Acción para realizar la consulta directamente.
        /// </summary>
        /// <returns>Acción correspondiente.</returns>
        public ActionResult ActionConsultaDirecta()
        {
            // The parameters flow from the session query into the model, not the other way round,
            // and the data is then fetched with them.
            Modelo = new TmspInventarioAnioModel();
            ModelState.Clear();

            if (EsConsultaArticulo)
                Modelo.ArticuloId = ArticuloId;

            ConfigurarListas();
            CargarParametrosEnModeloVista();
            GenerarConsulta(true, cNumRegistrosPorPagina, false);
            // With no rows, the full parameters page is returned with the error instead of the
            // results page.
            if (!HayDatos)
            {
                Modelo.Error.Add(cErrorNoHayDatos);
                return View("Index", Modelo);
            }
            return View("IndexConsulta", Modelo);
        }

        /// <summary>
        /// Acción para eliminar la consulta favorita.
        /// </summary>
        /// <returns>Acción correspondiente.</returns>
        public ActionResult ActionEliminarFavorita()
        {
            EliminarFavorita();
            return JSRedirect("MenuBrowse", "MenuConsultas");
        }

        /// <summary>
        /// Acción para realizar la consulta.
        /// </summary>
        /// <param name="AObtenerDatosConsulta">Bador para obtener los datos o no.</param>
        /// <param name="ANumRegistrosPorPagina">Número de registros por página.</param>
        /// <param name="ACargarParamsEnConsulta">bandera para cargar parámetros</param>
        protected void GenerarConsulta(bool AObtenerDatosConsulta, int ANumRegistrosPorPagina, bool ACargarParamsEnConsulta)
        {
            var vConsulta = Consulta;
            Modelo.TituloPagina = ObtenerNombreConsulta();
            // Removing the key from ModelState makes the view show the title just set, rather than
            // a posted value.
            ModelState.Remove("TituloPagina");
            // The parameters are copied before fetching, so the persistor reads the updated
            // values. vConsulta and Consulta are the same session object, so the copy also changes
            // vConsulta.
            if (ACargarParamsEnConsulta)
                CargarParametrosEnObjetoConsulta();
            if (AObtenerDatosConsulta)
            {
                var vPersistor = GetPersistorConsulta();
                vPersistor.ObtenerDatos(vConsulta);
            }

            // Filled after the fetch so the lists reflect the new tables. When
            // AObtenerDatosConsulta is false, the tables from an earlier fetch are used.
            LlenarListasModelo();
            LlenarEncabezado();


            // A predefined query is saved each time it is generated, so its latest parameters are
            // kept for the next visit.
            if (EsConsultaPredefinida)
                GuardarConsulta(false, "", vConsulta);
            Modelo.EsConsultaDefault = EsConsultaPredefinida;
        }

        /// <summary>
        /// Llena la información del encabezado del modelo
        /// </summary>
        protected void LlenarEncabezado()
        {
            var vConsulta = this.Consulta;
            // The end date uses a fixed day/month/year pattern whatever the current culture is.
            Modelo.FechaFinal = vConsulta.FechaFinal.ToString("dd/MM/yyyy");
            
            var vNombreElemento = Modelo.NombreElemento;
            GetObjetoComportamientoInventarios().MostrarNombreElemento(ref vNombreElemento);
            Modelo.NombreFiltro = ObtenerNombreFiltro(Modelo.AnalizarPorSeleccionado, Modelo.IdFiltroSeleccionado);
        }

        /// <summary>
        /// Procedimiento para llenar todas las listas de la consulta.
        /// </summary>
        private void LlenarListasModelo()
        {
            LlenarListaTotales();

            LlenarListaDetalles();
        }

        /// <summary>
        /// Procedimiento para llenar la lista de detalles
        /// </summary>
        private void LlenarListaDetalles()
        {
            Modelo.ListaDet.Clear();
            // Each breakdown row becomes one list item, with its columns copied as strings. The
            // table and the PERC, VALOR_ACTUAL, VALOR_ANTERIOR and MES columns must exist; a
            // DBNull value becomes an empty string.
            foreach (DataRow dr in Consulta.TblDesglose.Rows)
            {
                var vItem = new TmspInvItemListaDet2
                                {
                                    Perc = dr["PERC"].ToString(), CantidadActual = dr["VALOR_ACTUAL"].ToString(), 
                                    CantidadAnterior = dr["VALOR_ANTERIOR"].ToString(), Mes = dr["MES"].ToString()
                                };
                Modelo.ListaDet.Add(vItem);
            }
        }

        /// <summary>
        /// Procedimiento para llenar la lista de totales
        /// </summary>
        private void LlenarListaTotales()
        {
            var vConsulta = Consulta;
            // Only the first totals row is read. When the totals table is missing or empty, the
            // model's totals keep their current values.
            if (vConsulta.TblTotales != null && vConsulta.TblTotales.Rows.Count > 0)
            {
                var vDr = vConsulta.TblTotales.Rows[0];
                Modelo.TotalInventarioActual = vDr["VALOR_TOTAL_ACTUAL"].ToString();
                Modelo.TotalInventarioAnterior = vDr["VALOR_TOTAL_ANTERIOR"].ToString();
                Modelo.Perc = vDr["PERC"].ToString();
            }
        }
        
        /// <summary>
        /// Acción para regresar a los parámetros
        /// </summary>
        /// <returns>Action</returns>
        public ActionResult ActionRegresarAParametros()
        {
            try
            {
                // As in ActionParametros, any failure sends the user to the home page.
                AccionesRegresarAParametros();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }
            return View("Index", Modelo);
        }

        /// <summary>
        /// Acción para mostrar la consulta favorita
        /// </summary>
        /// <returns>La vista de la consulta favorita</returns>
        public ActionResult ActionMostrarConsultaFavorita()
        {
            try
            {
                // Any failure sends the user to the home page. Otherwise the favorite is fetched
                // with its saved parameters, and the form is not reloaded.
                AccionesInicialesConsulta();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }
            Modelo.TituloPagina = ObtenerNombreConsulta();
            GenerarConsulta(true, cNumRegistrosPorPagina, false);
            return View("IndexConsulta", Modelo);
        }

        /// <summary>
        /// Acción para enviar correo electrónico
        /// </summary>
        /// <returns>La acción correspondiente</returns>
        public ActionResult ActionEnviarCorreo()
        {
            Modelo = new TmspInventarioAnioModel();
            ConfigurarListas();
            CargarParametrosEnModeloVista();
            // int.MaxValue as the page size puts every row on a single page, so the email holds
            // the whole table.
            GenerarConsulta(false, int.MaxValue, false);
            // Items that cannot be printed are hidden only while the view is rendered to HTML. The
            // flag is then cleared so the model's later views show them again.
            Modelo.OcultarItemsNoImprimibles = true;
            string vHtml = RenderRazorViewToString("Consulta.mobile", Modelo);
            Modelo.OcultarItemsNoImprimibles = false;
            var vListaGraficas = new List<Chart>();
            Chart vGrafica = new Chart();
            ConfigurarGrafica(vGrafica);
            vListaGraficas.Add(vGrafica);
            // The chart is drawn on a separate Chart instance and embedded in the HTML as Base64,
            // so the attachment needs no chart request.
            InsertarGraficasBase64(ref vHtml, vListaGraficas);
            var vArchivoAnexo = GetNombreArchivoAnexo(Consulta.NombreConsultaFavorita);
            EscribirHTMLPagina(vHtml, vArchivoAnexo, ObtenerNombreConsulta());
            PrepararEnviarCorreo("InvValorAnio", Consulta.NombreConsultaFavorita);
            var vCtrl = new TmspCompControllerEnviarCorreo(Modelo) { PersDatosPageCorreo = PersDatosCorreo };
            try
            {
                // A TmspException shows the email form with the error. A Referencia of
                // "ExistenPreferencias" sets ErrorRecuperarPrefsCorreo, and the helper is not
                // stored.
                vCtrl.AccionesIniciales();
            }
            catch (TmspException ex)
            {
                Modelo.Error.Add(ex.MessageBrilalin);
                Modelo.ErrorRecuperarPrefsCorreo = (ex.Referencia == "ExistenPreferencias");
                Modelo.TituloPagina = cTituloEnviarCorreo;
                ModelState.Remove("TituloPagina");
                return PartialView("EnviarCorreo", Modelo);
            }
            // The email helper is stored only after it has been set up without error.
            // ActionProcesarEnviarCorreo relies on it being set by this action.
            ObjEnviarCorreo = vCtrl;
            Modelo.TituloPagina = cTituloEnviarCorreo;
            ModelState.Remove("TituloPagina");
            return PartialView("EnviarCorreo", Modelo);
        }

        /// <summary>
        /// Acción para procesar el envío de correo electrónico
        /// </summary>
        /// <param name="AModelo">Modelo que contiene los datos para el envío</param>
        /// <returns>La vista del siguiente proceso</returns>
        public ActionResult ActionProcesarEnviarCorreo(TmspInventarioAnioModel AModelo)
        {
            Modelo = AModelo;
            try
            {
                // The posted model is attached to the helper stored by ActionEnviarCorreo before
                // sending. Application errors also move focus to the field that failed, while
                // other errors only show their message.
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
                return PartialView("EnviarCorreo", Modelo);
            }
            return (RedirectToAction("ActionConsulta"));
        }
    }
}
