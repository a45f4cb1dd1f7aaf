/*
 * Runs the yearly sales query screen: it gathers parameters, fetches data, shows totals, details
 * and a chart, saves favourites and prepares the result for mail. The query object lives in
 * session state under "Consulta" and carries parameters and result tables between requests, while
 * the view model Modelo is set by each action that renders. CargarParametrosEnModeloVista and
 * CargarParametrosEnObjetoConsulta copy parameters between the two. GenerarConsulta fetches
 * through the persistor from GetPersistorConsulta and then fills the model's lists and header.
 * Redisplay actions such as ActionConsulta, Grafica and ActionEnviarCorreo read the tables already
 * held by the session query.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.UI.DataVisualization.Charting;
using BrilalinComun;
using BrilalinComunMVC;
using BrilalinComunMVC.Controllers;
using BrilalinComunMVC.ViewModels;
using BrilalinConsultas;
using EvbeRix.ViewModels;
using BrilalinVentas;
using BrilalinVentas.Comportamientos;
using System.Data;
using BrilalinComunWeb;


namespace EvbeRix.Controllers
{
    public class VentasAnioController : TmspConsultaControllerBase, ImspControllerConsultaVentas
    {
        #region Propiedades

        /// <summary>
        /// Set by each action before use: MVC builds a new controller per request, so a value left
        /// here does not reach the next request.
        /// </summary>
        public TmspVentasAnioModel Modelo { get; set; }

        /// <summary>
        /// Session state keeps parameters and fetched tables across requests; the as cast returns
        /// null when nothing is stored or the stored object is of another type.
        /// </summary>
        public virtual TmspConsVentasAnio Consulta
        {
            get
            {
                return Session["Consulta"] as TmspConsVentasAnio;
            }
            set
            {
                Session["Consulta"] = value;
            }
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Fills the selection lists from ListasSeleccion, passing whether this is an article query
        /// and whether it is a client query.
        /// </summary>
        protected override void ConfigurarListas()
        {
            Modelo.LlenarListas(ListasSeleccion, this.EsConsultaArticulo, this.EsConsultaCliente);
        }

        /// <summary>
        /// Copies the session query's parameters into the view model, the reverse of
        /// CargarParametrosEnObjetoConsulta; the session query must not be null.
        /// </summary>
        protected override void CargarParametrosEnModeloVista()
        {
            TmspConsVentasAnio lConsulta = this.Consulta;

            string lAnalizarPor = String.Empty;

            // When Anio is 0 the shown year comes from GetFechaHoraServer rather than from the
            // saved query.
            if(lConsulta.Anio != 0)
            {
                Modelo.AnioConsulta = lConsulta.Anio.ToString(System.Globalization.CultureInfo.CurrentCulture);
            }
            else
            {
                Modelo.AnioConsulta = TmspInfoServerBd.GetFechaHoraServer().Year.ToString(System.Globalization.CultureInfo.CurrentCulture);
            }

            // Maps the filter type to its view label; these strings must match the cases in
            // CargarParametrosEnObjetoConsulta exactly, or the round trip drops the filter. Any
            // other type leaves the label empty.
            switch(lConsulta.TipoFiltro)
            {
                case TmspConsVentasAnio.TmspFiltroConsulta.tpLinea:
                    lAnalizarPor = "Línea de artículos";
                    break;
                case TmspConsVentasAnio.TmspFiltroConsulta.tpGrupoLineas:
                    lAnalizarPor = "Grupo de líneas";
                    break;
                case TmspConsVentasAnio.TmspFiltroConsulta.tpZona:
                    lAnalizarPor = "Zona de clientes";
                    break;
                case TmspConsVentasAnio.TmspFiltroConsulta.tpTipo:
                    lAnalizarPor = "Tipo de clientes";
                    break;
                case TmspConsVentasAnio.TmspFiltroConsulta.tpAlmacen:
                    lAnalizarPor = "Almacén";
                    break;
            }

            // The label is applied only if it is among the model's AnalizarPor options, so an
            // empty or unknown label keeps the model's current selection.
            if (Modelo.FindAnalizarPor(lAnalizarPor))
            {
                Modelo.AnalizarPorSeleccionado = lAnalizarPor;
            }

            Modelo.IdFiltroSeleccionado = lConsulta.IdFiltro;

            Modelo.LlenarListas(ListasSeleccion, this.EsConsultaArticulo, this.EsConsultaCliente);

            Modelo.CompararAnioAnterior = lConsulta.CompararAnioAnterior;

            // Checked only when there is at least one AnalizarPor option and the saved query was
            // filtered; with no options it is always unchecked.
            Modelo.AnalizarPorChecked = Modelo.AnalizarPor.Count > 0 && lConsulta.FiltrarConsulta;

            string lVentasEn = String.Empty;
            // The behaviour object writes the selected value into lVentasEn through the ref
            // argument.
            GetObjetoComportamientoVentas().CargarTipoDatosEnSelector(lConsulta, ref lVentasEn);

            Modelo.VentasEnSeleccionado = lVentasEn;

            if (this.EsConsultaArticulo)
            {
                Modelo.ArticuloId = this.ArticuloId;
            }

            if (this.EsConsultaCliente)
            {
                Modelo.ClienteId = this.ClienteId;
            }
        }

        /// <summary>
        /// Copies the view model's parameters into the session query before a fetch, the reverse of
        /// CargarParametrosEnModeloVista.
        /// </summary>
        protected override void CargarParametrosEnObjetoConsulta()
        {
            TmspConsVentasAnio lConsulta = this.Consulta;
         
            // Int32.Parse uses the current culture and throws for text that is not an int; in
            // ActionProcesarParametros this runs only after ValidarParametros.
            lConsulta.Anio = Int32.Parse(Modelo.AnioConsulta);

            lConsulta.CompararAnioAnterior = Modelo.CompararAnioAnterior;

            lConsulta.FiltrarConsulta = Modelo.AnalizarPorChecked;

            lConsulta.IncluirDatosPdV = true;

            // Predefined queries share the fixed id cIdConsultaPredefinida, while favourites use
            // their own id; new Guid throws FormatException if ConsultaFavoritaId is not a valid
            // GUID.
            if(this.EsConsultaPredefinida)
            {
                lConsulta.Id = TmspPersConsulta.cIdConsultaPredefinida;
            }
            else
            {
                lConsulta.Id = new Guid(this.ConsultaFavoritaId);
            }

            // Filter fields are written only when the box is checked; otherwise the old
            // TipoFiltro, IdFiltro and NombreFiltro stay on the session query while
            // FiltrarConsulta is false.
            if(Modelo.AnalizarPorChecked)
            {
                // An unmatched label leaves TipoFiltro unchanged, but the id and name below are
                // still copied.
                switch(Modelo.AnalizarPorSeleccionado)
                {
                    case "Línea de artículos":
                        lConsulta.TipoFiltro = TmspConsVentasAnio.TmspFiltroConsulta.tpLinea;
                        break;

                    case "Grupo de líneas":
                        lConsulta.TipoFiltro = TmspConsVentasAnio.TmspFiltroConsulta.tpGrupoLineas;
                        break;

                    case "Zona de clientes":
                        lConsulta.TipoFiltro = TmspConsVentasAnio.TmspFiltroConsulta.tpZona;
                        break;

                    case "Tipo de clientes":
                        lConsulta.TipoFiltro = TmspConsVentasAnio.TmspFiltroConsulta.tpTipo;
                        break;

                    case "Almacén":
                        lConsulta.TipoFiltro = TmspConsVentasAnio.TmspFiltroConsulta.tpAlmacen;
                        break;
                }
                lConsulta.IdFiltro = Modelo.IdFiltroSeleccionado;
                lConsulta.NombreFiltro = Modelo.AnalizarPorSeleccionado;
            }

            lConsulta.TipoVenta = TmspConsVentasAnio.TmspTipoVenta.tpGeneral;

            GetObjetoComportamientoVentas().CargarTipoDatosEnConsulta(lConsulta, Modelo.VentasEnSeleccionado);
        }

        /// <summary>
        /// Builds the chart from the session query's breakdown table; with no table or no rows the
        /// chart is left untouched.
        /// </summary>
        protected void ConfigurarGrafica(Chart AGrafica)
        {
            TmspConsVentasAnio lConsulta = this.Consulta;

            if(lConsulta.TblDesglose != null && lConsulta.TblDesglose.Rows.Count > 0)
            {
                // Series and the area are added only to an empty chart, so a chart that already
                // has them gets no duplicates.
                if(AGrafica.Series.Count == 0)
                {
                    AGrafica.Series.Add("Series1");
                    AGrafica.Series.Add("Series2");
                }

                if(AGrafica.ChartAreas.Count == 0)
                {
                    AGrafica.ChartAreas.Add("ChartArea1");
                }

                // Grouped thousands with no decimals: 1234567.4 shows as 1,234,567 under a culture
                // that uses comma separators.
                AGrafica.ChartAreas["ChartArea1"].AxisY.LabelStyle.Format = "#,##0";

                // The array holds the table, the year, and then the comparison year or 0: for Anio
                // = Y it is Y - 1 with comparison and 0 without.
                object[] lTablas = new object[3];
                lTablas[0] = lConsulta.TblDesglose;
                lTablas[1] = lConsulta.Anio;
                if(lConsulta.CompararAnioAnterior)
                {
                    lTablas[2] = lConsulta.Anio - 1;
                }
                else
                {
                    lTablas[2] = 0;
                }

                new TmspGraficaConsVentasAnio().ConfigurarGrafica(AGrafica, lTablas);

                // The array is also kept in session state under TablasGrafica.
                Session["TablasGrafica"] = lTablas;
            }
        }

        /// <summary>
        /// This text matches the Descripcion that MenuConsultasController uses for the same menu
        /// item.
        /// </summary>
        protected override string GetNombrePredefinida()
        {
            return "Ventas del año";
        }

        /// <summary>
        /// Titles of non-predefined queries come from the session query, so that query must be
        /// present.
        /// </summary>
        protected override string ObtenerNombreConsulta()
        {
            string lTitulo;
            if (this.EsConsultaPredefinida)
            {
                lTitulo = GetNombrePredefinida();
            }
            else
            {
                lTitulo = this.Consulta.NombreConsultaFavorita;
            }

            return lTitulo;
        }

        /// <summary>
        /// Presenta la información que es mostrada en la sección encabezado de la vista de consulta
        /// </summary>
        protected void LlenarEncabezado()
        {
            string lNombreElemento = Modelo.NombreElemento;
            GetObjetoComportamientoVentas().MostrarNombreElemento(ref lNombreElemento);

            // The filter name comes from the selected label and filter id through
            // ObtenerNombreFiltro.
            Modelo.NombreFiltro = ObtenerNombreFiltro(Modelo.AnalizarPorSeleccionado, Modelo.IdFiltroSeleccionado);
        }

        /// <summary>
        /// A new behaviour object is built on every call and given this controller.
        /// </summary>
        protected TmspComportamientoConsVentas GetObjetoComportamientoVentas()
        {
            return new TmspComportamientoConsVentas(this);
        }

        /// <summary>
        /// Picks the data strategy by query type: clients and articles have their own, while
        /// all-records, unassigned and any other type use the Todas strategy.
        /// </summary>
        protected override ImspPersConsulta GetPersistorConsulta()
        {
            ImspStrtgyConsVentasAnio lStrategyConsulta;

            if (this.TipoConsulta != TmspTipoConsulta.tpNoAsignado)
            {
                switch (this.TipoConsulta)
                {
                    case TmspTipoConsulta.tpTodos:
                        lStrategyConsulta = new TmspStrtgyConsVentasAnioTodas();
                        break;

                    case TmspTipoConsulta.tpClientes:
                        lStrategyConsulta = new TmspStrtgyConsVentasAnioCliente();
                        break;

                    case TmspTipoConsulta.tpArticulos:
                        lStrategyConsulta = new TmspStrtgyConsVentasAnioArticulo();
                        break;

                    default:
                        lStrategyConsulta = new TmspStrtgyConsVentasAnioTodas();
                        break;
                }
            }
            else
            {
                lStrategyConsulta = new TmspStrtgyConsVentasAnioTodas();
            }   

            return new TmspPersConsVentasAnio(lStrategyConsulta);
        }

        /// <summary>
        /// Creates an empty query whose type follows TipoConsulta; client and article queries also
        /// take the id this controller holds, and every other case becomes all clients.
        /// </summary>
        protected override ImspConsulta GetConsulta()
        {
            TmspConsVentasAnio lConsulta = new TmspConsVentasAnio();

            if (this.TipoConsulta != TmspTipoConsulta.tpNoAsignado)
            {
                switch (this.TipoConsulta)
                {
                    case TmspTipoConsulta.tpTodos:
                        lConsulta.TipoConsulta = TmspTiposComunesVentas.TmspTipoConsultaVentas.tpTodosClientes;
                        break;

                    case TmspTipoConsulta.tpClientes:
                        lConsulta.TipoConsulta = TmspTiposComunesVentas.TmspTipoConsultaVentas.tpCliente;
                        lConsulta.ClienteId = this.ClienteId;
                        break;

                    case TmspTipoConsulta.tpArticulos:
                        lConsulta.TipoConsulta = TmspTiposComunesVentas.TmspTipoConsultaVentas.tpArticulo;
                        lConsulta.ArticuloId = this.ArticuloId;
                        break;

                    default:
                        lConsulta.TipoConsulta = TmspTiposComunesVentas.TmspTipoConsultaVentas.tpTodosClientes;
                        break;
                }
            }
            else
            {
                lConsulta.TipoConsulta = TmspTiposComunesVentas.TmspTipoConsultaVentas.tpTodosClientes;
            }   

            return lConsulta;
        }

        /// <summary>
        /// The cast throws InvalidCastException if the recovered query does not implement
        /// ImspConsultaVentasArtCli.
        /// </summary>
        protected override void ConfigurarConsultaRecuperada(ImspConsulta AConsulta)
        {
            GetObjetoComportamientoVentas().ConfigurarConsultaRecuperada((ImspConsultaVentasArtCli) AConsulta);
        }

        protected override void ValidarPermisos()
        {
            GetObjetoComportamientoVentas().ValidarPermisosConsultaVentas();
        }

        /// <summary>
        /// Rebuilds the selection lists for the posted parameters and returns only the parameters
        /// partial.
        /// </summary>
        public ActionResult ActionRefrescarFiltros(TmspVentasAnioModel AModel)
        {
            this.Modelo = AModel;

            this.ConfigurarListas();

            return this.PartialView("Parametros", this.Modelo);
        }

        /// <summary>
        /// Any exception from AccionesRegresarAParametros sends the user to Home's Index.
        /// </summary>
        public ActionResult ActionRegresarAParametros()
        {
            try
            {
                this.AccionesRegresarAParametros();
            }
            catch
            {
                return this.RedirectToAction("Index", "Home");
            }

            return this.View("Index", this.Modelo);
        }

        /// <summary>
        /// Any failure, such as an id that is not a GUID or saved options of another type, falls
        /// back to a new query from GetConsulta.
        /// </summary>
        protected override void CargarConsultaFavorita()
        {
            try
            {
                this.Consulta  = (TmspConsVentasAnio)RecuperarOpciones(new Guid(this.ConsultaFavoritaId));
            }
            catch
            {
                this.Consulta = (TmspConsVentasAnio)this.GetConsulta();
            }
        }

        /// <summary>
        /// The entry action sends failed initial steps to Home; otherwise it sets the title and
        /// focus, and when FRedirigirAConsulta is set (see CargarConsultaPredefinida) it skips the
        /// form through ActionConsultaDirecta.
        /// </summary>
        public ActionResult ActionParametros()
        {
            try
            {
                this.AccionesInicialesConsulta();
            }
            catch
            {
                return this.RedirectToAction("Index", "Home");
            }

            Modelo.TituloPagina = ObtenerNombreConsulta();

            Modelo.FocoId = "spnbxAnio";

            if(this.FRedirigirAConsulta)
            {
                return this.RedirectToAction("ActionConsultaDirecta");
            }

            return this.View("Index", this.Modelo);
        }

        /// <summary>
        /// Acción ejecutada la primera ocasión que accesa a la vista de captura de favorita   
        /// </summary>
        public ActionResult ActionProcesarFavorita(TmspVentasAnioModel AModel)
        {
            AModel.TituloPagina = cTituloAddFav;

            // A TmspException shows its MessageBrilalin and any other exception shows its Message,
            // and both redisplay AgregarFavorita; the more specific catch must stay first.
            try
            {
                this.Consulta.NombreConsultaFavorita = AModel.NombreFavorita;

                this.AltaFavorita(this.Consulta);
            }
            catch (TmspException lEx)
            {
                AModel.Error.Add(lEx.MessageBrilalin);
                return this.PartialView("AgregarFavorita", AModel);
            }
            catch (Exception lEx)
            {
                AModel.Error.Add(lEx.Message);
                return this.PartialView("AgregarFavorita", AModel);
            }

            //Indica al presentador la página destino
            AModel.TituloPagina = this.Consulta.NombreConsultaFavorita;

            // On success ActionConsulta redraws the favourite from the session query.
            return this.RedirectToAction("ActionConsulta");
        }

        /// <summary>
        /// The flag is cleared first, so a redirect is asked for only when predefined options were
        /// recovered for a client or article query; on failure a new query is used and there is no
        /// redirect.
        /// </summary>
        protected override void CargarConsultaPredefinida()
        {
            this.FRedirigirAConsulta = false;

            try
            {
                this.Consulta = (TmspConsVentasAnio) RecuperarOpciones(TmspPersConsulta.cIdConsultaPredefinida);

                if(this.EsConsultaCliente || this.EsConsultaArticulo)
                {
                    this.FRedirigirAConsulta = true;
                }
            }
            catch
            {
                this.Consulta = (TmspConsVentasAnio)this.GetConsulta();
            }
        }

        protected override TmspViewModelCEO GetModelo()
        {
            return this.Modelo;
        }

        /// <summary>
        /// With ACrearConsulta false the session query is kept; with true it is replaced by an
        /// empty one before the title is read.
        /// </summary>
        protected override void CrearObjetosConsulta(bool ACrearConsulta)
        {
            this.Modelo = new TmspVentasAnioModel();

            this.ConfigurarListas();

            if (ACrearConsulta)
            {
                this.Consulta = new TmspConsVentasAnio();
            }

            Modelo.CancelarVisible = CancelarVisible;

            Modelo.TituloPagina = ObtenerNombreConsulta();
        }

        /// <summary>
        /// Article and client ids are copied from the controller onto the posted model.
        /// </summary>
        public ActionResult ActionProcesarParametros(TmspVentasAnioModel AModelo)
        {
            this.Modelo = AModelo;

            if(this.EsConsultaArticulo)
            {
                this.Modelo.ArticuloId = this.ArticuloId;
            }

            if(this.EsConsultaCliente)
            {
                this.Modelo.ClienteId = this.ClienteId;
            }

            try
            {
                this.Modelo.ValidarParametros();
            }
            catch(TmspException lEx)
            {
                this.ConfigurarListas();
                this.Modelo.Error.Add(lEx.MessageBrilalin);

                // Clearing ModelState makes the partial render the model's values, because MVC
                // helpers prefer the posted ModelState entries.
                this.ModelState.Clear();

                return this.PartialView("Parametros", this.Modelo);
            }

            ConvertirFavoritaAPredefinida();

            // Copies the parameters to the session query, fetches fresh data and fills the model.
            this.GenerarConsulta(true, cNumRegistrosPorPagina, true);

            // HayDatos chooses between the results partial and the parameters partial, which then
            // shows cErrorNoHayDatos with the cancel button hidden.
            if (this.HayDatos)
            {
                this.ModelState.Clear();

                //Regresa vista + datos almacenados
                return this.PartialView("Consulta", this.Modelo);
            }

            this.Modelo.Error.Add(cErrorNoHayDatos);

            this.ConfigurarListas();

            this.Modelo.CancelarVisible = false;

            this.ModelState.Clear();

            return this.PartialView("Parametros", this.Modelo);
        }

        /// <summary>
        /// Draws a new Chart on every request from the session query and returns it through
        /// GraficaToMemStream.
        /// </summary>
        public ActionResult Grafica()
        {
            Chart lGrafica = new Chart();

            this.ConfigurarGrafica(lGrafica);

            return GraficaToMemStream(lGrafica);
        }

        /// <summary>
        /// Redisplays results without copying parameters or fetching again, using the tables
        /// already in the session query.
        /// </summary>
        public ActionResult ActionConsulta()
        {
            this.Modelo = new TmspVentasAnioModel();

            this.ModelState.Clear();

            this.ConfigurarListas();

            this.CargarParametrosEnModeloVista();

            this.GenerarConsulta(false, cNumRegistrosPorPagina, false);

            return this.PartialView("Consulta", this.Modelo);
        }

        /// <summary>
        /// Fills the model from the session query, then fetches with those stored parameters; when
        /// there is no data, the full parameters page shows cErrorNoHayDatos.
        /// </summary>
        public ActionResult ActionConsultaDirecta()
        {
            this.Modelo = new TmspVentasAnioModel();

            this.ModelState.Clear();

            this.ConfigurarListas();

            this.CargarParametrosEnModeloVista();

            this.GenerarConsulta(true, cNumRegistrosPorPagina, false);

            if (!HayDatos)
            {
                Modelo.Error.Add(cErrorNoHayDatos);

                return this.View("Index", this.Modelo);
            }

            return this.View("IndexConsulta", this.Modelo);
        }

        /// <summary>
        /// Removes the favourite, then sends a script redirect to MenuBrowse of MenuConsultas.
        /// </summary>
        public ActionResult ActionEliminarFavorita()
        {
            EliminarFavorita();
           
            return this.JSRedirect("MenuBrowse","MenuConsultas");
        }

        /// <summary>
        /// Shared result builder: it sets the title, can copy parameters into the query and fetch
        /// data, then fills totals, details and header, and it saves predefined queries.
        /// </summary>
        protected void GenerarConsulta(bool AObtenerDatosConsulta, int ANumRegistrosPorPagina, bool ACargarParamsEnConsulta)
        {
            Modelo.TituloPagina = ObtenerNombreConsulta();
            // Removed from ModelState so the view shows the title just set instead of a posted
            // value.
            this.ModelState.Remove("TituloPagina");

            // Parameters must reach the query before the fetch below, or the data would be fetched
            // with the old ones.
            if (ACargarParamsEnConsulta)
            {
                CargarParametrosEnObjetoConsulta();
            }

            //Acciones que se ejecutan sólo una vez
            if(AObtenerDatosConsulta)
            {
                this.GetPersistorConsulta().ObtenerDatos(this.Consulta);
            }

            this.LlenarListasModelo();

            LlenarEncabezado();

            //Si se encuentra en consulta predefinida la guarda
            if (this.EsConsultaPredefinida)
            {
                // Each time this runs for a predefined query, the query is saved with its current
                // parameters.
                this.GuardarConsulta(false, "", this.Consulta);
            }

            //Se están ejecutando consultas predefinidas
            Modelo.EsConsultaDefault = EsConsultaPredefinida;
        }

        /// <summary>
        /// Totals are filled first, then details; both read the session query's tables.
        /// </summary>
        private void LlenarListasModelo()
        {
            this.LlenarListaTotales();

            this.LlenarListaDetalles();
        }

        /// <summary>
        /// Rebuilds the detail list with one item per breakdown row; TblDesglose must be set, and
        /// each row needs the columns NOMBRE, VENTA_CANTIDAD_ACTUAL, VENTA_CANTIDAD_ANTERIOR and
        /// PERC, copied as text.
        /// </summary>
        private void LlenarListaDetalles()
        {
            this.Modelo.ListaDet.Clear();

            foreach(DataRow Fila in this.Consulta.TblDesglose.Rows)
            {
                TmspVentasItemListaDet1 lItem = new TmspVentasItemListaDet1() { 
                    Nombre = Fila["NOMBRE"].ToString(),
                    VentaCantidadActual = Fila["VENTA_CANTIDAD_ACTUAL"].ToString(),
                    VentaCantidadAnterior = Fila["VENTA_CANTIDAD_ANTERIOR"].ToString(),
                    Perc = Fila["PERC"].ToString()
                };

                this.Modelo.ListaDet.Add(lItem);
            }
        }

        /// <summary>
        /// Only the first totals row is read; with no table or no rows the model's totals keep
        /// their current values.
        /// </summary>
        private void LlenarListaTotales()
        {
            if (this.Consulta.TblTotales != null && this.Consulta.TblTotales.Rows.Count > 0)
            {
                DataRow Fila = this.Consulta.TblTotales.Rows[0];

                this.Modelo.VentaCantidadActual = Fila["VENTA_CANTIDAD_ACTUAL"].ToString();

                this.Modelo.PorcentajeTotal = Fila["PERC"].ToString();

                this.Modelo.VentaAnteriorTot = Fila["VENTA_CANTIDAD_ANTERIOR"].ToString();

            }
        }

        #endregion

        #region Enviar correo

        /// <summary>
        /// Builds the mail copy of the current results: renders the printable view to HTML, embeds
        /// the chart, writes the attachment page and prepares the mail controller.
        /// </summary>
        public ActionResult ActionEnviarCorreo()
        {
            Modelo = new TmspVentasAnioModel();

            this.ConfigurarListas();

            this.CargarParametrosEnModeloVista();

            // Int32.MaxValue replaces cNumRegistrosPorPagina for the mail copy, and no data is
            // fetched again.
            GenerarConsulta(false, Int32.MaxValue, false);

            // Non-printable items are hidden only while the HTML is rendered and then restored, so
            // the EnviarCorreo partial gets the normal model.
            Modelo.OcultarItemsNoImprimibles = true;
            string lCuerpoArchivo = this.RenderRazorViewToString("Consulta.mobile", Modelo);
            Modelo.OcultarItemsNoImprimibles = false;

            List<Chart> lGraficas = new List<Chart>();
            Chart lGrafica = new Chart();
            this.ConfigurarGrafica(lGrafica);
            lGraficas.Add(lGrafica);
            // The chart image goes into the HTML as Base64 through the ref string.
            InsertarGraficasBase64(ref lCuerpoArchivo, lGraficas);


            //Escribe página html
            string lArchivoAnexo = GetNombreArchivoAnexo(Consulta.NombreConsultaFavorita);
            this.EscribirHTMLPagina(lCuerpoArchivo, lArchivoAnexo, ObtenerNombreConsulta());

            //Prepara envío de correo
            this.PrepararEnviarCorreo("VentasDelAnio", Consulta.NombreConsultaFavorita);
            TmspCompControllerEnviarCorreo lControladorEnviarCorreo;
            lControladorEnviarCorreo = new TmspCompControllerEnviarCorreo(Modelo) { PersDatosPageCorreo = this.PersDatosCorreo };
           
            // On a TmspException the form still opens with the error, with
            // ErrorRecuperarPrefsCorreo set when Referencia is ExistenPreferencias, and
            // ObjEnviarCorreo is not replaced.
            try
            {
                lControladorEnviarCorreo.AccionesIniciales();
            }
            catch (TmspException lEx)
            {
                Modelo.Error.Add(lEx.MessageBrilalin);
                Modelo.ErrorRecuperarPrefsCorreo = lEx.Referencia == "ExistenPreferencias";
                Modelo.TituloPagina = cTituloEnviarCorreo;
                this.ModelState.Remove("TituloPagina");

                return this.PartialView("EnviarCorreo", Modelo);
            }

            // Kept for ActionProcesarEnviarCorreo, which sends through it.
            this.ObjEnviarCorreo = lControladorEnviarCorreo;
            Modelo.TituloPagina = cTituloEnviarCorreo;
            this.ModelState.Remove("TituloPagina");

            return this.PartialView("EnviarCorreo", Modelo);
        }

        /// <summary>
        /// Like ActionParametros, but it always fetches and shows results without copying form
        /// parameters into the query.
        /// </summary>
        public ActionResult ActionMostrarConsultaFavorita()
        {
            try
            {
                this.AccionesInicialesConsulta();
            }
            catch
            {
                return this.RedirectToAction("Index", "Home");
            }

            Modelo.TituloPagina = ObtenerNombreConsulta();

            this.GenerarConsulta(true, cNumRegistrosPorPagina, false);

            return this.View("IndexConsulta", this.Modelo);

        }

        /// <summary>
        /// Depends on ObjEnviarCorreo from an earlier ActionEnviarCorreo, and the posted model
        /// becomes its view before sending. Errors keep the mail form open, a TmspException also
        /// sets the focus, and success returns to ActionConsulta.
        /// </summary>
        public ActionResult ActionProcesarEnviarCorreo(TmspVentasAnioModel AModelo)
        {
            this.Modelo = AModelo;

            try
            {
                this.ObjEnviarCorreo.Vista = this.Modelo;
                this.ObjEnviarCorreo.EnviarSelected();
            }
            catch (TmspException lEx)
            {
                this.ModelState.Clear();
                this.FocoErrorEnviarCorreo(lEx, this.Modelo);
                Modelo.Error.Add(lEx.MessageBrilalin);
                return this.PartialView("EnviarCorreo", this.Modelo);
            }
            catch (Exception lEx)
            {
                this.ModelState.Clear();
                Modelo.Error.Add(lEx.Message);
                return this.PartialView("EnviarCorreo", this.Modelo);
            }

            return this.RedirectToAction("ActionConsulta");
        }

        #endregion

        #region Agregar favorita

        /// <summary>
        /// Opens the favourite-name form with its own title and the focus id txtbxNombreFav.
        /// </summary>
        public ActionResult ActionAgregarFavorita()
        {
            Modelo = new TmspVentasAnioModel() { TituloPagina = cTituloAddFav, FocoId = "txtbxNombreFav" };

            return this.PartialView("AgregarFavorita", Modelo);
        }

        #endregion
    }
}
