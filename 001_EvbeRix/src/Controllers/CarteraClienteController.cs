/*
 * Serves an MVC screen showing a customer's receivables portfolio and emails a rendered copy of
 * it. ActionInicial loads the customer and its portfolio into session. Every later action takes
 * the posted model and rebuilds it with CargarDatosEnPantalla, which reads the stored period-day
 * preferences, recalculates the portfolio, pages the charges and pending collections, and sets
 * panel visibility. The email flow has two steps: ActionEnviarCorreo or ActionEnviarCorreoCliente
 * writes the page as an HTML attachment and stores a mail controller in session.
 * ActionProcesarEnviarCorreo then sends the mail through that stored controller.
 */
using System;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Web.Mvc;
using BrilalinComun;
using BrilalinComunMVC.Controllers;
using BrilalinComunWeb;
using EvbeRix.ViewModels;
using BrilalinCxc;
using BrilalinVentas;

namespace EvbeRix.Controllers
{
    public class CarteraClienteController : TmspController
    {
        /// <summary>
        /// Page size for the charges and pending-collections grids on screen. The email actions
        /// pass int.MaxValue instead, so every row lands on a single page.
        /// </summary>
        private const int cRegistrosPorPagina = 10;
        protected const string cTituloEnviarCorreo = "Enviar correo";
		/// <summary>
		/// Holds the mail controller in session between ActionEnviarCorreo or
		/// ActionEnviarCorreoCliente and ActionProcesarEnviarCorreo, so one of those two must run
		/// first. Otherwise this returns null and the send step fails inside its general catch.
		/// </summary>
		public virtual TmspCompControllerEnviarCorreo ObjEnviarCorreo
		{
			get { return (TmspCompControllerEnviarCorreo)Session["ObjEnviarCorreo"]; }
			set { Session["ObjEnviarCorreo"] = value; }
		}
        
        public TmspCarteraClienteModel Modelo { get; set; }
        /// <summary>
        /// The getter reads only the query string and never the session value that the setter
        /// writes. Both the literal text "null" and any unparseable value give 0.
        /// </summary>
        public int IdCliente
        {
            get
            {
                if (Request.QueryString["idcliente"] == "null")
                    return 0;
                try
                {
                    // A successful parse is also copied into session, so reading this property has
                    // that side effect.
                    Session["CarteraCliente.IdCliente"] = int.Parse(Request.QueryString["idcliente"]);
                    return int.Parse(Request.QueryString["idcliente"]);
                }
                catch
                {
                    return 0;
                }
            }
            set { Session["CarteraCliente.IdCliente"] = value; }
        }
        /// <summary>
        /// The portfolio screen keeps the customer and its portfolio in session, because each
        /// action is a separate request. The try/catch turns a stored value of the wrong type into
        /// null, and a missing key also reads as null.
        /// </summary>
        public TmspBoCliente BoCliente
        {
            get { try { return (TmspBoCliente)Session["CarteraCliente.BoCliente"]; } catch { return null; } }
            set { Session["CarteraCliente.BoCliente"] = value; }
        }
        public TmspCarteraCliente CarteraCliente
        {
            get { try { return (TmspCarteraCliente)Session["CarteraCliente.CarteraCliente"]; } catch { return null; } }
            set { Session["CarteraCliente.CarteraCliente"] = value; }
        }

        /// <summary>
        /// This is the only action that builds a fresh model and reloads the customer from storage.
        /// All others rely on what CargarBo left in session.
        /// </summary>
        public ActionResult ActionInicial()
        {
            ConfigurarPagina();
            try
            {
                // ValidarPermisos throws when the privilege is missing. Any exception here sends
                // the user to the home page instead of the portfolio.
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }
            CargarBo();
            Modelo.IdCliente = IdCliente;
            CargarDatosEnPantalla(cRegistrosPorPagina);
            return View("Index", Modelo);
        }

        public ActionResult ActionRefrescar(TmspCarteraClienteModel AModelo)
        {
            // Clearing ModelState makes the HTML helpers render the recalculated values rather
            // than the posted ones.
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
            CargarDatosEnPantalla(cRegistrosPorPagina);
            return PartialView("CarteraCliente", Modelo);
        }

        public ActionResult ActionMostrarPlazos(TmspCarteraClienteModel AModelo)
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
            CargarDatosEnPantalla(cRegistrosPorPagina);
            // Same as a refresh, plus asking the model to scroll to the instalments panel. That
            // panel is filled by MostrarPlazo only when the posted MostrarPlazos flag is set.
            Modelo.ScrollPlazos();
            return PartialView("CarteraCliente", Modelo);
        }

        public ActionResult ActionAplicarVencido(TmspCarteraClienteModel AModelo)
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
            // A rejected period skips the full ModelState.Clear, so the posted fields keep the
            // user's input. Only FocoId is removed, so the focus value set by FocoVencido is
            // rendered and the error shows in the overdue panel.
            try
            {
                AplicarPeriodoSaldoVencido();
            }
            catch (TmspException ex)
            {
                CargarDatosEnPantalla(cRegistrosPorPagina);
                ModelState.Remove("FocoId");
                Modelo.FocoVencido();
                Modelo.MensajePnlVencido = ex.MessageBrilalin;
                return PartialView("CarteraCliente", Modelo);
            }
            // On success the saved preference is re-read by CargarDatosEnPantalla, so the new
            // period is what the ranges are computed with.
            ModelState.Clear();
            CargarDatosEnPantalla(cRegistrosPorPagina);
            return PartialView("CarteraCliente", Modelo);
        }

        public ActionResult ActionAplicarPorVencer(TmspCarteraClienteModel AModelo)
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
            // Same flow as ActionAplicarVencido, applied to the coming-due period, its focus and
            // its panel message.
            try
            {
                AplicarPeriodoSaldoPorVencer();
            }
            catch (TmspException ex)
            {
                CargarDatosEnPantalla(cRegistrosPorPagina);
                ModelState.Remove("FocoId");
                Modelo.FocoPorVencer();
                Modelo.MensajePnlPorVencer = ex.MessageBrilalin;
                return PartialView("CarteraCliente", Modelo);
            }
            ModelState.Clear();
            CargarDatosEnPantalla(cRegistrosPorPagina);
            return PartialView("CarteraCliente", Modelo);
        }

        /// <summary>
        /// Privilege code "C32" is checked for the global current user. A denial is reported as a
        /// TmspException.
        /// </summary>
        protected virtual void ValidarPermisos()
        {
            if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C32"))
                throw new TmspException("El usuario no tiene permisos.", 0, "");
        }

        /// <summary>
        /// The model is created here only. The other actions replace it with the posted model.
        /// </summary>
        protected void ConfigurarPagina()
        {
            Modelo = new TmspCarteraClienteModel();
        }

        /// <summary>
        /// Preferences are attached as the credit-policy strategy before Recuperar, so they are in
        /// place while the customer loads. Charges and instalments are loaded after that. Both
        /// objects are then stored in session for later requests.
        /// </summary>
        private void CargarBo()
        {
            TmspBoCliente BoCliente = new() { Id = IdCliente };
            TmspBoPreferenciasVe vPreferencias = new();
            new TmspPersPreferenciasVe(vPreferencias).Recuperar();
            BoCliente.StrategyPoliticasCredito = vPreferencias;
            BoCliente.Recuperar(false);
            this.BoCliente = BoCliente;
            TmspCarteraCliente CarteraCliente = new() { Cliente = this.BoCliente };
            CarteraCliente.Cliente.CargarCargosyPlazos(null);
            this.CarteraCliente = CarteraCliente;
        }

        /// <summary>
        /// Fills the model from the session portfolio. It needs CargarBo to have run in an earlier
        /// request, otherwise BoCliente is null here.
        /// </summary>
        protected void CargarDatosEnPantalla(int AItemsPorPagina)
        {
            TmspCarteraCliente CarteraCliente = this.CarteraCliente;
            TmspBoCliente BoCliente = this.BoCliente;
            Modelo.TituloPagina = "Cartera";
            Modelo.NombreCliente = BoCliente.Nombre;
            // An empty customer name stops here, leaving the totals, lists and visibility flags as
            // they came in.
            if (string.IsNullOrEmpty(Modelo.NombreCliente))
                return;
            // Periods always come from the stored preference, which replaces any in-memory value
            // set by AplicarPeriodo*. The portfolio is recalculated with them and written back to
            // session.
            CarteraCliente.DiasPeriodoVencido = RecuperarPrefDiasxPeriodo("SaldosVencidosDias");
            CarteraCliente.DiasPeriodoxVencer = RecuperarPrefDiasxPeriodo("SaldosPorVencerDias");

            CarteraCliente.CalcularCartera();
            this.CarteraCliente = CarteraCliente;
            Modelo.SaldoActual = CarteraCliente.ClienteSaldo;
            Modelo.SaldoPorAcreditar = CarteraCliente.ClienteSaldoPorAcreditar;
            Modelo.Anticipos = CarteraCliente.ClienteTotalAnticipos;
            Modelo.SaldoPorDepositar = TotalCobrosXLiberar(CarteraCliente);
            Modelo.CreditoDisp = CarteraCliente.ClienteCreditoDisponible;
            Modelo.SaldoVencido = CarteraCliente.TotalSaldoVencido;
            Modelo.SaldoxVencer = CarteraCliente.TotalSaldoxVencer;
            // Currency symbols are shown only for a foreign-currency customer. Local currency gets
            // empty strings.
            if (!CarteraCliente.Cliente.Moneda.EsMonedaLocal)
            {
                Modelo.MonedaSaldoActual = CarteraCliente.Cliente.Moneda.Simbolo;
                Modelo.MonedaSaldoPorAcreditar = CarteraCliente.Cliente.Moneda.Simbolo;
                Modelo.MonedaAnticipos = CarteraCliente.Cliente.Moneda.Simbolo;
                Modelo.MonedaSaldoPorDepositar = CarteraCliente.Cliente.Moneda.Simbolo;
                Modelo.MonedaCreditoDisp = CarteraCliente.Cliente.Moneda.Simbolo;
            }
            else
            {
                Modelo.MonedaSaldoActual = string.Empty;
                Modelo.MonedaSaldoPorAcreditar = string.Empty;
                Modelo.MonedaAnticipos = string.Empty;
                Modelo.MonedaSaldoPorDepositar = string.Empty;
                Modelo.MonedaCreditoDisp = string.Empty;
            }
            // Percentages are shares of the current balance. For example, balance 2000 and overdue
            // 500 give 25. With a zero balance they are not assigned at all, which avoids dividing
            // by zero.
            if (CarteraCliente.ClienteSaldo != decimal.Zero)
            {
                Modelo.PctjeVencido = CarteraCliente.TotalSaldoVencido * 100 / CarteraCliente.ClienteSaldo;
                Modelo.PctjexVencer = CarteraCliente.TotalSaldoxVencer * 100 / CarteraCliente.ClienteSaldo;
            }
            Modelo.DiasPeriodoVencido = CarteraCliente.DiasPeriodoVencido.ToString(CultureInfo.CurrentCulture);
            Modelo.RangoVencido1 = CarteraCliente.SaldoVencido1;
            Modelo.RangoVencido2 = CarteraCliente.SaldoVencido2;
            Modelo.RangoVencido3 = CarteraCliente.SaldoVencido3;
            if (CarteraCliente.ClienteSaldo != decimal.Zero)
            {
                Modelo.RangoVencidoPctje1 = CarteraCliente.SaldoVencido1 * 100 / CarteraCliente.ClienteSaldo;
                Modelo.RangoVencidoPctje2 = CarteraCliente.SaldoVencido2 * 100 / CarteraCliente.ClienteSaldo;
                Modelo.RangoVencidoPctje3 = CarteraCliente.SaldoVencido3 * 100 / CarteraCliente.ClienteSaldo;
            }
            Modelo.DiasPeriodoPorVencer = CarteraCliente.DiasPeriodoxVencer.ToString(CultureInfo.CurrentCulture);
            Modelo.RangoPorVencer1 = CarteraCliente.SaldoxVencer1;
            Modelo.RangoPorVencer2 = CarteraCliente.SaldoxVencer2;
            Modelo.RangoPorVencer3 = CarteraCliente.SaldoxVencer3;
            if (CarteraCliente.ClienteSaldo != decimal.Zero)
            {
                Modelo.RangoPorVencerPctje1 = CarteraCliente.SaldoxVencer1 * 100 / CarteraCliente.ClienteSaldo;
                Modelo.RangoPorVencerPctje2 = CarteraCliente.SaldoxVencer2 * 100 / CarteraCliente.ClienteSaldo;
                Modelo.RangoPorVencerPctje3 = CarteraCliente.SaldoxVencer3 * 100 / CarteraCliente.ClienteSaldo;
            }
            // The paginator receives the requested page and returns the page actually used and the
            // total count. Both are written back so the view's pager stays consistent.
            TmspPaginadorDataTable Paginador = new();
            DataTable TablaTemporal = Paginador.ObtenerPaginaDataTable(Modelo.PaginaActualCargos, CarteraCliente.CargosDelCliente, AItemsPorPagina, out int PaginasTotales, out int PaginaActual);
            Modelo.PaginaActualCargos = PaginaActual;
            Modelo.TotalPaginasCargos = PaginasTotales;
            Modelo.ListaCargos.Clear();
            // Each charge row becomes a list item. The instalments link is marked visible only
            // when the due date is DBNull.
            foreach (DataRow vFilaCargo in TablaTemporal.Rows) {
                TmspCargoItem vItemsCargos = new()
                {
                    Atraso = int.Parse(vFilaCargo["ATRASO"].ToString()),
                    Concepto = vFilaCargo["NOMBRE_CONCEPTO"].ToString(),
                    Folio = vFilaCargo["FOLIO_SIN_FORMATO"].ToString(),
                    Saldo = decimal.Parse(vFilaCargo["SALDO_CARGO"].ToString()),
                    VisibilidadPlazos = vFilaCargo["FECHA_VENCIMIENTO"] == DBNull.Value,
                    Id = int.Parse(vFilaCargo["CARGO_ID"].ToString())
                };
                // A DBNull due date turns into an empty string and fails to parse, so such charges
                // get DateTime.MinValue.
                if (DateTime.TryParse(vFilaCargo["FECHA_VENCIMIENTO"].ToString(), out DateTime vvence))
                    vItemsCargos.Vence= vvence;
                else
                    vItemsCargos.Vence = DateTime.MinValue;
                Modelo.ListaCargos.Add(vItemsCargos);
            }
            // Pending collections are paged the same way and use their own page counter. Their
            // dates and amounts are parsed without a fallback.
            TablaTemporal = Paginador.ObtenerPaginaDataTable(Modelo.PaginaActualCobros, CarteraCliente.CobrosXLiberar, AItemsPorPagina, out PaginasTotales, out PaginaActual);
            Modelo.PaginaActualCobros = PaginaActual;
            Modelo.TotalPaginasCobros = PaginasTotales;
            Modelo.ListaCobros.Clear();

            foreach (DataRow vFilaCobro in TablaTemporal.Rows)
            {
                TmspCobroItem vItemsCobros = new()
                {
                    AplicacionCobro = DateTime.Parse(vFilaCobro["FECHA_APLICACION"].ToString()),
                    FechaCobro = DateTime.Parse(vFilaCobro["FECHA"].ToString()),
                    FormaCobro = vFilaCobro["NOMBRE"].ToString(),
                    Importe = decimal.Parse(vFilaCobro["IMPORTE"].ToString()),
                    Referencia = vFilaCobro["REFERENCIA"].ToString()
                };
                Modelo.ListaCobros.Add(vItemsCobros);
            }
            // Runs last so the instalments panel, the totals text and the visibility flags all
            // reflect the portfolio just calculated.
            MostrarPlazo(Modelo.ConceptoSeleccionado, Modelo.FolioSeleccionado, Modelo.IdCargoSeleccionado);
            LlenarTotales(CarteraCliente);
            VisibilidadPanelesExtra();
        }

        /// <summary>
        /// Reads the user's period length from an option stored under the current user name, the
        /// system and "CarteraCliente". Only the two listed keys are accepted.
        /// </summary>
        private int RecuperarPrefDiasxPeriodo(string ALlave)
        {
            if (ALlave != "SaldosVencidosDias" && (ALlave != "SaldosPorVencerDias"))
                throw new System.ApplicationException("El valor especificado en ALlave debe ser \"SaldosVencidosDias\" ó \"SaldosPorVencerDias\"");
            TmspOpcion vOpcion = new("\\" + TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + "\\" + TmspStrgyVarGlobales.GetInstancia().Sistema + "\\CarteraCliente", ALlave);
            TmspPersistorOpcion vPersistor = new();
            // "30" is preloaded, so it is what gets parsed if the persistor leaves ValorString
            // unchanged.
            vOpcion.ValorString = "30";
            vPersistor.Recuperar(vOpcion);
            return int.Parse(vOpcion.ValorString);
        }

        /// <summary>
        /// Saves a period length under the same option path and key that RecuperarPrefDiasxPeriodo
        /// reads, formatted with the current culture.
        /// </summary>
        private void GuardarPrefDiasxPeriodo(string ALlave, int ADias)
        {
            if (ALlave != "SaldosVencidosDias" && (ALlave != "SaldosPorVencerDias"))
                throw new System.ApplicationException("El valor especificado en ALlave debe ser \"SaldosVencidosDias\" ó \"SaldosPorVencerDias\"");
            
            TmspOpcion vOpcion = new("\\" + TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + "\\" + TmspStrgyVarGlobales.GetInstancia().Sistema + "\\CarteraCliente", ALlave);
            TmspPersistorOpcion vPersistor = new();
            vOpcion.ValorString = ADias.ToString(CultureInfo.CurrentCulture);
            vPersistor.Guardar(vOpcion);
        }

        /// <summary>
        /// Sums the IMPORTE column of the pending collections, and gives 0 when the table is null.
        /// For example, rows of 150.50 and 49.50 give 200.00.
        /// </summary>
        private decimal TotalCobrosXLiberar(TmspCarteraCliente ACartera)
        {
            if (ACartera.CobrosXLiberar == null)
                return  0.0m;
            else
            {
                decimal CantTotCobrXLiber;
                CantTotCobrXLiber = 0.0m;
                for (int vIndFila = 0; vIndFila < ACartera.CobrosXLiberar.Rows.Count; vIndFila += 1)
                {
                    CantTotCobrXLiber += Convert.ToDecimal(ACartera.CobrosXLiberar.Rows[vIndFila]["IMPORTE"]);
                }
                return CantTotCobrXLiber;
            }
        }

        /// <summary>
        /// Builds the summary texts under the charges and collections grids from the full tables,
        /// not from the current page.
        /// </summary>
        private void LlenarTotales(TmspCarteraCliente ACartera)
        {
            if (ACartera == null)
                return;
            DataTable dt = ACartera.CargosDelCliente;
            StringBuilder vNumTotalDeCargos = new();
            vNumTotalDeCargos.Append("   ");
            // The "#,###" format renders zero as an empty string, so zero is written explicitly.
            // For example, 1234 rows in an en-US culture give "   1,234 cargos", and 0 rows give "
            // 0 cargos".
            if (dt.Rows.Count != 0)
                vNumTotalDeCargos.Append(dt.Rows.Count.ToString("#,###"));
            else
                vNumTotalDeCargos.Append("0");
            if (dt.Rows.Count == 1)
                vNumTotalDeCargos.Append(" cargo");
            else
                vNumTotalDeCargos.Append(" cargos");
            string vMoneda;
            if (ACartera.Cliente.Moneda.EsMonedaLocal)
                vMoneda = "";
            else
                vMoneda = ACartera.Cliente.Moneda.Simbolo;
            decimal vCantTotCargos;
            vCantTotCargos = 0.0m;
            string[] vTotCargos;
            for (int I = 0; I < dt.Rows.Count; I += 1)
            {
                vCantTotCargos += decimal.Parse(dt.Rows[I]["SALDO_CARGO"].ToString());
            }
            // Charge balances are summed and formatted like "$1,500.50". The foreign symbol, or
            // nothing for local currency, is appended after a space.
            vTotCargos = new string[] { vNumTotalDeCargos.ToString(), vCantTotCargos.ToString("$#,##0.00"), vMoneda };
            Modelo.TotalCargos = vTotCargos[0];
            Modelo.ImporteCargos = vTotCargos[1] + " " + vTotCargos[2];
            // Collection totals are set only when such rows exist. Otherwise TotalCobros and
            // ImporteCobros keep whatever values the model already held.
            if (ACartera.CobrosXLiberar != null && ACartera.CobrosXLiberar.Rows.Count > 0)
            {
                vNumTotalDeCargos = new StringBuilder();
                vNumTotalDeCargos.Append("   ");
                if (ACartera.CobrosXLiberar.Rows.Count != 0)
                    vNumTotalDeCargos.Append(ACartera.CobrosXLiberar.Rows.Count.ToString("#,###"));
                else
                    vNumTotalDeCargos.Append("0");
                if (ACartera.CobrosXLiberar.Rows.Count == 1)
                    vNumTotalDeCargos.Append(" cobro");
                else
                    vNumTotalDeCargos.Append(" cobros");
                if (ACartera.Cliente.Moneda.EsMonedaLocal)
                    vMoneda = "";
                else
                    vMoneda = ACartera.Cliente.Moneda.Simbolo;
                // This format string has a trailing space, so the amount and the symbol end up
                // separated by two spaces.
                string[] vTotCobrosXLiberar = new string[] { vNumTotalDeCargos.ToString(), TotalCobrosXLiberar(ACartera).ToString("$#,##0.00 "), vMoneda };
                Modelo.TotalCobros = vTotCobrosXLiberar[0];
                Modelo.ImporteCobros = vTotCobrosXLiberar[1] + " " + vTotCobrosXLiberar[2];
            }
        }

        /// <summary>
        /// Visibility rules: a figure's link is hidden when its total is exactly zero, and a panel
        /// is shown only for a positive total. A negative total therefore keeps its link but hides
        /// its panel.
        /// </summary>
        private void VisibilidadPanelesExtra()
        {
            TmspCarteraCliente CarteraCliente = this.CarteraCliente;
            TmspBoCliente vBoCliente = this.BoCliente;
            TmspBoPreferenciasVe vPrefs = new();
            vPrefs.Recuperar(false);
            Modelo.PnlGeneralVisible = true;
            Modelo.AnchorSaldoActualVisible = true;
            if (CarteraCliente.ClienteSaldo == decimal.Zero)
                Modelo.AnchorSaldoActualVisible = false;
            Modelo.SaldoPorDepositarVisible = false;
            if (TotalCobrosXLiberar(CarteraCliente) != decimal.Zero)
                Modelo.SaldoPorDepositarVisible = true;
            Modelo.CreditoDispVisible = true;
            // Available credit shows only when the customer has a nonzero credit limit and the
            // sales preferences ask for the limit to be checked.
            if (vBoCliente.LimiteCredito == decimal.Zero || !vPrefs.VerificarLimiteCredito)
                Modelo.CreditoDispVisible = false;
            Modelo.AnchorSaldoVencidoVisible = true;
            if (CarteraCliente.TotalSaldoVencido == decimal.Zero)
                Modelo.AnchorSaldoVencidoVisible = false;            
            Modelo.PnlVencidoVisible = false;
            if (CarteraCliente.TotalSaldoVencido > decimal.Zero)
                Modelo.PnlVencidoVisible = true;
            Modelo.AnchorSaldoPorVencerVisible = true;
            if (CarteraCliente.TotalSaldoxVencer == decimal.Zero)
                Modelo.AnchorSaldoPorVencerVisible = false;
            Modelo.PnlPorVencerVisible = false;
            if (CarteraCliente.TotalSaldoxVencer > decimal.Zero)
                Modelo.PnlPorVencerVisible = true;
            Modelo.PnlCargosVisible = false;
            if (CarteraCliente.CargosDelCliente.Rows.Count > 0)
                Modelo.PnlCargosVisible = true;
            Modelo.PnlCobrosVisible = false;
            if (CarteraCliente.CobrosXLiberar != null && CarteraCliente.CobrosXLiberar != null && CarteraCliente.CobrosXLiberar.Rows.Count > 0)
                Modelo.PnlCobrosVisible = true;
        }

        /// <summary>
        /// Validates the posted overdue period as a required integer with bounds 1 and 365, then
        /// saves it as the user's preference. The caller catches TmspException from this path.
        /// </summary>
        private void AplicarPeriodoSaldoVencido()
        {
            TmspCarteraCliente CarteraCliente = this.CarteraCliente;
            TmspValidaCampo vValida = new(Modelo.DiasPeriodoVencido, "Días del Período Vencido", TmspCommon.TmspNaturalezaType.Otro, TmspCommon.TmspCardinalityType.Requerido);
            vValida.ValidaInt(); vValida.ValidaRango(1,365);
            CarteraCliente.DiasPeriodoVencido = int.Parse(Modelo.DiasPeriodoVencido);
            GuardarPrefDiasxPeriodo("SaldosVencidosDias",int.Parse(Modelo.DiasPeriodoVencido));
        }

        /// <summary>
        /// Same as AplicarPeriodoSaldoVencido, for the coming-due period and its preference key.
        /// </summary>
        private void AplicarPeriodoSaldoPorVencer()
        {
            TmspCarteraCliente CarteraCliente = this.CarteraCliente;
            TmspValidaCampo vValida = new(Modelo.DiasPeriodoPorVencer, "Días del Período por Vencer", TmspCommon.TmspNaturalezaType.Otro, TmspCommon.TmspCardinalityType.Requerido);
            vValida.ValidaInt(); vValida.ValidaRango(1, 365);
            CarteraCliente.DiasPeriodoxVencer = int.Parse(Modelo.DiasPeriodoPorVencer);
            GuardarPrefDiasxPeriodo("SaldosPorVencerDias", int.Parse(Modelo.DiasPeriodoPorVencer));
        }

        /// <summary>
        /// The concept, folio and charge id come from the model's selected charge. The id is parsed
        /// with int.Parse.
        /// </summary>
        private void MostrarPlazo(String AConcepto, string AFolio, string ACargoId)
        {
            TmspBoCliente vBoCliente = this.BoCliente;
            // With MostrarPlazos off, the panel is just hidden and the list is left as it is.
            if (!Modelo.MostrarPlazos)
            {
                Modelo.PnlPlazosVisible = false;
                return;
            }
            else
            {
                Modelo.PnlPlazosVisible = true;
                Modelo.ListaPlazos.Clear();
                foreach (TmspPlazoSaldo plazoSaldo in vBoCliente.GetPlazos(int.Parse(ACargoId)))
                {
                    TmspPlazosItem vItemsPlazos = new()
                    {
                        FechaVencimiento = plazoSaldo.FechaVencimiento,
                        Importe = plazoSaldo.Saldo
                    };
                    Modelo.ListaPlazos.Add(vItemsPlazos);
                }

                Modelo.NombreConceptoPlazo = AConcepto;
                Modelo.FolioConceptoPlazo = AFolio;
                // The count and total are set only when the charge has instalments. For example,
                // instalments of 300 and 200 give "   2 plazos" and "$500.00".
                if (vBoCliente.GetPlazos(int.Parse(ACargoId)).Count > 0)
                {

                    StringBuilder vNumTotalDePlazos = new();
                    vNumTotalDePlazos.Append("   ");
                    if (vBoCliente.GetPlazos(int.Parse(ACargoId)).Count != 0)
                        vNumTotalDePlazos.Append(vBoCliente.GetPlazos(int.Parse(ACargoId)).Count.ToString("#,###"));
                    else
                        vNumTotalDePlazos.Append("0");
                    if (vBoCliente.GetPlazos(int.Parse(ACargoId)).Count == 1)
                        vNumTotalDePlazos.Append(" plazo");
                    else
                        vNumTotalDePlazos.Append(" plazos");
                    decimal vCantTotPlazos;
                    vCantTotPlazos = 0.0m;
                    string[] vTotPlazos;
                    for (int I=0; I<vBoCliente.GetPlazos(int.Parse(ACargoId)).Count; I += 1)
                    {
                        TmspPlazoSaldo plazoSaldo = vBoCliente.GetPlazos(int.Parse(ACargoId))[I];
                        vCantTotPlazos += plazoSaldo.Saldo;
                    }
                    vTotPlazos = new string[] { vNumTotalDePlazos.ToString(), vCantTotPlazos.ToString("$#,##0.00")};
                    Modelo.TotalPlazos = vTotPlazos[0];
                    Modelo.CantTotPlazos = vTotPlazos[1];
                }
            }
        }

        /// <summary>
        /// Renders the printable mobile view with every row and sets OcultarItemsNoImprimibles only
        /// around the render. It writes the result as an HTML page and prepares a mail controller
        /// with it attached.
        /// </summary>
        public ActionResult ActionEnviarCorreo(TmspCarteraClienteModel AModelo)
		{
			Modelo = AModelo;
            CargarDatosEnPantalla(int.MaxValue);
			Modelo.OcultarItemsNoImprimibles = true; 
			String vRazorRender = RenderRazorViewToString("CarteraCliente.mobile", Modelo);
			Modelo.OcultarItemsNoImprimibles = false; 
			// The file name is the customer name with special characters removed, or "Cliente",
			// plus the user id. An empty name for user 7 gives "Cliente 7.html".
			string vNombreArchivo = TmspStrings.QuitarCaracteresEspeciales(BoCliente.Nombre.Trim());
			if (String.IsNullOrEmpty(vNombreArchivo))
				vNombreArchivo = "Cliente";
			vNombreArchivo = vNombreArchivo + " " + TmspStrgyVarGlobales.GetInstancia().Usuario.Id.ToString() + ".html";
			base.EscribirHTMLPagina(vRazorRender, vNombreArchivo, "Cartera");
			TmspCorreo vCorreoValoresIniciales = new() { AsuntoCorreo = "Información de cliente" };
			// The attachment path joins the application's physical path, the "Temporal" app
			// setting and the file name.
			String vRutaArchivo = ConfigurationManager.AppSettings["Temporal"];
			vRutaArchivo = Path.Combine(Request.PhysicalApplicationPath, vRutaArchivo);
			TmspCorreo vCorreoValoresOverride = new() { ArchivosAnexos = new System.Collections.Generic.List<string>() };
			vCorreoValoresOverride.ArchivosAnexos.Add(Path.Combine(vRutaArchivo, vNombreArchivo));
			// Mail preferences are keyed by system, then user name, under "PreferenciasCorreo"
			// with value name "ConsultaCliente", on the local machine.
			TmspPersDatosPageCorreo vPersDatosPageCorreo = new (vCorreoValoresIniciales, vCorreoValoresOverride)
			{
				TipoRegistry = TmspCommon.TmspSessionType.LocalMachine,
				LlaveRegistry = "\\" + TmspStrgyVarGlobales.GetInstancia().Sistema + "\\" + TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + "\\PreferenciasCorreo",
				NombreValorRegistry = "ConsultaCliente"
            };

			// The initial values keep only the subject and an empty recipient list. The attachment
			// goes in the override values. Both are assigned again so the preferences object holds
			// the completed instances.
			vCorreoValoresIniciales.Destinatarios = new Collection<MailAddress>();
			vPersDatosPageCorreo.CorreoValoresIniciales = vCorreoValoresIniciales;
			vPersDatosPageCorreo.CorreoValoresOverride = vCorreoValoresOverride;
			TmspCompControllerEnviarCorreo vCtrlEnviaCorreo = new(Modelo) {PersDatosPageCorreo = vPersDatosPageCorreo};
			try
			{
				// On failure the controller is not stored in session. ErrorRecuperarPrefsCorreo is
				// set only when the exception's Referencia is "ExistenPreferencias".
				vCtrlEnviaCorreo.AccionesIniciales();
			}
			catch (TmspException ex)
			{
				Modelo.Error.Add(ex.MessageBrilalin);
				Modelo.ErrorRecuperarPrefsCorreo = ex.Referencia == "ExistenPreferencias";
				Modelo.TituloPagina = cTituloEnviarCorreo;
				// Removing the posted title from ModelState lets the new title render.
				ModelState.Remove("TituloPagina");
				return PartialView("EnviarCorreo", Modelo);
			}
			ObjEnviarCorreo = vCtrlEnviaCorreo;
			Modelo.TituloPagina = cTituloEnviarCorreo;
			ModelState.Remove("TituloPagina");
			return PartialView("EnviarCorreo", Modelo);
		}

		/// <summary>
		/// Works like ActionEnviarCorreo, but pre-fills the recipients from the customer's main
		/// address. It stores preferences under its own value name.
		/// </summary>
		public ActionResult ActionEnviarCorreoCliente(TmspCarteraClienteModel AModelo)
		{
			Modelo = AModelo;
			CargarDatosEnPantalla(int.MaxValue);
			Modelo.OcultarItemsNoImprimibles = true; 
			string vRazorRender = RenderRazorViewToString("CarteraCliente.mobile", Modelo);
			Modelo.OcultarItemsNoImprimibles = false;
			TmspBoCliente vBoCliente = BoCliente;
			string vNombreArchivo = TmspStrings.QuitarCaracteresEspeciales(vBoCliente.Nombre.Trim());
			if (String.IsNullOrEmpty(vNombreArchivo))
				vNombreArchivo = "Cliente";
			vNombreArchivo = vNombreArchivo + " " + TmspStrgyVarGlobales.GetInstancia().Usuario.Id.ToString() + ".html";
			base.EscribirHTMLPagina(vRazorRender, vNombreArchivo, "Cartera");
			TmspCorreo vCorreoValoresIniciales = new() { AsuntoCorreo = "Información de cliente" };
			String vRutaArchivo = ConfigurationManager.AppSettings["Temporal"];
			vRutaArchivo = Path.Combine(Request.PhysicalApplicationPath, vRutaArchivo);
			TmspCorreo vCorreoValoresOverride = new () { ArchivosAnexos = new System.Collections.Generic.List<string>() };
			vCorreoValoresOverride.ArchivosAnexos.Add(Path.Combine(vRutaArchivo, vNombreArchivo));
			// Each email of the main address is added as a recipient. Text that MailAddress
			// rejects with FormatException is skipped silently.
			if (vBoCliente.ObtenerDireccionPrincipal().Email.Count > 0)
			{
				foreach (string vEmail in vBoCliente.ObtenerDireccionPrincipal().Email)
				{
					try
					{
						vCorreoValoresOverride.Destinatarios.Add(new MailAddress(vEmail));
					}
					catch (System.FormatException)
					{
					}
				}
			}
			TmspPersDatosPageCorreo vPersDatosPageCorreo = new(vCorreoValoresIniciales, vCorreoValoresOverride)
			{
				TipoRegistry = TmspCommon.TmspSessionType.LocalMachine,
				LlaveRegistry = "\\" + TmspStrgyVarGlobales.GetInstancia().Sistema + "\\" + TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + "\\PreferenciasCorreo",
				NombreValorRegistry = "ConsultaClienteEnviarACliente"
			};
			vCorreoValoresIniciales.Destinatarios = new Collection<MailAddress>();
			vPersDatosPageCorreo.CorreoValoresIniciales = vCorreoValoresIniciales;
			vPersDatosPageCorreo.CorreoValoresOverride = vCorreoValoresOverride;
			TmspCompControllerEnviarCorreo vCtrlEnviaCorreo = new(Modelo) {PersDatosPageCorreo = vPersDatosPageCorreo};
			try
			{
				vCtrlEnviaCorreo.AccionesIniciales();
			}
			catch (TmspException ex)
			{
				Modelo.Error.Add(ex.MessageBrilalin);
				Modelo.ErrorRecuperarPrefsCorreo = ex.Referencia == "ExistenPreferencias";
				Modelo.TituloPagina = cTituloEnviarCorreo;
				ModelState.Remove("TituloPagina");
				return PartialView("EnviarCorreo", Modelo);
			}
			ObjEnviarCorreo = vCtrlEnviaCorreo;
			Modelo.TituloPagina = cTituloEnviarCorreo;
			ModelState.Remove("TituloPagina");
			return PartialView("EnviarCorreo", Modelo);
		}

		/// <summary>
		/// Every data-disabled="false" attribute in the produced HTML becomes disabled="true".
		/// </summary>
		protected override void HookProcesarHtml(ref string AHtml)
		{
			AHtml = AHtml.Replace("data-disabled=\"false\"", "disabled=\"true\"");
		}

		/// <summary>
		/// Passes the posted model to the mail controller stored in session and sends.
		/// TmspException and any other exception both return the email view with the message added.
		/// </summary>
		public ActionResult ActionProcesarEnviarCorreo(TmspCarteraClienteModel AModelo)
		{
			Modelo = AModelo;
			try
			{
				ObjEnviarCorreo.Vista = Modelo;
				ObjEnviarCorreo.EnviarSelected();
			}
			catch (TmspException e)
			{
				ModelState.Clear();
				Modelo.Error.Add(e.MessageBrilalin);
				return PartialView("EnviarCorreo", Modelo);
			}
			catch (Exception ex)
			{
				ModelState.Clear();
				Modelo.Error.Add(ex.Message);
				return PartialView("EnviarCorreo", Modelo);
			}
			// After a successful send, the portfolio is rebuilt with the normal page size and the
			// portfolio view is returned.
			ModelState.Clear();
			CargarDatosEnPantalla( cRegistrosPorPagina);
			return PartialView("CarteraCliente", Modelo); 			
		}
    }
}
