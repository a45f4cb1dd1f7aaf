/*
 * Runs an accounts-receivable portfolio query for an MVC front end and shows its totals, overdue
 * and not-yet-due breakdowns, charts and an email attachment. The query object is kept in session
 * under "Consulta", so every action reads and writes the same state. Parameters move from the
 * posted view model into that query, a persistor fills its TblTotales and TblDesglose tables, and
 * LlenarDatosConsulta copies the first row of each table back into the view model. The chart and
 * email actions reuse the tables already in session, so they only have data after a query has run.
 */
namespace EvbeRix.Controllers
{
    using BrilalinComun;
    using BrilalinComunMVC.Controllers;
    using BrilalinComunMVC.ViewModels;
    using BrilalinConsultas;
    using EvbeRix.ViewModels;
    using BrilalinCxc;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Web.Mvc;
    using System.Web.UI.DataVisualization.Charting;

    /// <summary>
    /// Supplies the hooks the base query controller calls (lists, parameter copying in both
    /// directions, persistor and query factories, permission check) and adds the actions for
    /// parameters, results, charts, favourites and email.
    /// </summary>
    public class CxcCarteraController : TmspConsultaControllerBase
    {
        //=====================================================================
        //PROPIEDADES

        public TmspCxcCarteraModel Modelo { get; set; }

        public virtual TmspConsCxCCartera Consulta
        {
            // The "as" cast yields null when the session holds nothing or another type. Callers
            // dereference the result directly, so a query must first be stored by
            // CrearObjetosConsulta or one of the Cargar methods.
            get { return Session["Consulta"] as TmspConsCxCCartera; }
            set { Session["Consulta"] = value; }
        }

        // Textos para los títulos de los rangos de vencido
        public string TextoRangoVencido1
        {
            // The three overdue labels split the days into consecutive bands of equal width. With
            // DiasPeriodoVencido = 30 they read "1 a 30 días", "31 a 60 días" and "61 o más".
            get { return ("1 a " + Consulta.DiasPeriodoVencido.ToString(CultureInfo.CurrentCulture) + " días"); }
        }

        public string TextoRangoVencido2
        {
            // The lower bound is one day past the first band and the upper bound is twice the
            // period, so the bands meet without a gap.
            get { return ((Consulta.DiasPeriodoVencido + 1).ToString(CultureInfo.CurrentCulture) + " a " + (Consulta.DiasPeriodoVencido * 2).ToString(CultureInfo.CurrentCulture) + " días"); }
        }

        public string TextoRangoVencido3
        {
            get { return ((Consulta.DiasPeriodoVencido * 2 + 1).ToString(CultureInfo.CurrentCulture) + " o más"); }
        }

        // Textos para los títulos de los rangos de por vencer
        public string TextoRangoPorVencer1
        {
            // The not-yet-due labels use the same banding. With DiasPeriodoPorVencer = 15 they
            // read "1 a 15 días", "16 a 30 días" and "31 o más".
            get { return ("1 a " + Consulta.DiasPeriodoPorVencer.ToString(CultureInfo.CurrentCulture) + " días"); }
        }

        public string TextoRangoPorVencer2
        {
            get { return ((Consulta.DiasPeriodoPorVencer + 1).ToString(CultureInfo.CurrentCulture) + " a " + (Consulta.DiasPeriodoPorVencer * 2).ToString(CultureInfo.CurrentCulture) + " días"); }
        }

        public string TextoRangoPorVencer3
        {
            get { return ((Consulta.DiasPeriodoPorVencer * 2 + 1).ToString(CultureInfo.CurrentCulture) + " o más"); }
        }

        //=====================================================================
        //METODOS

        protected void ConfigurarListas(bool ASeleccionarMonedaDef)
        {
            // The flag goes straight through to LlenarListas. The false overload is used wherever
            // a selection already comes from the saved query or the posted model.
            Modelo.LlenarListas(ListasSeleccion, ASeleccionarMonedaDef);
        }

        protected override void ConfigurarListas()
        {
            // The parameterless override, which the base class and the fresh-model paths call,
            // always passes true.
            Modelo.LlenarListas(ListasSeleccion, true);
        }

        /// <summary>
        /// Copies the session query into the view model. A filter id or currency id that is not
        /// found in the freshly built lists is reset to 0 in both the query and the model, so
        /// neither one points at a missing entry.
        /// </summary>
        protected override void CargarParametrosEnModeloVista()
        {
            // Carga valores del objeto consulta en la vista modelo
            var lCons = Consulta;

            // The filter list must be the one of the saved filter type before its id is looked up.
            Modelo.AnalizarPorSeleccionado = lCons.TipoFiltro == TmspConsCxCCartera.TmspFiltroConsulta.zonaDeClientes ? "Zona de clientes" : "Tipo de clientes";
            ConfigurarListas(false);

            // The checkbox is ticked only if the chosen filter type has at least one entry and the
            // saved query was filtered; an empty list leaves it unticked whatever was saved.
            Modelo.AnalizarPorChecked = Modelo.Filtro.Count > 0 && lCons.FiltrarConsulta;

            if (Modelo.FindFiltro(lCons.IdFiltro))
            {
                Modelo.IdFiltroSeleccionado = lCons.IdFiltro;
            }
            else
            {
                lCons.IdFiltro = 0;
                Modelo.IdFiltroSeleccionado = 0;
            }

            // A currency id of 0 skips the lookup, and IdMonedaSeleccionada keeps whatever
            // ConfigurarListas left in it.
            if (lCons.MonedaId != 0)
                if (Modelo.FindMoneda(lCons.MonedaId))
                {
                    Modelo.IdMonedaSeleccionada = lCons.MonedaId;
                }
                else
                {
                    lCons.MonedaId = 0;
                    Modelo.IdMonedaSeleccionada = 0;
                }

            // The day counts are held in the model as current-culture strings;
            // CargarParametrosEnObjetoConsulta parses them back with int.Parse.
            Modelo.DiasPorVencer = lCons.DiasPeriodoPorVencer.ToString(CultureInfo.CurrentCulture);
            Modelo.DiasVencidos = lCons.DiasPeriodoVencido.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Copies the posted view model into the session query. It runs before the persistor
        /// fetches data, so the fetch uses these values.
        /// </summary>
        protected override void CargarParametrosEnObjetoConsulta()
        {
            // Carga valores de la vista modelo en el objeto consulta
            var lCons = Consulta;

            lCons.FiltrarConsulta = Modelo.AnalizarPorChecked;

            // new Guid throws FormatException when ConsultaFavoritaId is not a GUID string.
            if (EsConsultaPredefinida)
                lCons.Id = TmspPersConsulta.cIdConsultaPredefinida;
            else
                lCons.Id = new Guid(ConsultaFavoritaId);
            // When the box is unticked, the old TipoFiltro, IdFiltro and NombreFiltro stay in the
            // query. Only FiltrarConsulta = false marks them as unused, and that is the flag
            // LlenarDatosConsulta checks.
            if (Modelo.AnalizarPorChecked)
            {
                // The texts must match those set in CargarParametrosEnModeloVista exactly; any
                // other text leaves TipoFiltro unchanged.
                switch (Modelo.AnalizarPorSeleccionado)
                {
                    case "Zona de clientes":
                        lCons.TipoFiltro = TmspConsCxCCartera.TmspFiltroConsulta.zonaDeClientes;
                        break;
                    case "Tipo de clientes":
                        lCons.TipoFiltro = TmspConsCxCCartera.TmspFiltroConsulta.tipoDeClientes;
                        break;
                }
                lCons.IdFiltro = Modelo.IdFiltroSeleccionado;
                lCons.NombreFiltro = ObtenerNombreFiltro(Modelo.AnalizarPorSeleccionado, Modelo.IdFiltroSeleccionado);
            }
            lCons.MonedaId = Modelo.IdMonedaSeleccionada;
            // The end date is taken from the server clock on every parameter load, not from the
            // model.
            lCons.FechaFinal = TmspInfoServerBd.GetFechaHoraServer();
            // int.Parse throws on empty or non-numeric text. ActionProcesarParametros calls
            // ValidarParametros before this runs.
            lCons.DiasPeriodoPorVencer = int.Parse(Modelo.DiasPorVencer);
            lCons.DiasPeriodoVencido = int.Parse(Modelo.DiasVencidos);
        }

        /// <summary>
        /// With no totals rows the chart is returned untouched, with no series or area, so the
        /// image is blank. Otherwise two series and "ChartArea1" are created only if the chart has
        /// none, and the drawing is delegated with the table in slot 0.
        /// </summary>
        protected void ConfigurarGraficaTotales(Chart AGrafica)
        {
            var lCons = Consulta;
            var lParams = new object[1];
            var lGrafica = new TmspGraficaConsCxCCartera();
            if (lCons.TblTotales != null && lCons.TblTotales.Rows.Count > 0)
            {
                // Ensure that the series 1 and 2 exist
                if (AGrafica.Series.Count == 0)
                {
                    AGrafica.Series.Add("Series1");
                    AGrafica.Series.Add("Series2");
                }
                if (AGrafica.ChartAreas.Count == 0)
                {
                    AGrafica.ChartAreas.Add("ChartArea1");
                }
                // The "#,##0" format shows 1234567.8 as 1,234,568, using the current culture's
                // separators. The indexer expects any existing area to be named "ChartArea1".
                AGrafica.ChartAreas["ChartArea1"].AxisY.LabelStyle.Format = "#,##0";
                lParams[0] = lCons.TblTotales;
                lGrafica.ConfigurarGraficaTotales(AGrafica, lParams);
            }
        }

        protected void ConfigurarGraficaVencido(Chart AGrafica)
        {
            var lCons = Consulta;
            // Slot 0 holds the breakdown table and slots 1 to 3 hold the overdue band labels, in
            // the order the graph helper reads them.
            var lParams = new object[4];
            var lGrafica = new TmspGraficaConsCxCCartera();
            if (lCons.TblDesglose != null && lCons.TblDesglose.Rows.Count > 0)
            {
                if (AGrafica.Series.Count == 0)
                {
                    AGrafica.Series.Add("Series1");
                }
                if (AGrafica.ChartAreas.Count == 0)
                {
                    AGrafica.ChartAreas.Add("ChartArea1");
                }
                // Establecer como valores las leyendas que correpsondan
                // (Ej:  0-30, 31-60 y 61-90 o 0-15, 16-30 y 31-45 )
                AGrafica.ChartAreas["ChartArea1"].AxisY.LabelStyle.Format = "#,##0";
                lParams[0] = lCons.TblDesglose;
                lParams[1] = TextoRangoVencido1;
                lParams[2] = TextoRangoVencido2;
                lParams[3] = TextoRangoVencido3;
                lGrafica.ConfigurarGraficaVencido(AGrafica, lParams);
            }
        }

        protected void ConfigurarGraficaPorVencer(Chart AGrafica)
        {
            var lCons = Consulta;
            // Same layout as the overdue chart, but with the not-yet-due labels. Both charts read
            // the single TblDesglose row.
            var lParams = new object[4];
            var lGrafica = new TmspGraficaConsCxCCartera();
            if (lCons.TblDesglose != null && lCons.TblDesglose.Rows.Count > 0)
            {
                if (AGrafica.Series.Count == 0)
                {
                    AGrafica.Series.Add("Series1");
                }
                if (AGrafica.ChartAreas.Count == 0)
                {
                    AGrafica.ChartAreas.Add("ChartArea1");
                }
                // Establecer como valores las leyendas que correpsondan
                // (Ej:  0-30, 31-60 y 61-90 o 0-15, 16-30 y 31-45 )
                AGrafica.ChartAreas["ChartArea1"].AxisY.LabelStyle.Format = "#,##0";
                lParams[0] = lCons.TblDesglose;
                lParams[1] = TextoRangoPorVencer1;
                lParams[2] = TextoRangoPorVencer2;
                lParams[3] = TextoRangoPorVencer3;
                lGrafica.ConfigurarGraficaPorVencer(AGrafica, lParams);
            }
        }

        protected override string GetNombrePredefinida()
        {
            return "Cartera";
        }

        /// <summary>
        /// A predefined query is titled "Cartera"; a favourite takes the name stored on the session
        /// query.
        /// </summary>
        protected override string ObtenerNombreConsulta()
        {
            string lNombre;
            if (EsConsultaPredefinida)
                lNombre = GetNombrePredefinida();
            else
                lNombre = Consulta.NombreConsultaFavorita;
            return lNombre;
        }

        protected override ImspPersConsulta GetPersistorConsulta()
        {
            return new TmspPersConsCxCCartera();
        }

        protected override ImspConsulta GetConsulta()
        {
            return new TmspConsCxCCartera();
        }

        protected override void ValidarPermisos()
        {
            // Throws TmspException for the current global user when the "C10" privilege check
            // fails; the base class decides where this is called.
            if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C10"))
            {
                throw new TmspException(0, "No tiene el permiso para ver esta página.");
            }
        }

        /// <summary>
        /// Rebuilds the selection lists from the posted model, for example after the filter type
        /// changes, and returns only the Parametros partial. It uses the override, so the default
        /// currency is selected.
        /// </summary>
        public ActionResult ActionRefrescarFiltros(TmspCxcCarteraModel AModel)
        {
            this.Modelo = AModel;
            ConfigurarListas();
            return PartialView("Parametros", this.Modelo);
        }

        protected override void CargarConsultaFavorita()
        {
            try
            {
                // If the favourite cannot be loaded, or is not a cartera query, a blank query
                // takes its place so the page still opens.
                Consulta = (TmspConsCxCCartera)RecuperarOpciones(new Guid(ConsultaFavoritaId));
            }
            catch
            {
                Consulta = (TmspConsCxCCartera)GetConsulta();
            }
        }

        public ActionResult ActionAgregarFavorita()
        {
            // A fresh model is enough because the dialog only collects a name; FocoId names the
            // input that receives focus.
            this.Modelo = new TmspCxcCarteraModel()
            {
                TituloPagina = cTituloAddFav,
                FocoId = "txtbxNombreFav",
            };

            return PartialView("AgregarFavorita", Modelo);
        }

        public ActionResult ActionEliminarFavorita()
        {
            // After the favourite is removed, the browser is sent to the query menu, since this
            // query no longer exists to show.
            EliminarFavorita();
            return JSRedirect("MenuBrowse", "MenuConsultas");
        }

        public ActionResult ActionParametros()
        {
            try
            {
                // Any failure during setup sends the user to the home page. The lines after it use
                // Modelo, which that setup must have assigned.
                AccionesInicialesConsulta();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }
            this.Modelo.TituloPagina = ObtenerNombreConsulta();
            this.Modelo.FocoId = "txtbxMaxVencidos";
            return View("Index", this.Modelo);
        }

        /// <summary>
        /// Sends the mail through the component that ActionEnviarCorreo stored in ObjEnviarCorreo.
        /// ModelState is cleared on error so the partial renders the model's values instead of the
        /// posted ones. On success the browser goes back to the results.
        /// </summary>
        public ActionResult ActionProcesarEnviarCorreo(TmspCxcCarteraModel AModelo)
        {
            this.Modelo = AModelo;

            try
            {
                this.ObjEnviarCorreo.Vista = Modelo;
                this.ObjEnviarCorreo.EnviarSelected();
            }
            catch (TmspException e)
            {
                this.ModelState.Clear();
                // Only TmspException carries the details used to move focus to the faulty field;
                // other exceptions just show their message.
                FocoErrorEnviarCorreo(e, Modelo);
                Modelo.Error.Add(e.MessageBrilalin);
                return PartialView("EnviarCorreo", this.Modelo);
            }
            catch (Exception e)
            {
                this.ModelState.Clear();
                Modelo.Error.Add(e.Message);
                return PartialView("EnviarCorreo", this.Modelo);
            }

            return RedirectToAction("ActionConsulta");
        }

        public ActionResult ActionProcesarFavorita(TmspCxcCarteraModel AModel)
        {
            AModel.TituloPagina = cTituloAddFav;
            try
            {
                // The name is set on the session query before AltaFavorita, so the stored
                // favourite carries it.
                Consulta.NombreConsultaFavorita = AModel.NombreFavorita;
                AltaFavorita(Consulta);
            }
            catch (TmspException e)
            {
                AModel.Error.Add(e.MessageBrilalin);
                return PartialView("AgregarFavorita", AModel);
            }
            catch (Exception e)
            {
                AModel.Error.Add(e.Message);
                return PartialView("AgregarFavorita", AModel);
            }

            AModel.TituloPagina = Consulta.NombreConsultaFavorita;
            return RedirectToAction("ActionConsulta");
        }

        protected override void CargarConsultaPredefinida()
        {
            try
            {
                // The predefined query is loaded under a fixed id; any failure, including a wrong
                // type, falls back to a blank query.
                Consulta = (TmspConsCxCCartera)RecuperarOpciones(TmspPersConsulta.cIdConsultaPredefinida);
            }
            catch
            {
                Consulta = (TmspConsCxCCartera)GetConsulta();
            }
        }

        protected override TmspViewModelCEO GetModelo()
        {
            return this.Modelo;
        }

        /// <summary>
        /// Always builds a new model and lists. The session query is replaced only when
        /// ACrearConsulta is true. The title is set last because ObtenerNombreConsulta reads
        /// Consulta for favourites.
        /// </summary>
        protected override void CrearObjetosConsulta(bool ACrearConsulta)
        {
            Modelo = new TmspCxcCarteraModel();
            ConfigurarListas();
            if (ACrearConsulta)
                Consulta = new TmspConsCxCCartera();
            this.Modelo.CancelarVisible = this.CancelarVisible;
            this.Modelo.TituloPagina = ObtenerNombreConsulta();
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
            // Modelo must have been set by AccionesRegresarAParametros for this view to render.
            return View("Index", Modelo);
        }

        /// <summary>
        /// Order: validate, turn a favourite into the predefined query, load parameters and fetch,
        /// then show results. On a validation error or an empty result the Parametros partial is
        /// shown again.
        /// </summary>
        public ActionResult ActionProcesarParametros(TmspCxcCarteraModel AModelo)
        {
            Modelo = AModelo;
            try
            {
                Modelo.ValidarParametros();
            }
            catch (TmspException e)
            {
                ConfigurarListas(false);
                Modelo.Error.Add(e.MessageBrilalin);
                ModelState.Clear();
                return PartialView("Parametros", Modelo);
            }
            ConvertirFavoritaAPredefinida();
            GenerarConsulta(true, cNumRegistrosPorPagina, true);
            if (HayDatos)
            {
                ModelState.Clear();
                return PartialView("Consulta", Modelo);
            }
            else
            {
                Modelo.Error.Add(cErrorNoHayDatos);
                ConfigurarListas(false);
                // Cancel is hidden when no data came back, since there are no results to return
                // to.
                Modelo.CancelarVisible = false;
                ModelState.Clear();
                return PartialView("Parametros", Modelo);
            }
        }

        public ActionResult GraficaTotales()
        {
            // Each chart request builds a new chart from the tables already in the session query;
            // nothing is fetched here.
            var lChart = new Chart();
            ConfigurarGraficaTotales(lChart);
            return GraficaToMemStream(lChart);
        }

        public ActionResult GraficaVencido()
        {
            var lChart = new Chart();
            ConfigurarGraficaVencido(lChart);
            return GraficaToMemStream(lChart);
        }

        public ActionResult GraficaPorVencer()
        {
            var lChart = new Chart();
            ConfigurarGraficaPorVencer(lChart);
            return GraficaToMemStream(lChart);
        }

        public ActionResult ActionConsulta()
        {
            // Shows the last results again without fetching or reloading parameters. The tables
            // already in session are copied into a fresh model.
            Modelo = new TmspCxcCarteraModel();
            ConfigurarListas();
            CargarParametrosEnModeloVista();
            GenerarConsulta(false, cNumRegistrosPorPagina, false);           
            return PartialView("Consulta", Modelo);
        }

        /// <summary>
        /// Parameters must be loaded before ObtenerDatos or the fetch would use the old values. A
        /// predefined query is saved after each run, so it reopens with its last parameters.
        /// </summary>
        protected void GenerarConsulta(bool AObtenerDatosConsulta, int ANumRegistrosPorPagina, bool ACargarParamsEnConsulta)
        {
            Modelo.TituloPagina = ObtenerNombreConsulta();
            // The posted TituloPagina would otherwise win over the new value when the view
            // renders.
            ModelState.Remove("TituloPagina");
            if (ACargarParamsEnConsulta)
                CargarParametrosEnObjetoConsulta();
            if (AObtenerDatosConsulta)
                GetPersistorConsulta().ObtenerDatos(Consulta);
            LlenarDatosConsulta();
            if (EsConsultaPredefinida)
                GuardarConsulta(false, "", Consulta);
            Modelo.EsConsultaDefault = EsConsultaPredefinida;
        }

        /// <summary>
        /// Reads only row 0 of each table, through DataRow cell ToString, so a DBNull cell shows as
        /// an empty string. A missing column name throws ArgumentException.
        /// </summary>
        private void LlenarDatosConsulta()
        {
            Modelo.NombreFiltro = ObtenerNombreFiltro(Modelo.AnalizarPorSeleccionado, Modelo.IdFiltroSeleccionado);
            var lConsulta = Consulta;

            // Base de la consulta
            var lMoneda = new TmspBoMoneda { Id = lConsulta.MonedaId };
            lMoneda.Recuperar(false);
            // The currency symbol is shown only for a non-local currency; amounts in the local
            // currency carry no symbol.
            if (!lMoneda.EsMonedaLocal)
            {
                Modelo.MonedaSaldoActual = lMoneda.Simbolo;
                Modelo.MonedaSaldoPorAcreditar = lMoneda.Simbolo;
                Modelo.MonedaAnticipos = lMoneda.Simbolo;
            }
            else
            {
                Modelo.MonedaSaldoActual = String.Empty;
                Modelo.MonedaSaldoPorAcreditar = String.Empty;
                Modelo.MonedaAnticipos = String.Empty;
            }

            Modelo.EncabezadoTotales = String.Empty;
            // For example, a zone filter named "Norte" gives the header "Zona: Norte". Any other
            // filter type gives just the name.
            if (lConsulta.FiltrarConsulta)
            {
                switch (lConsulta.TipoFiltro)
                {
                    case TmspConsCxCCartera.TmspFiltroConsulta.tipoDeClientes:
                        Modelo.EncabezadoTotales = "Tipo: ";
                        break;
                    case TmspConsCxCCartera.TmspFiltroConsulta.zonaDeClientes:
                        Modelo.EncabezadoTotales = "Zona: ";
                        break;
                }
                Modelo.EncabezadoTotales += lConsulta.NombreFiltro;
            }

            if (lConsulta.TblTotales != null && lConsulta.TblTotales.Rows.Count > 0)
            {
                Modelo.SaldoActual = lConsulta.TblTotales.Rows[0]["SALDO_CXC"].ToString();
                Modelo.SaldoPorAcreditar = lConsulta.TblTotales.Rows[0]["SALDO_XACR"].ToString();
                Modelo.Anticipos = lConsulta.TblTotales.Rows[0]["SALDO_ANTICIPOS"].ToString();

                Modelo.SaldoVencido = lConsulta.TblTotales.Rows[0]["SALDO_VENCIDO"].ToString();
                Modelo.PercSaldoVencido = lConsulta.TblTotales.Rows[0]["PERC_SALDO_VENCIDO"].ToString();

                Modelo.SaldoPorVencer = lConsulta.TblTotales.Rows[0]["SALDO_X_VENCER"].ToString();
                Modelo.PercSaldoPorVencer = lConsulta.TblTotales.Rows[0]["PERC_SALDO_POR_VENCER"].ToString();
            }

            if (lConsulta.TblDesglose != null && lConsulta.TblDesglose.Rows.Count > 0)
            {
                // Vencidos
                Modelo.Periodo1Vencido = lConsulta.TblDesglose.Rows[0]["SALDO_VENCIDO_PER1"].ToString();
                Modelo.PercPeriodo1Vencido = lConsulta.TblDesglose.Rows[0]["PERC_SALDO_VENCIDO_PER1"].ToString();
                Modelo.Periodo2Vencido = lConsulta.TblDesglose.Rows[0]["SALDO_VENCIDO_PER2"].ToString();
                Modelo.PercPeriodo2Vencido = lConsulta.TblDesglose.Rows[0]["PERC_SALDO_VENCIDO_PER2"].ToString();
                Modelo.Periodo3Vencido = lConsulta.TblDesglose.Rows[0]["SALDO_VENCIDO_PER3"].ToString();
                Modelo.PercPeriodo3Vencido = lConsulta.TblDesglose.Rows[0]["PERC_SALDO_VENCIDO_PER3"].ToString();

                // Por Vencer
                Modelo.Periodo1PorVencer = lConsulta.TblDesglose.Rows[0]["SALDO_X_VENCER_PER1"].ToString();
                Modelo.PercPeriodo1PorVencer = lConsulta.TblDesglose.Rows[0]["PERC_SALDO_X_VENCER_PER1"].ToString();
                Modelo.Periodo2PorVencer = lConsulta.TblDesglose.Rows[0]["SALDO_X_VENCER_PER2"].ToString();
                Modelo.PercPeriodo2PorVencer = lConsulta.TblDesglose.Rows[0]["PERC_SALDO_X_VENCER_PER2"].ToString();
                Modelo.Periodo3PorVencer = lConsulta.TblDesglose.Rows[0]["SALDO_X_VENCER_PER3"].ToString();
                Modelo.PercPeriodo3PorVencer = lConsulta.TblDesglose.Rows[0]["PERC_SALDO_X_VENCER_PER3"].ToString();
            }
        }

        /// <summary>
        /// Builds an HTML copy of the results with int.MaxValue as the page size, adds the charts,
        /// and attaches the file before opening the email form.
        /// </summary>
        public ActionResult ActionEnviarCorreo()
        {
            Modelo = new TmspCxcCarteraModel();

            ConfigurarListas();
            CargarParametrosEnModeloVista();
            GenerarConsulta(false, int.MaxValue, false);
            // Non-printable items are hidden only while the HTML is rendered.
            Modelo.OcultarItemsNoImprimibles = true;

            // Render HTML
            var lHTML = RenderRazorViewToString("Consulta.mobile", Modelo);

            // Reset so that later renders of the same model show the interactive items again.
            Modelo.OcultarItemsNoImprimibles = false;

            var lLstCharts = new List<Chart>();

            // Anexar Imagenes en base64 (se recomienda menos de 64Kb c/u):
            var lChart = new Chart();
            ConfigurarGraficaTotales(lChart);
            lLstCharts.Add(lChart);

            lChart = new Chart();
            ConfigurarGraficaVencido(lChart);
            lLstCharts.Add(lChart);

            lChart = new Chart();
            ConfigurarGraficaPorVencer(lChart);
            lLstCharts.Add(lChart);

            // The images are written into the HTML string, which is passed by ref so the caller
            // gets the changed text.
            InsertarGraficasBase64(ref lHTML, lLstCharts);

            // El nombre y titulo del archivo anexo es de la consulta favorita
            var lNomArchivoAnexo = GetNombreArchivoAnexo(Consulta.NombreConsultaFavorita);

            // Anexar archivo HTML a la respuesta
            EscribirHTMLPagina(lHTML, lNomArchivoAnexo, ObtenerNombreConsulta());

            // Modelo necesario para enviar correos
            PrepararEnviarCorreo("CxCCartera", Consulta.NombreConsultaFavorita);

            var lEnviarCorreo = new TmspCompControllerEnviarCorreo(Modelo)
            {
                PersDatosPageCorreo = this.PersDatosCorreo,
            };
            try
            {
                lEnviarCorreo.AccionesIniciales();
            }
            catch (TmspException e)
            {
                Modelo.Error.Add(e.MessageBrilalin);
                // The flag is set only when the exception's Referencia is "ExistenPreferencias".
                Modelo.ErrorRecuperarPrefsCorreo = (e.Referencia == "ExistenPreferencias");
                Modelo.TituloPagina = cTituloEnviarCorreo;
                ModelState.Remove("TituloPagina");
                return PartialView("EnviarCorreo", Modelo);
            }
            // The component is stored only after its setup succeeds.
            this.ObjEnviarCorreo = lEnviarCorreo;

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
            catch
            {
                return RedirectToAction("Index", "Home");
            }

            this.Modelo.TituloPagina = ObtenerNombreConsulta();
            // Fetches data but keeps the parameters already stored in the favourite, instead of
            // reading them from the model.
            GenerarConsulta(true, cNumRegistrosPorPagina, false);
            
            return View("IndexConsulta", Modelo);
        }
    }
}
