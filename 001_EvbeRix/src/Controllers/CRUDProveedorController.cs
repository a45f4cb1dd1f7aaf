/*
 * Serves the supplier screen: it searches suppliers, loads one by id and fills a view model with
 * its general data, balance, purchases for the current year and suspension reasons. Each action
 * first checks privilege "C40" through ValidarPermisos; a failure sends the user to Home, or gives
 * an empty list for the autocomplete endpoint. The loaded supplier, the search text and the
 * contact visibility flag live in Session, so they carry over between requests. IdProveedor and
 * Modelo are plain properties, so each action sets them before it calls ConfigurarControles and
 * then CargarDatosProveedorEnPantalla, which read both.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using BrilalinComun;
using BrilalinComunMVC;
using BrilalinComunMVC.Controllers;
using BrilalinComunWeb;
using AllaVo;
using EvbeRix;
using EvbeRix.ViewModels;

namespace EvbeRix.Controllers
{
    public class CRUDProveedorController : TmspController
    {
        /// <summary>
        /// Kept in Session under a key for this controller. A missing entry makes ToString throw on
        /// null, and the catch turns that into an empty string.
        /// </summary>
        public string TextoBusqueda
        {
            get
            {
                try
                {
                    return Session["CRUDProveedorController.TextoBusqueda"].ToString();
                }
                catch
                {
                    return string.Empty;
                }
            }
            set
            {
                Session["CRUDProveedorController.TextoBusqueda"] = value;
            }
        }
        /// <summary>
        /// Not kept in Session, so it is 0 in each request until an action assigns it.
        /// ConfigurarControles uses it to choose between a blank supplier and reloading the stored
        /// one.
        /// </summary>
        public int IdProveedor { get; set; }
        /// <summary>
        /// The cast of a missing entry gives null without an exception. The catch only takes effect
        /// when the stored object is of another type.
        /// </summary>
        public TmspBoProveedor Proveedor
        {
            get
            {
                try
                {
                    return (TmspBoProveedor)Session["CRUDProveedorController.BoProveedor"];
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                Session["CRUDProveedorController.BoProveedor"] = value;
            }
        }
        /// <summary>
        /// Unboxing a missing (null) entry throws, so an unset flag reads as false.
        /// </summary>
        public bool VisibilidadContacto
        {
            get
            {
                try
                {
                    return (bool)Session["CRUDProveedorController.VisibilidadContacto"];
                }
                catch
                {
                    return false;
                }
            }
            set
            {
                Session["CRUDProveedorController.VisibilidadContacto"] = value;
            }
        }
        public TmspCRUDProveedorModel Modelo { get; set; }

        #region Actions
        /// <summary>
        /// Shows the empty search page. IdProveedor is still 0 here, so ConfigurarControles
        /// replaces the supplier with a blank one. The general panel stays hidden, and focus goes
        /// to the autocomplete box.
        /// </summary>
        public ActionResult ActionBusquedaInicial()
        {
            Modelo = new TmspCRUDProveedorModel();

            try
            {
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }

            Proveedor = new TmspBoProveedor();
            ConfigurarControles();
            Modelo.PnlGeneralVisible = false;
            Modelo.TituloPagina = "Proveedores";
            Modelo.FocoId = "autocompleteBusquedaProv";

            return View("Index", Modelo);
        }

        /// <summary>
        /// Stores the user's choice of search by key or by name. Any value other than "clave" means
        /// search by name. The stored choice controls both the radio state in ConfigurarControles
        /// and the labels in GetProveedores.
        /// </summary>
        public ActionResult ActualizarPrefBusqueda(string APref)
        {
            TmspBuscadorProveedores lBuscador = new TmspBuscadorProveedores();
            lBuscador.Recuperar();
           
            if (APref == "clave")
            {
                lBuscador.EsBusquedaXClave = true;
            }
            else
            {
                lBuscador.EsBusquedaXClave = false;
            }

            lBuscador.GuardarOpciones();
            return null;
        }

        /// <summary>
        /// Partial refresh of the supplier panel for the id that was posted back in the model.
        /// </summary>
        public ActionResult ActionRefrescarDatosProveedor(TmspCRUDProveedorModel AModel)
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

            IdProveedor = Modelo.IdProveedor;
            // Clearing ModelState makes the HTML helpers render the values set below instead of
            // the posted ones.
            ModelState.Clear();
            // The persistor fills this object in place from its Id, and it is then stored in
            // Session as the current supplier.
            TmspBoProveedor lBoProveedor = new TmspBoProveedor { Id = Modelo.IdProveedor };
            TmspPersProveedor lPersProveedor = new TmspPersProveedor(lBoProveedor);
            lPersProveedor.Recuperar();
            Proveedor = lBoProveedor;
            ConfigurarControles();
            CargarDatosProveedorEnPantalla();

            return PartialView("Proveedor", Modelo);
        }

        /// <summary>
        /// Full-page load of a supplier by id, for example from a link. It takes the same steps as
        /// the refresh but returns the whole Index view.
        /// </summary>
        public ActionResult ActionCargarItem(int AId)
        {
            Modelo = new TmspCRUDProveedorModel();
            try
            {
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }

            IdProveedor = AId;
            Modelo.IdProveedor = AId;
            ModelState.Clear();
            TmspBoProveedor lBoProveedor = new TmspBoProveedor { Id = AId };
            TmspPersProveedor lPersProveedor = new TmspPersProveedor(lBoProveedor);
            lPersProveedor.Recuperar();
            Proveedor = lBoProveedor;
            ConfigurarControles();
            CargarDatosProveedorEnPantalla();
            Modelo.TituloPagina = "Proveedores";

            return View("Index", Modelo);
        }

        #endregion

        /// <summary>
        /// Throws instead of returning a bool, so each caller wraps it in try/catch and picks its
        /// own fallback response.
        /// </summary>
        protected void ValidarPermisos()
        {
            if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C40"))
            {
                throw new TmspException(0, "CRUDProveedorController.ValidarPermisos");
            }
        }

        /// <summary>
        /// Needs Modelo and IdProveedor set first. It also resets the Session search text; setting
        /// null makes the getter return an empty string afterwards.
        /// </summary>
        protected void ConfigurarControles()
        {
            TextoBusqueda = null;
            if (IdProveedor == 0)
            {
                TmspBoProveedor lBoProveedor = new TmspBoProveedor();
                Proveedor = lBoProveedor;
            }
            else
            {
                // Reloads the supplier held in Session so its data is current. When IdProveedor is
                // nonzero, the action has just stored that supplier there.
                TmspPersProveedor lPersProveedor = new TmspPersProveedor(Proveedor);
                lPersProveedor.Recuperar();
            }

            if (VisibilidadContacto)
            {
                Modelo.ContactoVisible = true;
            }
            else
            {
                Modelo.ContactoVisible = false;
            }

            // Privilege "C41" controls the three purchase links here, and the purchases section in
            // CargarDatosProveedorEnPantalla.
            if (TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C41"))
            {
                Modelo.LigaMayoresComprasVisible = true;
                Modelo.LigaComprasAnioVisible = true;
                Modelo.LigaComprasPeriodoVisible = true;
            }
            else
            {
                Modelo.LigaMayoresComprasVisible = false;
                Modelo.LigaComprasAnioVisible = false;
                Modelo.LigaComprasPeriodoVisible = false;
            }

            // Privilege "C42" controls the accounts-payable link here, and the balance section in
            // CargarDatosProveedorEnPantalla.
            if (TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C42"))
            {
                Modelo.LigaCuentasPorPagarVisible = true;
            }
            else
            {
                Modelo.LigaCuentasPorPagarVisible = false;
            }

            TmspBuscadorProveedores lBuscador = new TmspBuscadorProveedores();
            lBuscador.Recuperar();
            // Exactly one of the two search modes is marked, taken from the stored search
            // preference.
            if (lBuscador.EsBusquedaXClave)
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
        /// Copies the Session supplier into Modelo. An Id of 0 (the blank supplier) leaves the
        /// general panel hidden and every field unset.
        /// </summary>
        protected void CargarDatosProveedorEnPantalla()
        {
            TmspBoProveedor lProveedor = Proveedor;

            if (lProveedor.Id == 0)
            {
                return;
            }

            Modelo.PnlGeneralVisible = true;

            #region Datos generales
            Modelo.NombreProveedor = lProveedor.Nombre;
            Modelo.NombreContacto = lProveedor.Contacto1;
            Modelo.DireccionContacto = lProveedor.Direccion;
            Modelo.CorreoContacto = lProveedor.EMailImp;
            Modelo.TelefonoContacto = lProveedor.Telefono1;

            // The supplier's currency decides whether amounts carry a currency symbol below.
            TmspBoMoneda lMonedaProveedor = new TmspBoMoneda { Id = lProveedor.MonedaId };
            lMonedaProveedor.Recuperar(false);
            
            #endregion Datos generales

            #region Cuentas por Pagar
            if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C42"))
            {
                Modelo.SaldoVisible = false;
            }
            else
            {
                TmspProveedorSaldo lSaldo = new TmspProveedorSaldo(lProveedor.Id);
                TmspPersProveedorSaldo lPersSaldo = new TmspPersProveedorSaldo(lSaldo);
                
                lPersSaldo.Recuperar();


                Modelo.SaldoVisible = true;
                // The format puts a dollar sign and thousands separators before two decimals, plus
                // a trailing space. For example, 1234.5 becomes "$1,234.50 ".
                Modelo.SaldoActual = lSaldo.Monto.ToString("$#,##0.00 ");
                if (!lMonedaProveedor.EsMonedaLocal)
                {
                    Modelo.MonedaSaldoActual = lMonedaProveedor.Simbolo;
                }
                else
                {
                    Modelo.MonedaSaldoActual = string.Empty;
                }
            }
            #endregion Cuentas por Pagar

            #region Compras
            if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C41"))
            {
                Modelo.ComprasVisible = false;
            }
            else
            {
                Modelo.ComprasVisible = true;

                // Purchases are summed from the start of the current year up to the database
                // server's current date and time.
                TmspProveedorCompras lBoCompra = new TmspProveedorCompras(lProveedor.Id)
                {
                    FechaFinal = TmspInfoServerBd.GetFechaHoraServer(),
                    FechaInicial = TmspPeriodoDeFechas.GetFechaInicialAnio(),
                    TipoCompra = TmspTiposComunesCxp.TmspTipoCompra.tcComprasFac
                };

                TmspPersProveedorCompras lPersCompra = new TmspPersProveedorCompras(lBoCompra);
                lPersCompra.Recuperar();
                Modelo.ComprasAnio = lBoCompra.Monto.ToString("$#,##0.00");
            }

            // This runs whether or not "C41" is granted, and it sets MonedaSaldoActual again.
            // Purchase totals of a supplier with a foreign currency are labelled with the local
            // currency's symbol.
            if (!lMonedaProveedor.EsMonedaLocal)
            {
                Modelo.MonedaSaldoActual = lMonedaProveedor.Simbolo;
                TmspBoMoneda lMonedaLocal = new TmspBoMoneda();
                TmspPersistorMisc lPersMisc = new TmspPersistorMisc();
                // Looks up the local currency's id, then loads that currency to get its symbol.
                lMonedaLocal.Id = lPersMisc.GetMonedaLocalId();
                lMonedaLocal.Recuperar(false);

                Modelo.MonedaComprasAnio = lMonedaLocal.Simbolo;
            }
            else
            {
                Modelo.MonedaSaldoActual = string.Empty;
                Modelo.MonedaComprasAnio = string.Empty;
            }
            #endregion Compras

            #region Suspensión
            // For a suspended supplier, the reasons are collected from the supplier object and
            // formatted into one list for display.
            if (lProveedor.Suspendido)
            {
                Modelo.PnlRazonesSuspVisible = true;
                Modelo.LigaProvSuspVisible = true;
                TmspRazonesSuspensionProveedor lBoRazonesSusp = new TmspRazonesSuspensionProveedor();
                Modelo.RazonesSusp = TmspMensajesWeb.FormatearLista(lBoRazonesSusp.RazonesSuspensionProveedor(lProveedor));
            }
            else
            {
                Modelo.PnlRazonesSuspVisible = false;
                Modelo.LigaProvSuspVisible = false;
            }
            #endregion Suspensión
        }


        #region Utilerias/Jquery UI
        /// <summary>
        /// jQuery UI autocomplete source: term is the text typed so far. An unauthorized caller
        /// gets an empty JSON array instead of a redirect, so the widget just shows no suggestions.
        /// </summary>
        public JsonResult GetProveedores(string term)
        {
            try
            {
                ValidarPermisos();
            }
            catch
            {
                return Json(new TmspAutoCompleteItemMobile[0], JsonRequestBehavior.AllowGet);
            }

            TmspBuscadorProveedores lBusqueda = new TmspBuscadorProveedores();
            lBusqueda.Recuperar();
            List<TmspAutoCompleteItemMobile> items = new List<TmspAutoCompleteItemMobile>();

            // Recuperar loads the saved options first, so the search uses the stored key or name
            // mode with this term.
            lBusqueda.StringBusqueda = term;
            
            lBusqueda.EjecutarBusqueda();
            int ltoprec = 0;

            foreach (DataRow item in lBusqueda.DtblBusqueda.Rows)
            {
                // The item value is always the row's ID, and the visible label follows the search
                // mode, using the CLAVE or the NOMBRE column.
                TmspAutoCompleteItemMobile lItem = new TmspAutoCompleteItemMobile
                {
                    value = item["ID"].ToString()
                };

                if (lBusqueda.EsBusquedaXClave)
                    lItem.label = item["CLAVE"].ToString();
                else
                    lItem.label = item["NOMBRE"].ToString();
                
                items.Add(lItem);
                ltoprec++;

                // Caps the suggestions at the first 10 rows of the result, whatever its size.
                if (ltoprec == 10)
                    break;
            }

            // AllowGet is needed because ASP.NET MVC refuses to return JSON to GET requests by
            // default.
            return Json(items.ToArray(), JsonRequestBehavior.AllowGet);
        }

        #endregion Utilerias/Jquery UI
    }
}
