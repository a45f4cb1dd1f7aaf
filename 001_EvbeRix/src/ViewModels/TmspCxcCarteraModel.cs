/*
 * Holds the parameters and results of an accounts-receivable portfolio query, split into an
 * overdue side and a not-yet-due side, and turns them into display text. Numeric results arrive as
 * strings, are parsed into private decimal fields, and come back out as formatted text, so bad
 * input never throws from a setter. The visibility flags and period labels are computed from those
 * same fields and from the two day-count strings. Before anything reads the labels, call
 * ValidarParametros, because they assume both day counts are integers. LlenarListas rebuilds the
 * analysis options, the filter entries and the currency list from outside sources.
 */
#region TmspCxcCarteraModel

using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Data;
using System.ComponentModel;
using System.Globalization;

using BrilalinComun;
using BrilalinComunWeb;
using BrilalinVentas;
using BrilalinCxc;
using DorreRel;
using BrilalinComunMVC.ViewModels;
using EvbeRix.Controllers;

namespace EvbeRix.ViewModels
{
    public class TmspCxcCarteraModel : TmspViewModelCEO, ImspAgregarFavoritaModel
    {
        public const string cMensajePeriodos = " debe ser un valor numérico entero.";

        /// <summary>
        /// Inclusive bounds for both day-count fields, enforced by ValidarParametros.
        /// </summary>
        public const int cValorMin = 1;
        public const int cValorMax = 365;

        public bool OcultarItemsNoImprimibles { get; set; }

        public List<string> AnalizarPor { get; set; }

        /// <summary>
        /// Kept as text so a non-numeric entry survives binding; ValidarParametros rejects it, and
        /// the TextoRango properties depend on that check having passed.
        /// </summary>
        [DisplayName("Vencidos:")]
        public string DiasVencidos { get; set; }
        [DisplayName("Por vencer:")]
        public string DiasPorVencer { get; set; }

        /// <summary>
        /// When this is empty, LlenarListas builds the filters for the first available option but
        /// does not write that option back here.
        /// </summary>
        public string AnalizarPorSeleccionado { get; set; }
        [DisplayName("Analizar por:")]
        public bool AnalizarPorChecked { get; set; }

        public Dictionary<int, string> Filtro { get; set; }
        public int IdFiltroSeleccionado { get; set; }
        public string NombreFiltro { get; set; }  //La cadena es por si se recupera un favorito y el filtro no esta en el combo, poder mostrarlo

        [DisplayName("De la moneda:")]
        public Dictionary<int, string> Monedas { get; set; }
        public int IdMonedaSeleccionada { get; set; }

        public bool CancelarVisible { get; set; }
        public string NombreFavorita { get; set; }
        public bool EsConsultaDefault { get; set; }

        /// <summary>
        /// Three overdue buckets are built from one width n. For DiasVencidos "30" they read "1 a
        /// 30 días", "31 a 60 días" and "61 o más". This first label shows the raw text, while the
        /// other two parse it.
        /// </summary>
        public string TextoRangoVencido1
        {
            get { return "1 a "+this.DiasVencidos.ToString(CultureInfo.CurrentCulture) + " días"; }
        }
        public string TextoRangoVencido2
        {
            // The second bucket covers n+1 through 2n; int.Parse throws FormatException if
            // DiasVencidos is not an integer.
            get { return (int.Parse(this.DiasVencidos)+1).ToString(CultureInfo.CurrentCulture) + " a " + (int.Parse(this.DiasVencidos)*2).ToString(CultureInfo.CurrentCulture) + " días"; }
        }
        public string TextoRangoVencido3
        {
            // The open-ended bucket starts right after the second one ends, at 2n+1.
            get { return (int.Parse(this.DiasVencidos)*2+1).ToString(CultureInfo.CurrentCulture) + " o más"; }
        }

        /// <summary>
        /// The not-yet-due labels use the same three-bucket layout as the overdue ones, based on
        /// DiasPorVencer.
        /// </summary>
        public string TextoRangoPorVencer1
        {
            get { return "1 a " + this.DiasPorVencer.ToString(CultureInfo.CurrentCulture) + " días"; }
        }
        public string TextoRangoPorVencer2
        {
            get { return (int.Parse(this.DiasPorVencer) + 1).ToString(CultureInfo.CurrentCulture) + " a " + (int.Parse(this.DiasPorVencer) * 2).ToString(CultureInfo.CurrentCulture) + " días"; }
        }
        public string TextoRangoPorVencer3
        {
            get { return (int.Parse(this.DiasPorVencer) * 2 + 1).ToString(CultureInfo.CurrentCulture) + " o más"; }
        }


        /// <summary>
        /// Each amount below pairs a private decimal with a string property. The setter parses with
        /// decimal.Parse under the current culture, and the getter re-formats for display.
        /// </summary>
        private decimal FSaldoActual;
        public string SaldoActual
        {
            // "#,#0" gives grouped digits with no decimals and rounds the fraction, so 1234567.6
            // shows as "1,234,568" under a culture that uses comma grouping.
            get { return FSaldoActual.ToString("#,#0"); }
            set {
                // Any parse failure, whether null, empty, non-numeric or out of decimal range, is
                // caught and stored as 0 instead of reaching the caller.
                try
                {
                    FSaldoActual = decimal.Parse(value);
                }
                catch
                {
                    FSaldoActual = 0;
                }
            }
        }
        private decimal FSaldoPorAcreditar;
        public string SaldoPorAcreditar
        {
            get { return FSaldoPorAcreditar.ToString("#,#0"); }
            set {
                try
                {
                    FSaldoPorAcreditar = decimal.Parse(value);
                }
                catch
                {
                    FSaldoPorAcreditar = 0;
                }
            }
        }
        private decimal FAnticipos;
        public string Anticipos
        {
            get { return FAnticipos.ToString("#,#0"); }
            set {
                try
                {
                    FAnticipos = decimal.Parse(value);
                }
                catch
                {
                    FAnticipos = 0;
                }
            }
        }


        private decimal FSaldoVencido;
        public string SaldoVencido
        {
            get { return FSaldoVencido.ToString("#,#0"); }
            set {
                try
                {
                    FSaldoVencido = decimal.Parse(value);
                }
                catch
                {
                    FSaldoVencido = 0;
                }
            }
        }
        private decimal FSaldoPorVencer;
        public string SaldoPorVencer
        {
            get { return FSaldoPorVencer.ToString("#,#0"); }
            set {
                try
                {
                    FSaldoPorVencer = decimal.Parse(value);
                }
                catch
                {
                    FSaldoPorVencer = 0;
                }
            }
        }

        private decimal FPercSaldoVencido;
        public string PercSaldoVencido
        {
            // Percentages keep two decimals and add a literal sign, so 12.3 shows as "12.30%". The
            // stored value is taken as already scaled to 0–100.
            get { return FPercSaldoVencido.ToString("#,#0.00") + "%"; }
            set {
                try
                {
                    FPercSaldoVencido = decimal.Parse(value);
                }
                catch
                {
                    FPercSaldoVencido = 0;
                }
            }
        }
        private decimal FPercSaldoPorVencer;
        public string PercSaldoPorVencer
        {
            get { return FPercSaldoPorVencer.ToString("#,#0.00") + "%"; }
            set {
                try
                {
                    FPercSaldoPorVencer = decimal.Parse(value);
                }
                catch
                {
                    FPercSaldoPorVencer = 0;
                }
            }
        }


        private decimal FPeriodo1Vencido;
        public string Periodo1Vencido
        {
            // "#,##0" produces the same output as "#,#0" used for the balances: grouped integers.
            get { return FPeriodo1Vencido.ToString("#,##0"); }
            set {
                try
                {
                    FPeriodo1Vencido = decimal.Parse(value);
                }
                catch
                {
                    FPeriodo1Vencido = 0;
                }
            }
        }
        private decimal FPeriodo2Vencido;
        public string Periodo2Vencido
        {
            get { return FPeriodo2Vencido.ToString("#,##0"); }
            set {
                try
                {
                    FPeriodo2Vencido = decimal.Parse(value);
                }
                catch
                {
                    FPeriodo2Vencido = 0;
                }
            }
        }
        private decimal FPeriodo3Vencido;
        public string Periodo3Vencido
        {
            get { return FPeriodo3Vencido.ToString("#,##0"); }
            set {
                try
                {
                    FPeriodo3Vencido = decimal.Parse(value);
                }
                catch
                {
                    FPeriodo3Vencido = 0;
                }
            }
        }

        private decimal FPeriodo1PorVencer;
        public string Periodo1PorVencer
        {
            get { return FPeriodo1PorVencer.ToString("#,##0"); }
            set {
                try
                {
                    FPeriodo1PorVencer = decimal.Parse(value);
                }
                catch
                {
                    FPeriodo1PorVencer = 0;
                }
            }
        }
        private decimal FPeriodo2PorVencer;
        public string Periodo2PorVencer
        {
            get { return FPeriodo2PorVencer.ToString("#,##0"); }
            set {
                try
                {
                    FPeriodo2PorVencer = decimal.Parse(value);
                }
                catch
                {
                    FPeriodo2PorVencer = 0;
                }
            }
        }
        private decimal FPeriodo3PorVencer;
        public string Periodo3PorVencer
        {
            get { return FPeriodo3PorVencer.ToString("#,##0"); }
            set {
                try
                {
                    FPeriodo3PorVencer = decimal.Parse(value);
                }
                catch
                {
                    FPeriodo3PorVencer = 0;
                }
            }
        }

        private decimal FPercPeriodo1Vencido;
        public string PercPeriodo1Vencido
        {
            get { return FPercPeriodo1Vencido.ToString("#,#0.00") + "%"; }
            set
            {
                try
                {
                    FPercPeriodo1Vencido = decimal.Parse(value);
                }
                catch
                {
                    FPercPeriodo1Vencido = 0;
                }
            }
        }
        private decimal FPercPeriodo2Vencido;
        public string PercPeriodo2Vencido
        {
            get { return FPercPeriodo2Vencido.ToString("#,#0.00") + "%"; }
            set
            {
                try
                {
                    FPercPeriodo2Vencido = decimal.Parse(value);
                }
                catch
                {
                    FPercPeriodo2Vencido = 0;
                }
            }
        }
        private decimal FPercPeriodo3Vencido;
        public string PercPeriodo3Vencido
        {
            get { return FPercPeriodo3Vencido.ToString("#,#0.00") + "%"; }
            set
            {
                try
                {
                    FPercPeriodo3Vencido = decimal.Parse(value);
                }
                catch
                {
                    FPercPeriodo3Vencido = 0;
                }
            }
        }

        private decimal FPercPeriodo1PorVencer;
        public string PercPeriodo1PorVencer
        {
            get { return FPercPeriodo1PorVencer.ToString("#,#0.00") + "%"; }
            set
            {
                try
                {
                    FPercPeriodo1PorVencer = decimal.Parse(value);
                }
                catch
                {
                    FPercPeriodo1PorVencer = 0;
                }
            }
        }
        private decimal FPercPeriodo2PorVencer;
        public string PercPeriodo2PorVencer
        {
            get { return FPercPeriodo2PorVencer.ToString("#,#0.00") + "%"; }
            set
            {
                try
                {
                    FPercPeriodo2PorVencer = decimal.Parse(value);
                }
                catch
                {
                    FPercPeriodo2PorVencer = 0;
                }
            }
        }
        private decimal FPercPeriodo3PorVencer;
        public string PercPeriodo3PorVencer
        {
            get { return FPercPeriodo3PorVencer.ToString("#,#0.00") + "%"; }
            set
            {
                try
                {
                    FPercPeriodo3PorVencer = decimal.Parse(value);
                }
                catch
                {
                    FPercPeriodo3PorVencer = 0;
                }
            }
        }

        public string MonedaSaldoActual { get; set; }
        public string MonedaSaldoPorAcreditar { get; set; }
        public string MonedaAnticipos { get; set; }

        /// <summary>
        /// A single heading string serves the totals, overdue and not-yet-due panels.
        /// </summary>
        public string EncabezadoTotales { get; set; }
        public string EncabezadoVencido
        {
            get { return this.EncabezadoTotales; }
        }
        public string EncabezadoPorVencer
        {
            get { return this.EncabezadoTotales; }
        }

        public bool GraficaTotalesVisible { get; set; }
        /// <summary>
        /// True for any nonzero balance, including a negative one; only an exact zero hides the
        /// panel.
        /// </summary>
        public bool PanelVencidoVisible
        {
            get { return (this.FSaldoVencido != 0); }
        }
        public bool PanelPorVencerVisible
        {
            get { return (this.FSaldoPorVencer != 0); }
        }

        /// <summary>
        /// Both flags depend only on the current balance, so a zero balance hides the percentages
        /// and the chart together.
        /// </summary>
        public bool PorcentajesTotalesVisibles
        {
            get { return FSaldoActual != 0; }
        }
        
        public bool GraficaTotalesVisibles
        {
            get { return FSaldoActual != 0; }
        }

        /// <summary>
        /// Clears and refills AnalizarPor, Filtro and Monedas, so repeated calls rebuild them
        /// rather than add to them. It relies on the constructor having created all three
        /// collections.
        /// </summary>
        public void LlenarListas(ArrayList AListasSeleccion, bool ASeleccionarMonedaDef)
        {
            ArrayList Ar = AListasSeleccion;

            //Analizar por
            this.AnalizarPor.Clear();

            // ArrayList.IndexOf compares with Equals, so only exact, case-sensitive matches count.
            // The options always come out in this fixed order, whatever the order of the input
            // list.
            if (Ar.IndexOf("Tipo de clientes") >= 0)
                this.AnalizarPor.Add("Tipo de clientes");
            if (Ar.IndexOf("Zona de clientes") >= 0)
                this.AnalizarPor.Add("Zona de clientes");

            //Filtro
            this.Filtro.Clear();
            string lAnalizarPor;
            // Picks which analysis option drives the filter list: the stored selection, else the
            // first available option, else an empty string.
            if (string.IsNullOrEmpty(this.AnalizarPorSeleccionado))
            {
                if (this.AnalizarPor.Count > 0)
                    lAnalizarPor = this.AnalizarPor[0];
                else
                    lAnalizarPor = string.Empty;
            }
            else
                lAnalizarPor = this.AnalizarPorSeleccionado;


            TmspHelperListasSeleccion HListSel = new TmspHelperListasSeleccion();
            HListSel.LlenarFiltrosAnalizarPor(lAnalizarPor, this.Filtro);

            //Monedas
            this.Monedas.Clear();
            TmspListaDeSeleccionMonedas lsm = new TmspListaDeSeleccionMonedas();
            // The currency data is loaded once here and then walked twice, first to fill the list
            // and then to find the default.
            lsm.ObtenerDatos();
            foreach (DataRow dr in lsm.DatosSelector.Rows)
            {
                // Dictionary.Add throws ArgumentException if two rows share a MONEDA_ID, and
                // int.Parse throws if the id is not an integer.
                this.Monedas.Add(int.Parse(dr["MONEDA_ID"].ToString()), dr["NOMBRE"].ToString());
            }

            // The first row flagged ES_PREDET becomes the selection. If no row is flagged,
            // IdMonedaSeleccionada keeps its previous value.
            if (ASeleccionarMonedaDef == true)
            {
                foreach (DataRow dr in lsm.DatosSelector.Rows)
                {
                    if (TmspOpcion.OpcStrToBool(dr["ES_PREDET"].ToString()))
                    {
                        this.IdMonedaSeleccionada = int.Parse(dr["MONEDA_ID"].ToString());
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// Linear scan with exact ordinal string equality.
        /// </summary>
        public bool FindAnalizarPor(string ACadena)
        {
            foreach (string lItem in this.AnalizarPor)
            {
                if (lItem == ACadena)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gives the same result as Filtro.ContainsKey(AIdFiltro).
        /// </summary>
        public bool FindFiltro(int AIdFiltro)
        {
            foreach (KeyValuePair<int, string> lItem in this.Filtro)
            {
                if (lItem.Key == AIdFiltro)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gives the same result as Monedas.ContainsKey(AIdFiltro).
        /// </summary>
        public bool FindMoneda(int AIdFiltro)
        {
            foreach (KeyValuePair<int, string> lItem in this.Monedas)
            {
                if (lItem.Key == AIdFiltro)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The three collections are created here because LlenarListas and the Find methods use
        /// them without null checks.
        /// </summary>
        public TmspCxcCarteraModel() 
            : base()
        {
            this.AnalizarPor = new List<string>();
            this.Filtro = new Dictionary<int, string>();
            this.Monedas = new Dictionary<int, string>();
            this.OcultarItemsNoImprimibles = false;
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure sets FocoId to the offending input
        /// and throws TmspException with codes 0–5. Example: DiasVencidos "400" passes the integer
        /// test but fails the upper bound with code 3, and focus goes to txtbxMaxVencidos.
        /// </summary>
        public void ValidarParametros()
        {
            int Tmp;

            // int.TryParse here accepts surrounding whitespace and a leading sign, so "-5" parses
            // and is then caught by the lower-bound check with code 2.
            if (!int.TryParse(this.DiasVencidos, out Tmp))
            {
                this.FocoId = "txtbxMaxVencidos";
                throw new TmspException("El período de días vencidos debe ser un valor numérico entero.", 0, "TmspCxcCarteraModel.Validar");
            }
            if (!int.TryParse(this.DiasPorVencer, out Tmp))
            {
                this.FocoId = "txtbxMaxPorVencer";
                throw new TmspException("El período de días por vencer debe ser un valor numérico entero.", 1, "TmspCxcCarteraModel.Validar");
            }
            // The range checks come after both parse checks, so these int.Parse calls cannot
            // throw.
            if (int.Parse(this.DiasVencidos) < cValorMin)
            {
                this.FocoId = "txtbxMaxVencidos";
                throw new TmspException("El período de días vencidos no debe ser menor a " + cValorMin.ToString() + ".", 2, "TmspCxcCarteraModel.Validar");
            }
            if (int.Parse(this.DiasVencidos) > cValorMax)
            {
                this.FocoId = "txtbxMaxVencidos";
                throw new TmspException("El período de días vencidos no debe ser mayor a " + cValorMax.ToString() + ".", 3, "TmspCxcCarteraModel.Validar");
            }
            if (int.Parse(this.DiasPorVencer) < cValorMin)
            {
                this.FocoId = "txtbxMaxPorVencer";
                throw new TmspException("El período de días por vencer no debe ser menor a " + cValorMin.ToString() + ".", 4, "TmspCxcCarteraModel.Validar");
            }
            if (int.Parse(this.DiasPorVencer) > cValorMax)
            {
                this.FocoId = "txtbxMaxPorVencer";
                throw new TmspException("El período de días por vencer no debe ser mayor a " + cValorMax.ToString() + ".", 5, "TmspCxcCarteraModel.Validar");
            }
        }


        /// <summary>
        /// The explicit interface members return this model's own ErrorVisible and ErrorHtml
        /// through ImspAgregarFavoritaModel.
        /// </summary>
        bool ImspAgregarFavoritaModel.ErrorVisible
        {
            get
            {
                return this.ErrorVisible;
            }
        }

        string ImspAgregarFavoritaModel.ErrorHtml
        {
            get
            {
                return this.ErrorHtml;
            }
        }
    }
}

#endregion
