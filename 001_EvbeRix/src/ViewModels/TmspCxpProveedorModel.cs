/*
 * Models the supplier payables view: one paged list of TmspCargoItem charges, an optional
 * TmspPlazosItem list, and balances, advances and available credit. It also holds overdue and
 * upcoming amounts split into three day ranges with percentages. Callers set the Decimal values,
 * and the read-only *Str properties format them on each read. The range labels come from
 * DiasPeriodoVencido and DiasPeriodoPorVencer. Unlike the customer receivables model, it has no
 * payment list or second pager.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace EvbeRix.ViewModels
{
	public class TmspCxpProveedorModel : TmspViewModelCEO
	{
		/// <summary>
		/// Both lists start empty rather than null, the charge pager starts at page 1, and plazos
		/// start hidden.
		/// </summary>
		public TmspCxpProveedorModel()
		{
			ListaCargos = new List<TmspCargoItem>();
			ListaPlazos = new List<TmspPlazosItem>();

			MostrarPlazos = false;

			PaginaActualCargos = 1;
		}

		public Int32 IdProveedor { get; set; }
		public String IdCargoSeleccionado { get; set; }
		public String FolioSeleccionado { get; set; }
		public String ConceptoSeleccionado { get; set; }
		public Boolean MostrarPlazos { get; set; }

		/// <summary>
		/// Any total other than exactly 1 shows the pager, so the unset default of 0 shows it too.
		/// </summary>
		public Boolean MostrarPagerCargos { get { return TotalPaginasCargos != 1; } }
		public Int32 PaginaActualCargos { get; set; }
		public Int32 TotalPaginasCargos { get; set; }

		public String MensajePnlVencido { get; set; }
		/// <summary>
		/// Each message flag is true only for a non-null, non-empty message.
		/// </summary>
		public Boolean MostrarMensajePnlVencido { get { return !String.IsNullOrEmpty(MensajePnlVencido); } }
		public String MensajePnlPorVencer { get; set; }
		public Boolean MostrarMensajePnlPorVencer { get { return !String.IsNullOrEmpty(MensajePnlPorVencer); } }
		public Boolean OcultarItemsNoImprimibles { get; set; }

		public List<TmspCargoItem> ListaCargos { get; set; }
		public List<TmspPlazosItem> ListaPlazos { get; set; }

		public String NombreProveedor { get; set; }

		/// <summary>
		/// "$#,##0.00" prints "$" literally with culture grouping: 2500 gives "$2,500.00" and -75.5
		/// gives "-$75.50".
		/// </summary>
		public String SaldoActualStr { get { return SaldoActual.ToString("$#,##0.00"); } }
		public Decimal SaldoActual { get; set; }
		public String AnticiposStr { get { return Anticipos.ToString("$#,##0.00"); } }
		public Decimal Anticipos { get; set; }
		public String CreditoDispStr { get { return CreditoDisp.ToString("$#,##0.00"); } }
		public Decimal CreditoDisp { get; set; }
		public String SaldoVencidoStr { get { return SaldoVencido.ToString("$#,##0.00"); } }
		public Decimal SaldoVencido { get; set; }
		public String SaldoxVencerStr { get { return SaldoxVencer.ToString("$#,##0.00"); } }
		public Decimal SaldoxVencer { get; set; }
		public String MonedaSaldoActual { get; set; }
		public String MonedaAnticipos { get; set; }
		public String MonedaCreditoDisp { get; set; }
		/// <summary>
		/// Percentages keep two decimals and gain a "%": 12.3 gives "12.30%".
		/// </summary>
		public String PctjeVencidoStr { get { return PctjeVencido.ToString("##0.00") + "%"; } }
		public Decimal PctjeVencido { get; set; }
		public String PctjexVencerStr { get { return PctjexVencer.ToString("##0.00") + "%"; } }
		public Decimal PctjexVencer { get; set; }

		public String DiasPeriodoVencido { get; set; }
		public Decimal RangoVencido1 { get; set; }
		public String RangoVencido1Str { get { return RangoVencido1.ToString("$#,##0.00"); } }
		public Decimal RangoVencido2 { get; set; }
		public String RangoVencido2Str { get { return RangoVencido2.ToString("$#,##0.00"); } }
		public Decimal RangoVencido3 { get; set; }
		public String RangoVencido3Str { get { return RangoVencido3.ToString("$#,##0.00"); } }
		public Decimal RangoVencidoPctje1 { get; set; }
		public String RangoVencidoPctje1Str { get { return RangoVencidoPctje1.ToString("##0.00") + "%"; } }
		public Decimal RangoVencidoPctje2 { get; set; }
		public String RangoVencidoPctje2Str { get { return RangoVencidoPctje2.ToString("##0.00") + "%"; } }
		public Decimal RangoVencidoPctje3 { get; set; }
		public String RangoVencidoPctje3Str { get { return RangoVencidoPctje3.ToString("##0.00") + "%"; } }

		public String DiasPeriodoPorVencer { get; set; }
		public Decimal RangoPorVencer1 { get; set; }
		public String RangoPorVencer1Str { get { return RangoPorVencer1.ToString("$#,##0.00"); } }
		public Decimal RangoPorVencer2 { get; set; }
		public String RangoPorVencer2Str { get { return RangoPorVencer2.ToString("$#,##0.00"); } }
		public Decimal RangoPorVencer3 { get; set; }
		public String RangoPorVencer3Str { get { return RangoPorVencer3.ToString("$#,##0.00"); } }
		public Decimal RangoPorVencerPctje1 { get; set; }
		public String RangoPorVencerPctje1Str { get { return RangoPorVencerPctje1.ToString("##0.00") + "%"; } }
		public Decimal RangoPorVencerPctje2 { get; set; }
		public String RangoPorVencerPctje2Str { get { return RangoPorVencerPctje2.ToString("##0.00") + "%"; } }
		public Decimal RangoPorVencerPctje3 { get; set; }
		public String RangoPorVencerPctje3Str { get { return RangoPorVencerPctje3.ToString("##0.00") + "%"; } }

		/// <summary>
		/// Concatenates the raw text, so "45" gives "1 a 45 días:", while null or empty gives "1 a
		/// días:".
		/// </summary>
		public String EtRangoVencido1 { get { return "1 a " + DiasPeriodoVencido + " días:"; } }
		/// <summary>
		/// Parses the period with Decimal.Parse under the current culture; any failure, such as
		/// null or letters, falls back to 0. "45" gives "46 a 90 días: " and a failure gives "1 a 0
		/// días: ". The parameterless ToString also uses the current culture.
		/// </summary>
		public String EtRangoVencido2
		{
			get
			{
				Decimal DiasPeriodo;
				try { DiasPeriodo = Decimal.Parse(DiasPeriodoVencido); }
				catch { DiasPeriodo = 0; }
				return (DiasPeriodo + 1).ToString() + " a " + (DiasPeriodo * 2).ToString() + " días: ";
			}
		}
		/// <summary>
		/// Starts the day after twice the period: "45" gives "91 o más:", and a failed parse gives
		/// "1 o más:".
		/// </summary>
		public String EtRangoVencido3
		{
			get
			{
				Decimal DiasPeriodo;
				try { DiasPeriodo = Decimal.Parse(DiasPeriodoVencido); }
				catch { DiasPeriodo = 0; }
				return (DiasPeriodo * 2 + 1).ToString() + " o más:";
			}
		}
		/// <summary>
		/// The upcoming labels follow the same formulas on DiasPeriodoPorVencer; "10" gives "1 a 10
		/// días:", "11 a 20 días: " and "21 o más:".
		/// </summary>
		public String EtRangoPorVencer1 { get { return "1 a " + DiasPeriodoPorVencer + " días:"; } }
		public String EtRangoPorVencer2
		{
			get
			{
				Decimal DiasPeriodo;
				try { DiasPeriodo = Decimal.Parse(DiasPeriodoPorVencer); }
				catch { DiasPeriodo = 0; }
				return (DiasPeriodo + 1).ToString() + " a " + (DiasPeriodo * 2).ToString() + " días: ";
			}
		}
		public String EtRangoPorVencer3
		{
			get
			{
				Decimal DiasPeriodo;
				try { DiasPeriodo = Decimal.Parse(DiasPeriodoPorVencer); }
				catch { DiasPeriodo = 0; }
				return (DiasPeriodo * 2 + 1).ToString() + " o más:";
			}
		}
		public String TotalCargos { get; set; }
		public String ImporteCargos { get; set; }

		public Boolean PnlGeneralVisible { get; set; }
		public Boolean PnlVencidoVisible { get; set; }
		public Boolean PnlPorVencerVisible { get; set; }
		public Boolean PnlCargosVisible { get; set; }
		public Boolean PnlPlazosVisible { get; set; }
		public Boolean AnchorSaldoActualVisible { get; set; }
		public Boolean CreditoDispVisible { get; set; }
		public Boolean AnchorSaldoVencidoVisible { get; set; }
		public Boolean AnchorSaldoPorVencerVisible { get; set; }
		public String TotalPlazos { get; set; }
		public String CantTotalPlazos { get; set; }
		public String NombreConceptoPlazo { get; set; }
		public String FolioConceptoPlazo { get; set; }

		/// <summary>
		/// ScrollPlazos and the two focus methods only set the inherited ScrollId or FocoId to a
		/// fixed name; they change nothing else in the model.
		/// </summary>
		public void ScrollPlazos()
		{
			ScrollId = "aPlazos";
		}

		public void FocoVencido()
		{
			FocoId = "txtbxPeriodoVencido";
		}

		public void FocoPorVencer()
		{
			FocoId = "txtbxPeriodoPorVencer";
		}
	}
}
