/*
 * Models the customer receivables view: pages of charges (TmspCargoItem) and payments
 * (TmspCobroItem), an optional TmspPlazosItem list, balances and percentages, and overdue and
 * upcoming amounts split into three day ranges. Callers set the raw Decimal and DateTime values.
 * The read-only *Str properties format those values with the current culture on each read. The
 * range labels are derived from DiasPeriodoVencido and DiasPeriodoPorVencer. The focus and scroll
 * helpers store fixed names in FocoId and ScrollId.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;

#endregion

namespace EvbeRix.ViewModels
{
	/// <summary>
	/// One payment row; its date strings use "dd/MMM/yy", so the month abbreviation and the "/"
	/// separator follow the current culture.
	/// </summary>
	public class TmspCobroItem
	{
		public DateTime FechaCobro { get; set; }
		public String FechaCobroStr { get { return FechaCobro.ToString("dd/MMM/yy"); } }
		public DateTime AplicacionCobro { get; set; }
		public String AplicacionCobroStr { get { return AplicacionCobro.ToString("dd/MMM/yy"); } }
		public Decimal Importe { get; set; }
		/// <summary>
		/// In the custom format "$" is printed literally, while the grouping and decimal marks come
		/// from the culture: 1234.5 gives "$1,234.50" with comma grouping, and -20 gives "-$20.00".
		/// </summary>
		public String ImporteStr { get { return Importe.ToString("$#,##0.00"); } }
		public String FormaCobro { get; set; }
		public String Referencia { get; set; }
	}

	/// <summary>
	/// One charge row, also used by TmspCxpProveedorModel.
	/// </summary>
	public class TmspCargoItem
	{
		public Int32 Id { get; set; }
		public String Concepto { get; set; }
		public DateTime Vence { get; set; }
		public String VenceStr { get { return Vence.ToString("dd/MMM/yy"); } }
		public Decimal Saldo { get; set; }
		public String SaldoStr { get { return Saldo.ToString("$#,##0.00"); } }
		public String Folio { get; set; }
		public Int32 Atraso { get; set; }
		/// <summary>
		/// With "#,###" a zero Atraso renders as an empty string and 1500 as "1,500"; negative
		/// values keep their minus sign.
		/// </summary>
		public String AtrasoStr { get { return Atraso.ToString("#,###"); } }
		/// <summary>
		/// Shows only positive values, so zero and negative Atraso both give an empty string.
		/// </summary>
		public String AtrasoStrSoloPositivos { get { return Atraso > 0 ? Atraso.ToString("#,###") : String.Empty; } }
		public Boolean VisibilidadPlazos { get; set; }
	}

	public class TmspCarteraClienteModel : TmspViewModelCEO
	{
		/// <summary>
		/// All three lists start empty rather than null, so views can enumerate them without null
		/// checks. Both pagers start on page 1, and plazos stay hidden until MostrarPlazos is set.
		/// </summary>
		public TmspCarteraClienteModel()
		{
			ListaCargos = new List<TmspCargoItem>();
			ListaCobros = new List<TmspCobroItem>();
			ListaPlazos = new List<TmspPlazosItem>();

			MostrarPlazos = false;

			PaginaActualCargos = 1;
			PaginaActualCobros = 1;
		}

		public Int32 IdCliente { get; set; }
		public String IdCargoSeleccionado { get; set; }
		public String FolioSeleccionado { get; set; }
		public String ConceptoSeleccionado { get; set; }
		public Boolean MostrarPlazos { get; set; }

		/// <summary>
		/// The pager shows for any total other than exactly 1, including the default of 0 before
		/// TotalPaginasCargos is set; the same rule applies to the payments pager.
		/// </summary>
		public Boolean MostrarPagerCargos { get { return TotalPaginasCargos != 1; } }
		public Int32 PaginaActualCargos { get; set; }
		public Int32 TotalPaginasCargos { get; set; }

		public Boolean MostrarPagerCobros { get { return TotalPaginasCobros != 1; } }
		public Int32 PaginaActualCobros { get; set; }
		public Int32 TotalPaginasCobros { get; set; }

		public List<TmspCargoItem> ListaCargos { get; set; }
		public List<TmspCobroItem> ListaCobros { get; set; }
		public List<TmspPlazosItem> ListaPlazos { get; set; }
		public Boolean OcultarItemsNoImprimibles { get; set; }

		public String NombreCliente { get; set; }

		public String SaldoActualStr { get { return SaldoActual.ToString("$#,##0.00"); } }
		public Decimal SaldoActual { get; set; }
		public String SaldoPorAcreditarStr { get { return SaldoPorAcreditar.ToString("$#,##0.00"); } }
		public Decimal SaldoPorAcreditar { get; set; }
		public String AnticiposStr { get { return Anticipos.ToString("$#,##0.00"); } }
		public Decimal Anticipos { get; set; }
		public String SaldoPorDepositarStr { get { return SaldoPorDepositar.ToString("$#,##0.00"); } }
		public Decimal SaldoPorDepositar { get; set; }
		public String CreditoDispStr { get { return CreditoDisp.ToString("$#,##0.00"); } }
		public Decimal CreditoDisp { get; set; }
		public String SaldoVencidoStr { get { return SaldoVencido.ToString("$#,##0.00"); } }
		public Decimal SaldoVencido { get; set; }
		public String SaldoxVencerStr { get { return SaldoxVencer.ToString("$#,##0.00"); } }
		public Decimal SaldoxVencer { get; set; }
		public String MonedaSaldoActual { get; set; }
		public String MonedaSaldoPorAcreditar { get; set; }
		public String MonedaAnticipos { get; set; }
		public String MonedaSaldoPorDepositar { get; set; }
		public String MonedaCreditoDisp { get; set; }
		/// <summary>
		/// Percentages print with two decimals and a trailing "%": 7.5 gives "7.50%" and 0 gives
		/// "0.00%".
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
		/// Uses the raw DiasPeriodoVencido text, so "30" gives "1 a 30 días:", while null or empty
		/// gives "1 a  días:".
		/// </summary>
		public String EtRangoVencido1 { get { return "1 a " + DiasPeriodoVencido + " días:"; } }
		/// <summary>
		/// Parses the period with the current culture and falls back to 0 on any exception,
		/// including null or non-numeric text. With "30" the label is "31 a 60 días: "; with
		/// unparseable text it is "1 a 0 días: ".
		/// </summary>
		public String EtRangoVencido2
		{
			get
			{
				Decimal DiasPeriodo;
				try { DiasPeriodo = Decimal.Parse(DiasPeriodoVencido); }
				catch { DiasPeriodo = 0; }
				return (DiasPeriodo + 1).ToString(CultureInfo.CurrentCulture) + " a " + (DiasPeriodo * 2).ToString(CultureInfo.CurrentCulture) + " días: ";
			}
		}
		/// <summary>
		/// Starts the day after twice the period: "30" gives "61 o más:", and an unparseable period
		/// gives "1 o más:".
		/// </summary>
		public String EtRangoVencido3
		{
			get
			{
				Decimal DiasPeriodo;
				try { DiasPeriodo = Decimal.Parse(DiasPeriodoVencido); }
				catch { DiasPeriodo = 0; }
				return (DiasPeriodo * 2 + 1).ToString(CultureInfo.CurrentCulture) + " o más:";
			}
		}
		/// <summary>
		/// The upcoming-range labels repeat the overdue logic on DiasPeriodoPorVencer; "15" yields
		/// "1 a 15 días:", "16 a 30 días: " and "31 o más:".
		/// </summary>
		public String EtRangoPorVencer1 { get { return "1 a " + DiasPeriodoPorVencer + " días:"; } }
		public String EtRangoPorVencer2
		{
			get
			{
				Decimal DiasPeriodo;
				try { DiasPeriodo = Decimal.Parse(DiasPeriodoPorVencer); }
				catch { DiasPeriodo = 0; }
				return (DiasPeriodo + 1).ToString(CultureInfo.CurrentCulture) + " a " + (DiasPeriodo * 2).ToString(CultureInfo.CurrentCulture) + " días: ";
			}
		}
		public String EtRangoPorVencer3
		{
			get
			{
				Decimal DiasPeriodo;
				try { DiasPeriodo = Decimal.Parse(DiasPeriodoPorVencer); }
				catch { DiasPeriodo = 0; }
				return (DiasPeriodo * 2 + 1).ToString(CultureInfo.CurrentCulture) + " o más:";
			}
		}
		public String TotalCargos { get; set; }
		public String ImporteCargos { get; set; }
		public String TotalCobros { get; set; }
		public String ImporteCobros { get; set; }

		public Boolean PnlGeneralVisible { get; set; }
		public Boolean AnchorSaldoActualVisible { get; set; }
		public Boolean SaldoPorDepositarVisible { get; set; }
		public Boolean CreditoDispVisible { get; set; }
		public Boolean AnchorSaldoVencidoVisible { get; set; }
		public Boolean AnchorSaldoPorVencerVisible { get; set; }
		public Boolean PnlVencidoVisible { get; set; }
		public Boolean PnlPorVencerVisible { get; set; }
		public Boolean PnlCargosVisible { get; set; }
		public Boolean PnlCobrosVisible { get; set; }
		public Boolean PnlPlazosVisible { get; set; }
		public String TotalPlazos { get; set; }
		public String CantTotPlazos { get; set; }

		public String MensajePnlVencido { get; set; }
		/// <summary>
		/// True for any non-empty message; null and "" both give false.
		/// </summary>
		public Boolean MostrarMensajePnlVencido { get { return !String.IsNullOrEmpty(MensajePnlVencido); } }
		public String MensajePnlPorVencer { get; set; }
		public Boolean MostrarMensajePnlPorVencer { get { return !String.IsNullOrEmpty(MensajePnlPorVencer); } }
		public string NombreConceptoPlazo { get; set; }
		public string FolioConceptoPlazo { get; set; }

		/// <summary>
		/// Sets the inherited ScrollId to "aPlazos"; FocoVencido and FocoPorVencer set the
		/// inherited FocoId the same way.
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
