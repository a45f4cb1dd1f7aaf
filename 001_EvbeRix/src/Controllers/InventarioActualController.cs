/*
 * Runs an inventory-value query for the MVC site: it gathers parameters, fetches data, shows
 * totals and paged detail rows, and manages favourites and sending results by email. The query
 * object (`TmspConsInvValor`) is kept in Session, so it carries over between requests. The view
 * model `Modelo` is rebuilt or taken from the post on each action. Parameters are copied between
 * the two by matching fixed display strings to enum values in both directions, so the labels in
 * both mapping methods must stay identical. `GenerarConsulta` is the shared path: it optionally
 * copies parameters into the query, optionally fetches data through a persistor picked by
 * `TipoConsulta`, then fills the model lists.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using BrilalinComun;
using BrilalinComunMVC.Controllers;
using System.Web.UI;
using EvbeRix.ViewModels;
using DorreRel;
using EvbeRix.Controllers;
using BrilalinComunMVC.ViewModels;
using System.Data;

namespace EvbeRix.Controllers
{
    /// <summary>
    /// Base-class hooks supply the query lifecycle (lists, parameters, persistor, favourites), and
    /// the public Action methods drive it for each screen.
    /// </summary>
    public class InventarioActualController:TmspConsultaControllerBase, ImspControllerConsultaInventarios
    {
        /// <summary>
        /// Not held in Session, so every action assigns it (new, posted or built by
        /// `CrearObjetosConsulta`) before any helper that reads it runs.
        /// </summary>
        public TmspInventarioActualModel Modelo { get; set; }
        /// <summary>
        /// Backed by Session key "Consulta", so the same query instance is seen by every action of
        /// the user's session; it reads as null until something assigns it.
        /// </summary>
        public virtual TmspConsInvValor Consulta
        {
            get
            {
                return Session["Consulta"] as TmspConsInvValor;
            }
            set
            {
                Session["Consulta"] = value;
            }
        }

        #region Métodos Similares
        protected override void ConfigurarListas()
        {
            // The lists depend on whether the query is for a single article, so they must be
            // filled again whenever a model is recreated or posted back.
            Modelo.LlenarListas(ListasSeleccion, EsConsultaArticulo);
        }

        /// <summary>
        /// Copies the stored query into the view model; it is the reverse of
        /// `CargarParametrosEnObjetoConsulta` and uses the same label strings.
        /// </summary>
        protected override void CargarParametrosEnModeloVista()
        {
            var lConsulta=Consulta;
            String lDetallarPor=String.Empty;
            // A breakdown type outside the three cases leaves `lDetallarPor` empty, which falls
            // through to the first-option fallback below.
            switch (lConsulta.TipoDesglose)
            {
                case TmspConsInvValor.TmspDesgloseConsulta.dcLinea:
                    lDetallarPor="Línea de artículos";
                    break;
                case TmspConsInvValor.TmspDesgloseConsulta.dcGpoLineas:
                    lDetallarPor="Grupo de líneas";
                    break;
                case TmspConsInvValor.TmspDesgloseConsulta.dcAlmacen:
                    lDetallarPor="Almacén";
                    break;
                default:
                    break;
            }
            // If the label is not among the model's options, the first option is selected, for
            // example "Almacén" when it is the only entry; with no options the selection is left
            // as it was.
            if (Modelo.FindDetallarPor(lDetallarPor))
            {
                Modelo.DetallarPorSeleccionado=lDetallarPor;
            }
            else
            {
                if (Modelo.DetallarPor.Count > 0) Modelo.DetallarPorSeleccionado=Modelo.DetallarPor[0];
            }
            // The checkbox shows as ticked only if the query asked for a breakdown and at least
            // one breakdown option exists.
            Modelo.DetallarPorChecked=lConsulta.DesglosarResultados && Modelo.DetallarPor.Count> 0;
            // An unmatched valuation type leaves `TipoValuacionSeleccionado` at whatever the model
            // already holds.
            switch (lConsulta.TipoValuacion)
            {
                case TmspConsInvValor.TmspValuacionConsulta.vcPEPS:
                    Modelo.TipoValuacionSeleccionado="PEPS";
                    break;
                case TmspConsInvValor.TmspValuacionConsulta.vcPromedio:
                    Modelo.TipoValuacionSeleccionado="Costo promedio";
                    break;
                case TmspConsInvValor.TmspValuacionConsulta.vcUEPS:
                    Modelo.TipoValuacionSeleccionado="UEPS";
                    break;
                case TmspConsInvValor.TmspValuacionConsulta.vcUltimoCosto:
                    Modelo.TipoValuacionSeleccionado="Último costo";
                    break;
                default:
                    break;
            }
            String lInvEnSeleccionado;
            // The "inventory in" selector value is derived by the shared inventory behaviour
            // object rather than mapped here.
            GetObjetoComportamientoInventarios().CargarTipoDatosEnSelector(lConsulta, out lInvEnSeleccionado);
            Modelo.InventarioEnSeleccionado=lInvEnSeleccionado;
            if (EsConsultaArticulo)
                Modelo.ArticuloId=ArticuloId;
        }

        /// <summary>
        /// Copies the view model's choices into the Session query just before data is fetched.
        /// </summary>
        protected override void CargarParametrosEnObjetoConsulta()
        {
            var lConsulta=Consulta;
            // The final date is always reset to the database server's current date and time, not
            // taken from the form.
            lConsulta.FechaFinal=TmspInfoServerBd.GetFechaHoraServer();
            // `new Guid` throws if `ConsultaFavoritaId` is not a valid GUID string.
            if (EsConsultaPredefinida)
                lConsulta.Id=TmspPersConsulta.cIdConsultaPredefinida;
            else
                lConsulta.Id=new Guid(ConsultaFavoritaId);
            // When the breakdown is unticked, `TipoDesglose` keeps its previous value and only
            // `DesglosarResultados` turns false; an unknown label also leaves it unchanged.
            if (Modelo.DetallarPorChecked)
			{
				switch (Modelo.DetallarPorSeleccionado)
				{
                    case "Línea de artículos":
                    lConsulta.TipoDesglose=TmspConsInvValor.TmspDesgloseConsulta.dcLinea;
                        break;
                    case "Grupo de líneas":
                        lConsulta.TipoDesglose=TmspConsInvValor.TmspDesgloseConsulta.dcGpoLineas;
                        break;
                    case "Almacén":
                        lConsulta.TipoDesglose=TmspConsInvValor.TmspDesgloseConsulta.dcAlmacen;
                        break;
                }
            }
            lConsulta.DesglosarResultados=Modelo.DetallarPorChecked;
            // These labels must match those written in `CargarParametrosEnModeloVista`; an unknown
            // label keeps the previous valuation type.
            switch (Modelo.TipoValuacionSeleccionado)
            {
                case "PEPS":
                    lConsulta.TipoValuacion=TmspConsInvValor.TmspValuacionConsulta.vcPEPS;
                    break;
                case "Costo promedio":
                    lConsulta.TipoValuacion=TmspConsInvValor.TmspValuacionConsulta.vcPromedio;
                    break;
                case "UEPS":
                    lConsulta.TipoValuacion=TmspConsInvValor.TmspValuacionConsulta.vcUEPS;
                    break;
                case "Último costo":
                    lConsulta.TipoValuacion=TmspConsInvValor.TmspValuacionConsulta.vcUltimoCosto;
                     break;
                default:
                    break;
            }
            GetObjetoComportamientoInventarios().CargarTipoDatosEnConsulta(lConsulta,Modelo.InventarioEnSeleccionado);
        }

        protected override string GetNombrePredefinida()
        {
            return "Inventario actual";
        }

        /// <summary>
        /// Predefined queries use the fixed title; favourites use the name stored on the Session
        /// query.
        /// </summary>
        protected override String ObtenerNombreConsulta()
        {
            String lNombre;
            if (EsConsultaPredefinida)
            {
                lNombre=GetNombrePredefinida();
            }
            else
            {
                lNombre=Consulta.NombreConsultaFavorita;
            }
            return lNombre;
        }
        /// <summary>
        /// A new behaviour object bound to this controller is built on every call, so it holds no
        /// state between calls.
        /// </summary>
        protected TmspComportamientoConsInventarios GetObjetoComportamientoInventarios()
        {
            return new TmspComportamientoConsInventarios(this);
        }

        /// <summary>
        /// Only `tpArticulos` selects the per-article strategy; every other value, including
        /// `tpNoAsignado`, falls back to the "all" strategy.
        /// </summary>
        protected override ImspPersConsulta GetPersistorConsulta()
        {
            ImspStrtgyConsInvValor lStrategyConsulta;
            if (TipoConsulta != TmspTipoConsulta.tpNoAsignado)
            {
                switch (TipoConsulta)
                {
                    case TmspTipoConsulta.tpTodos:
                        lStrategyConsulta=new TmspStrtgyConsInvValorTodos();
                        break;
                    case TmspTipoConsulta.tpArticulos:
                        lStrategyConsulta=new TmspStrtgyConsInvValorArticulo();
                        break;
                    default:
                        lStrategyConsulta=new TmspStrtgyConsInvValorTodos();
                        break;
                }
            }
            else
            {
                lStrategyConsulta=new TmspStrtgyConsInvValorTodos();
            }
            return new TmspPersConsInvValor(lStrategyConsulta);
        }
        /// <summary>
        /// Builds a fresh query whose type follows `TipoConsulta` in the same way; only the article
        /// case copies `ArticuloId` into it.
        /// </summary>
        protected override ImspConsulta GetConsulta()
        {
            var lConsulta=new TmspConsInvValor();
            if (TipoConsulta != TmspTipoConsulta.tpNoAsignado)
            {
                switch (TipoConsulta)
                {
                    case TmspTipoConsulta.tpTodos:
                        lConsulta.TipoConsulta=TmspTiposComunesInventarios.TmspTipoConsultaInventarios.cistTodos;
                        break;
                    case TmspTipoConsulta.tpArticulos:
                        lConsulta.TipoConsulta=TmspTiposComunesInventarios.TmspTipoConsultaInventarios.cistArticulo;
                        lConsulta.ArticuloId=ArticuloId;
                        break;
                    default:
                        lConsulta.TipoConsulta=TmspTiposComunesInventarios.TmspTipoConsultaInventarios.cistTodos;
                        break;
                }
            }
            else
            {
                lConsulta.TipoConsulta=TmspTiposComunesInventarios.TmspTipoConsultaInventarios.cistTodos;
            }
            return lConsulta;
        }
        protected override void ConfigurarConsultaRecuperada(ImspConsulta AConsulta)
        {
            // The cast throws `InvalidCastException` if the retrieved query does not implement
            // `ImspConsultaInvArt`.
            GetObjetoComportamientoInventarios().ConfigurarConsultaRecuperada((ImspConsultaInvArt)AConsulta);
        }

        protected override void ValidarPermisos()
        {
            GetObjetoComportamientoInventarios().ValidarPermisosConsultaInventarios();
        }

        /// <summary>
        /// With `ACrearConsulta` false the Session query is kept and only the view model is
        /// rebuilt.
        /// </summary>
        protected override void CrearObjetosConsulta(Boolean ACrearConsulta)
        {
            Modelo = new ViewModels.TmspInventarioActualModel();
            ConfigurarListas();
            if (ACrearConsulta)
                Consulta = new TmspConsInvValor();
            Modelo.CancelarVisible=CancelarVisible;
            Modelo.TituloPagina=ObtenerNombreConsulta();
        }

        protected override ViewModels.TmspViewModelCEO GetModelo()
        {
            return Modelo;
        }
        /// <summary>
        /// Any failure while loading the favourite (an invalid GUID, a retrieval error or a failed
        /// cast) falls back to a new default query from `GetConsulta`.
        /// </summary>
        protected override void CargarConsultaFavorita()
        {
            try
            {
                Consulta=(TmspConsInvValor)RecuperarOpciones(new Guid(ConsultaFavoritaId));
            }
            catch
            {
                Consulta=GetConsulta() as TmspConsInvValor;
            }
        }
        #endregion
        #region Acciones
        /// <summary>
        /// Permite agregar a favoritos
        /// </summary>
        public ActionResult ActionAgregarFavorita()
        {
            // Uses a fresh model that holds only the title and the focus target for the
            // favourite-name textbox.
            Modelo=new TmspInventarioActualModel{TituloPagina=cTituloAddFav, FocoId="txtbxNombreFav"};
            return PartialView("AgregarFavorita", Modelo);
        }

        /// <summary>
        /// Muestra la pantalla de parámetros
        /// </summary>
        public ActionResult ActionParametros()
        {
            try
            {
                // Any exception during setup, such as failed permission checks, sends the user
                // back to the home page.
                AccionesInicialesConsulta();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }
            Modelo.TituloPagina=ObtenerNombreConsulta();
            // The initial focus goes to the inventory-unit dropdown when it is shown, otherwise to
            // the breakdown checkbox.
            if (Modelo.VisibilidadSelectorValorUnidades)
            {
                Modelo.FocoId="drpdnInventarioEn";
            }
            else
            {
                Modelo.FocoId="chkbxDetallarPor";
            }
            // Set by `CargarConsultaPredefinida` for article queries, so those skip the parameter
            // screen and go straight to results.
            if (FRedirigirAConsulta) return RedirectToAction("ActionConsultaDirecta");
            return View("Index", Modelo);
        }

        /// <summary>
        /// Uses the mail component that `ActionEnviarCorreo` stored earlier; success redirects to
        /// reload the results.
        /// </summary>
        public ActionResult ActionProcesarEnviarCorreo(TmspInventarioActualModel AModelo)
        {
            Modelo=AModelo;
            try
            {
                ObjEnviarCorreo.Vista=Modelo;
                ObjEnviarCorreo.EnviarSelected();
            }
            catch (TmspException e)
            {
                // Clearing ModelState makes the redisplayed form render the model's values rather
                // than the posted ones.
                ModelState.Clear();
                FocoErrorEnviarCorreo(e, Modelo);
                Modelo.Error.Add(e.MessageBrilalin);
                return PartialView("EnviarCorreo", Modelo);
            }
            catch (Exception e)
            {
                ModelState.Clear();
                Modelo.Error.Add(e.Message);
                return PartialView("EnviarCorreo", Modelo);
            }
            return RedirectToAction("ActionConsulta");
        }

        /// <summary>
        /// Termina de agregar una consulta a favoritos
        /// </summary>
        public ActionResult ActionProcesarFavorita(TmspInventarioActualModel AModel)
        {
            // Names the Session query with the posted favourite name and saves it; on error the
            // dialog is shown again with the message.
            AModel.TituloPagina=cTituloAddFav;
            try
            {
                Consulta.NombreConsultaFavorita=AModel.NombreFavorita;
                AltaFavorita(Consulta);
            }
            catch (TmspException lErr)
            {
                AModel.Error.Add(lErr.MessageBrilalin);
                return PartialView("AgregarFavorita", AModel);
            }
            catch (Exception lErr)
            {
                AModel.Error.Add(lErr.Message);
                return PartialView("AgregarFavorita", AModel);
            }
            AModel.TituloPagina=Consulta.NombreConsultaFavorita;
            return RedirectToAction("ActionConsulta");
        }

        /// <summary>
        /// Resets the redirect flag first, then raises it only when the predefined query loads
        /// successfully for an article; on failure a default query is used and no redirect happens.
        /// </summary>
        protected override void CargarConsultaPredefinida()
        {
            FRedirigirAConsulta=false;
            try
            {
                Consulta=(TmspConsInvValor)RecuperarOpciones(TmspPersConsulta.cIdConsultaPredefinida);
                if (EsConsultaArticulo)
                {
                    FRedirigirAConsulta=true;
                }
            }
            catch
            {
                Consulta=GetConsulta() as TmspConsInvValor;
            }
        }
        /// <summary>
        /// Realiza las operaciones después de haber llenado los parámetros de la consulta
        /// </summary>
        public ActionResult ActionProcesarParametros(TmspInventarioActualModel AModelo)
        {
            // Handles the posted parameter form; the article id is restored from the controller
            // because the form does not carry it.
            Modelo=AModelo;
            if (EsConsultaArticulo) Modelo.ArticuloId=ArticuloId;
            ConvertirFavoritaAPredefinida();
            // Copies the parameters into the query, fetches data and shows page 1.
            GenerarConsulta(true, cNumRegistrosPorPagina, true, 1);
            if (HayDatos)
            {
                ModelState.Clear();
                return PartialView("Consulta", Modelo);
            }
            else
            {
                // With no rows the parameter form is shown again with an error; the lists are
                // refilled because a posted model does not carry them.
                Modelo.Error.Add(cErrorNoHayDatos);
                ConfigurarListas();
                Modelo.CancelarVisible=false;
                ModelState.Clear();
                return PartialView("Parametros", Modelo);
            }
        }
        /// <summary>
        /// Recarga la consulta
        /// </summary>
        public ActionResult ActionConsulta()
        {
            // Re-renders results from the data already in the Session query, without copying
            // parameters or fetching again.
            Modelo=new TmspInventarioActualModel();
            ConfigurarListas();   //Requerido para el init de la pantalla de parámetros
            CargarParametrosEnModeloVista();
            GenerarConsulta(false, cNumRegistrosPorPagina, false, 1);
            return PartialView("Consulta", Modelo);
        }
        /// <summary>
        /// Muestra la página de la consulta
        /// </summary>
        public ActionResult ActionConsultaDirecta()
        {
            // Fetches data using the parameters already stored in the query, because none come
            // from a form here.
            Modelo=new TmspInventarioActualModel();   //Requerido para el init de la pantalla de parámetros
            ModelState.Clear();
            if (EsConsultaArticulo) Modelo.ArticuloId=ArticuloId;
            ConfigurarListas();   //Requerido para el init de la pantalla de parámetros
            CargarParametrosEnModeloVista();
            GenerarConsulta(true, cNumRegistrosPorPagina, false, 1);
            // With no data the full parameter page is shown with the error instead of the results
            // page.
            if (!HayDatos)
            {
                Modelo.Error.Add(cErrorNoHayDatos);
                return View("Index", Modelo);
            }
            else
            {
                return View("IndexConsulta", Modelo);
            }
        }

        /// <summary>
        /// Elimina un favorito
        /// </summary>
        public ActionResult ActionEliminarFavorita()
        {
            EliminarFavorita();
            return JSRedirect("MenuBrowse", "MenuConsultas");
        }
        #endregion

        /// <summary>
        /// The two flags let callers skip the parameter copy or the fetch; page number and page
        /// size feed the detail pagination.
        /// </summary>
        protected void GenerarConsulta(Boolean AObtenerDatosConsulta, int ANumRegistrosPorPagina, Boolean ACargarParamsEnConsulta, int APaginaActual)
        {
            Modelo.TituloPagina=ObtenerNombreConsulta();
            // Removing the posted value makes the view render the freshly computed title.
            ModelState.Remove("TituloPagina");
            if (ACargarParamsEnConsulta)
            {
                CargarParametrosEnObjetoConsulta();
            }
            if (AObtenerDatosConsulta)
            {
                // The lists below read `TblTotales` and `TblDesglose` from `Consulta`, so without
                // a fetch they show whatever the Session query already holds.
                GetPersistorConsulta().ObtenerDatos(Consulta);
            }
            LlenarListasModelo(ANumRegistrosPorPagina, APaginaActual);
            LlenarEncabezado();
            // A predefined query is saved again on every generation with an empty name.
            if (EsConsultaPredefinida)
            {
                GuardarConsulta(false, "", Consulta);
            }
            Modelo.GraficaVisible=Modelo.CompararAnioAnterior;
            Modelo.EsConsultaDefault=EsConsultaPredefinida;
        }
        protected void LlenarEncabezado()
        {
            // Formats the date as day/month/four-digit year, regardless of the current culture's
            // date format.
            Modelo.FechaFinal=Consulta.FechaFinal.ToString("dd/MM/yyyy");
            String lElemento=Modelo.NombreElemento;
            GetObjetoComportamientoInventarios().MostrarNombreElemento(ref lElemento);
        }

        #region Lista
        private void LlenarListasModelo(int ANumRegistrosPorPagina, int APaginaActual)
        {
            LlenarListaTotales();
            LlenarListaDetalles(APaginaActual, ANumRegistrosPorPagina);
        }

        /// <summary>
        /// The helper cuts the requested page out of the breakdown table and reports the total page
        /// count and the page it used, which the model keeps for the pager.
        /// </summary>
        private void LlenarListaDetalles(int APagina, int ARegistrosPorPagina)
        {
            int lTotalPaginas;
            int lPaginaActual;
            DataTable lTabla=ObtenerPaginaDataTable(APagina, Consulta.TblDesglose, ARegistrosPorPagina, out lTotalPaginas, out lPaginaActual);
            Modelo.PaginaActual=lPaginaActual;
            Modelo.TotalPaginas=lTotalPaginas;
            // The list is cleared first so that reusing a posted model does not duplicate rows.
            Modelo.ListaDet.Clear();
            foreach (DataRow lRow in lTabla.Rows)
            {
                // Each row's name and total value are converted to text as they are; `ToString` on
                // a DBNull value yields an empty string.
                var lItemListaDet=new TmspInvItemListaDet1
                {
                    Nombre=lRow["DETALLE_NOMBRE"].ToString(),
                    Cantidad=lRow["VALOR_TOTAL"].ToString()
                };
                Modelo.ListaDet.Add(lItemListaDet);
            }
        }

        private void LlenarListaTotales()
        {
            // Only the first totals row is used; with no table or no rows, `TotalInventario` keeps
            // its previous value.
            if (Consulta.TblTotales != null && Consulta.TblTotales.Rows.Count > 0)
            {
                var lRow=Consulta.TblTotales.Rows[0];
                Modelo.TotalInventario=lRow["VALOR_TOTAL_INVENTARIO"].ToString();
            }
        }
        #endregion
        #region Métodos acciones

        /// <summary>
        /// Changes page using the model's `PaginaActual` and reuses the Session data without
        /// fetching again.
        /// </summary>
        public ActionResult ActionRefrescarLista(TmspInventarioActualModel AModelo)
        {
            Modelo=AModelo;
            ConfigurarListas();   //Requerido para el init de la pantalla de parámetros
            CargarParametrosEnModeloVista();
            GenerarConsulta(false, cNumRegistrosPorPagina, false, AModelo.PaginaActual);
            return PartialView("Consulta", Modelo);
        }

        /// <summary>
        /// Vuelve a mostrar la página de parámetros de la consulta cargando la información.
        /// </summary>
        public ActionResult ActionRegresarAParametros()
        {
            try
            {
                // Any exception while restoring the parameter screen redirects to the home page.
                AccionesRegresarAParametros();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }
            return View("Index", Modelo);
        }
        /// <summary>
        /// De una consulta favorita pasa a la página de resultados.
        /// </summary>
        public ActionResult ActionMostrarConsultaFavorita()
        {
            try
            {
                // Sets up the favourite query, then fetches its data using the stored parameters,
                // without reading a form.
                AccionesInicialesConsulta();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }
            Modelo.TituloPagina=ObtenerNombreConsulta();
            GenerarConsulta(true, cNumRegistrosPorPagina, false, 1);
            return View("IndexConsulta", Modelo);
        }

        /// <summary>
        /// Muestra la ventana modal para enviar la consulta por correo
        /// </summary>
        public ActionResult ActionEnviarCorreo()
        {
            // Builds the complete result on a single page (page size `Int32.MaxValue`), renders it
            // with non-printable items hidden and writes it as the HTML attachment.
            Modelo=new TmspInventarioActualModel();   //Requerido para el init de la pantalla de parámetros
            ConfigurarListas();   //Requerido para el init de la pantalla de parámetros
            CargarParametrosEnModeloVista();
            GenerarConsulta(false, Int32.MaxValue, false, 1);
            Modelo.OcultarItemsNoImprimibles=true;
            String lHTML=RenderRazorViewToString("Consulta.mobile", Modelo);
            // The flag is reset after rendering so later views of this model show the interactive
            // items again.
            Modelo.OcultarItemsNoImprimibles=false;
            String lNombreArchivoAnexo=GetNombreArchivoAnexo(Consulta.NombreConsultaFavorita);
            EscribirHTMLPagina(lHTML, lNombreArchivoAnexo, ObtenerNombreConsulta());
            PrepararEnviarCorreo("InvValor", Consulta.NombreConsultaFavorita);
            // A new mail component is prepared; it is stored in `ObjEnviarCorreo` only if its
            // setup succeeds, and `ActionProcesarEnviarCorreo` sends it later.
            TmspCompControllerEnviarCorreo lObjEnviarCorreo=new TmspCompControllerEnviarCorreo(Modelo);
            lObjEnviarCorreo.PersDatosPageCorreo=PersDatosCorreo;
            try
            {
                lObjEnviarCorreo.AccionesIniciales();
            }
            catch (TmspException lExepcion)
            {
                Modelo.Error.Add(lExepcion.MessageBrilalin);
                // A `TmspException` whose `Referencia` is "ExistenPreferencias" sets a flag for
                // the view; any other `TmspException` only adds the error message.
                Modelo.ErrorRecuperarPrefsCorreo=(lExepcion.Referencia=="ExistenPreferencias");
                Modelo.TituloPagina=cTituloEnviarCorreo;
                ModelState.Remove("TituloPagina");
                return PartialView("EnviarCorreo", Modelo);
            }
            ObjEnviarCorreo=lObjEnviarCorreo;
            Modelo.TituloPagina=cTituloEnviarCorreo;
            ModelState.Remove("TituloPagina");
            return PartialView("EnviarCorreo", Modelo);
        }
        #endregion
    }
}
