/*
 * Serves the supplier accounts-payable statement page: each action checks the user's privilege,
 * then fills a TmspCxpProveedorModel from a supplier business object and its portfolio and returns
 * the full view or the CxpProveedor partial. ActionInicial loads the supplier named by the
 * idproveedor query string and its portfolio into session through CargarBo. The later actions
 * receive the posted model and rebuild it from those session objects through
 * CargarDatosEnPantalla, so they depend on ActionInicial having run first in the same session. The
 * overdue and not-yet-due period lengths are per-user preferences, read on every reload and
 * written when the user applies a new value. Email is a two-step flow: ActionEnviarCorreo renders
 * the whole statement to an HTML attachment and keeps a mail component in session, and
 * ActionProcesarEnviarCorreo later takes that component back to send the message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Web;
using System.Web.Mvc;
using System.Text;

//Tipos transversales
using BrilalinComun;
using BrilalinComunMVC;
using EvbeRix;
using BrilalinComunMVC.Controllers;
using BrilalinComunMVC.ViewModels;
using BrilalinComunWeb;
using AllaVo;
using EvbeRix.ViewModels;
using System.Configuration;
using System.IO;

namespace EvbeRix.Controllers
{
    /// <summary>Implementa los comportamientos de la página principal de Estado de Cuenta del Proveedor.</summary>
    public class CxpProveedorController : TmspController
    {
        /// <summary>
        /// Rows per page for the charges grid on screen; ActionEnviarCorreo passes Int32.MaxValue
        /// instead, so the emailed report has every charge on one page.
        /// </summary>
        private const Int32 cRegistrosPorPagina = 10;
        /// <summary>
        /// Set on the model whenever the email view is returned, in both the success and the error
        /// path of ActionEnviarCorreo.
        /// </summary>
        protected const String cTituloEnviarCorreo = "Enviar correo";

        #region Editores de Prefs de Usuario
        /// <summary>
        /// Mail component shared between ActionEnviarCorreo, which stores it, and
        /// ActionProcesarEnviarCorreo, which reads it back. The session key is fixed, so a user
        /// session holds one component at a time, and the getter returns null when none was stored.
        /// </summary>
        public virtual TmspCompControllerEnviarCorreo ObjEnviarCorreo
        {
            get {return (TmspCompControllerEnviarCorreo)Session["ObjEnviarCorreo"];}
            set {Session["ObjEnviarCorreo"] = value;}
        }
        #endregion
        #region Editores de datos del View Model
        /// <summary>
        /// Model for the current request only; ActionInicial assigns a fresh one, and every other
        /// action assigns the posted one before any helper writes into it.
        /// </summary>
        public TmspCxpProveedorModel Modelo { get; set; }
        #endregion

        #region Editores de Variables por Página
        /// <summary>Editor de la propiedad IdProveedor.</summary> 
        public Int32 IdProveedor
        {
            // Reads only the query string, never the session value, and each successful read also
            // copies the number into session. A missing parameter means Int32.Parse(null), which
            // throws and is caught, so it yields 0, just as the literal text "null" or non-numeric
            // text such as "abc" does.
            get
            {
                if (Request.QueryString["idproveedor"] != "null")
                {
                    try
                    {
                        Session["CxpProveedor.IdProveedor"] = Int32.Parse(Request.QueryString["idproveedor"]);
                        return Int32.Parse(Request.QueryString["idproveedor"]);
                    }
                    catch
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }
            set { Session["CxpProveedor.IdProveedor"] = value; }
        }

        /// <summary>Editor de la propiedad para la BO del Proveedor.</summary> 
        public TmspBoProveedor BoProveedor
        {
            // Returns whatever CargarBo stored; a missing key casts to null, and an object of
            // another type is turned into null by the catch.
            get
            {
                try
                {
                    return (TmspBoProveedor)Session["CxpProveedor.BoProveedor"];
                }
                catch
                {
                    return null;
                }
            }
            set { Session["CxpProveedor.BoProveedor"] = value; }
        }

        /// <summary>Editor de la propiedad para la Cartera del Proveedor.</summary> 
        public TmspCarteraProveedor CarteraProveedor
        {
            // Same pattern as BoProveedor; CargarBo creates the portfolio, and
            // CargarDatosEnPantalla saves it again after every reload.
            get {
                try
                {
                    return (TmspCarteraProveedor)Session["CxpProveedor.CarteraProveedor"];
                }
                catch
                {
                    return null;
                }
            }
            set { Session["CxpProveedor.CarteraProveedor"] = value; }
        }
        #endregion

        /// <summary>Método que se ejecuta por default cuando se llama la página principal.</summary>
        public ActionResult ActionInicial()
        {
            // Only this action starts from an empty model and loads the supplier from storage; all
            // other actions reuse the session objects that CargarBo saves here.
            ConfigurarPagina();
            try
            {
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home"); 
            }

            // CargarBo must run before CargarDatosEnPantalla, which reads the supplier and
            // portfolio back from session and does not reload the supplier itself.
            CargarBo();
            Modelo.IdProveedor = IdProveedor;
            CargarDatosEnPantalla(cRegistrosPorPagina);
            return View("Index", Modelo);
        }

        /// <summary>Método que se ejecuta cuando la vista presenta algún error.</summary>
        public ActionResult ActionRefrescar(TmspCxpProveedorModel AModelo)
        {
            // Clearing ModelState makes the HTML helpers render the values recomputed below
            // instead of the posted ones.
            ModelState.Clear();
            Modelo = AModelo;

            try
            {
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }

            // Rebuilds from the session portfolio using the posted page number and selection, and
            // returns only the CxpProveedor partial instead of the whole Index view.
            CargarDatosEnPantalla(cRegistrosPorPagina);
            return PartialView("CxpProveedor", Modelo);
        }

        /// <summary>Método que se ejecuta cuando se mostrar los plazos del concepto elegido.</summary>
        public ActionResult ActionMostrarPlazos(TmspCxpProveedorModel AModelo)
        {
            ModelState.Clear();
            Modelo = AModelo;

            try
            {
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }
            
            // The installments panel is filled inside CargarDatosEnPantalla through MostrarPlazo,
            // using the concept, folio and charge id the view posted; ScrollPlazos then acts on
            // the already filled model.
            CargarDatosEnPantalla(cRegistrosPorPagina);
            Modelo.ScrollPlazos();
            return PartialView("CxpProveedor", Modelo);
        }

        /// <summary>Método que se ejecuta cuando se cambia el periodo del Saldo Vencido.</summary>
        public ActionResult ActionAplicarVencido(TmspCxpProveedorModel AModelo)
        {
            // ModelState is left as posted at this point; on the error path below it keeps the
            // rejected day count in the form.
            Modelo = AModelo;

            try
            {
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }

            try
            {
                // Throws TmspException when the days text fails validation; validation runs before
                // any assignment, so the portfolio and the preference stay unchanged in that case.
                AplicarPeriodoSaldoVencido();
            }
            catch (TmspException Exc)
            {
                // Reloads with the stored preference rather than the rejected value, then points
                // focus and the error message at the overdue panel. Only FocoId is removed from
                // ModelState, so the focus from FocoVencido is rendered while the other fields
                // keep their posted values.
                CargarDatosEnPantalla(cRegistrosPorPagina);

                ModelState.Remove("FocoId");
                Modelo.FocoVencido();
                Modelo.MensajePnlVencido = Exc.MessageBrilalin;

                return PartialView("CxpProveedor", Modelo);
            }

            // On success the state is cleared, so the form shows the value now saved as a
            // preference, which CargarDatosEnPantalla reads back.
            ModelState.Clear();
            CargarDatosEnPantalla(cRegistrosPorPagina);
            return PartialView("CxpProveedor", Modelo);
        }

        /// <summary>Método que se ejecuta cuando se cambia el periodo del Saldo Por Vencer.</summary>
        public ActionResult ActionAplicarPorVencer(TmspCxpProveedorModel AModelo)
        {
            // Mirrors ActionAplicarVencido for the not-yet-due period, with its own focus and
            // message fields.
            Modelo = AModelo;

            try
            {
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }

            try
            {
                AplicarPeriodoSaldoPorVencer();
            }
            catch (TmspException Exc)
            {
                // Same recovery as the overdue case: reload, keep the posted fields except FocoId,
                // and put focus and the message on the not-yet-due panel.
                CargarDatosEnPantalla(cRegistrosPorPagina);

                ModelState.Remove("FocoId");
                Modelo.FocoPorVencer();
                Modelo.MensajePnlPorVencer = Exc.MessageBrilalin;

                return PartialView("CxpProveedor", Modelo);
            }

            ModelState.Clear();
            CargarDatosEnPantalla(cRegistrosPorPagina);
            return PartialView("CxpProveedor", Modelo);
        }

        /// <summary>Valida si el usuario actual tiene privilegios para usar la página.</summary>
        protected void ValidarPermisos()
        {
            //Si el usuario no tiene permiso para usar la página, activa excepción.
            if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C42"))
            {
                // Every caller catches any exception from this method and redirects to Home/Index,
                // so this message text is not shown to the user.
                throw new TmspException("El usuario no tiene permisos.", 0, "");
            }
        }

        #region Métodos para inizializar la vista
        /// <summary>Método para configurar la página.</summary>
        protected void ConfigurarPagina()
        {
            // Gives ActionInicial an empty model; the other actions replace Modelo with the posted
            // one instead of calling this.
            Modelo = new TmspCxpProveedorModel();         
        }

        /// <summary>Método para cargar la BO.</summary>
        private void CargarBo()
        {
            // Loads the supplier by the query-string id, then its portfolio, and stores both in
            // session; every later action on the page works from these two session objects.
            TmspBoProveedor vBoProveedor;
            vBoProveedor = new TmspBoProveedor();
            vBoProveedor.Id = IdProveedor;
            // The persistor fills vBoProveedor in place; when IdProveedor is 0 because the
            // parameter was missing or invalid, the lookup uses id 0.
            new TmspPersProveedor(vBoProveedor).Recuperar();
            BoProveedor = vBoProveedor;

            TmspCarteraProveedor vCartera;
            vCartera = new TmspCarteraProveedor(BoProveedor);
            vCartera.Proveedor = BoProveedor;
            // This first load uses whatever period lengths a new portfolio starts with;
            // CargarDatosEnPantalla then sets the user's saved lengths and loads it again.
            vCartera.CargarCartera();
            CarteraProveedor = vCartera;
        }

        /// <summary>Método para cargar los datos en pantalla.</summary>
        protected void CargarDatosEnPantalla(Int32 AItemsPorPagina)
        {
            #region Recuperar la cartera y bo del proveedor en la sesion
            // Works on the session objects, so changes made to the portfolio here, such as period
            // days and loaded rows, carry over to the next request. CargarBo must have run earlier
            // in the session.
            TmspCarteraProveedor vCartera;
            TmspBoProveedor vBoProveedor;
            vCartera = CarteraProveedor;
            vBoProveedor = BoProveedor;
            #endregion

            Modelo.TituloPagina = "Cuentas por pagar";
            Modelo.NombreProveedor = vBoProveedor.Nombre;

            //Si el proveedor no tiene nombre, termina el método
            if (String.IsNullOrEmpty(Modelo.NombreProveedor))
            {
                // With an empty supplier name the method stops after setting the title and name,
                // leaving figures, lists and panel visibility as they arrived in the model.
                return;
            }

            #region Recuperar la configuración de días de periodo del período vencido y período por vencer y cargar la cartera

            #region Días de Saldo Vencido
            // Period lengths come from the user's preferences on every reload, so a length applied
            // through AplicarPeriodoSaldoVencido survives here only because it was saved first.
            vCartera.DiasPeriodoVencido = RecuperarPrefDiasxPeriodo("SaldosVencidosDias");
            #endregion
            #region Días de Saldo Por Vencer
            vCartera.DiasPeriodoxVencer = RecuperarPrefDiasxPeriodo("SaldosPorVencerDias");
            #endregion
            //Carga los renglones a la cartera
            vCartera.CargarCartera();
            #endregion

            #region Guardar la BO y la cartera en el contexto
            // Writes the same instance back; this assignment is what stores it in session again.
            CarteraProveedor = vCartera;
            #endregion

            #region Datos en HTML
            Modelo.NombreProveedor = vCartera.Proveedor.Nombre;
            Modelo.SaldoActual = vCartera.ProveedorSaldo;
            Modelo.Anticipos = vCartera.ProveedorSaldoAnticipo;
            Modelo.CreditoDisp = vCartera.ProveedorCreditoDisponible;
            Modelo.SaldoVencido = vCartera.TotalSaldoVencido;
            Modelo.SaldoxVencer = vCartera.TotalSaldoxVencer;
            
            // Currency symbols appear only for a foreign currency; for the local currency the
            // three labels are empty strings.
            TmspBoMoneda vBoMoneda;
            vBoMoneda = new TmspBoMoneda();
            vBoMoneda.Id = vCartera.Proveedor.MonedaId;
            vBoMoneda.Recuperar(false);
            if (!vBoMoneda.EsMonedaLocal)
            {
                Modelo.MonedaSaldoActual = vBoMoneda.Simbolo;
                Modelo.MonedaAnticipos = vBoMoneda.Simbolo;
                Modelo.MonedaCreditoDisp = vBoMoneda.Simbolo; 
            }
            else
            {
                Modelo.MonedaSaldoActual = String.Empty;
                Modelo.MonedaAnticipos = String.Empty;
                Modelo.MonedaCreditoDisp = String.Empty;
            }
            

            //Porcentajes
            if (vCartera.ProveedorSaldo != Decimal.Zero)
            {
                // Shares of the current balance, guarded against division by zero: a balance of
                // 2,000 with 500 overdue gives 500 * 100 / 2000 = 25. When the balance is zero
                // these two fields are not assigned.
                Modelo.PctjeVencido = vCartera.TotalSaldoVencido * 100 / vCartera.ProveedorSaldo;
                Modelo.PctjexVencer = vCartera.TotalSaldoxVencer * 100 / vCartera.ProveedorSaldo;
            }

            //Saldo vencido
            Modelo.DiasPeriodoVencido = vCartera.DiasPeriodoVencido.ToString(System.Globalization.CultureInfo.CurrentCulture);
            // The three overdue buckets come from the portfolio as loaded with DiasPeriodoVencido;
            // their percentages use the same balance as divisor and fall back to 0 when it is
            // zero.
            Modelo.RangoVencido1 = vCartera.SaldoVencido1;
            Modelo.RangoVencido2 = vCartera.SaldoVencido2;
            Modelo.RangoVencido3 = vCartera.SaldoVencido3;
            if (vCartera.ProveedorSaldo != Decimal.Zero)
            {
                Modelo.RangoVencidoPctje1 = vCartera.SaldoVencido1 * 100 / vCartera.ProveedorSaldo;
                Modelo.RangoVencidoPctje2 = vCartera.SaldoVencido2 * 100 / vCartera.ProveedorSaldo;
                Modelo.RangoVencidoPctje3 = vCartera.SaldoVencido3 * 100 / vCartera.ProveedorSaldo;
            }
            else
            {
                Modelo.RangoVencidoPctje1 = 0;
                Modelo.RangoVencidoPctje2 = 0;
                Modelo.RangoVencidoPctje3 = 0;
            }

            //Saldo por vencer
            Modelo.DiasPeriodoPorVencer = vCartera.DiasPeriodoxVencer.ToString(System.Globalization.CultureInfo.CurrentCulture);
            // Same structure for the three not-yet-due buckets, computed with DiasPeriodoxVencer.
            Modelo.RangoPorVencer1 = vCartera.SaldoxVencer1;
            Modelo.RangoPorVencer2 = vCartera.SaldoxVencer2;
            Modelo.RangoPorVencer3 = vCartera.SaldoxVencer3;
            if (vCartera.ProveedorSaldo != Decimal.Zero)
            {
                Modelo.RangoPorVencerPctje1 = vCartera.SaldoxVencer1 * 100 / vCartera.ProveedorSaldo;
                Modelo.RangoPorVencerPctje2 = vCartera.SaldoxVencer2 * 100 / vCartera.ProveedorSaldo;
                Modelo.RangoPorVencerPctje3 = vCartera.SaldoxVencer3 * 100 / vCartera.ProveedorSaldo;
            }
            else
            {
                Modelo.RangoPorVencerPctje1 = 0;
                Modelo.RangoPorVencerPctje2 = 0;
                Modelo.RangoPorVencerPctje3 = 0;
            }
            #endregion

            #region Renglones área de cargos
            //Paginar DataTable de los cargos
            Int32 vNumPaginas = 0;
            Int32 vPaginaActualCargos = 0;
            // The paginator takes the requested page and the page size and returns one page of
            // rows. Through its out parameters it also gives the total page count and the page it
            // actually served, which replaces the requested one in the model.
            DataTable vPaginaActual = new TmspPaginadorDataTable().ObtenerPaginaDataTable(Modelo.PaginaActualCargos, vCartera.CargosProveedor, AItemsPorPagina, out vNumPaginas, out vPaginaActualCargos);
            Modelo.PaginaActualCargos = vPaginaActualCargos;
            Modelo.TotalPaginasCargos = vNumPaginas;

            // Cleared first because the model may be the posted one, which can already hold items.
            Modelo.ListaCargos.Clear();
            foreach (DataRow vDR in vPaginaActual.Rows)
            {
                TmspCargoItem vCargo = new TmspCargoItem();
                // Columns are read by name and parsed from their text; ATRASO, SALDO_CARGO and
                // CARGO_ID must hold parseable numbers, or the parse throws.
                vCargo.Atraso = Int32.Parse(vDR["ATRASO"].ToString());
                vCargo.Concepto = vDR["NOMBRE_CONCEPTO"].ToString();
                vCargo.Folio = vDR["FOLIO_SIN_FORMATO"].ToString();
                vCargo.Saldo = Decimal.Parse(vDR["SALDO_CARGO"].ToString());
                // A charge without a single due date has installments, so its installments link is
                // shown.
                if (vDR["FECHA_VENCIMIENTO"] == DBNull.Value)
                {
                    vCargo.VisibilidadPlazos = true;
                }
                else
                {
                    vCargo.VisibilidadPlazos = false;
                }

                DateTime outDT;
                // A DBNull date becomes an empty string, which TryParse rejects, so such charges
                // get DateTime.MinValue as their due date.
                if (DateTime.TryParse(vDR["FECHA_VENCIMIENTO"].ToString(), out outDT))
                {
                    vCargo.Vence = outDT;
                }
                else
                {
                    vCargo.Vence = DateTime.MinValue;
                }
                vCargo.Id = Int32.Parse(vDR["CARGO_ID"].ToString());
                Modelo.ListaCargos.Add(vCargo);
            }
          
            // Runs on every reload; unless the posted model asks to show installments, it only
            // hides the panel.
            MostrarPlazo(Modelo.ConceptoSeleccionado, Modelo.FolioSeleccionado, Modelo.IdCargoSeleccionado);            
            #endregion

            #region Totales
            // Totals cover every row in CargosProveedor, not only the current page.
            LlenarTotales(vCartera);
            #endregion

            // Visibility is decided last, from the portfolio totals loaded above.
            VisibilidadPanelesExtra();
        }

        /// <summary>Recupera las preferencias de Días por período del usuario.</summary>
        private Int32 RecuperarPrefDiasxPeriodo(String ALlave)
        {
            // Only the two known keys are accepted; any other text throws ApplicationException
            // before storage is touched.
            if (ALlave != "SaldosVencidosDias" && ALlave != "SaldosPorVencerDias")
            {
                throw new ApplicationException("El valor especificado en ALlave debe ser \"SaldosVencidosDias\" ó \"SaldosPorVencerDias\"");
            }

            //Leer la preferencia a través de TmspOpcion
            TmspOpcion vOpc = new TmspOpcion("\\" + TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre +
                                             "\\" + TmspStrgyVarGlobales.GetInstancia().Sistema + "\\CarteraProveedor", ALlave);
            // The option sits under a path built from the user name, the system, then
            // CarteraProveedor; GuardarPrefDiasxPeriodo builds the same path, so a saved value is
            // found here.
            TmspPersistorOpcion vPersOpc = new TmspPersistorOpcion();
            // 30 is set before reading, so it is the value returned when Recuperar leaves
            // ValorString unchanged; Int32.Parse then needs the stored text to be an integer.
            vOpc.ValorString = "30";
            vPersOpc.Recuperar(vOpc);
            return Int32.Parse(vOpc.ValorString);
        }

        /// <summary>Guarda las Preferencias de usuario de los períodos en días.</summary>
        private void GuardarPrefDiasxPeriodo(String ALlave, Int32 ADias)
        {
            // Same key check as RecuperarPrefDiasxPeriodo.
            if (ALlave != "SaldosVencidosDias" && ALlave != "SaldosPorVencerDias")
            {
                throw new ApplicationException("El valor especificado en ALlave debe ser \"SaldosVencidosDias\" ó \"SaldosPorVencerDias\"");
            }

            //Guardar la preferencia a través de TmspOpcion
            TmspOpcion vOpc = new TmspOpcion("\\" + TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre +
                                             "\\" + TmspStrgyVarGlobales.GetInstancia().Sistema + "\\CarteraProveedor", ALlave);
            TmspPersistorOpcion vPersOpc = new TmspPersistorOpcion();
            // Stored as text in the current culture; values reaching this point have passed
            // ValidaRango(1, 365), so they are plain integers.
            vOpc.ValorString = ADias.ToString(System.Globalization.CultureInfo.CurrentCulture);
            vPersOpc.Guardar(vOpc);
        }
        #endregion

        /// <summary>
        /// Builds the footer of the charges grid: a count label and the summed balance of all
        /// charges.
        /// </summary>
        private void LlenarTotales(TmspCarteraProveedor ACartera)
        {
            // A null portfolio leaves TotalCargos and ImporteCargos unchanged.
            if (ACartera == null) { return; }

            DataTable vDT = ACartera.CargosProveedor;
            TmspBoMoneda vBoMoneda = new TmspBoMoneda();
            vBoMoneda.Id = ACartera.Proveedor.MonedaId;
            vBoMoneda.Recuperar(false);

            StringBuilder vRecs = new StringBuilder();
            vRecs.Append("   ");
            if (vDT.Rows.Count != 0)
            {
                // The "#,###" format writes nothing for zero, hence the separate "0" branch; 1234
                // rows give "   1,234 cargos", with the group separator of the current culture.
                vRecs.Append(vDT.Rows.Count.ToString("#,###"));
            }
            else
            {
                vRecs.Append("0");
            }
            // Singular only for exactly one row.
            if (vDT.Rows.Count == 1)
            {
                vRecs.Append(" cargo");
            }
            else
            {
                vRecs.Append(" cargos");
            }

            String vSimbolo;
            // Empty symbol for the local currency, as in CargarDatosEnPantalla.
            if (vBoMoneda.EsMonedaLocal)
            {
                vSimbolo = "";
            }
            else
            {
                vSimbolo = vBoMoneda.Simbolo;
            }
            Decimal vSaldo = 0;
            for (Int32 X = 0; X < vDT.Rows.Count; X++)
            {
                // Sums SALDO_CARGO over all rows; 100.50 and 200 give 300.50, shown as "$300.50"
                // followed by a space and the symbol, so the local-currency text ends in a space.
                vSaldo += Decimal.Parse(vDT.Rows[X]["SALDO_CARGO"].ToString());
            }
            String[] vTot;
            vTot = new String[3] { vRecs.ToString(), vSaldo.ToString("$#,##0.00"), vSimbolo };
            Modelo.TotalCargos = vTot[0];
            Modelo.ImporteCargos = vTot[1] + " " + vTot[2];

        }

        /// <summary>Método para activar o desactivar la visibilidad de los paneles VENCIDO, POR VENCER y CARGOS</summary>
        private void VisibilidadPanelesExtra()
        {
            // Reads the session objects directly, so it must run after CargarDatosEnPantalla has
            // loaded and saved them.
            TmspCarteraProveedor vCartera = CarteraProveedor;
            TmspBoProveedor vBoProveedor = BoProveedor;

            //Activa visibilidad general
            Modelo.PnlGeneralVisible = true;

            //Concepto SALDO_ACTUAL
            if (vCartera.ProveedorSaldo == 0)
            {
                // Anchors depend on nonzero amounts, so a negative amount still shows its anchor,
                // while the panels below need a positive total.
                Modelo.AnchorSaldoActualVisible = false;
            }
            else
            {
                Modelo.AnchorSaldoActualVisible = true;
            }

            //Concepto CREDITO_DISP
            Modelo.CreditoDispVisible = true;
            // A zero credit limit hides available credit even though CreditoDisp was filled.
            if (vBoProveedor.LimiteCredito == 0)
            {
                Modelo.CreditoDispVisible = false;
            }

            //Concepto SALDO_VENCIDO
            if (vCartera.TotalSaldoVencido == 0)
            {
                Modelo.AnchorSaldoVencidoVisible = false;
            }
            else
            {
                Modelo.AnchorSaldoVencidoVisible = true;
            }

            //Situación panel PnlVencido
            if (vCartera.TotalSaldoVencido > 0)
            {
                Modelo.PnlVencidoVisible = true;
            }
            else
            {
                Modelo.PnlVencidoVisible = false;
            }

            //Concepto SALDO_POR_VENCER
            if (vCartera.TotalSaldoxVencer == 0)
            {
                Modelo.AnchorSaldoPorVencerVisible = false;
            }
            else
            {
                Modelo.AnchorSaldoPorVencerVisible = true;
            }

            //Situación panel PnlPorVencer
            if (vCartera.TotalSaldoxVencer > 0)
            {
                Modelo.PnlPorVencerVisible = true;
            }
            else
            {
                Modelo.PnlPorVencerVisible = false;
            }

            //Si hay Cargos activa el panel Cargos
            if (vCartera.CargosProveedor != null && vCartera.CargosProveedor.Rows.Count > 0)
            {
                // The charges panel needs a non-null table with at least one row.
                Modelo.PnlCargosVisible = true;
            }
            else
            {
                Modelo.PnlCargosVisible = false;
            }
        }

        /// <summary>Aplica un nuevo valor para los días del saldo vencido</summary>
        private void AplicarPeriodoSaldoVencido()
        {
            // Validates, applies and saves in that order, and ValidaInt and ValidaRango(1, 365)
            // reject bad text before Int32.Parse sees it. For "45" the portfolio is re-analysed
            // with 45-day buckets and 45 is saved as the user's SaldosVencidosDias preference.
            TmspCarteraProveedor vCartera = CarteraProveedor;
            //Validación
            TmspValidaCampo vVC = new TmspValidaCampo(Modelo.DiasPeriodoVencido,
                                                      "Días del Período Vencido",
                                                      TmspCommon.TmspNaturalezaType.Numero,
                                                      TmspCommon.TmspCardinalityType.Escalar);
            vVC.ValidaInt();
            vVC.ValidaRango(1, 365);
            vCartera.DiasPeriodoVencido = Int32.Parse(Modelo.DiasPeriodoVencido);
            // Recomputes the buckets for the new length; the caller's CargarDatosEnPantalla later
            // reloads the portfolio with the value read back from preferences.
            vCartera.CargarAnalisisSaldos();
            // Saving must happen before the caller's reload, which reads the length from
            // preferences; without it the reload would bring back the previous length.
            GuardarPrefDiasxPeriodo("SaldosVencidosDias", Int32.Parse(Modelo.DiasPeriodoVencido));
        }

        /// <summary>Aplica un nuevo valor para los días del saldo por vencer</summary>
        private void AplicarPeriodoSaldoPorVencer()
        {
            // Same sequence as AplicarPeriodoSaldoVencido for the not-yet-due period, saved under
            // SaldosPorVencerDias.
            TmspCarteraProveedor vCartera = CarteraProveedor;
            //Validación
            TmspValidaCampo vVC = new TmspValidaCampo(Modelo.DiasPeriodoPorVencer,
                                                      "Días del Período por Vencer",
                                                      TmspCommon.TmspNaturalezaType.Numero,
                                                      TmspCommon.TmspCardinalityType.Escalar);
            vVC.ValidaInt();
            vVC.ValidaRango(1, 365);
            vCartera.DiasPeriodoxVencer = Int32.Parse(Modelo.DiasPeriodoPorVencer);
            vCartera.CargarAnalisisSaldos();
            GuardarPrefDiasxPeriodo("SaldosPorVencerDias", Int32.Parse(Modelo.DiasPeriodoPorVencer));
        }

        /// <summary>Método para mostrar el panel de plazos</summary>
        private void MostrarPlazo(String AConcepto, String AFolio, String ACargoId)
        {
            // Fills the installments panel for one charge when the model's MostrarPlazos flag is
            // set; otherwise it only hides the panel.
            TmspBoProveedor vBoProveedor = BoProveedor;
            if (!Modelo.MostrarPlazos)
            {
                Modelo.PnlPlazosVisible = false;
                return;
            }

            Modelo.PnlPlazosVisible = true;
            // ACargoId is parsed here, so with MostrarPlazos set it must be a numeric charge id;
            // installments are looked up by supplier id and charge id.
            TmspProveedorPlazosCargo vPPC = new TmspProveedorPlazosCargo(vBoProveedor.Id, Int32.Parse(ACargoId));
            TmspPersProveedorPlazosCargo vPersPPC = new TmspPersProveedorPlazosCargo(vPPC);
            vPersPPC.Recuperar();
            DataTable vDT = vPPC.PlazosCargo;

            // Cleared first, as with the charges list, since the posted model may already hold
            // items.
            Modelo.ListaPlazos.Clear();
            foreach (DataRow vDR in vDT.Rows)
            {
                TmspPlazosItem vPlazos = new TmspPlazosItem();

                // Each installment row needs a parseable due date and balance.
                vPlazos.FechaVencimiento = DateTime.Parse(vDR["FECHA_VENCIMIENTO"].ToString());
                vPlazos.Importe = Decimal.Parse(vDR["SALDO_VENCIMIENTO"].ToString());

                Modelo.ListaPlazos.Add(vPlazos);
            }

            // Concept and folio are the values posted for the selected charge and only label the
            // panel.
            Modelo.NombreConceptoPlazo = AConcepto;
            Modelo.FolioConceptoPlazo = AFolio;

            // Totals are set only when there are installments; with none, TotalPlazos and
            // CantTotalPlazos keep their previous values.
            if (vDT != null && vDT.Rows.Count > 0)
            {
                StringBuilder vRecs = new StringBuilder();
                vRecs.Append("   ");

                if (vDT.Rows.Count != 0)
                {
                    vRecs.Append(vDT.Rows.Count.ToString("#,###"));
                }
                else
                {
                    vRecs.Append("0");
                }

                if (vDT.Rows.Count == 1)
                {
                    vRecs.Append(" plazo");
                }
                else
                {
                    vRecs.Append(" plazos");
                }

                String[] vTot;
                Decimal vSum = 0;
                for (Int32 X = 0; X < vDT.Rows.Count; X++)
                {
                    // Sum of installment balances; two installments of 150 and 350 give "   2
                    // plazos" and "$500.00".
                    vSum += TmspOpcion.OpcStrToDecimal(vDT.Rows[X]["SALDO_VENCIMIENTO"].ToString());
                }
                vTot = new String[2] { vRecs.ToString(), vSum.ToString("$#,##0.00") };

                Modelo.TotalPlazos = vTot[0];
                Modelo.CantTotalPlazos = vTot[1];
            }
        }

        /// <summary>Método que se ejecuta cuando el Controller responde por la acción EnviarCorreo.</summary>
        public ActionResult ActionEnviarCorreo(TmspCxpProveedorModel AModelo)
        {
            // ModelState is kept as posted; only TituloPagina is removed before the email view is
            // returned, so the new title is rendered.
            Modelo = AModelo;

            try
            {
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }
            
            //Carga una cartera con paginado de tamaño igual a Int32.MaxValue
            CargarDatosEnPantalla(Int32.MaxValue);
            //Genera el HTML para el reporte
            Modelo.OcultarItemsNoImprimibles = true;
            // The page was reloaded with every charge on one page, and the printable flag is set
            // only around this render of the mobile view. The HTML attachment therefore omits
            // non-printable items, and the model returns to normal for the email view.
            String vHTML = this.RenderRazorViewToString("CxpProveedor.mobile", Modelo);
            Modelo.OcultarItemsNoImprimibles = false;

            #region Obtención del archivo HTML y anexo
            // Supplier name without special characters, "Proveedor" if nothing is left, then a
            // space, the user id and ".html"; supplier "Norte" and user 7 give "Norte 7.html", a
            // different file name for each user.
            String vNombreArchivo = TmspStrings.QuitarCaracteresEspeciales(BoProveedor.Nombre.Trim());
            if (String.IsNullOrEmpty(vNombreArchivo))
            {
                vNombreArchivo = "Proveedor";
            }
            vNombreArchivo += " " + TmspStrgyVarGlobales.GetInstancia().Usuario.Id + ".html";

            //Imprime a un archivo
            EscribirHTMLPagina(vHTML, vNombreArchivo, "Cuentas por pagar");
            // Initial values supply the subject; the override values below carry the attachment
            // list.
            TmspCorreo vCorreoIniciales = new TmspCorreo() { AsuntoCorreo = "Información de proveedor" };

            // The attachment path joins the application's physical path, the Temporal app setting
            // and the same file name given to EscribirHTMLPagina.
            String vRutaAnexo = ConfigurationManager.AppSettings["Temporal"];
            vRutaAnexo = Path.Combine(HttpContext.Request.PhysicalApplicationPath, vRutaAnexo);

            //llena la lista de archivos
            TmspCorreo vCorreoOverride = new TmspCorreo() { ArchivosAnexos = new List<String>() };
            vCorreoOverride.ArchivosAnexos.Add(Path.Combine(vRutaAnexo, vNombreArchivo));
            
            TmspPersDatosPageCorreo vPersDatosPageCorreo;
            vPersDatosPageCorreo = new TmspPersDatosPageCorreo(vCorreoIniciales, vCorreoOverride);
            // Mail preferences are stored per user under system, user, PreferenciasCorreo with the
            // value name ConsultaProveedor; this key order is the reverse of the one used for the
            // day preferences.
            vPersDatosPageCorreo.TipoRegistry =  TmspCommon.TmspSessionType.tsUser; //TipoDeRegistro
            vPersDatosPageCorreo.LlaveRegistry = "\\" + TmspStrgyVarGlobales.GetInstancia().Sistema + "\\" + TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + "\\PreferenciasCorreo";
            vPersDatosPageCorreo.NombreValorRegistry = "ConsultaProveedor";
            vPersDatosPageCorreo.CorreoValoresIniciales = vCorreoIniciales;
            vPersDatosPageCorreo.CorreoValoresOverride = vCorreoOverride;
            // Recipients start as an empty collection.
            vCorreoIniciales.Destinatarios = new Collection<MailAddress>();
            vPersDatosPageCorreo.CorreoValoresIniciales = vCorreoIniciales;
            vPersDatosPageCorreo.CorreoValoresOverride = vCorreoOverride;

            TmspCompControllerEnviarCorreo vObjEnvarCorreo;
            // The component receives the model that it fills for the email view.
            vObjEnvarCorreo = new TmspCompControllerEnviarCorreo(Modelo);
            vObjEnvarCorreo.PersDatosPageCorreo = vPersDatosPageCorreo;

            #endregion

            try
            {
                // Loading initial data can fail with TmspException; a Referencia of
                // "ExistenPreferencias" is flagged on the model separately, and in every failure
                // the email view is returned with the message.
                vObjEnvarCorreo.AccionesIniciales();
            }
            catch (TmspException Exc)
            {
                Modelo.Error.Add(Exc.MessageBrilalin);
                Modelo.ErrorRecuperarPrefsCorreo = (Exc.Referencia == "ExistenPreferencias");

                Modelo.TituloPagina = cTituloEnviarCorreo;
                ModelState.Remove("TituloPagina");
                return PartialView("EnviarCorreo", Modelo);
            }

            // The component is saved to session only after AccionesIniciales succeeds;
            // ActionProcesarEnviarCorreo takes it from there.
            ObjEnviarCorreo = vObjEnvarCorreo;

            Modelo.TituloPagina = cTituloEnviarCorreo;
            ModelState.Remove("TituloPagina");
            return PartialView("EnviarCorreo", Modelo);
        }   

        /// <summary>Método que se ejecuta cuando el Controller responde por la acción ProcesarEnviarCorreo.</summary>
        public ActionResult ActionProcesarEnviarCorreo(TmspCxpProveedorModel AModelo)
        {
            Modelo = AModelo;

            try
            {
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }

            try
            {
                // The posted model, holding the user's email choices, is handed to the session
                // component before sending.
                ObjEnviarCorreo.Vista = Modelo;
                ObjEnviarCorreo.EnviarSelected();
            }
            catch (TmspException Exc)
            {
                // Both error kinds return the email view with the message; TmspException adds
                // MessageBrilalin, any other exception its Message.
                ModelState.Clear();
                Modelo.Error.Add(Exc.MessageBrilalin);
                return PartialView("EnviarCorreo", Modelo);
            }
            catch (Exception Exc)
            {
                ModelState.Clear();
                Modelo.Error.Add(Exc.Message);
                return PartialView("EnviarCorreo", Modelo);
            }

            ModelState.Clear();
            // After a successful send, the statement partial is rebuilt from the session portfolio
            // at 10 rows per page.
            CargarDatosEnPantalla(cRegistrosPorPagina);
            return PartialView("CxpProveedor", Modelo);

        }       
    }
}
