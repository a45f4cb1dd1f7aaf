/*
 * Runs the sales-by-period query for the MVC views: parameter entry, results with a paged detail
 * list and totals, a comparison chart, saved favourites and sending the result by email. The query
 * object lives in session state under the key "Consulta" and carries parameters and result tables
 * across requests. The view model Modelo is rebuilt or taken from the posted form on every action.
 * Parameters move from query to model as display labels in CargarParametrosEnModeloVista and back
 * as enum values in CargarParametrosEnObjetoConsulta. GenerarConsulta then copies parameters,
 * fetches through the persistor chosen by TipoConsulta and fills the model's lists and header.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI.DataVisualization.Charting;
using BrilalinConsultas;
using BrilalinVentas;
using BrilalinComun;
using EvbeRix.ViewModels;
using BrilalinComunMVC.Controllers;
using BrilalinComunMVC.ViewModels;

namespace EvbeRix.Controllers
{
    public class VentasPeriodoController : TmspConsultaControllerBase, ImspControllerConsultaVentas
    {
        /// <summary>
        /// Plain auto-property, not kept in session, so each action must assign it (new, from the
        /// posted form, or via CrearObjetosConsulta) before calling helpers that read it.
        /// </summary>
        public TmspVentasPeriodoModel Modelo
        {
            get;
            set;
        }

        /// <summary>
        /// The `as` cast makes the getter return null both when nothing is stored and when the
        /// session key holds an object of another type.
        /// </summary>
        public virtual TmspConsVentasPorPeriodo Consulta
        {
            get
            {
                return Session["Consulta"] as TmspConsVentasPorPeriodo;
            }
            set
            {
                Session["Consulta"] = value;
            }
        }

        #region ConsultaBase Anula

        /// <summary>
        /// The article and client flags let the model shape its selection lists to the kind of
        /// query.
        /// </summary>
        protected override void ConfigurarListas()
        {
            Modelo.LlenarListas(ListasSeleccion, EsConsultaArticulo, EsConsultaCliente);
        }

        /// <summary>
        /// Fills the view model from the session query. A FechaInicial of DateTime.MinValue means
        /// the query has never held dates, so both fields show the server's current date as
        /// dd/MM/yyyy.
        /// </summary>
        protected override void CargarParametrosEnModeloVista()
        {
            TmspConsVentasPorPeriodo lConsulta = Consulta;
            DateTime lFechaHoraServer = TmspInfoServerBd.GetFechaHoraServer();
            if (lConsulta.FechaInicial == DateTime.MinValue)
            {
                Modelo.FechaInicial = lFechaHoraServer.ToString("dd/MM/yyyy");
                Modelo.FechaFinal = lFechaHoraServer.ToString("dd/MM/yyyy");
            }
            else
            {
                Modelo.FechaInicial = lConsulta.FechaInicial.ToString("dd/MM/yyyy");
                Modelo.FechaFinal = lConsulta.FechaFinal.ToString("dd/MM/yyyy");
            }

            // These labels must match the strings in CargarParametrosEnObjetoConsulta and
            // ObtenerPeriodoStr character for character, or the value is lost on the way back. A
            // period outside these cases leaves PeriodoSeleccionado as it was.
            switch (lConsulta.TipoFiltroPeriodo)
            {
                case TmspConsVentasPorPeriodo.TmspPeriodoReporte.tpDia:
                    Modelo.PeriodoSeleccionado = "Del día";
                    break;
                case TmspConsVentasPorPeriodo.TmspPeriodoReporte.tpSemana:
                    Modelo.PeriodoSeleccionado = "De la semana";
                    break;
                case TmspConsVentasPorPeriodo.TmspPeriodoReporte.tpMes:
                    Modelo.PeriodoSeleccionado = "Del mes";
                    break;
                case TmspConsVentasPorPeriodo.TmspPeriodoReporte.tpAnio:
                    Modelo.PeriodoSeleccionado = "Del año";
                    break;
                // For a custom range the stored dates are written again, overriding the server
                // date chosen above.
                case TmspConsVentasPorPeriodo.TmspPeriodoReporte.tpOtro:
                    Modelo.PeriodoSeleccionado = "Otro";
                    Modelo.FechaInicial = lConsulta.FechaInicial.ToString("dd/MM/yyyy");
                    Modelo.FechaFinal = lConsulta.FechaFinal.ToString("dd/MM/yyyy");
                    break;
            }

            String lDesgloseStr = String.Empty;
            switch (lConsulta.TipoDesglose)
            {
                case TmspConsVentasPorPeriodo.TmspDesgloseReporte.tpLinea:
                    lDesgloseStr = "Línea de artículos";
                    break;
                case TmspConsVentasPorPeriodo.TmspDesgloseReporte.tpGrupoLineas:
                    lDesgloseStr = "Grupo de líneas";
                    break;
                case TmspConsVentasPorPeriodo.TmspDesgloseReporte.tpZonaClientes:
                    lDesgloseStr = "Zona de clientes";
                    break;
                case TmspConsVentasPorPeriodo.TmspDesgloseReporte.tpTipoClientes:
                    lDesgloseStr = "Tipo de clientes";
                    break;
                case TmspConsVentasPorPeriodo.TmspDesgloseReporte.tpAlmacen:
                    lDesgloseStr = "Almacén";
                    break;
            }
            // The breakdown is only selected when its label is one of the model's options. An
            // unmatched breakdown type leaves lDesgloseStr empty, which keeps the model's default.
            if (Modelo.FindDetallarPor(lDesgloseStr))
            {
                Modelo.DetallarPorSeleccionado = lDesgloseStr;
            }

            Modelo.CompararAnioAnterior = lConsulta.CompararAnioAnterior;
            // The breakdown checkbox only shows as checked when there is at least one breakdown
            // option and the query asks for breakdown.
            Modelo.DetallarPorChecked = (Modelo.DetallarPor.Count > 0) && (lConsulta.DesglosarResultados);
            // Properties cannot be passed by ref, so the value goes through a local variable and
            // is copied back afterwards.
            String lSeleccionadoTempo = Modelo.VentasEnSeleccionado;
            GetObjetoComportamientoVentas().CargarTipoDatosEnSelector(lConsulta, ref lSeleccionadoTempo);
            Modelo.VentasEnSeleccionado = lSeleccionadoTempo;
            if (EsConsultaArticulo)
            {
                Modelo.ArticuloId = ArticuloId;
            }
            if (EsConsultaCliente)
            {
                Modelo.ClienteId = ClienteId;
            }
        }

        /// <summary>
        /// Reverse of CargarParametrosEnModeloVista: turns the model's labels back into enum values
        /// on the session query. A label outside the switch leaves the previous TipoFiltroPeriodo.
        /// Only "Otro" takes dates from the form; the other periods keep whatever dates the query
        /// already holds.
        /// </summary>
        protected override void CargarParametrosEnObjetoConsulta()
        {
            TmspConsVentasPorPeriodo lConsulta = Consulta;

            lConsulta.CompararAnioAnterior = Modelo.CompararAnioAnterior;
            lConsulta.DesglosarResultados = Modelo.DetallarPorChecked;

            switch (Modelo.PeriodoSeleccionado)
            {
                case "Del día":
                    lConsulta.TipoFiltroPeriodo = TmspConsVentasPorPeriodo.TmspPeriodoReporte.tpDia;
                    break;
                case "De la semana":
                    lConsulta.TipoFiltroPeriodo = TmspConsVentasPorPeriodo.TmspPeriodoReporte.tpSemana;
                    break;
                case "Del mes":
                    lConsulta.TipoFiltroPeriodo = TmspConsVentasPorPeriodo.TmspPeriodoReporte.tpMes;
                    break;
                case "Del año":
                    lConsulta.TipoFiltroPeriodo = TmspConsVentasPorPeriodo.TmspPeriodoReporte.tpAnio;
                    break;
                case "Otro":
                    lConsulta.TipoFiltroPeriodo = TmspConsVentasPorPeriodo.TmspPeriodoReporte.tpOtro;
                    lConsulta.FechaInicial = TmspStrings.StrToDateTimeddMMyyyy(Modelo.FechaInicial);
                    lConsulta.FechaFinal = TmspStrings.StrToDateTimeddMMyyyy(Modelo.FechaFinal);
                    break;
            }
          
            // Predefined runs use the fixed predefined id. Otherwise the favourite's id is parsed,
            // and new Guid throws if ConsultaFavoritaId is not a valid Guid string.
            if (EsConsultaPredefinida)
            {
                lConsulta.Id = TmspPersConsulta.cIdConsultaPredefinida;
            }
            else
            {
                lConsulta.Id = new Guid(ConsultaFavoritaId);
            }

            // An unrecognised breakdown label leaves TipoDesglose unchanged.
            switch (Modelo.DetallarPorSeleccionado)
            {
                case "Línea de artículos":
                    lConsulta.TipoDesglose = TmspConsVentasPorPeriodo.TmspDesgloseReporte.tpLinea;
                    break;
                case "Grupo de líneas":
                    lConsulta.TipoDesglose = TmspConsVentasPorPeriodo.TmspDesgloseReporte.tpGrupoLineas; 
                    break;
                case "Zona de clientes":
                    lConsulta.TipoDesglose = TmspConsVentasPorPeriodo.TmspDesgloseReporte.tpZonaClientes;
                    break;
                case "Tipo de clientes":
                    lConsulta.TipoDesglose = TmspConsVentasPorPeriodo.TmspDesgloseReporte.tpTipoClientes;
                    break;
                case "Almacén":
                    lConsulta.TipoDesglose = TmspConsVentasPorPeriodo.TmspDesgloseReporte.tpAlmacen;
                    break;
            }

            // The sale type is always reset to all sales, whatever was stored.
            lConsulta.TipoVenta = TmspConsVentasPorPeriodo.TmspTipoVenta.tpTodas;
            GetObjetoComportamientoVentas().CargarTipoDatosEnConsulta(lConsulta, Modelo.VentasEnSeleccionado);

            // Stores the edited query back under the session key.
            Consulta = lConsulta;
        }

        /// <summary>
        /// An unknown period yields an empty string, which would give the chart an empty period
        /// label.
        /// </summary>
        private String ObtenerPeriodoStr(TmspConsVentasPorPeriodo.TmspPeriodoReporte APeriodo)
        {
            switch (APeriodo)
            {
                case TmspConsVentasPorPeriodo.TmspPeriodoReporte.tpDia:
                    return "Del día";
                case TmspConsVentasPorPeriodo.TmspPeriodoReporte.tpSemana:
                    return "De la semana";
                case TmspConsVentasPorPeriodo.TmspPeriodoReporte.tpMes:
                    return "Del mes";
                case TmspConsVentasPorPeriodo.TmspPeriodoReporte.tpAnio:
                    return "Del año";
                case TmspConsVentasPorPeriodo.TmspPeriodoReporte.tpOtro:
                    return "Otro";
            }
            return String.Empty;
        }

        /// <summary>
        /// Fills the given chart only when totals exist and the year-over-year comparison is on;
        /// otherwise the chart is left untouched. That is the same flag GenerarConsulta uses for
        /// GraficaVisible.
        /// </summary>
        protected void ConfigurarGrafica(Chart AGrafica)
        {
            TmspConsVentasPorPeriodo lConsulta = Consulta;
            if ((lConsulta.TblTotales != null) && (lConsulta.CompararAnioAnterior))
            {
                // Series and area are added only when missing, so a chart that arrives prepared
                // keeps its own.
                if (AGrafica.Series.Count == 0)
                {
                    AGrafica.Series.Add("Series1");
                    AGrafica.Series.Add("Series2");
                }
                if (AGrafica.ChartAreas.Count == 0)
                {
                    AGrafica.ChartAreas.Add("ChartArea1");
                }
                // With "#,##0", a value of 1234567 is shown as 1,234,567, using the current
                // culture's separators.
                AGrafica.ChartAreas["ChartArea1"].AxisY.LabelStyle.Format = "#,##0";
                // A custom range is labelled "Del período" instead of "Otro". A month query gets
                // "Del mes".
                var lPeriodoStr = lConsulta.TipoFiltroPeriodo == TmspConsVentasPorPeriodo.TmspPeriodoReporte.tpOtro ? "Del período" : ObtenerPeriodoStr(lConsulta.TipoFiltroPeriodo);
                TmspGraficaConsVentasPorPeriodo lGrafica = new TmspGraficaConsVentasPorPeriodo();
                lGrafica.ConfigurarGrafica(AGrafica, new Object[] { lConsulta.TblTotales, lPeriodoStr });
            }
        }

        protected override String GetNombrePredefinida()
        {
            return "Ventas de un período";
        }

        /// <summary>
        /// Predefined queries use the fixed title; favourites use the name stored on the session
        /// query, so Consulta must already be set.
        /// </summary>
        protected override string ObtenerNombreConsulta()
        {
            String lNombreStr;

            if (EsConsultaPredefinida)
            {
                lNombreStr = GetNombrePredefinida();
            }
            else
            {
                lNombreStr = Consulta.NombreConsultaFavorita;
            }
            return lNombreStr;
        }

        /// <summary>
        /// Builds the header text from the query's dates by formatting them as dd/MM/yyyy and
        /// parsing them again with DateTime.Parse.
        /// </summary>
        protected void LlenarEncabezado()
        {
            Modelo.FechaInicial = Consulta.FechaInicial.ToString("dd/MM/yyyy");
            Modelo.FechaFinal = Consulta.FechaFinal.ToString("dd/MM/yyyy");
            Modelo.PeriodoEnc = MostrarPeriodo(DateTime.Parse(Modelo.FechaInicial), DateTime.Parse(Modelo.FechaFinal));
            String lNombreElemento = Modelo.NombreElemento;
            GetObjetoComportamientoVentas().MostrarNombreElemento(ref lNombreElemento);
        }

        /// <summary>
        /// A new behaviour object wrapping this controller is built on every call; nothing is kept
        /// between calls.
        /// </summary>
        protected TmspComportamientoConsVentas GetObjetoComportamientoVentas()
        {
            return new TmspComportamientoConsVentas(this);
        }

        /// <summary>
        /// Picks the data-access strategy from TipoConsulta. tpNoAsignado and any value outside the
        /// switch both get the all-sales strategy.
        /// </summary>
        protected override ImspPersConsulta GetPersistorConsulta()
        {
            ImspStrtgyConsVentasPorPeriodo lStrategy;
            if (TipoConsulta != TmspConsultaControllerBase.TmspTipoConsulta.tpNoAsignado)
            {
                switch (TipoConsulta)
                {
                    case TmspConsultaControllerBase.TmspTipoConsulta.tpTodos:
                        lStrategy = new TmspStrtgyConsVentasPorPeriodoTodas();
                        break;
                    case TmspConsultaControllerBase.TmspTipoConsulta.tpClientes:
                        lStrategy = new TmspStrtgyConsVentasPorPeriodoCliente();
                        break;
                    case TmspConsultaControllerBase.TmspTipoConsulta.tpArticulos:
                        lStrategy = new TmspStrtgyConsVentasPorPeriodoArticulo();
                        break;
                    default:
                        lStrategy = new TmspStrtgyConsVentasPorPeriodoTodas();
                        break;
                }
            }
            else
            {
                lStrategy = new TmspStrtgyConsVentasPorPeriodoTodas();
            }
            return new TmspPersConsVentasPorPeriodo(lStrategy);
        }

        /// <summary>
        /// Builds an empty query typed by TipoConsulta. The client or article id is copied only for
        /// the matching type; unassigned or unknown types become all-sales queries.
        /// </summary>
        protected override ImspConsulta GetConsulta()
        {
            TmspConsVentasPorPeriodo lConsulta = new TmspConsVentasPorPeriodo();
            if (TipoConsulta != TmspConsultaControllerBase.TmspTipoConsulta.tpNoAsignado)
            {
                switch (TipoConsulta)
                {
                    case TmspConsultaControllerBase.TmspTipoConsulta.tpTodos:
                        lConsulta.TipoConsulta = TmspTiposComunesVentas.TmspTipoConsultaVentas.tpTodos;
                        break;
                    case TmspConsultaControllerBase.TmspTipoConsulta.tpClientes:
                        lConsulta.TipoConsulta = TmspTiposComunesVentas.TmspTipoConsultaVentas.tpClientes;
                        lConsulta.ClienteId = ClienteId;
                        break;
                    case TmspConsultaControllerBase.TmspTipoConsulta.tpArticulos:
                        lConsulta.TipoConsulta = TmspTiposComunesVentas.TmspTipoConsultaVentas.tpArticulos;
                        lConsulta.ArticuloId = ArticuloId;
                        break;
                    default:
                        lConsulta.TipoConsulta = TmspTiposComunesVentas.TmspTipoConsultaVentas.tpTodos;
                        break;
                }
            }
            else
            {
                lConsulta.TipoConsulta = TmspTiposComunesVentas.TmspTipoConsultaVentas.tpTodos;
            }

            return lConsulta;
        }

        /// <summary>
        /// The cast throws InvalidCastException if the recovered query does not implement
        /// ImspConsultaVentasArtCli.
        /// </summary>
        protected override void ConfigurarConsultaRecuperada(ImspConsulta AConsulta)
        {
            GetObjetoComportamientoVentas().ConfigurarConsultaRecuperada((ImspConsultaVentasArtCli)AConsulta);
        }

        protected override void ValidarPermisos()
        {
            GetObjetoComportamientoVentas().ValidarPermisosConsultaVentas();
        }

        /// <summary>
        /// Always replaces the view model and its lists. A new session query is created only when
        /// asked, so otherwise the previous parameters and results survive. The title is read after
        /// the query is set because ObtenerNombreConsulta may read it.
        /// </summary>
        protected override void CrearObjetosConsulta(bool ACrearConsulta)
        {
            Modelo = new TmspVentasPeriodoModel();
            ConfigurarListas();
            if (ACrearConsulta)
            {
                Consulta = new TmspConsVentasPorPeriodo();
            }
            Modelo.CancelarVisible = CancelarVisible;
            Modelo.TituloPagina = ObtenerNombreConsulta();
        }

        protected override TmspViewModelCEO GetModelo()
        {
            return Modelo;
        }

        /// <summary>
        /// Any failure, such as a malformed favourite id or a failed recovery, falls back to a
        /// fresh query built by GetConsulta instead of surfacing an error.
        /// </summary>
        protected override void CargarConsultaFavorita()
        {
            try
            {
                Consulta = (TmspConsVentasPorPeriodo)RecuperarOpciones(new Guid(ConsultaFavoritaId));
            }
            catch
            {
                Consulta = (TmspConsVentasPorPeriodo)GetConsulta();
            }
        }

        #endregion Consulta

        #region Métodos para favoritas

        /// <summary>
        /// Names the current session query with the name typed by the user and saves it as a
        /// favourite. Both Brilalin and general errors reshow the add-favourite partial view with
        /// the message. On success it redirects to the results.
        /// </summary>
        public System.Web.Mvc.ActionResult ActionProcesarFavorita(TmspVentasPeriodoModel AModel)
        {
            AModel.TituloPagina = cTituloAddFav;
            try
            {
                Consulta.NombreConsultaFavorita = AModel.NombreFavorita;
                AltaFavorita(Consulta);
            }
            catch (TmspException lTmspException)
            {
                AModel.Error.Add(lTmspException.MessageBrilalin);
                return PartialView("AgregarFavorita", AModel);
            }
            catch (Exception lException)
            {
                AModel.Error.Add(lException.Message);
                return PartialView("AgregarFavorita", AModel);
            }
            AModel.TituloPagina = Consulta.NombreConsultaFavorita;
            return RedirectToAction("ActionConsulta");
        }

        public System.Web.Mvc.ActionResult ActionEliminarFavorita()
        {
            EliminarFavorita();
            return JSRedirect("MenuBrowse", "MenuConsultas");
        }

        #endregion Métodos para favoritas

        #region Métodos para consulta predefinida

        /// <summary>
        /// Entry point for the parameter page. Any exception during initial actions sends the user
        /// home. When CargarConsultaPredefinida has set FRedirigirAConsulta (client or article
        /// queries), the page is skipped and results are shown at once.
        /// </summary>
        public System.Web.Mvc.ActionResult ActionParametros()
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
            if (FRedirigirAConsulta)
            {
                return this.RedirectToAction("ActionConsultaDirecta");
            }
            return View("Index", Modelo);
        }

        /// <summary>
        /// Same fallback to home as ActionParametros, but it renders the existing parameters
        /// without the redirect check.
        /// </summary>
        public System.Web.Mvc.ActionResult ActionRegresarAParametros()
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
        /// Clears the flag first so a true value left from an earlier run cannot cause a redirect.
        /// The flag is only set when recovery succeeds; on failure a fresh query is used and the
        /// parameter page is shown.
        /// </summary>
        protected override void CargarConsultaPredefinida()
        {
            FRedirigirAConsulta = false;
            try
            {
                Consulta = (TmspConsVentasPorPeriodo)RecuperarOpciones(TmspPersConsulta.cIdConsultaPredefinida);
                if (EsConsultaCliente || EsConsultaArticulo)
                {
                    FRedirigirAConsulta = true;
                }
            }
            catch
            {
                Consulta = (TmspConsVentasPorPeriodo)GetConsulta();
            }
        }

        /// <summary>
        /// Handles the posted parameter form. The end date goes through a local because
        /// CorregirFechasPeriodo takes it by ref. The article and client ids are set from the
        /// controller's own values, not the form. Then the parameters are copied into the query,
        /// the data fetched and page 1 shown.
        /// </summary>
        public System.Web.Mvc.ActionResult ActionProcesarParametros(TmspVentasPeriodoModel AModelo)
        {
            Modelo = AModelo;
            String lFecha = Modelo.FechaFinal;
            CorregirFechasPeriodo(Modelo.FechaInicial, ref lFecha);
            Modelo.FechaFinal = lFecha;
            if (EsConsultaArticulo)
            {
                Modelo.ArticuloId = ArticuloId;
            }
            if (EsConsultaCliente)
            {
                Modelo.ClienteId = ClienteId;
            }
            ConvertirFavoritaAPredefinida();
            GenerarConsulta(true, cNumRegistrosPorPagina, true, 1);
            if (HayDatos)
            {
                // Clearing ModelState makes the view render the model's values rather than the
                // posted ones.
                ModelState.Clear();
                return PartialView("Consulta", Modelo);
            }
            else
            {
                Modelo.Error.Add(cErrorNoHayDatos);
                ConfigurarListas();
                Modelo.CancelarVisible = false;
                ModelState.Clear();
                return PartialView("Parametros", Modelo);
            }
        }

        #endregion Métodos para consulta predefinida

        #region Consulta

        /// <summary>
        /// Returns the chart as an image built from the session query's totals.
        /// </summary>
        public System.Web.Mvc.ActionResult Grafica()
        {
            Chart lGrafica = new Chart();
            ConfigurarGrafica(lGrafica);
            return GraficaToMemStream(lGrafica);
        }

        #region Métodos para mostrar la consulta

        /// <summary>
        /// Redisplays the results from the session query without fetching again
        /// (AObtenerDatosConsulta false) and without re-reading parameters from the form.
        /// </summary>
        public System.Web.Mvc.ActionResult ActionConsulta()
        {
            Modelo = new TmspVentasPeriodoModel();
            ModelState.Clear();
            ConfigurarListas();
            CargarParametrosEnModeloVista();
            GenerarConsulta(false, cNumRegistrosPorPagina, false, 1);
            return PartialView("Consulta", Modelo);
        }

        /// <summary>
        /// Fetches with the stored parameters. With no data it falls back to the parameter page and
        /// shows the no-data error.
        /// </summary>
        public System.Web.Mvc.ActionResult ActionConsultaDirecta()
        {
            Modelo = new TmspVentasPeriodoModel();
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

        /// <summary>
        /// Loads the favourite and always fetches fresh data before showing it. Initial failures
        /// send the user home.
        /// </summary>
        public System.Web.Mvc.ActionResult ActionMostrarConsultaFavorita()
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

        /// <summary>
        /// The order matters: parameters are copied into the query before fetching, and the fetch
        /// must finish before the lists and header are filled from its tables. TituloPagina is
        /// removed from ModelState so the new title replaces any posted value.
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
            // Only predefined runs are saved through GuardarConsulta; favourites are not re-saved.
            if (EsConsultaPredefinida)
            {
                GuardarConsulta(false, "", Consulta);
            }
            // Chart visibility follows the comparison flag, matching the condition in
            // ConfigurarGrafica.
            Modelo.GraficaVisible = Modelo.CompararAnioAnterior;
            Modelo.EsConsultaDefault = EsConsultaPredefinida;
        }

        private void LlenarListasModelo(int ANumRegistrosPorPagina, int APaginaActual)
        {
            LlenarListaTotales();
            LlenarListaDetalles(APaginaActual, ANumRegistrosPorPagina);
        }

        /// <summary>
        /// Cuts one page out of the breakdown table. The model takes the page number and page count
        /// that ObtenerPaginaDataTable reports. Each row's NOMBRE, VENTA_CANTIDAD_ACTUAL,
        /// VENTA_CANTIDAD_ANTERIOR and PERC columns become strings. A missing column makes the
        /// DataRow indexer throw, and DBNull values become empty strings.
        /// </summary>
        private void LlenarListaDetalles(int APagina, int ARegistrosPorPagina)
        {
            Int32 lTotalPaginas;
            Int32 lPaginaActual;

            DataTable lPagina = ObtenerPaginaDataTable(
                    APagina, 
                    Consulta.TblDesglose,
                    ARegistrosPorPagina, 
                    out lTotalPaginas, 
                    out lPaginaActual
            );
            Modelo.PaginaActual = lPaginaActual;
            Modelo.TotalPaginas = lTotalPaginas;
            // The list is cleared first so a refresh does not append to rows from a previous page.
            Modelo.ListaDet.Clear();
            foreach (DataRow row in lPagina.Rows)
            {
                TmspVentasItemListaDet1 lItemLista = new TmspVentasItemListaDet1
                {
                    Nombre = row["NOMBRE"].ToString(),
                    VentaCantidadActual = row["VENTA_CANTIDAD_ACTUAL"].ToString(),
                    VentaCantidadAnterior = row["VENTA_CANTIDAD_ANTERIOR"].ToString(),
                    Perc = row["PERC"].ToString()
                };
                Modelo.ListaDet.Add(lItemLista);
            }
        }

        /// <summary>
        /// Takes the totals from the first row only. A null or empty totals table leaves the
        /// model's totals as they were.
        /// </summary>
        private void LlenarListaTotales()
        {

            if ((Consulta.TblTotales != null) && (Consulta.TblTotales.Rows.Count > 0))
            {
                DataRow row = Consulta.TblTotales.Rows[0];
                Modelo.VentaCantidadActual = row["VENTA_CANTIDAD_ACTUAL"].ToString();
                Modelo.PorcentajeTotal = row["PERC"].ToString();
                Modelo.VentaAnteriorTot = row["VENTA_CANTIDAD_ANTERIOR"].ToString();
            }
        }

        /// <summary>
        /// Re-renders the results at the page number posted by the client, without fetching again.
        /// </summary>
        public System.Web.Mvc.ActionResult ActionRefrescarLista(TmspVentasPeriodoModel AModelo)
        {
            Modelo = AModelo;
            ConfigurarListas();
            CargarParametrosEnModeloVista();
            GenerarConsulta(false, cNumRegistrosPorPagina, false, AModelo.PaginaActual);
            return PartialView("Consulta", Modelo);
        }

        #endregion Métodos para mostrar la consulta

        #region Métodos para enviar correo

        /// <summary>
        /// Builds the email attachment. Passing Int32.MaxValue as the page size puts every
        /// breakdown row on one page. Non-printable items are hidden only while the mobile view is
        /// rendered to HTML. The chart is then embedded into that HTML as base64. After the
        /// attachment is written, the email helper is prepared and stored in ObjEnviarCorreo.
        /// </summary>
        public System.Web.Mvc.ActionResult ActionEnviarCorreo()
        {
            Modelo = new TmspVentasPeriodoModel();
            ConfigurarListas();
            CargarParametrosEnModeloVista();
            GenerarConsulta(false, Int32.MaxValue, false, 1);
            Modelo.OcultarItemsNoImprimibles = true;

            String lHTMLConsulta = RenderRazorViewToString("Consulta.mobile", Modelo);

            Modelo.OcultarItemsNoImprimibles = false;
            List<Chart> lListaGraficas = new List<Chart>();
            Chart lGrafica1 = new Chart();
            ConfigurarGrafica(lGrafica1);
            lListaGraficas.Add(lGrafica1);
            InsertarGraficasBase64(ref lHTMLConsulta, lListaGraficas);

            String lArchivoHTMLAnx = GetNombreArchivoAnexo(Consulta.NombreConsultaFavorita);
            base.EscribirHTMLPagina(lHTMLConsulta, lArchivoHTMLAnx, ObtenerNombreConsulta());

            PrepararEnviarCorreo("VentasDeUnPeriodo", Consulta.NombreConsultaFavorita);

            TmspCompControllerEnviarCorreo lControllerEnviarCorreo = new TmspCompControllerEnviarCorreo(Modelo);
            lControllerEnviarCorreo.PersDatosPageCorreo = PersDatosCorreo;
            ObjEnviarCorreo = lControllerEnviarCorreo;
            try
            {
                lControllerEnviarCorreo.AccionesIniciales();
            }
            catch (TmspException lTmspException)
            {
                // A Brilalin error whose Referencia is "ExistenPreferencias" sets
                // ErrorRecuperarPrefsCorreo so the view can tell saved-preference problems apart.
                // Both this path and success return the same email view.
                Modelo.Error.Add(lTmspException.MessageBrilalin);
                Modelo.ErrorRecuperarPrefsCorreo = lTmspException.Referencia == "ExistenPreferencias";
                Modelo.TituloPagina = cTituloEnviarCorreo;
                ModelState.Remove("TituloPagina");
                return PartialView("EnviarCorreo", Modelo);
            }
            Modelo.TituloPagina = cTituloEnviarCorreo;
            ModelState.Remove("TituloPagina");
            return PartialView("EnviarCorreo", Modelo);
        }

        /// <summary>
        /// Uses the ObjEnviarCorreo prepared by ActionEnviarCorreo, so that action must run first.
        /// Errors clear ModelState and reshow the email view; Brilalin errors also move focus to
        /// the failing field. Success goes back to the results.
        /// </summary>
        public System.Web.Mvc.ActionResult ActionProcesarEnviarCorreo(TmspVentasPeriodoModel AModelo)
        {
            Modelo = AModelo;
            try
            {
                ObjEnviarCorreo.Vista = Modelo;
                ObjEnviarCorreo.EnviarSelected();
            }
            catch (TmspException lTmspException)
            {
                ModelState.Clear();
                FocoErrorEnviarCorreo(lTmspException, Modelo);
                Modelo.Error.Add(lTmspException.MessageBrilalin);
                return PartialView("EnviarCorreo", Modelo);
            }
            catch (Exception lException)
            {
                ModelState.Clear();
                Modelo.Error.Add(lException.Message);
                return PartialView("EnviarCorreo", Modelo);
            }
            return RedirectToAction("ActionConsulta");
        }

        #endregion Métodos para enviar correo

        #region Métodos para agregar favorita

        /// <summary>
        /// Shows an empty add-favourite form with focus on the name textbox; the session query is
        /// not touched here.
        /// </summary>
        public System.Web.Mvc.ActionResult ActionAgregarFavorita()
        {
            Modelo = new TmspVentasPeriodoModel();
            Modelo.TituloPagina = cTituloAddFav;
            Modelo.FocoId = "txtbxNombreFav";
            return PartialView("AgregarFavorita", Modelo);
        }

        #endregion Métodos para agregar favorita

        #endregion Consulta

    }
}
