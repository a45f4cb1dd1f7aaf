/*
 * Runs a "largest sales" query for the web UI, keeping one query object in the user's session
 * between requests. Values move between a string-based view model (dates as dd/MM/yyyy, period and
 * breakdown shown as display labels) and the typed query object (enums, DateTime, int), in both
 * directions. A persistor, picked by the query type, fills the query's totals and breakdown
 * tables. Those tables are then copied into the model as a totals block and a paged detail list. A
 * usual request sequence is ActionParametros, then ActionProcesarParametros, which validates,
 * loads parameters and fetches data, then ActionRefrescarLista, ActionConsulta or
 * ActionEnviarCorreo, which reuse the data already stored in the session query without fetching it
 * again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Web;
using System.Web.Mvc;
using BrilalinComun;
using BrilalinVentas;
using EvbeRix.ViewModels;
using BrilalinComunMVC.Controllers;
using BrilalinComunMVC.ViewModels;

namespace EvbeRix.Controllers
{
    /// <summary>
    /// Controller for the largest-sales query. GetObjetoComportamientoVentas passes this instance
    /// to TmspComportamientoConsVentas, which handles selector loading, permissions and
    /// recovered-query setup for sales queries.
    /// </summary>
    public class VentasMayoresController : TmspConsultaControllerBase, ImspControllerConsultaVentas
    {
        #region Atributos

        /// <summary>
        /// View model for the current request. Each action assigns it, either new or from model
        /// binding, before calling helpers such as ConfigurarListas or GenerarConsulta, because
        /// those helpers dereference it directly.
        /// </summary>
        public TmspVentasMayoresModel Modelo { get; set; }

        /// <summary>
        /// Session-backed query shared by every action of the same session. The "as" cast returns
        /// null when the key is absent or holds another type.
        /// </summary>
        public virtual TmspConsVentasMayores Consulta
        {
            get { return Session["Consulta"] as TmspConsVentasMayores; }
            set { Session["Consulta"] = value; }
        }     
   
        #endregion
        #region Metodos

        /// <summary>
        /// Fills the selection lists on Modelo, passing the article and client flags so the options
        /// can differ for queries scoped to one article or client. CargarParametrosEnModeloVista
        /// depends on the breakdown list built here.
        /// </summary>
        protected override void ConfigurarListas()
        {
            Modelo.LlenarListas(ListasSeleccion, EsConsultaArticulo, EsConsultaCliente);
        }

        /// <summary>
        /// Copies the session query into the view model as strings, the reverse of
        /// CargarParametrosEnObjetoConsulta. The labels used in both methods must match exactly, or
        /// a value stops round-tripping.
        /// </summary>
        protected override void CargarParametrosEnModeloVista()
        {
            TmspConsVentasMayores consulta = Consulta;
            DateTime lFechaServidor = TmspInfoServerBd.GetFechaHoraServer();
            // DateTime.MinValue marks a query whose dates were never set. For a fresh query both
            // date fields show the server's current date, e.g. "15/03/2024" twice, rather than
            // "01/01/0001".
            if (consulta.FechaInicial == DateTime.MinValue)
            {
                Modelo.FechaInicial = lFechaServidor.ToString("dd/MM/yyyy");
                Modelo.FechaFinal = lFechaServidor.ToString("dd/MM/yyyy");
            }
            else
            {
                Modelo.FechaInicial = consulta.FechaInicial.ToString("dd/MM/yyyy");
                Modelo.FechaFinal = consulta.FechaFinal.ToString("dd/MM/yyyy");
            }
            // An enum value with no case leaves PeriodoSeleccionado as it was in the model.
            switch (consulta.TipoFiltroPeriodo)
            {
                case TmspConsVentasMayores.TmspPeriodoConsulta.pcDia: Modelo.PeriodoSeleccionado = "Del día"; break;
                case TmspConsVentasMayores.TmspPeriodoConsulta.pcSemana: Modelo.PeriodoSeleccionado = "De la semana"; break;
                case TmspConsVentasMayores.TmspPeriodoConsulta.pcMes: Modelo.PeriodoSeleccionado = "Del mes"; break;
                case TmspConsVentasMayores.TmspPeriodoConsulta.pcAño: Modelo.PeriodoSeleccionado = "Del año"; break;
                case TmspConsVentasMayores.TmspPeriodoConsulta.pcOtro:
                    Modelo.PeriodoSeleccionado = "Otro";
                    Modelo.FechaInicial = consulta.FechaInicial.ToString("dd/MM/yyyy");
                    Modelo.FechaFinal = consulta.FechaFinal.ToString("dd/MM/yyyy");
                    break;
            }
            // 29292 - Cargar detalles.
            string lDetalle = string.Empty;
            // If no case matches, lDetalle stays empty and the fallback below decides the
            // selection.
            switch (consulta.TipoDesglose)
            {
                case TmspConsVentasMayores.TmspDesgloseConsulta.dcArticulo: lDetalle = "Artículo"; break;
                case TmspConsVentasMayores.TmspDesgloseConsulta.dcLineaArticulos: lDetalle = "Línea de artículos"; break;
                case TmspConsVentasMayores.TmspDesgloseConsulta.dcGrupoLineas: lDetalle = "Grupo de líneas"; break;
                case TmspConsVentasMayores.TmspDesgloseConsulta.dcAlmacen: lDetalle = "Almacén"; break;
                case TmspConsVentasMayores.TmspDesgloseConsulta.dcCliente: lDetalle = "Cliente"; break;
                case TmspConsVentasMayores.TmspDesgloseConsulta.dcTipoClientes: lDetalle = "Tipo de clientes"; break;
                case TmspConsVentasMayores.TmspDesgloseConsulta.dcZonaClientes: lDetalle = "Zona de clientes"; break;
                case TmspConsVentasMayores.TmspDesgloseConsulta.dcVendedor: lDetalle = "Vendedor"; break;
            }
            // A label is used only if it exists in the DetallarPor list built by ConfigurarListas,
            // so that call must come first. Otherwise the first entry is selected, and if the list
            // is empty nothing is selected.
            if (Modelo.FindDetallarPor(lDetalle))
                Modelo.DetallarPorSeleccionado = lDetalle;
            else if (Modelo.DetallarPor.Count > 0)
                Modelo.DetallarPorSeleccionado = Modelo.DetallarPor[0];            
                       
            // Formatted with the current culture, and read back with int.Parse under the same
            // culture in CargarParametrosEnObjetoConsulta.
            Modelo.NumMaximoElementos = consulta.NumMaximoElementos.ToString(CultureInfo.CurrentCulture);
            // The current selector value goes in by ref, and the behaviour object may replace it
            // from the query's data type before it is written back.
            string lVentasEn = Modelo.VentasEnSeleccionado;
            GetObjetoComportamientoVentas().CargarTipoDatosEnSelector(consulta, ref lVentasEn);
            Modelo.VentasEnSeleccionado = lVentasEn;

            // Scoped ids come from the base controller, not from the posted model.
            if (EsConsultaArticulo)
                Modelo.ArticuloId = ArticuloId;
            if (EsConsultaCliente)
                Modelo.ClienteId = ClienteId;
        }

        /// <summary>
        /// Writes the model's labels and strings back into the session query. Dates are parsed from
        /// the model only for "Otro". Other periods leave the query's stored dates untouched. The
        /// query Id becomes the fixed predefined id or the favourite's Guid, and Guid.Parse throws
        /// if ConsultaFavoritaId is not a valid Guid.
        /// </summary>
        protected override void CargarParametrosEnObjetoConsulta()
        {
            TmspConsVentasMayores consulta = Session["Consulta"] as TmspConsVentasMayores;

            switch (Modelo.PeriodoSeleccionado)
            {
                case "Del día": consulta.TipoFiltroPeriodo = TmspConsVentasMayores.TmspPeriodoConsulta.pcDia; break;
                case "De la semana": consulta.TipoFiltroPeriodo = TmspConsVentasMayores.TmspPeriodoConsulta.pcSemana; break;
                case "Del mes": consulta.TipoFiltroPeriodo = TmspConsVentasMayores.TmspPeriodoConsulta.pcMes; break;
                case "Del año": consulta.TipoFiltroPeriodo = TmspConsVentasMayores.TmspPeriodoConsulta.pcAño; break;
                case "Otro":
                    consulta.TipoFiltroPeriodo = TmspConsVentasMayores.TmspPeriodoConsulta.pcOtro;
                    // Parsed with the dd/MM/yyyy layout that CargarParametrosEnModeloVista writes.
                    consulta.FechaInicial = TmspStrings.StrToDateTimeddMMyyyy(Modelo.FechaInicial);
                    consulta.FechaFinal = TmspStrings.StrToDateTimeddMMyyyy(Modelo.FechaFinal);
                    break;
            }

            // Se asigna el identificador de la consulta.
            if (EsConsultaPredefinida)
                consulta.Id = TmspPersConsulta.cIdConsultaPredefinida;
            else
                consulta.Id = Guid.Parse(ConsultaFavoritaId);

            // 29292 - Cargar detalles.
            switch (Modelo.DetallarPorSeleccionado)
            {
                // Labels here must match the ones written in CargarParametrosEnModeloVista. An
                // unknown label leaves TipoDesglose unchanged.
                case "Línea de artículos": consulta.TipoDesglose = TmspConsVentasMayores.TmspDesgloseConsulta.dcLineaArticulos; break;
                case "Grupo de líneas": consulta.TipoDesglose = TmspConsVentasMayores.TmspDesgloseConsulta.dcGrupoLineas; break;
                case "Zona de clientes": consulta.TipoDesglose = TmspConsVentasMayores.TmspDesgloseConsulta.dcZonaClientes; break;
                case "Tipo de clientes": consulta.TipoDesglose = TmspConsVentasMayores.TmspDesgloseConsulta.dcTipoClientes; break;
                case "Almacén": consulta.TipoDesglose = TmspConsVentasMayores.TmspDesgloseConsulta.dcAlmacen; break;
                case "Artículo": consulta.TipoDesglose = TmspConsVentasMayores.TmspDesgloseConsulta.dcArticulo; break;
                case "Cliente": consulta.TipoDesglose = TmspConsVentasMayores.TmspDesgloseConsulta.dcCliente; break;
                case "Vendedor": consulta.TipoDesglose = TmspConsVentasMayores.TmspDesgloseConsulta.dcVendedor; break;
            }

            // The sale type is always set to quantity whatever the model holds, which is why the
            // detail and totals rows are read from quantity columns.
            consulta.TipoVenta = TmspConsVentasMayores.TmspTipoVenta.tvCantidad;
            // int.Parse throws FormatException or OverflowException on text that is not a number
            // or does not fit in an int.
            consulta.NumMaximoElementos = int.Parse(Modelo.NumMaximoElementos);
            // Lets the behaviour object map the "sales in" selector value onto the query.
            GetObjetoComportamientoVentas().CargarTipoDatosEnConsulta(consulta, Modelo.VentasEnSeleccionado);
        }

        /// <summary>
        /// Title shown for the predefined query, through ObtenerNombreConsulta.
        /// </summary>
        protected override string GetNombrePredefinida()
        {
            return "Mayores ventas";
        }

        /// <summary>
        /// A favourite's title comes from the name stored in the session query, so it is null if
        /// that name was never set.
        /// </summary>
        protected override string ObtenerNombreConsulta()
        {
            if (EsConsultaPredefinida)
                return GetNombrePredefinida();
            return Consulta.NombreConsultaFavorita;
        }

        /// <summary>
        /// Builds header values from the query's stored dates. The dates are formatted as
        /// dd/MM/yyyy and then reparsed with DateTime.Parse before being handed to MostrarPeriodo.
        /// </summary>
        protected void LlenarEncabezado()
        {
            Modelo.FechaInicial = Consulta.FechaInicial.ToString("dd/MM/yyyy");
            Modelo.FechaFinal = Consulta.FechaFinal.ToString("dd/MM/yyyy");
            Modelo.PeriodoEnc = MostrarPeriodo(DateTime.Parse(Modelo.FechaInicial), DateTime.Parse(Modelo.FechaFinal));

            // 29292 - Cambiarlo en el objeto comportamiento
            string lNombreElemento = Modelo.NombreElemento;            
            GetObjetoComportamientoVentas().MostrarNombreElemento(ref lNombreElemento);
        }

        /// <summary>
        /// Creates a new behaviour object on each call, so no state survives between calls. All
        /// context comes from this controller.
        /// </summary>
        protected TmspComportamientoConsVentas GetObjetoComportamientoVentas()
        {
            return new TmspComportamientoConsVentas(this);
        }

        /// <summary>
        /// Picks the persistence strategy from TipoConsulta. tpNoAsignado and any unlisted value
        /// both get the "all" strategy. For example, tpClientes gives the client strategy wrapped
        /// in TmspPersConsVentasMayores.
        /// </summary>
        protected override ImspPersConsulta GetPersistorConsulta()
        {
            ImspStrtgyConsVentasMayores lEstrategia = new TmspStrtgyConsVentasMayoresTodas();
            if (TipoConsulta != TmspTipoConsulta.tpNoAsignado)
                switch (TipoConsulta)
                {
                    case TmspTipoConsulta.tpTodos: lEstrategia = new TmspStrtgyConsVentasMayoresTodas(); break;
                    case TmspTipoConsulta.tpClientes: lEstrategia = new TmspStrtgyConsVentasMayoresCliente(); break;
                    case TmspTipoConsulta.tpArticulos: lEstrategia = new TmspStrtgyConsVentasMayoresArticulo(); break;
                    default: lEstrategia = new TmspStrtgyConsVentasMayoresTodas(); break;
                }
            return new TmspPersConsVentasMayores(lEstrategia);
        }

        /// <summary>
        /// Builds an empty query whose type follows TipoConsulta. Only the client and article cases
        /// copy the matching scoped id into it. Unassigned or unlisted types become tcTodos.
        /// </summary>
        protected override ImspConsulta GetConsulta()
        {
            TmspConsVentasMayores lConsulta = new TmspConsVentasMayores();
            if (TipoConsulta != TmspTipoConsulta.tpNoAsignado)
            {
                switch (TipoConsulta)
                {
                    case TmspTipoConsulta.tpTodos:
                        lConsulta.TipoConsulta = TmspTiposComunesVentas.TmspTipoConsultaVentas.tcTodos;
                        break;
                    case TmspTipoConsulta.tpClientes:
                        lConsulta.TipoConsulta = TmspTiposComunesVentas.TmspTipoConsultaVentas.tcCliente;
                        lConsulta.ClienteId = ClienteId;
                        break;
                    case TmspTipoConsulta.tpArticulos:
                        lConsulta.TipoConsulta = TmspTiposComunesVentas.TmspTipoConsultaVentas.tcArticulo;
                        lConsulta.ArticuloId = ArticuloId;
                        break;
                    default:
                        lConsulta.TipoConsulta = TmspTiposComunesVentas.TmspTipoConsultaVentas.tcTodos;
                        break;
                }
            }
            else
            {
                lConsulta.TipoConsulta = TmspTiposComunesVentas.TmspTipoConsultaVentas.tcTodos;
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

        /// <summary>
        /// Permission checks are delegated to the behaviour object.
        /// </summary>
        protected override void ValidarPermisos()
        {
            GetObjetoComportamientoVentas().ValidarPermisosConsultaVentas();
        }
        #endregion

        #region Action
        /// <summary>
        /// Acción que actualiza la lista de filtros y sus valores correspondientes.
        /// </summary>
        /// <param name="AModel">El modelo para las acciones de consulta de valores de mayores ventas.</param>
        /// <returns></returns>
        public ActionResult ActionRefrescarFiltros(TmspVentasMayoresModel AModel)
        {
            // Uses the posted model and rebuilds its lists so the parameters partial shows the
            // current filter options.
            Modelo = AModel;
            ConfigurarListas();
            return PartialView("Parametros", Modelo);
        }

        /// <summary>
        /// Acción para cargar la consulta favorita.
        /// </summary>
        protected override void CargarConsultaFavorita()
        {
            // Any failure falls back to a fresh query from GetConsulta, so the session always ends
            // up holding a query. This covers a malformed favourite id, a failed recovery, or a
            // result that is not TmspConsVentasMayores.
            try
            {
                Consulta = (TmspConsVentasMayores)RecuperarOpciones(new Guid(ConsultaFavoritaId));
            }
            catch (Exception)
            {
                Consulta = GetConsulta() as TmspConsVentasMayores;
            }
        }

        /// <summary>
        /// Acción que llama a la ventana para agregar la consulta como favorita.
        /// </summary>
        /// <returns></returns>
        public ActionResult ActionAgregarFavorita()
        {
            // New model for the add-favourite dialog. FocoId names the element that receives
            // focus.
            Modelo = new TmspVentasMayoresModel
            {
                TituloPagina = cTituloAddFav,
                FocoId = "txtbxNombreFav"
            };
            return PartialView("AgregarFavorita", Modelo);
        }

        /// <summary>
        /// Acción para mostrar la consulta según los parámetros.
        /// </summary>
        /// <returns></returns>
        public ActionResult ActionParametros()
        {
            // Any exception while setting up the query sends the user to the home page.
            try
            {
                AccionesInicialesConsulta();
            }
            catch (Exception)
            {
                return RedirectToAction("Index", "Home");
            }
            Modelo.TituloPagina = ObtenerNombreConsulta(); 
            Modelo.FocoId = "drpdnPeriodo";
            // FRedirigirAConsulta is set by CargarConsultaPredefinida for client- or
            // article-scoped predefined queries, which skip the parameters page.
            if (FRedirigirAConsulta) return RedirectToAction("ActionConsultaDirecta");
            return View("Index", Modelo);
        }

        /// <summary>
        /// Acción para procesar la consulta favorita.
        /// </summary>
        /// <param name="AModel">El modelo para la acción de procesar consulta favorita.</param>
        /// <returns></returns>
        public ActionResult ActionProcesarFavorita(TmspVentasMayoresModel AModel)
        {
            // The dialog title is set first so it is still correct if the dialog is shown again
            // with an error.
            AModel.TituloPagina = cTituloAddFav;
            try
            {
                // The name goes on the session query before AltaFavorita stores it.
                Consulta.NombreConsultaFavorita = AModel.NombreFavorita;                
                AltaFavorita(Consulta);
            }
            catch (TmspException lE)
            {
                // Library exceptions show their MessageBrilalin text, while any other exception
                // shows its Message below. Both cases return the dialog with the posted model.
                AModel.Error.Add(lE.MessageBrilalin);
                return PartialView("AgregarFavorita", AModel);
            }
            catch (Exception lEx)
            {
                AModel.Error.Add(lEx.Message);
                return PartialView("AgregarFavorita", AModel);
            }

            AModel.TituloPagina = Consulta.NombreConsultaFavorita;            
            // On success, the saved query's results are shown again through ActionConsulta.
            return RedirectToAction("ActionConsulta");
        }

        /// <summary>
        /// Acción para cargar la consulta predefinida.
        /// </summary>
        protected override void CargarConsultaPredefinida()
        {
            // Reset first, so a failed recovery never leaves a redirect pending from an earlier
            // value.
            FRedirigirAConsulta = false;
            try
            {
                Consulta = (TmspConsVentasMayores)RecuperarOpciones(TmspPersConsulta.cIdConsultaPredefinida);
                // Set only after a successful recovery, and only for queries scoped to a client or
                // article.
                if (EsConsultaCliente || EsConsultaArticulo) FRedirigirAConsulta = true;
            }
            catch (Exception)
            {
                Consulta = GetConsulta() as TmspConsVentasMayores;
            }
        }

        /// <summary>
        /// Devuelve el modelo de la consulta.
        /// </summary>
        /// <returns></returns>
        protected override TmspViewModelCEO GetModelo()
        {
            // Exposes the current model to the base controller.
            return Modelo;
        }

        /// <summary>
        /// Acción para crear el modelo y la consulta. 
        /// </summary>
        /// <param name="ACrearConsulta">Indica si se va a crear solo el modelo o tanto el 
        ///     modelo como la consulta.</param>
        protected override void CrearObjetosConsulta(bool ACrearConsulta)
        {
            // Always creates a new model and lists. When ACrearConsulta is false, the existing
            // session query is kept.
            Modelo = new TmspVentasMayoresModel();
            ConfigurarListas();
            if (ACrearConsulta) Consulta = new TmspConsVentasMayores();
            Modelo.CancelarVisible = CancelarVisible;
            Modelo.TituloPagina = ObtenerNombreConsulta();
        }

        /// <summary>
        /// Acción para ejecutar la consulta.
        /// </summary>
        /// <param name="AModelo">El modelo para las acciones de consulta mayores ventas.</param>
        /// <returns></returns>
        public ActionResult ActionProcesarParametros(TmspVentasMayoresModel AModelo)
        {
            // Takes the posted model, then overwrites the scoped ids with the controller's own
            // values.
            Modelo = AModelo;
            if (EsConsultaArticulo) Modelo.ArticuloId = ArticuloId;
            if (EsConsultaCliente) Modelo.ClienteId = ClienteId;
            try
            {
                Modelo.ValidarParametros();
            }
            catch (TmspException lE)
            {
                // On a validation error the lists are rebuilt and ModelState is cleared, so the
                // HTML helpers render the model's values instead of the posted ones.
                ConfigurarListas();
                Modelo.Error.Add(lE.MessageBrilalin);
                ModelState.Clear();
                return PartialView("Parametros", Modelo);
            }

            // CorregirFechasPeriodo may replace the end date through the ref argument, and the
            // result is written back before the parameters are loaded.
            string lFecFin = Modelo.FechaFinal;            
            CorregirFechasPeriodo(Modelo.FechaInicial, ref lFecFin);
            Modelo.FechaFinal = lFecFin;

            // After this, GenerarConsulta loads the parameters into the query and fetches data for
            // page 1.
            ConvertirFavoritaAPredefinida();                              
            /* 18900 - Se generan datos para determinar si hay registros. */
            /* ----------------------------- 18900 INICIO -------------------------- */
            GenerarConsulta(AObtenerDatosConsulta: true, ANumRegistrosPorPagina: cNumRegistrosPorPagina, ACargarParamsEnConsulta: true, APaginaActual: 1);
            /* ----------------------------- 18900 FIN ----------------------------- */

            if (!HayDatos)
            {
                // When the query returned no rows, the parameters partial is shown again with the
                // no-data error and with the cancel button hidden.
                ConfigurarListas();
                Modelo.Error.Add(cErrorNoHayDatos);
                Modelo.CancelarVisible = false;
                ModelState.Clear();
                return PartialView("Parametros", Modelo);
            }
            // Cleared so the results partial renders values from the updated model.
            ModelState.Clear();
            return PartialView("Consulta", Modelo);
        }

        /// <summary>
        /// Acción para refrescar los valores del la consulta.
        /// </summary>
        /// <returns></returns>
        public ActionResult ActionConsulta()
        {
            // Rebuilds the model from the session query and pages the data already held in it,
            // without fetching again.
            Modelo = new TmspVentasMayoresModel();
            ModelState.Clear();
            ConfigurarListas();
            CargarParametrosEnModeloVista();
            /* 18900 - Como no vienen desde Parametros, ya se han generado los datos pero no crea los objetos de la página. */
            /* ------------------------------------------ 18900 INICIO------------------------------------------------------- */
            GenerarConsulta(false, cNumRegistrosPorPagina, false, 1);
            /* ---------------------------------------- 18900 FIN -------------------------------------------------------- */
            return PartialView("Consulta", Modelo);
        }

        /// <summary>
        /// Acción que ejecuta la consulta.
        /// </summary>
        /// <returns></returns>
        public ActionResult ActionConsultaDirecta()
        {
            // Fetches with the stored parameters but does not load them from a model. With no rows
            // it shows the parameters page, otherwise the full results page.
            Modelo = new TmspVentasMayoresModel();
            ModelState.Clear();
            ConfigurarListas();
            CargarParametrosEnModeloVista();            
            /* 18900 - Ya en DerivarOPresentarConsultaOParams están los datos generados. */
            /* ------------------------------------------ 18900 INICIO ------------------------------------------------------*/
            GenerarConsulta(AObtenerDatosConsulta: true, ANumRegistrosPorPagina: cNumRegistrosPorPagina, ACargarParamsEnConsulta: false, APaginaActual: 1);
            /*------------------------------------------- 18900 FIN -----------------------------------------------------------*/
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
        /// <returns></returns>
        public ActionResult ActionEliminarFavorita()
        {
            // Deletes the favourite and sends a script redirect to the queries menu.
            EliminarFavorita();
            return JSRedirect("MenuBrowse", "MenuConsultas");
        }

        /// <summary>
        /// Order matters. Parameters must be in the query before ObtenerDatos so the fetch uses
        /// them. The tables must be filled before the model lists and header are built. For
        /// predefined queries, the updated query is saved back to the session at the end.
        /// </summary>
        protected void GenerarConsulta(bool AObtenerDatosConsulta, int ANumRegistrosPorPagina, 
            bool ACargarParamsEnConsulta, int APaginaActual)
        {
            // ObtenerNombreConsulta reads the session query, so the title reflects whichever query
            // is current.
            Modelo.TituloPagina = ObtenerNombreConsulta(); // Funciona despues de executeRequest
            // Removing the ModelState entry makes helpers show the new title instead of a posted
            // one.
            ModelState.Remove("TituloPagina"); // Para asegurar que se actualice.
            if (ACargarParamsEnConsulta) CargarParametrosEnObjetoConsulta();

            if (AObtenerDatosConsulta) GetPersistorConsulta().ObtenerDatos(Consulta);
            LlenarListasModelo(ANumRegistrosPorPagina, APaginaActual);
            LlenarEncabezado();            
            if (EsConsultaPredefinida)
                GuardarConsulta(false, string.Empty, Consulta); // Se actualiza el objeto en la Session.
            Modelo.EsConsultaDefault = EsConsultaPredefinida; // Para que en la consulta desde la predefinida aparezcan los botones.
        }

        /// <summary>
        /// Totals are filled before the paged detail rows.
        /// </summary>
        private void LlenarListasModelo(int ANumRegistrosPorPagina, int APaginaActual)
        {
            LlenarListaTotales();
            LlenarListaDetalles(APaginaActual, ANumRegistrosPorPagina);
        }

        /// <summary>
        /// ObtenerPaginaDataTable returns only the rows of the requested page, plus the page count
        /// and the page it actually used. The model shows that corrected page rather than the one
        /// requested. Each row needs the NOMBRE, VENTA_CANTIDAD and PERC columns.
        /// </summary>
        private void LlenarListaDetalles(int APagina, int ARegistrosPorPagina)
        {
            int lNumPaginas;
            int lPaginaCorregida;
            DataTable lTabla = ObtenerPaginaDataTable(APagina, Consulta.TblDesglose, ARegistrosPorPagina, out lNumPaginas, out lPaginaCorregida);
            Modelo.PaginaActual = lPaginaCorregida;
            Modelo.TotalPaginas = lNumPaginas;                        
            Modelo.ListaDet.Clear();
            foreach (DataRow lRenglon in lTabla.Rows)
            {
                TmspVentasItemListaDet2 lItem = new TmspVentasItemListaDet2
                {
                    Nombre = lRenglon["NOMBRE"].ToString(),
                    VentaCantidad = lRenglon["VENTA_CANTIDAD"].ToString(),
                    Perc = lRenglon["PERC"].ToString()
                };
                Modelo.ListaDet.Add(lItem);
            }
            // The total count is updated only when the breakdown table exists, so otherwise the
            // model keeps its previous value.
            if (Consulta.TblDesglose != null) Modelo.NumTotalElementos = Consulta.TblDesglose.Rows.Count;
        }

        /// <summary>
        /// Only the first row of the totals table is read. A missing or empty table leaves the
        /// model's totals as they were.
        /// </summary>
        private void LlenarListaTotales()
        {
            if (Consulta.TblTotales != null && Consulta.TblTotales.Rows.Count > 0)
            {
                DataRow lRenglonTotal = Consulta.TblTotales.Rows[0];
                Modelo.VentaCantidadTotal = lRenglonTotal["CANTIDAD_TOTAL"].ToString();
                Modelo.PorcentajeTotal = lRenglonTotal["PERC"].ToString();
                Modelo.VentaNElementos = lRenglonTotal["CANTIDAD_N_ELEMENTOS"].ToString();
            }
        }

        /// <summary>
        /// Acción que refresca la lista de la pantalla de Consulta.
        /// </summary>
        /// <param name="AModelo">El modelo para las acciones de consulta de mayores ventas.</param>
        /// <returns></returns>
        public ActionResult ActionRefrescarLista(TmspVentasMayoresModel AModelo)
        {
            // The posted model carries the requested PaginaActual, which is passed on to
            // GenerarConsulta.
            Modelo = AModelo; // Junto con lo seleccionado (página a la que se quiere mostrar).
            ConfigurarListas();
            CargarParametrosEnModeloVista();
            GenerarConsulta(false, cNumRegistrosPorPagina, false, AModelo.PaginaActual);           
            return PartialView("Consulta", Modelo);
        }

        /// <summary>
        /// Acción que regresa a los parámetros de la consulta.
        /// </summary>
        /// <returns></returns>
        public ActionResult ActionRegresarAParametros()
        {
            // Any failure while returning to the parameters page redirects to the home page.
            try
            {
                AccionesRegresarAParametros();
            }
            catch (Exception)
            {
                return RedirectToAction("Index", "Home");
            }
            return View("Index", Modelo);
        }

        /// <summary>
        /// Acción que envía el correo con la consulta.
        /// </summary>
        /// <returns></returns>
        public ActionResult ActionEnviarCorreo()
        {
            // A fresh model is built from the session query for the email body.
            Modelo = new TmspVentasMayoresModel(); // Al abrir la pantalla de envío de correo.
            ConfigurarListas();
            CargarParametrosEnModeloVista();
            // Int32.MaxValue rows per page puts the whole breakdown on one page, so the email
            // contains every row.
            GenerarConsulta(AObtenerDatosConsulta: false, ANumRegistrosPorPagina: Int32.MaxValue, ACargarParamsEnConsulta: false, APaginaActual: 1);
            // Ocultar algunos botones para la consulta que va a ser el cuerpo del correo.                        
            Modelo.OcultarItemsNoImprimibles = true;            
            // The mobile results view is rendered to HTML while non-printable items are hidden.
            // The flag is reset right after, so later renders show them again.
            string lTextoHTML = RenderRazorViewToString("Consulta.mobile", Modelo); // consigue el texto del correo (se ocultan los botones).
            Modelo.OcultarItemsNoImprimibles = false;
            // The attachment name is derived from the favourite's name, and the rendered HTML is
            // written under it.
            string lNombreArchivo = GetNombreArchivoAnexo(Consulta.NombreConsultaFavorita);
            EscribirHTMLPagina(lTextoHTML, lNombreArchivo, ObtenerNombreConsulta());
            PrepararEnviarCorreo("VentasMayores", Consulta.NombreConsultaFavorita); // Lo primero es el identificador del reporte que envía el correo del cliente.
            // The component is stored in ObjEnviarCorreo only when AccionesIniciales succeeds.
            // ActionProcesarEnviarCorreo needs that stored component.
            TmspCompControllerEnviarCorreo lObjEnvCorreo = new TmspCompControllerEnviarCorreo(Modelo) { PersDatosPageCorreo = PersDatosCorreo };
            try
            {
                lObjEnvCorreo.AccionesIniciales();
            }
            catch (TmspException lE)
            {
                Modelo.Error.Add(lE.MessageBrilalin); // Hay errores, muestra los mismos datos de la página.
                // Set to true only when the exception's Referencia is "ExistenPreferencias".
                Modelo.ErrorRecuperarPrefsCorreo = lE.Referencia == "ExistenPreferencias"; // Puede venir de otro error.
                Modelo.TituloPagina = cTituloEnviarCorreo;
                ModelState.Remove("TituloPagina");
                return PartialView("EnviarCorreo", Modelo);
            }
            ObjEnviarCorreo = lObjEnvCorreo;
            Modelo.TituloPagina = cTituloEnviarCorreo;
            ModelState.Remove("TituloPagina");
            return PartialView("EnviarCorreo", Modelo); // No hay errores, va a la página inicial de seleccionar usuario.
        }

        /// <summary>
        /// Acción para ejecutar la consulta.
        /// </summary>
        /// <returns></returns>
        public ActionResult ActionMostrarConsultaFavorita()
        {
            // Same setup as ActionParametros, but it then fetches with the stored parameters and
            // always shows the results page, even when there are no rows.
            try
            {
                AccionesInicialesConsulta();
            }
            catch (Exception)
            {
                return RedirectToAction("Index", "Home");
            }
            Modelo.TituloPagina = ObtenerNombreConsulta(); // Funciona despues de executeRequest
            GenerarConsulta(AObtenerDatosConsulta: true, ANumRegistrosPorPagina: cNumRegistrosPorPagina, ACargarParamsEnConsulta: false, APaginaActual: 1);
            return View("IndexConsulta", Modelo);
            
        }

        /// <summary>
        /// Acción que procesa el correo con la consulta, es decir, revisa que se hayan seleccionado usuarios destino y envía el correo.
        /// </summary>
        /// <param name="AModelo">El modelo para las acciones de consulta de mayores ventas.</param>
        /// <returns></returns>
        public ActionResult ActionProcesarEnviarCorreo(TmspVentasMayoresModel AModelo)
        {
            // Requires ObjEnviarCorreo from an earlier successful ActionEnviarCorreo. The posted
            // model, with the chosen recipients, is attached to it before sending.
            Modelo = AModelo; // Se actualiza el modelo con los cambios de correo original del usuario.
            try
            {
                ObjEnviarCorreo.Vista = Modelo;
                ObjEnviarCorreo.EnviarSelected(); // Si hay errores sale por las excepciones.
            }
            catch (TmspException lE)
            {
                ModelState.Clear();
                // FocoErrorEnviarCorreo sets the model's focus based on the exception, and then
                // the message is added.
                FocoErrorEnviarCorreo(lE, Modelo);
                Modelo.Error.Add(lE.MessageBrilalin); // Hay errores, se genera un nuevo correo sin usuarios anteriores y con mensaje de cuáles no se enviaron.
                return PartialView("EnviarCorreo", Modelo);
            }
            catch (Exception lEx)
            {
                ModelState.Clear();
                Modelo.Error.Add(lEx.Message);
                return PartialView("EnviarCorreo", Modelo);
            }
            // After a successful send, the results are shown again from the session query.
            return RedirectToAction("ActionConsulta"); // No hay errores, regresa a la página de consulta.
        }

#endregion
    }
}
