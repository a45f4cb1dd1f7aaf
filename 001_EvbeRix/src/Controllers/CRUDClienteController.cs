/*
 * Drives a customer lookup screen: an autocomplete search, then a detail view with contact data,
 * balance, year-to-date sales, currency labels and suspension reasons. The page actions and the
 * search endpoint require privilege C30; otherwise they redirect to Home or return an empty JSON
 * list. The selected customer, with credit policy preferences attached, is stored in Session
 * before ConfigurarControles runs. ConfigurarControles reloads it and builds its Cartera, and
 * CargarDatosClienteEnPantalla copies its data into Modelo. IdCliente must be set before
 * ConfigurarControles, because zero selects the empty-customer branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using BrilalinCxc;
using BrilalinComun;
using EvbeRix.ViewModels;
using BrilalinComunMVC;
using BrilalinComunMVC.Controllers;
using BrilalinVentas;
using System.Data;
using BrilalinComunWeb;

namespace EvbeRix.Controllers
{
    public class CRUDClienteController : TmspController
    {
        /// <summary>
        /// Search text in Session; a missing or null entry makes ToString throw, and the getter
        /// then returns an empty string.
        /// </summary>
        public string TextoBusqueda
        {
            get
            {
                try
                {
                    return Session["CRUDClienteController.TextoBusqueda"].ToString();
                }
                catch
                {
                    return String.Empty;
                }
            }
            set { Session["CRUDClienteController.TextoBusqueda"] = value; }
        }

        /// <summary>
        /// Not kept in Session. The loading actions set it before ConfigurarControles; otherwise it
        /// stays 0, which sends ConfigurarControles down its empty-customer branch.
        /// </summary>
        public int IdCliente { get; set; }

        /// <summary>
        /// Current customer shared across requests through Session; null when nothing is stored or
        /// the stored value has another type.
        /// </summary>
        public TmspBoCliente Cliente
        {
            get
            {
                try
                {
                    return (TmspBoCliente)Session["CRUDClienteController.BoCliente"];
                }
                catch
                {
                    return null;
                }
            }
            set { Session["CRUDClienteController.BoCliente"] = value; }
        }

        /// <summary>
        /// Cartera that ConfigurarControles builds for the current customer, or resets to null for
        /// an empty customer.
        /// </summary>
        public TmspCarteraCliente Cartera
        {
            get
            {
                try
                {
                    return (TmspCarteraCliente)Session["CRUDClienteController.CarteraCliente"];
                }
                catch
                {
                    return null;
                }
            }
            set { Session["CRUDClienteController.CarteraCliente"] = value; }
        }

        /// <summary>
        /// Unboxing a missing entry throws, so the catch yields false until a bool is stored under
        /// this key.
        /// </summary>
        public Boolean VisibilidadContacto
        {
            get
            {
                try
                {
                    return (Boolean)Session["CRUDClienteController.VisibilidadContacto"];
                }
                catch
                {
                    return false;
                }
            }
            set { Session["CRUDClienteController.VisibilidadContacto"] = value; }
        }

        public TmspCRUDClienteModel Modelo { get; set; }

        /// <summary>
        /// Initial search page. IdCliente is still 0 here, so ConfigurarControles replaces the
        /// just-stored empty customer with one carrying credit preferences and clears Cartera.
        /// </summary>
        public ActionResult ActionBusquedaInicial()
        {
            //Crea Modelo
            Modelo = new TmspCRUDClienteModel();

            try
            {
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }

            //Carga BO
            Cliente = new TmspBoCliente();

            ConfigurarControles();

            //Prepara Pantalla
            Modelo.PnlGeneralVisible = false;
            Modelo.TituloPagina = "Clientes";

            Modelo.FocoId = "autocompleteBusquedaCli";

            return View("Index", Modelo);
        }

        /// <summary>
        /// Rebuilds the detail partial from a posted model; ModelState is cleared so the view shows
        /// the reloaded values rather than the posted ones.
        /// </summary>
        public ActionResult ActionRefrescarDatosCliente(TmspCRUDClienteModel AModel)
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

            IdCliente = Modelo.IdCliente;
            ModelState.Clear();

            //Carga Datos del Cliente y los persiste en BO
            TmspBoCliente bO = new TmspBoCliente() { Id = Modelo.IdCliente };
            bO.Recuperar(false);
            TmspBoPreferenciasVe preferencias = new TmspBoPreferenciasVe();
            // Credit policy preferences are loaded and attached as StrategyPoliticasCredito before
            // the customer is stored; ActionCargarItem and the empty-customer branch repeat the
            // same steps.
            new TmspPersPreferenciasVe(preferencias).Recuperar();
            bO.StrategyPoliticasCredito = preferencias;
            Cliente = bO;

            //Carga MODEL            
            ConfigurarControles();
            CargarDatosClienteEnPantalla();
            // CargarDatosClienteEnPantalla has already set this flag to true.
            Modelo.PnlGeneralVisible = true;
            return PartialView("Cliente", Modelo);
        }

        /// <summary>
        /// Full page for customer AId with a new model; IdCliente is set first, so
        /// ConfigurarControles takes the loaded-customer branch.
        /// </summary>
        public ActionResult ActionCargarItem(int AId)
        {
            //Carga Modelo
            Modelo = new TmspCRUDClienteModel();
            try
            {
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }

            IdCliente = AId;
            Modelo.IdCliente = AId;
            ModelState.Clear();
            //Carga Cliente y los persiste en BO
            TmspBoCliente bO = new TmspBoCliente() { Id = AId };
            bO.Recuperar(false);
            TmspBoPreferenciasVe preferencias = new TmspBoPreferenciasVe();
            new TmspPersPreferenciasVe(preferencias).Recuperar();
            bO.StrategyPoliticasCredito = preferencias;
            Cliente = bO;

            //Carga Modelo
            ConfigurarControles();
            CargarDatosClienteEnPantalla();

            //Prepara Pantalla
            Modelo.TituloPagina = "Clientes";
            return View("Index", Modelo);
        }

        public ActionResult ActualizarPrefBusqueda(string APref)
        {
            //Guarda Preferencia
            TmspBuscadorClientes buscador = new TmspBuscadorClientes();
            buscador.Recuperar();
            // Any value other than exactly "clave" means search by name.
            buscador.EsBusquedaXClave = (APref == "clave");
            buscador.GuardarOpciones();

            return null;
        }

        /// <summary>
        /// Throws when privilege C30 is missing; every caller here catches it and redirects or
        /// returns an empty result.
        /// </summary>
        protected void ValidarPermisos()
        {
            if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C30"))
                throw new TmspException(0, "CRUDArticuloController.ValidarPermisos");
        }

        protected void ConfigurarControles()
        {
            //Limpieza
            TextoBusqueda = null;

            // Zero means no customer is chosen: a fresh customer with credit preferences goes into
            // Session and Cartera is cleared.
            if (IdCliente == 0)
            {
                TmspBoCliente cliente = new TmspBoCliente();
                TmspBoPreferenciasVe preferencias = new TmspBoPreferenciasVe();
                new TmspPersPreferenciasVe(preferencias).Recuperar();
                cliente.StrategyPoliticasCredito = preferencias;
                Cliente = cliente;
                Cartera = null;
            }
            else
            {
                TmspBoCliente cliente = Cliente;
                // Re-reads the session customer, then builds Cartera around it and loads its
                // charges and terms with a null argument; Cliente must already be in Session.
                cliente.Recuperar(false);
                TmspCarteraCliente cartera = new TmspCarteraCliente() { Cliente = cliente };
                cartera.Cliente.CargarCargosyPlazos(null);
                Cartera = cartera;
            }

            //Visibilidad de Liga Contacto
            if (VisibilidadContacto)
            {
                // Mirrors the session flag, which reads as false when it was never stored.
                Modelo.ContactoVisible = true;
            }
            else
            {
                Modelo.ContactoVisible = false;
            }

            //Visibilidad de Liga de Mayores Ventas
            if (TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C31"))
            {
                // Privilege C31 shows all three sales links together; C32 below controls the
                // Cartera link and also the balance in CargarDatosClienteEnPantalla.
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

            //Visibilidad de Liga de Cartera
            if (TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C32"))
            {
                Modelo.LigaCarteraVisible = true;
            }
            else
            {
                Modelo.LigaCarteraVisible = false;
            }

            //Preferencia de Búsqueda
            TmspBuscadorClientes buscador = new TmspBuscadorClientes();
            buscador.Recuperar();
            // Exactly one of the two search-mode flags is set from the saved preference.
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
        /// Copies the session customer's data into Modelo; there is no empty-id check, and its
        /// callers here run it only after loading a customer. Address and phone each come from
        /// their own ObtenerDireccionPrincipal call.
        /// </summary>
        protected void CargarDatosClienteEnPantalla()
        {
            TmspBoCliente cliente = Cliente;
            Modelo.PnlGeneralVisible = true;
            Modelo.NombreCliente = cliente.Nombre;
            Modelo.NombreContacto = cliente.Contacto;
            Modelo.DireccionContacto = cliente.ObtenerDireccionPrincipal().Direccion;
            Modelo.CorreoContacto = cliente.EmailImp;
            Modelo.TelefonoContacto = cliente.ObtenerDireccionPrincipal().Telefono;

            //Saldo
            if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C32"))
            {
                Modelo.SaldoVisible = false;
            }
            else
            {
                Modelo.SaldoVisible = true;
                // The balance is read only when privilege C32 allows it, formatted with two
                // decimals: 1500 becomes "$1,500.00".
                Modelo.SaldoActual = cliente.ResumenDeActividades.ClienteSaldo.ToString("$#,##0.00");
            }

            //Ventas Año Actual
            if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C31"))
            {
                Modelo.VentasVisible = false;
            }
            else
            {
                Modelo.VentasVisible = true;
                // Sales start at the first day of the current year and no end date is set here;
                // ClienteId is assigned before Recuperar runs.
                TmspClienteVentas ventas = new TmspClienteVentas();
                ventas.FechaInicial = TmspPeriodoDeFechas.GetFechaInicialAnio();
                TmspPersClienteVentas persistor = new TmspPersClienteVentas(ventas);
                ventas.ClienteId = cliente.Id;
                persistor.Recuperar();
                Modelo.VentasAnio = ventas.ImporteVentas.ToString("$#,##0.00");
            }

            //Manejo de Monedas
            if (!cliente.Moneda.EsMonedaLocal)
            {
                // Currency symbols appear only for a foreign-currency customer: the balance uses
                // the customer's currency and year sales use the local one. For a local-currency
                // customer, both labels are empty.
                Modelo.MonedaSaldoActual = cliente.Moneda.Simbolo;
                TmspBoMoneda monedaLocal = new TmspBoMoneda();
                TmspPersistorMisc persistorMisc = new TmspPersistorMisc();
                monedaLocal.Id = persistorMisc.GetMonedaLocalId();
                monedaLocal.Recuperar(false);
                Modelo.MonedaVentasAnio = monedaLocal.Simbolo;
            }
            else
            {
                Modelo.MonedaSaldoActual = string.Empty;
                Modelo.MonedaVentasAnio = string.Empty;
            }

            //Suspensión de Cliente
            if (cliente.SuspendidoVentas)
            {
                // The reasons are formatted into one display value; the panel and the link both
                // follow SuspendidoVentas.
                TmspRazonesSuspensionClienteVentas oRazonesSuspCli = new TmspRazonesSuspensionClienteVentas();
                Modelo.PnlRazonesSuspVisible = true;
                Modelo.LigaCliSuspVisible = true;
                Modelo.RazonesSusp = TmspMensajesWeb.FormatearLista(
                    oRazonesSuspCli.RazonesSuspensionCliente(cliente));
            }
            else
            {
                Modelo.PnlRazonesSuspVisible = false;
                Modelo.LigaCliSuspVisible = false;
            }
        }

        /// <summary>
        /// Customer autocomplete: it returns an empty JSON array when the privilege check fails;
        /// otherwise it searches in the saved mode.
        /// </summary>
        public JsonResult GetClientes(string term)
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
            TmspBuscadorClientes buscador = new TmspBuscadorClientes();
            buscador.Recuperar();

            List<TmspAutoCompleteItemMobile> res = new List<TmspAutoCompleteItemMobile>();

            buscador.StringBusqueda = term;
            buscador.EjecutarBusqueda();
            int i = 0;

            foreach (DataRow oRow in buscador.DtblBusqueda.Rows)
            {
                TmspAutoCompleteItemMobile oItem = new TmspAutoCompleteItemMobile();
                // value holds the ID column, and label holds CLAVE or NOMBRE according to the mode
                // the search used.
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
                // Stops after ten rows, so at most ten suggestions are returned.
                if (i == 10)
                {
                    break;
                }
            }
            // AllowGet lets the JSON answer a GET request, which MVC blocks by default.
            return Json(res.ToArray(), JsonRequestBehavior.AllowGet);
        }
    }
}
