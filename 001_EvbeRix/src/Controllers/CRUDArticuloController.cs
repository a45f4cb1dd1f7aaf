/*
 * Serves an article lookup screen: an autocomplete search, then a detail view with stock,
 * inventory valuation, year-to-date sales and purchases, and suspension reasons. The page and
 * search actions first check privilege C20; on failure they redirect to Home or return an empty
 * JSON list. Choosing an article loads it into the Session-held Articulo. ConfigurarControles then
 * sets link visibility from that article and further privileges, and CargarDatosArticuloEnPantalla
 * fills the shown values. Both read Articulo and write Modelo, so both must be set first. The
 * valuation choice and the search-by-key mode are saved as preferences, while the search text,
 * total-value expansion and current article live in Session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using EvbeRix.ViewModels;
using DorreRel;
using BrilalinComun;
using BrilalinVentas;
using BrilalinCompras;
using BrilalinComunMVC;
using BrilalinComunMVC.Controllers;
using BrilalinComunWeb;
using System.Data;

namespace EvbeRix.Controllers
{
    public class CRUDArticuloController : TmspController
    {
        /// <summary>
        /// Search text kept in Session under a controller-specific key; when the entry is missing
        /// or null, ToString throws and the catch returns an empty string instead.
        /// </summary>
        public string TextoBusqueda
        {
            get
            {
                try
                {
                    return Session["CRUDArticuloController.TextoBusqueda"].ToString();
                }
                catch
                {
                    return String.Empty;
                }
            }
            set { Session["CRUDArticuloController.TextoBusqueda"] = value; }
        }

        /// <summary>
        /// Whether the total-value section starts expanded; stored as a bool but read back through
        /// ToString and Boolean.Parse, so a missing or unparseable entry yields false.
        /// </summary>
        public Boolean VisibilidadValorTotal
        {
            get
            {
                try
                {
                    return Boolean.Parse(Session["CRUDArticuloController.VisValorTotal"].ToString());
                }
                catch
                {
                    return false;
                }
            }
            set { Session["CRUDArticuloController.VisValorTotal"] = value; }
        }

        /// <summary>
        /// Plain property, not kept in Session, so it holds the id only for this controller
        /// instance; the loading actions set it from the request.
        /// </summary>
        public int IdArticulo { get; set; }

        /// <summary>
        /// Article from the last search or selection, shared across requests through Session; the
        /// cast gives null when nothing is stored, and the catch also turns a value of another type
        /// into null.
        /// </summary>
        public TmspBoArticulo Articulo
        {
            get
            {
                try
                {
                    return (TmspBoArticulo)Session["CRUDArticuloController.BoArticulo"];
                }
                catch
                {
                    return null;
                }
            }
            set { Session["CRUDArticuloController.BoArticulo"] = value; }
        }

        /// <summary>
        /// View model that each action creates or receives and that the helpers below fill; it is
        /// not persisted between requests.
        /// </summary>
        public TmspCRUDArticuloModel Modelo { get; set; }

        /// <summary>
        /// Throws when the current user lacks privilege C20; every caller here catches the
        /// exception and redirects or returns an empty result.
        /// </summary>
        protected void ValidarPermisos()
        {
            if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C20"))
                throw new TmspException(0, "CRUDArticuloController.ValidarPermisos");
        }

        protected void ConfigurarControles()
        {
            //Limpieza
            TextoBusqueda = null;
            // Setting the search text to null stores null in Session, which the getter later reads
            // as empty. The session must already hold an article, because EsAlmacenable is read
            // from it below.
            TmspBoArticulo articulo = Articulo;

            //Visibilidad de información de valuación
            if (TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C26") && articulo.EsAlmacenable)
            {
                // Valuation data appears only with privilege C26 and a stockable article; on the
                // initial search the empty new article decides this through its own EsAlmacenable
                // value.
                Modelo.MostrarDatosValuacion = true;
            }
            else
            {
                Modelo.MostrarDatosValuacion = false;
            }

            //Visibilidad de existencia de artículo
            if (TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C24"))
            {
                Modelo.LigaExistenciasPreciosVisible = true;
            }
            else
            {
                Modelo.LigaExistenciasPreciosVisible = false;
            }

            //Visibilidad de Liga de Mayores Ventas
            if (TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C25"))
            {
                // One privilege, C25, switches all three sales links together; C27 does the same
                // for the three purchase links below.
                Modelo.LigaMayoresVentasVisible = true;
                Modelo.LigaVentasAnioVisible = true;
                Modelo.LigaVentasPeriodoVisible = true;
            }
            else
            {
                Modelo.LigaMayoresVentasVisible = false;
                Modelo.LigaVentasAnioVisible = false;
                Modelo.LigaVentasPeriodoVisible = false;
            }

            //Visibilidad de Liga de Inventario
            if (TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C26") && articulo.EsAlmacenable)
            {
                // Uses the same test as the valuation data above, so the inventory links and the
                // valuation data always appear or hide together.
                Modelo.LigaInvActualVisible = true;
                Modelo.LigaInvAnioVisible = true;
            }
            else
            {
                Modelo.LigaInvActualVisible = false;
                Modelo.LigaInvAnioVisible = false;
            }

            //Visibilidad de Liga de Mayores Compras
            if (TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C27"))
            {
                Modelo.LigaMayoresComprasVisible = true;
                Modelo.LigaComprasAnioVisible = true;
                Modelo.LigaCompraPeriodoVisible = true;
            }
            else
            {
                Modelo.LigaMayoresComprasVisible = false;
                Modelo.LigaComprasAnioVisible = false;
                Modelo.LigaCompraPeriodoVisible = false;
            }

            //Preferencia de Búsqueda
            TmspBuscadorArticulos buscador = new TmspBuscadorArticulos();
            // Recuperar loads the saved search preference; exactly one of the two search-mode
            // flags ends up true.
            buscador.Recuperar();
            if (buscador.EsBusquedaXClave)
            {
                Modelo.BusquedaNombre = false;
                Modelo.BusquedaClave = true;
            }
            else
            {
                Modelo.BusquedaNombre = true;
                Modelo.BusquedaClave = false;
            }
        }

        /// <summary>
        /// Entry screen with no article chosen: an empty article goes into Session, the details
        /// panel is hidden and focus goes to the search box.
        /// </summary>
        public ActionResult ActionBusquedaInicial()
        {
            //Carga Modelo
            Modelo = new TmspCRUDArticuloModel() { DatosValuacionExpandidos = VisibilidadValorTotal };

            // The model is created before the privilege check, but on failure it is discarded and
            // the user goes to Home.
            try
            {
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }

            //Carga BO
            Articulo = new TmspBoArticulo();

            // The fresh empty article stored just above replaces any earlier selection, so
            // ConfigurarControles has an article to read.
            ConfigurarControles();

            //Prepara Pantalla
            Modelo.PnlGeneralVisible = false;
            Modelo.TituloPagina = "Artículos";
            Modelo.FocoId = "autocompleteBusquedaArt";

            return View("Index", Modelo);
        }

        /// <summary>
        /// Rebuilds the detail partial from a posted model, for example after the valuation method
        /// changes; the posted ValuacionSeleccionada drives the first valuation.
        /// </summary>
        public ActionResult ActionRefrescarDatosArticulo(TmspCRUDArticuloModel AModel)
        {
            Modelo = AModel;
            try
            {
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }

            IdArticulo = Modelo.IdArticulo;
            // Clearing ModelState makes the view render the values set on Modelo below; otherwise
            // MVC HTML helpers would prefer the posted form values.
            ModelState.Clear();

            //Carga Datos del artículo y los persiste en BO
            TmspBoArticulo bO = new TmspBoArticulo() { Id = Modelo.IdArticulo };
            // The article is loaded and stored in Session before ConfigurarControles and
            // CargarDatosArticuloEnPantalla run, because both read it from there.
            bO.Recuperar(false);
            Articulo = bO;
            // Computes ValorTotal with the posted selection. CargarDatosArticuloEnPantalla may
            // then replace the selection with the saved preference and compute the total again.
            CalcularValuacion(bO);

            //Carga MODEL
            ConfigurarControles();
            CargarDatosArticuloEnPantalla();
            return PartialView("Articulo", Modelo);
        }

        /// <summary>
        /// Loads a full page for article AId with a brand-new model, so the valuation selection can
        /// come only from the saved preference.
        /// </summary>
        public ActionResult ActionCargarItem(int AId)
        {
            //Carga Modelo
            Modelo = new TmspCRUDArticuloModel();
            try
            {
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }

            IdArticulo = AId;
            Modelo.IdArticulo = AId;
            ModelState.Clear();
            //Carga Artículo y los persiste en BO
            TmspBoArticulo bO = new TmspBoArticulo() { Id = AId };
            bO.Recuperar(false);
            Articulo = bO;
            // With a new model, this call sees the model's initial ValuacionSeleccionada; if that
            // matches no case, TipoValuacion keeps its initial value. The later call inside
            // CargarDatosArticuloEnPantalla uses the saved preference.
            CalcularValuacion(bO);

            //Carga Modelo
            ConfigurarControles();
            CargarDatosArticuloEnPantalla();

            //Prepara Pantalla
            Modelo.TituloPagina = "Artículos";
            return View("Index", Modelo);
        }

        /// <summary>
        /// Stores the chosen valuation text as a preference; returning null makes MVC send an empty
        /// response.
        /// </summary>
        public ActionResult ActualizarPreferenciaValuacion(string AValuacion)
        {
            GuardarPreferenciaTipoValuacion(AValuacion);
            return null;
        }

        public ActionResult ActualizarVisibilidadValorTotal(string AValor)
        {
            // Boolean.Parse accepts only "true" or "false", in any case and with surrounding
            // whitespace; other text throws FormatException, which is not caught here.
            VisibilidadValorTotal = Boolean.Parse(AValor);
            return null;
        }

        public ActionResult ActualizarPrefBusqueda(string APref)
        {
            //Guarda Preferencia
            TmspBuscadorArticulos buscador = new TmspBuscadorArticulos();
            buscador.Recuperar();
            // Any value other than exactly "clave" selects search by name.
            buscador.EsBusquedaXClave = (APref == "clave");
            buscador.GuardarOpciones();

            return null;
        }

        #region Métodos Auxiliares

        /// <summary>
        /// Fills the detail fields for the session article; an article with Id 0, such as the empty
        /// one, leaves the model as ConfigurarControles set it.
        /// </summary>
        protected void CargarDatosArticuloEnPantalla()
        {
            TmspBoUsuario usuario = TmspStrgyVarGlobales.GetInstancia().Usuario;
            TmspBoArticulo articulo = Articulo;

            //No hay articulo
            if (articulo.Id == 0)
                return;

            Modelo.LigaArtSuspVisible = articulo.Suspendido;
            Modelo.PnlGeneralVisible = true;

            Modelo.NombreArticulo = articulo.Nombre;

            //Existencia y unidad de venta
            TdorreRel inventarios = new TdorreRel();
            Decimal existencia = inventarios.GetExistenciaDispTodoAlmacen(articulo);
            // Shows up to five decimals with trailing zeros dropped: 1234.5 appears as "1,234.5"
            // and 12 as "12", using the current culture's separators.
            Modelo.ExistenciaArticulo = existencia.ToString("#,##0.#####");
            Modelo.UmedArticulo = articulo.UVenta;

            // Stock appears only with privilege C24 and for articles marked EsJuego or
            // EsAlmacenable.
            if (TmspVerificadorDePrivilegio.VerificarPrivilegio(usuario, "C24") && (articulo.EsJuego || articulo.EsAlmacenable))
            {
                Modelo.ExistenciaVisible = true;
            }
            else
            {
                Modelo.ExistenciaVisible = false;
            }

            //Valuación
            string primerItem = string.Empty;
            TmspBoPreferenciasEmpresaInventarios preferencias = new TmspBoPreferenciasEmpresaInventarios();
            preferencias.Recuperar(false);
            // The company costing method picks the first list entry; for "P" the list becomes
            // "PEPS", "Último costo". An unrecognised code adds nothing and leaves only "Último
            // costo". These texts must match the cases in CalcularValuacion exactly.
            switch (preferencias.MetodoCosteo)
            {
                case "C":
                    primerItem = "Costo promedio";
                    break;
                case "P":
                    primerItem = "PEPS";
                    break;
                case "U":
                    primerItem = "UEPS";
                    break;
            }
            if (!string.IsNullOrEmpty(primerItem))
            {
                Modelo.Valuacion.Add(primerItem);
            }
            Modelo.Valuacion.Add("Último costo");
            // Runs after the list is filled, because it selects the saved value only when that
            // value appears in the list.
            RecuperaPreferenciaTipoValuacion();

            //Valores de las sumarias
            CalcularValuacion(articulo);

            // The year-to-date window runs from the year's first day to today; sales are limited
            // to invoices and purchases to the purchase type, and each is loaded by its
            // persistor's Recuperar.
            TmspArticuloVentas ventasAnio = new TmspArticuloVentas(articulo.Id);
            ventasAnio.FechaInicial = TmspPeriodoDeFechas.GetFechaInicialAnio();
            ventasAnio.FechaFinal = TmspPeriodoDeFechas.GetFechaDiaActual();
            TmspPersArticuloVentas ventasPV = new TmspPersArticuloVentas(ventasAnio);
            ventasAnio.TipoVenta = TmspTiposComunesInventarios.TmspTipoVenta.Facturas;
            ventasPV.Recuperar();
            // Always two decimals: 1234.5 becomes "$1,234.50".
            Modelo.VentasAnio = ventasAnio.ImporteVentas.ToString("$#,##0.00");

            TmspArticuloCompras comprasAnio = new TmspArticuloCompras(articulo.Id);
            comprasAnio.FechaInicial = TmspPeriodoDeFechas.GetFechaInicialAnio();
            comprasAnio.FechaFinal = TmspPeriodoDeFechas.GetFechaDiaActual();
            TmspPersArticuloCompras comprasPV = new TmspPersArticuloCompras(comprasAnio);
            comprasAnio.TipoCompra = TmspTiposComunesInventarios.TmspTipoCompra.Compra;
            comprasPV.Recuperar();
            Modelo.ComprasAnio = comprasAnio.ImporteCompras.ToString("$#,##0.00");

            TmspBoMoneda moneda = new TmspBoMoneda();
            TmspPersistorMisc persistorMisc = new TmspPersistorMisc();
            // The purchase figure is labelled with the local currency symbol, looked up by the
            // local currency id.
            moneda.Id = persistorMisc.GetMonedaLocalId();
            moneda.Recuperar(false);
            Modelo.MonedaCompras = moneda.Simbolo;

            //Ventas
            if (TmspVerificadorDePrivilegio.VerificarPrivilegio(usuario, "C25"))
            {
                // Sales and purchase totals are computed whatever the privileges; these flags only
                // decide whether they are shown.
                Modelo.VentasVisible = true;
            }
            else
            {
                Modelo.VentasVisible = false;
            }

            if (TmspVerificadorDePrivilegio.VerificarPrivilegio(usuario, "C27"))
            {
                Modelo.ComprasVisible = true;
            }
            else
            {
                Modelo.ComprasVisible = false;
            }

            //Suspensión de artículo
            if (articulo.Suspendido)
            {
                // FormatearLista turns the returned reasons into one display value;
                // LigaArtSuspVisible, already set from Suspendido above, is set again in both
                // branches.
                TmspRazonesSuspensionArticulo oRazonesSuspArt = new TmspRazonesSuspensionArticulo();
                Modelo.LigaArtSuspVisible = true;
                Modelo.PnlRazonesSuspVisible = true;
                Modelo.RazonesSusp = TmspMensajesWeb.FormatearLista(
                    oRazonesSuspArt.RazonesSuspensionArticulo(articulo));
            }
            else
            {
                Modelo.PnlRazonesSuspVisible = false;
                Modelo.LigaArtSuspVisible = false;
            }
        }

        /// <summary>
        /// Saves the valuation text under a path built from the system name, the user name and the
        /// page name, with key "Valuacion", so each user of each system keeps a separate choice.
        /// </summary>
        private void GuardarPreferenciaTipoValuacion(string AValuacion)
        {
            TmspOpcion opcion = new TmspOpcion(
                @"\" + TmspStrgyVarGlobales.GetInstancia().Sistema + 
                @"\" + TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + @"\PageCRUDArticulo",
                "Valuacion");
            opcion.ValorString = AValuacion;
            opcion.GuardarEnRegistry = true;
            TmspPersistorOpcion persistorOpcion = new TmspPersistorOpcion();
            persistorOpcion.Guardar(opcion);
        }

        /// <summary>
        /// Reads the same path and key that GuardarPreferenciaTipoValuacion writes; when nothing is
        /// stored or the text matches no list entry, ValuacionSeleccionada keeps its previous
        /// value.
        /// </summary>
        private void RecuperaPreferenciaTipoValuacion()
        {
            TmspOpcion opcion = new TmspOpcion(
                @"\" + TmspStrgyVarGlobales.GetInstancia().Sistema + 
                @"\" + TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + @"\PageCRUDArticulo",
                "Valuacion");
            opcion.GuardarEnRegistry = true;
            TmspPersistorOpcion persistorOpcion = new TmspPersistorOpcion();
            persistorOpcion.Recuperar(opcion);
            foreach (string valuacion in Modelo.Valuacion)
            {
                if (valuacion == opcion.ValorString)
                {
                    Modelo.ValuacionSeleccionada = valuacion;
                }
            }
        }

        /// <summary>
        /// Maps the selected text to a valuation type, loads the inventory value through the
        /// persistor and writes the formatted total to Modelo.ValorTotal.
        /// </summary>
        private void CalcularValuacion(TmspBoArticulo AArticulo)
        {
            TmspArticuloValorInv bo = new TmspArticuloValorInv(AArticulo.Id);
            switch (Modelo.ValuacionSeleccionada)
            {
                case "PEPS":
                    bo.TipoValuacion = TmspTiposComunesInventarios.TmspTipoValuacion.PEPS;
                    break;
                case "Costo promedio":
                    bo.TipoValuacion = TmspTiposComunesInventarios.TmspTipoValuacion.CostoProm;
                    break;
                case "UEPS":
                    bo.TipoValuacion = TmspTiposComunesInventarios.TmspTipoValuacion.UEPS;
                    break;
                case "Último costo":
                    bo.TipoValuacion = TmspTiposComunesInventarios.TmspTipoValuacion.UltCosto;
                    break;
            }
            TmspPersArticuloValorInv persistor = new TmspPersArticuloValorInv(bo);
            persistor.Recuperar();
            // Two to six decimals: 1234.5 shows as "$1,234.50" and 0.123456 as "$0.123456".
            Modelo.ValorTotal = bo.ValorInventario.ToString("$#,##0.00####");
        }

#endregion

        /// <summary>
        /// Autocomplete endpoint; when the privilege check fails it returns an empty JSON array
        /// rather than a redirect, so the caller still receives JSON.
        /// </summary>
        public JsonResult GetArticulos(string term)
        {
            try
            {
                ValidarPermisos();
            }
            catch
            {
                return Json(new TmspAutoCompleteItemMobile[0], JsonRequestBehavior.AllowGet);
            }

            //Recupera preferencia actual de búsqueda
            TmspBuscadorArticulos buscador = new TmspBuscadorArticulos();
            buscador.Recuperar();

            List<TmspAutoCompleteItemMobile> res = new List<TmspAutoCompleteItemMobile>();

            buscador.StringBusqueda = term;
            // The search runs in the saved mode, by key or by name, and its rows land in
            // DtblBusqueda.
            buscador.EjecutarBusqueda();
            int i = 0;

            foreach (DataRow oRow in buscador.DtblBusqueda.Rows)
            {
                TmspAutoCompleteItemMobile oItem = new TmspAutoCompleteItemMobile();
                // value always carries the ID column; label shows CLAVE or NOMBRE, matching the
                // mode the search used.
                oItem.value = oRow["ID"].ToString();
                if (buscador.EsBusquedaXClave)
                {
                    oItem.label = oRow["CLAVE"].ToString();
                }
                else
                {
                    oItem.label = oRow["NOMBRE"].ToString();
                }                
                
                res.Add(oItem);
                i++;
                // Stops after ten rows, so at most ten suggestions are returned even when the
                // search finds more.
                if (i == 10)
                {
                    break;
                }
            }
            // AllowGet is required because MVC refuses JSON responses to GET requests by default.
            return Json(res.ToArray(), JsonRequestBehavior.AllowGet);
        }

    }
}
