/*
 * Runs a "purchases over a period" query page: the query object lives in session under "Consulta",
 * and each action builds a fresh view model (Modelo) and copies settings between the two.
 * Parameters move model-to-query in CargarParametrosEnObjetoConsulta and query-to-model in
 * CargarParametrosEnModeloVista, and the same label strings must match in both directions.
 * GetPersistorConsulta picks a strategy from TipoConsulta and fills the query's TblTotales and
 * TblDesglose tables, which GenerarConsulta then turns into totals, paged detail rows and a
 * header. Actions such as ActionConsulta, ActionRefrescarLista, Grafica and ActionEnviarCorreo
 * fetch nothing themselves and read whatever tables an earlier fetching action left in the session
 * query.
 */
namespace EvbeRix.Controllers{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.Mvc;
    using System.Web.UI.DataVisualization.Charting;
    using BrilalinComun;
    using BrilalinComunMVC;
    using BrilalinComunMVC.Controllers;
    using BrilalinConsultas;
    using BrilalinCompras;
    using EvbeRix.ViewModels;

    public class ComprasPeriodoController : TmspConsultaControllerBase, ImspControllerConsultaCompras{

        /// <summary>
        /// Rebuilt or replaced by every action before use, so nothing in it survives between
        /// requests; GetModelo hands this same instance to the base class.
        /// </summary>
        public TmspComprasPeriodoModel Modelo{ get; set; }

        /// <summary>
        /// Session-backed: the query, its parameters and its last result tables persist across
        /// requests. The "as" cast makes the getter return null when the key is missing or holds
        /// another type.
        /// </summary>
        public virtual TmspConsComprasPeriodo Consulta{
            get{
                return (Session["Consulta"] as TmspConsComprasPeriodo);
            }
            set{
                Session["Consulta"] = value;
            }
        }

        /// <summary>
        /// Needs Modelo to exist already, so callers create the model first and then call this; the
        /// flags decide which selection lists are offered.
        /// </summary>
        protected override void ConfigurarListas(){
            Modelo.LlenarListas(ListasSeleccion, EsConsultaArticulo, EsConsultaProveedor);
        }

        /// <summary>
        /// Copies the stored query into the view model. A FechaInicial of DateTime.MinValue is
        /// treated as never set, and both date boxes then show the server's current date.
        /// </summary>
        protected override void CargarParametrosEnModeloVista(){
            TmspConsComprasPeriodo lConsulta = Consulta;
            var lFechaActual = TmspInfoServerBd.GetFechaHoraServer();
            if (lConsulta.FechaInicial == DateTime.MinValue){
                Modelo.FechaInicial = lFechaActual.ToString("dd/MM/yyyy");
                Modelo.FechaFinal = lFechaActual.ToString("dd/MM/yyyy");
            } else {
                Modelo.FechaInicial = lConsulta.FechaInicial.ToString("dd/MM/yyyy");
                Modelo.FechaFinal = lConsulta.FechaFinal.ToString("dd/MM/yyyy");
            }
            // These labels must match the strings switched on in CargarParametrosEnObjetoConsulta
            // and returned by ObtenerPeriodoStr; renaming one in only one place breaks the round
            // trip.
            switch (lConsulta.TipoFiltroPeriodo){
                case TmspConsComprasPeriodo.TmspPeriodoReporte.prDiario:
                    Modelo.PeriodoSeleccionado = "Del día";
                    break;
                case TmspConsComprasPeriodo.TmspPeriodoReporte.prSemanal:
                    Modelo.PeriodoSeleccionado = "De la semana";
                    break;
                case TmspConsComprasPeriodo.TmspPeriodoReporte.prMensual:
                    Modelo.PeriodoSeleccionado = "Del mes";
                    break;
                case TmspConsComprasPeriodo.TmspPeriodoReporte.prAnual:
                    Modelo.PeriodoSeleccionado = "Del año";
                    break;
                // Only a custom period keeps its own dates. The fixed periods are recomputed from
                // the server date by the query's strategy.
                case TmspConsComprasPeriodo.TmspPeriodoReporte.prOtroPeriodo:
                    Modelo.PeriodoSeleccionado = "Otro";
                    Modelo.FechaInicial = lConsulta.FechaInicial.ToString("dd/MM/yyyy");
                    Modelo.FechaFinal = lConsulta.FechaFinal.ToString("dd/MM/yyyy");
                    break;
            }
            // If TipoDesglose matches no case, lDesglose stays empty and the lookup below fails, so
            // the previous selection is kept.
            var lDesglose = String.Empty;
            switch (lConsulta.TipoDesglose){
                case TmspConsComprasPeriodo.TmspDesgloseReporte.drLinea:
                    lDesglose = "Línea de artículos";
                    break;
                case TmspConsComprasPeriodo.TmspDesgloseReporte.drGrupoLineas:
                    lDesglose = "Grupo de líneas";
                    break;
                case TmspConsComprasPeriodo.TmspDesgloseReporte.drTipoProveedores:
                    lDesglose = "Tipo de proveedores";
                    break;
                case TmspConsComprasPeriodo.TmspDesgloseReporte.drAlmacen:
                    lDesglose = "Almacén";
                    break;
            }
            // FindDetallarPor checks that the label is among the offered breakdown options, so a
            // label the current list lacks is never selected.
            if (Modelo.FindDetallarPor(lDesglose)){
                Modelo.DetallarPorSeleccionado = lDesglose;
            }
            Modelo.CompararAnioAnterior = lConsulta.CompararAnioAnterior;
            // The breakdown box is ticked only when the list has at least one option; with an
            // empty list it stays unticked even if the query asks for a breakdown.
            Modelo.DetallarPorChecked = Modelo.DetallarPor.Count > 0 && lConsulta.DesglosarResultados;
            // Properties cannot be passed by ref, so the current selection goes through a local,
            // the behaviour object may overwrite it from the query, and the result is copied back.
            String lComprasEn = Modelo.ComprasEnSeleccionado;
            GetObjetoComportamientoCompras().CargarTipoDatosEnSelector(lConsulta, ref lComprasEn);
            Modelo.ComprasEnSeleccionado = lComprasEn;
            // Article and provider ids come from the controller context rather than from the
            // stored query.
            if (EsConsultaArticulo){
                Modelo.ArticuloId = ArticuloId;
            }
            if (EsConsultaProveedor){
                Modelo.ProveedorId = ProveedorId;
            }
        }

        /// <summary>
        /// Reverse of CargarParametrosEnModeloVista. A period label that matches no case leaves
        /// TipoFiltroPeriodo as it was, and dates are parsed only for "Otro", so fixed periods keep
        /// whatever dates the query already held.
        /// </summary>
        protected override void CargarParametrosEnObjetoConsulta(){
            TmspConsComprasPeriodo lConsulta = Consulta;
            lConsulta.CompararAnioAnterior = Modelo.CompararAnioAnterior;
            lConsulta.DesglosarResultados = Modelo.DetallarPorChecked;
            switch (Modelo.PeriodoSeleccionado){
                case "Del día":
                    lConsulta.TipoFiltroPeriodo = TmspConsComprasPeriodo.TmspPeriodoReporte.prDiario;
                    break;
                case "De la semana":
                    lConsulta.TipoFiltroPeriodo = TmspConsComprasPeriodo.TmspPeriodoReporte.prSemanal;
                    break;
                case "Del mes":
                    lConsulta.TipoFiltroPeriodo = TmspConsComprasPeriodo.TmspPeriodoReporte.prMensual;
                    break;
                case "Del año":
                    lConsulta.TipoFiltroPeriodo = TmspConsComprasPeriodo.TmspPeriodoReporte.prAnual;
                    break;
                case "Otro":
                    lConsulta.TipoFiltroPeriodo = TmspConsComprasPeriodo.TmspPeriodoReporte.prOtroPeriodo;
                    lConsulta.FechaInicial = TmspStrings.StrToDateTimeddMMyyyy(Modelo.FechaInicial);
                    lConsulta.FechaFinal = TmspStrings.StrToDateTimeddMMyyyy(Modelo.FechaFinal);
                    break;
            }
            // A favourite is identified by parsing ConsultaFavoritaId as a Guid; the Guid
            // constructor throws when that string is null or not in a Guid format.
            if (EsConsultaPredefinida){
                lConsulta.Id = TmspPersConsulta.cIdConsultaPredefinida;
            } else{
                lConsulta.Id = new Guid(ConsultaFavoritaId);
            }
            // As with the period, an unmatched breakdown label keeps the previous TipoDesglose.
            switch (Modelo.DetallarPorSeleccionado){
                case "Línea de artículos":
                    lConsulta.TipoDesglose = TmspConsComprasPeriodo.TmspDesgloseReporte.drLinea;
                    break;
                case "Grupo de líneas":
                    lConsulta.TipoDesglose = TmspConsComprasPeriodo.TmspDesgloseReporte.drGrupoLineas;
                    break;
                case "Tipo de proveedores":
                    lConsulta.TipoDesglose = TmspConsComprasPeriodo.TmspDesgloseReporte.drTipoProveedores;
                    break;
                case "Almacén":
                    lConsulta.TipoDesglose = TmspConsComprasPeriodo.TmspDesgloseReporte.drAlmacen;
                    break;
            }
            // The purchase type is reset to "all" on every load, whatever was stored before.
            lConsulta.TipoCompra = TmspConsComprasPeriodo.TmspTipoCompra.tcTodas;
            GetObjetoComportamientoCompras().CargarTipoDatosEnConsulta(lConsulta, Modelo.ComprasEnSeleccionado);
            // Writes the object back to the session key.
            Consulta = lConsulta;
        }

        /// <summary>
        /// Maps the period enum to the same labels used by the selectors; any value outside the
        /// five cases yields an empty string.
        /// </summary>
        private String ObtenerPeriodoStr(TmspConsComprasPeriodo.TmspPeriodoReporte APeriodo){
            switch (APeriodo){
                case TmspConsComprasPeriodo.TmspPeriodoReporte.prDiario:
                    return "Del día";
                case TmspConsComprasPeriodo.TmspPeriodoReporte.prSemanal:
                    return "De la semana";
                case TmspConsComprasPeriodo.TmspPeriodoReporte.prMensual:
                    return "Del mes";
                case TmspConsComprasPeriodo.TmspPeriodoReporte.prAnual:
                    return "Del año";
                case TmspConsComprasPeriodo.TmspPeriodoReporte.prOtroPeriodo:
                    return "Otro";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Draws the chart only when a fetch has produced totals and a comparison with the previous
        /// year was requested; otherwise the chart is left empty.
        /// </summary>
        protected void ConfigurarGrafica(Chart AGrafica){
            TmspConsComprasPeriodo lConsulta = Consulta;
            if (lConsulta.TblTotales != null && lConsulta.CompararAnioAnterior){
                // Two series and the area are created only on a blank chart. The area must be
                // named "ChartArea1" because the next line looks it up by that name.
                if (AGrafica.Series.Count == 0){
                    AGrafica.Series.Add("Series1");
                    AGrafica.Series.Add("Series2");
                }
                if (AGrafica.ChartAreas.Count == 0){
                    AGrafica.ChartAreas.Add("ChartArea1");
                }
                // "#,##0" drops decimals and groups thousands, so 1234567.8 shows as 1,234,568
                // (the separators follow the current culture).
                AGrafica.ChartAreas["ChartArea1"].AxisY.LabelStyle.Format = "#,##0";
                // A custom period is captioned "Del período" rather than its selector label
                // "Otro".
                new TmspGraficaConsComprasPeriodo().ConfigurarGrafica(AGrafica, lConsulta.TblTotales,
                                                                      lConsulta.TipoFiltroPeriodo ==
                                                                      TmspConsComprasPeriodo.TmspPeriodoReporte.
                                                                          prOtroPeriodo
                                                                          ? "Del período"
                                                                          : ObtenerPeriodoStr(lConsulta.TipoFiltroPeriodo));
            }
        }

        protected override String GetNombrePredefinida(){
            return "Compras de un período";
        }

        /// <summary>
        /// Predefined queries use the fixed name; favourites use the name stored on the session
        /// query.
        /// </summary>
        protected override String ObtenerNombreConsulta(){
            String lNombreConsulta;
            if (EsConsultaPredefinida){
                lNombreConsulta = GetNombrePredefinida();
            } else{
                lNombreConsulta = Consulta.NombreConsultaFavorita;
            }
            return lNombreConsulta;
        }

        /// <summary>
        /// Works out the header's date range from the period type. Fixed periods end on the server
        /// date; only a custom period uses the query's own dates.
        /// </summary>
        protected void CargarEncabezadoFechaConsulta(){
            TmspConsComprasPeriodo lConsulta = Consulta;
            var lFechaServer = TmspInfoServerBd.GetFechaHoraServer();
            var lFechaInicial = lFechaServer;
            var lFechaFinal = lFechaServer;
            switch (lConsulta.TipoFiltroPeriodo){
                case TmspConsComprasPeriodo.TmspPeriodoReporte.prDiario:
                    lFechaInicial = lFechaServer;
                    lFechaFinal = lFechaServer;
                    break;
                case TmspConsComprasPeriodo.TmspPeriodoReporte.prSemanal:
                    // Weeks start on Monday. On a Wednesday, DayOfWeek is 3, so 3 - 1 = 2 and the
                    // start is 2 days back (Monday). Sunday is 0 in .NET, so it is special-cased
                    // to 6 days back.
                    int lDiaDeSemana;
                    if (lFechaServer.DayOfWeek == DayOfWeek.Sunday){
                        lDiaDeSemana = 6;
                    } else{
                        lDiaDeSemana = (int)(lFechaServer.DayOfWeek - 1);
                    }
                    lFechaInicial = lFechaServer.AddDays(-lDiaDeSemana);
                    lFechaFinal = lFechaServer;
                    break;
                case TmspConsComprasPeriodo.TmspPeriodoReporte.prMensual:
                    lFechaInicial = new DateTime(lFechaServer.Year, lFechaServer.Month, 1);
                    lFechaFinal = lFechaServer;
                    break;
                case TmspConsComprasPeriodo.TmspPeriodoReporte.prAnual:
                    lFechaInicial = new DateTime(lFechaServer.Year, 1, 1);
                    lFechaFinal = lFechaServer;
                    break;
                case TmspConsComprasPeriodo.TmspPeriodoReporte.prOtroPeriodo:
                    lFechaInicial = lConsulta.FechaInicial;
                    lFechaFinal = lConsulta.FechaFinal;
                    break;
            }
            Modelo.PeriodoEnc = MostrarPeriodo(lFechaInicial, lFechaFinal);
        }

        /// <summary>
        /// Shows the dates stored on the query, formatted as dd/MM/yyyy, and builds the period
        /// header from those same strings parsed back with DateTime.Parse.
        /// </summary>
        protected void LlenarEncabezado(){
            Modelo.FechaInicial = Consulta.FechaInicial.ToString("dd/MM/yyyy");
            Modelo.FechaFinal = Consulta.FechaFinal.ToString("dd/MM/yyyy");
            Modelo.PeriodoEnc =
                MostrarPeriodo(DateTime.Parse(Modelo.FechaInicial), DateTime.Parse(Modelo.FechaFinal));
            String lNombreElemento = Modelo.NombreElemento;
            GetObjetoComportamientoCompras().MostrarNombreElemento(ref lNombreElemento);
        }

        /// <summary>
        /// A new behaviour object is built on each call and bound to this controller, so it holds
        /// no state between calls.
        /// </summary>
        protected TmspComportamientoConsCompras GetObjetoComportamientoCompras(){
            return new TmspComportamientoConsCompras(this);
        }

        /// <summary>
        /// tpTodos, any unlisted type and tpNoAsignado all use the "all purchases" strategy; only
        /// provider and article queries get their own strategy.
        /// </summary>
        protected override ImspPersConsulta GetPersistorConsulta(){
            ImspStrtgyConsComprasPeriodo lEstrategia;
            if (TipoConsulta != TmspTipoConsulta.tpNoAsignado){
                switch (TipoConsulta){
                    case TmspTipoConsulta.tpTodos:
                        lEstrategia = new TmspStrtgyConsComprasPeriodoTodas();
                        break;
                    case TmspTipoConsulta.tpProveedores:
                        lEstrategia = new TmspStrtgyConsComprasPeriodoProveedor();
                        break;
                    case TmspTipoConsulta.tpArticulos:
                        lEstrategia = new TmspStrtgyConsComprasPeriodoArticulo();
                        break;
                    default:
                        lEstrategia = new TmspStrtgyConsComprasPeriodoTodas();
                        break;
                }
            } else{
                lEstrategia = new TmspStrtgyConsComprasPeriodoTodas();
            }
            return new TmspPersConsComprasPeriodo(lEstrategia);
        }

        /// <summary>
        /// Builds a blank query for the current context, copying the provider or article id when
        /// the page is scoped to one. It is also the fallback whenever restoring saved options
        /// fails.
        /// </summary>
        protected override ImspConsulta GetConsulta(){
            var lConsulta = new TmspConsComprasPeriodo();
            if (TipoConsulta != TmspTipoConsulta.tpNoAsignado){
                switch (TipoConsulta){
                    case TmspTipoConsulta.tpTodos:
                        lConsulta.TipoConsulta = TmspTiposComunesCompras.TmspTipoConsultaCompras.tcpTodos;
                        break;
                    case TmspTipoConsulta.tpProveedores:
                        lConsulta.TipoConsulta = TmspTiposComunesCompras.TmspTipoConsultaCompras.tcpProveedor;
                        lConsulta.ProveedorId = ProveedorId;
                        break;
                    case TmspTipoConsulta.tpArticulos:
                        lConsulta.TipoConsulta = TmspTiposComunesCompras.TmspTipoConsultaCompras.tcpArticulo;
                        lConsulta.ArticuloId = ArticuloId;
                        break;
                    default:
                        lConsulta.TipoConsulta = TmspTiposComunesCompras.TmspTipoConsultaCompras.tcpTodos;
                        break;
                }
            } else{
                lConsulta.TipoConsulta = TmspTiposComunesCompras.TmspTipoConsultaCompras.tcpTodos;
            }
            return lConsulta;
        }

        /// <summary>
        /// The cast throws InvalidCastException if the restored query does not implement
        /// ImspConsultaComprasArtProv.
        /// </summary>
        protected override void ConfigurarConsultaRecuperada(ImspConsulta AConsulta){
            GetObjetoComportamientoCompras().ConfigurarConsultaRecuperada((ImspConsultaComprasArtProv)AConsulta);
        }

        protected override void ValidarPermisos(){
            GetObjetoComportamientoCompras().ValidarPermisosConsultaCompras();
        }

        /// <summary>
        /// The title is read last because ObtenerNombreConsulta may read the session query, which
        /// may have just been replaced.
        /// </summary>
        protected override void CrearObjetosConsulta(bool ACrearConsulta){
            Modelo = new TmspComprasPeriodoModel();
            ConfigurarListas();
            if (ACrearConsulta){
                Consulta = new TmspConsComprasPeriodo();
            }
            Modelo.CancelarVisible = CancelarVisible;
            Modelo.TituloPagina = ObtenerNombreConsulta();
        }

        protected override TmspViewModelCEO GetModelo(){
            return Modelo;
        }


        /// <summary>
        /// Any failure, including a ConsultaFavoritaId that is not a Guid, silently falls back to a
        /// fresh default query.
        /// </summary>
        protected override void CargarConsultaFavorita(){
            try{
                Consulta = ((TmspConsComprasPeriodo)RecuperarOpciones(new Guid(ConsultaFavoritaId)));
            } catch{
                Consulta = (TmspConsComprasPeriodo)GetConsulta();
            }
        }

        /// <summary>
        /// Starts a blank model for the "add favourite" dialog with only the title and the focused
        /// field set.
        /// </summary>
        public ActionResult ActionAgregarFavorita(){
            Modelo = new TmspComprasPeriodoModel{
                             TituloPagina = cTituloAddFav,
                             FocoId = "txtbxNombreFav"
                         };
            return PartialView("AgregarFavorita", Modelo);
        }

        public ActionResult ActionEliminarFavorita(){
            EliminarFavorita();
            return JSRedirect("MenuBrowse", "MenuConsultas");
        }

        /// <summary>
        /// The name is set on the session query before it is saved. On failure the dialog is shown
        /// again with the message; TmspException supplies its own MessageBrilalin text.
        /// </summary>
        public ActionResult ActionProcesarFavorita(TmspComprasPeriodoModel AModel){
            AModel.TituloPagina = cTituloAddFav;
            try{
                Consulta.NombreConsultaFavorita = AModel.NombreFavorita;
                AltaFavorita(Consulta);
            } catch (TmspException lEx){
                AModel.Error.Add(lEx.MessageBrilalin);
                return PartialView("AgregarFavorita", AModel);
            } catch (Exception lEx){
                AModel.Error.Add(lEx.Message);
                return PartialView("AgregarFavorita", AModel);
            }
            AModel.TituloPagina = Consulta.NombreConsultaFavorita;
            // The redirect re-renders from the session query, which already holds the data, so
            // nothing is fetched again.
            return RedirectToAction("ActionConsulta");
        }

        /// <summary>
        /// Any exception during the base class's initial setup sends the user to the home page.
        /// </summary>
        public ActionResult ActionParametros(){
            try{
                AccionesInicialesConsulta();
            } catch{
                return RedirectToAction("Index", "Home");
            }
            Modelo.TituloPagina = ObtenerNombreConsulta();
            Modelo.FocoId = "drpdnPeriodo";
            // CargarConsultaPredefinida sets this flag for provider or article pages that restored
            // saved options, so the parameter form is skipped.
            if (FRedirigirAConsulta){
                return RedirectToAction("ActionConsultaDirecta");
            }
            return View("Index", Modelo);
        }

        /// <summary>
        /// Posts the e-mail form through the sender object that ActionEnviarCorreo stored. Clearing
        /// ModelState makes the redisplayed form render from the model rather than from the posted
        /// values.
        /// </summary>
        public ActionResult ActionProcesarEnviarCorreo(TmspComprasPeriodoModel AModelo){
            Modelo = AModelo;
            try{
                ObjEnviarCorreo.Vista = Modelo;
                ObjEnviarCorreo.EnviarSelected();
            } catch (TmspException lEx){
                ModelState.Clear();
                FocoErrorEnviarCorreo(lEx, Modelo);
                Modelo.Error.Add(lEx.MessageBrilalin);
                return PartialView("EnviarCorreo", Modelo);
            } catch (Exception lEx){
                ModelState.Clear();
                Modelo.Error.Add(lEx.Message);
                return PartialView("EnviarCorreo", Modelo);
            }
            return RedirectToAction("ActionConsulta");
        }

        /// <summary>
        /// The flag is reset first so that it reflects only this load; it becomes true only if
        /// restoring succeeds.
        /// </summary>
        protected override void CargarConsultaPredefinida(){
            FRedirigirAConsulta = false;
            try{
                Consulta = (TmspConsComprasPeriodo)RecuperarOpciones(TmspPersConsulta.cIdConsultaPredefinida);
                if (EsConsultaProveedor || EsConsultaArticulo){
                    FRedirigirAConsulta = true;
                }
            } catch{
                Consulta = (TmspConsComprasPeriodo)GetConsulta();
            }
        }

        /// <summary>
        /// CorregirFechasPeriodo may rewrite the end date relative to the start date, so the
        /// corrected value is copied back before it is used.
        /// </summary>
        public ActionResult ActionProcesarParametros(TmspComprasPeriodoModel AModelo){
            Modelo = AModelo;
            String lFechaFinal = Modelo.FechaFinal;
            CorregirFechasPeriodo(Modelo.FechaInicial, ref lFechaFinal);
            Modelo.FechaFinal = lFechaFinal;
            // The posted model may not carry these ids, so they are reapplied from the controller
            // context.
            if (EsConsultaArticulo){
                Modelo.ArticuloId = ArticuloId;
            }
            if (EsConsultaProveedor){
                Modelo.ProveedorId = ProveedorId;
            }
            ConvertirFavoritaAPredefinida();
            // Copies the form into the query, fetches data and shows page 1.
            GenerarConsulta(true, cNumRegistrosPorPagina, true, 1);
            if (HayDatos){
                ModelState.Clear();
                return PartialView("Consulta", Modelo);
            }
            // With no data the parameter form is shown again. Its lists are rebuilt because the
            // posted model does not bring them back.
            Modelo.Error.Add(cErrorNoHayDatos);
            ConfigurarListas();
            Modelo.CancelarVisible = false;
            ModelState.Clear();
            return PartialView("Parametros", Modelo);
        }

        /// <summary>
        /// Draws the chart from the session query's current tables and returns it as an image
        /// stream; it fetches nothing.
        /// </summary>
        public ActionResult Grafica(){
            var lGrafica = new Chart();
            ConfigurarGrafica(lGrafica);
            return GraficaToMemStream(lGrafica);
        }

        /// <summary>
        /// Re-renders results from the session query without fetching; used after a redirect from a
        /// step that already fetched.
        /// </summary>
        public ActionResult ActionConsulta(){
            Modelo = new TmspComprasPeriodoModel();
            ConfigurarListas();
            CargarParametrosEnModeloVista();
            GenerarConsulta(false, cNumRegistrosPorPagina, false, 1);
            return PartialView("Consulta", Modelo);
        }

        /// <summary>
        /// Fetches with the parameters already in the session query, since the freshly created
        /// model holds nothing to copy into the query yet.
        /// </summary>
        public ActionResult ActionConsultaDirecta(){
            Modelo = new TmspComprasPeriodoModel();
            ModelState.Clear();
            ConfigurarListas();
            CargarParametrosEnModeloVista();
            GenerarConsulta(true, cNumRegistrosPorPagina, false, 1);
            if (!HayDatos){
                Modelo.Error.Add(cErrorNoHayDatos);
                return View("Index", Modelo);
            }
            return View("IndexConsulta", Modelo);
        }

        /// <summary>
        /// Order matters: model-to-query copy, then fetch into the query tables, then the lists and
        /// header that read those tables. ModelState.Remove lets the view show the computed title
        /// instead of a posted one.
        /// </summary>
        protected void GenerarConsulta(bool AObtenerDatosConsulta, int ANumRegistrosPorPagina,
                                       bool ACargarParamsEnConsulta, int APaginaActual){
            Modelo.TituloPagina = ObtenerNombreConsulta();
            ModelState.Remove("TituloPagina");
            if (ACargarParamsEnConsulta){
                CargarParametrosEnObjetoConsulta();
            }
            if (AObtenerDatosConsulta){
                GetPersistorConsulta().ObtenerDatos(Consulta);
            }
            LlenarListasModelo(ANumRegistrosPorPagina, APaginaActual);
            LlenarEncabezado();
            // Predefined queries are saved on every run, so the page reopens with the last used
            // settings.
            if (EsConsultaPredefinida){
                GuardarConsulta(false, "", Consulta);
            }
            // The chart is offered only when comparing with the previous year, the same condition
            // ConfigurarGrafica requires.
            Modelo.GraficaVisible = Modelo.CompararAnioAnterior;
            Modelo.EsConsultaDefault = EsConsultaPredefinida;
        }

        private void LlenarListasModelo(int ANumRegistrosPorPagina, int APaginaActual){
            LlenarListaTotales();
            LlenarListaDetalles(APaginaActual, ANumRegistrosPorPagina);
        }

        /// <summary>
        /// ObtenerPaginaDataTable reports the actual page and the total page count through out
        /// parameters; the actual page may differ from the one requested, and the model keeps the
        /// actual one.
        /// </summary>
        private void LlenarListaDetalles(int APagina, int ARegistrosPorPagina){
            int lTotalPagina;
            int lPagAct;
            DataTable lPaginaDetalle = ObtenerPaginaDataTable(APagina, Consulta.TblDesglose, ARegistrosPorPagina,
                                                              out lTotalPagina, out lPagAct);
            Modelo.PaginaActual = lPagAct;
            Modelo.TotalPaginas = lTotalPagina;
            Modelo.ListaDet.Clear();
            foreach (DataRow lRenglonDt in lPaginaDetalle.Rows){
                // The column names must match the tables the persister fills. The purchase columns
                // go into properties with "Venta" in their names.
                var lDet = new TmspComprasItemListaDet1{
                                  Nombre = lRenglonDt["NOMBRE"].ToString(),
                                  VentaCantidadActual = lRenglonDt["COMPRA_CANTIDAD_ACTUAL"].ToString(),
                                  VentaCantidadAnterior = lRenglonDt["COMPRA_CANTIDAD_ANTERIOR"].ToString(),
                                  Perc = lRenglonDt["PERC"].ToString()
                              };
                Modelo.ListaDet.Add(lDet);
            }
        }

        /// <summary>
        /// Only the first totals row is used; a null or empty table leaves the model's totals
        /// untouched.
        /// </summary>
        private void LlenarListaTotales(){
            if (Consulta.TblTotales != null && Consulta.TblTotales.Rows.Count > 0){
                DataRow lRenglonTot = Consulta.TblTotales.Rows[0];
                Modelo.VentaCantidadActual = lRenglonTot["COMPRA_CANTIDAD_ACTUAL"].ToString();
                Modelo.PorcentajeTotal = lRenglonTot["PERC"].ToString();
                Modelo.VentaAnteriorTot = lRenglonTot["COMPRA_CANTIDAD_ANTERIOR"].ToString();
            }
        }

        /// <summary>
        /// Changes page using the page number posted with the model and the data already in
        /// session, with no new fetch.
        /// </summary>
        public ActionResult ActionRefrescarLista(TmspComprasPeriodoModel AModelo){
            Modelo = AModelo;
            ConfigurarListas();
            CargarParametrosEnModeloVista();
            GenerarConsulta(false, cNumRegistrosPorPagina, false, AModelo.PaginaActual);
            return PartialView("Consulta", Modelo);
        }

        /// <summary>
        /// Any exception while going back to the parameters sends the user home, as in
        /// ActionParametros.
        /// </summary>
        public ActionResult ActionRegresarAParametros(){
            try{
                AccionesRegresarAParametros();
            } catch{
                return RedirectToAction("Index", "Home");
            }
            return View("Index", Modelo);
        }

        /// <summary>
        /// Int32.MaxValue as the page size puts every detail row on one page, so the e-mailed copy
        /// is complete.
        /// </summary>
        public ActionResult ActionEnviarCorreo(){
            Modelo = new TmspComprasPeriodoModel();
            ConfigurarListas();
            CargarParametrosEnModeloVista();
            GenerarConsulta(false, Int32.MaxValue, false, 1);
            // Non-printable items are hidden only while the HTML is rendered, then shown again for
            // the on-screen model.
            Modelo.OcultarItemsNoImprimibles = true;
            String lConsultaHtml = RenderRazorViewToString("Consulta.mobile", Modelo);
            Modelo.OcultarItemsNoImprimibles = false;
            var lGraficas = new System.Collections.Generic.List<Chart>();
            var lGrafica = new Chart();
            ConfigurarGrafica(lGrafica);
            lGraficas.Add(lGrafica);
            // The chart is inserted into the HTML as base64 data before the page is written out as
            // the attachment.
            InsertarGraficasBase64(ref lConsultaHtml, lGraficas);
            String lNombreArchivo = GetNombreArchivoAnexo(Consulta.NombreConsultaFavorita);
            EscribirHTMLPagina(lConsultaHtml, lNombreArchivo, ObtenerNombreConsulta());
            PrepararEnviarCorreo("ComprasPeriodo", Consulta.NombreConsultaFavorita);
            var lObjEnviarCorreo = new TmspCompControllerEnviarCorreo(Modelo){PersDatosPageCorreo = PersDatosCorreo};
            try{
                lObjEnviarCorreo.AccionesIniciales();
            }catch(TmspException lEx){
                Modelo.Error.Add(lEx.MessageBrilalin);
                // This flag is set only when the exception's Referencia equals
                // "ExistenPreferencias"; any other failure leaves it false.
                Modelo.ErrorRecuperarPrefsCorreo = lEx.Referencia == "ExistenPreferencias";
                Modelo.TituloPagina = cTituloEnviarCorreo;
                ModelState.Remove("TituloPagina");
                return PartialView("EnviarCorreo", Modelo); 
            }
            // The sender is stored only after its setup succeeds; ActionProcesarEnviarCorreo later
            // uses the stored one.
            ObjEnviarCorreo = lObjEnviarCorreo;
            Modelo.TituloPagina = cTituloEnviarCorreo;
            ModelState.Remove("TituloPagina");
            return PartialView("EnviarCorreo", Modelo);
        }


        /// <summary>
        /// Opens a saved favourite straight to its results. It fetches with the restored parameters
        /// and copies nothing from the model into the query.
        /// </summary>
        public ActionResult ActionMostrarConsultaFavorita() {
            try {
                AccionesInicialesConsulta();
            } catch {
                return RedirectToAction("Index", "Home");
            }
            Modelo.TituloPagina = ObtenerNombreConsulta();
            GenerarConsulta(true, cNumRegistrosPorPagina, false, 1);
            return View("IndexConsulta", Modelo);
        }
    }
}
