/*
 * View model for an accounts-payable aging analysis. The user enters two day counts as text, one
 * for overdue balances and one for balances coming due. ValidarParametros accepts only whole
 * numbers from 1 to 365. LlenarListas fills the supplier-type and currency dictionaries from
 * selector tables, and can preselect the default currency. Each day count N splits its side into
 * three ranges: 1 to N, N+1 to 2N, and 2N+1 or more. Each amount and percentage is a private
 * decimal behind a string property, and the visibility flags test the raw decimals.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

using EvbeRix.ViewModels;
using BrilalinComunMVC.ViewModels;
using BrilalinComunMVC.Models;
using AllaVo;
using BrilalinComun;
using System.Globalization;

namespace EvbeRix.ViewModels
{
  public class TmspCxpAnalisisModel : TmspViewModelCEO, ImspAgregarFavoritaModel
  {
    public const string cMensajePeriodos = " debe ser un valor numérico entero.";
    /// <summary>
    /// Inclusive bounds for both day counts; ValidarParametros checks them and quotes them in its
    /// messages.
    /// </summary>
    public const int cValorMin = 1;
    public const int cValorMax = 365;

    /// <summary>
    /// Both dictionaries stay empty until LlenarListas runs. The day counts start null, and
    /// Int32.TryParse returns false for null, so ValidarParametros rejects a new model with code 0.
    /// </summary>
    public TmspCxpAnalisisModel()
    {
      this.Filtro = new Dictionary<Int32, String>();
      this.Monedas = new Dictionary<Int32, String>();
      this.OcultarItemsNoImprimibles = false;
    }

    public bool OcultarItemsNoImprimibles { get; set; }

    /// <summary>
    /// Both parse checks run before any range check, so a non-numeric DiasPorVencer is reported
    /// ahead of an out-of-range DiasVencidos. The first failing rule sets FocoId to the text box to
    /// focus and throws TmspException with a code from 0 to 5. For example, DiasVencidos "0" parses
    /// but fails the minimum with code 2, and "400" fails the maximum with code 3.
    /// </summary>
    public void ValidarParametros()
    {
      int lDummy = 0;
      // lDummy only receives the parsed value; the range checks below parse the text again with
      // Int32.Parse, which cannot fail once TryParse has succeeded.
      if (!Int32.TryParse(this.DiasVencidos, out lDummy))
      {
        this.FocoId = "txtbxMaxVencidos";
        throw new TmspException("El período de días vencidos debe ser un valor numérico entero.", 
          0, "TmspCxpAnalisisModel.Validar");
      }
      if (!Int32.TryParse(this.DiasPorVencer, out lDummy))
      {
        this.FocoId = "txtbxMaxPorVencer";
        throw new TmspException("El período de días por vencer debe ser un valor numérico entero.", 
          1, "TmspCxpAnalisisModel.Validar");
      }
      if (Int32.Parse(this.DiasVencidos) < cValorMin)
      {
        this.FocoId = "txtbxMaxVencidos";
        throw new TmspException("El período de días vencidos no debe ser menor a " + cValorMin.ToString() + ".",
          2, "TmspCxpAnalisisModel.Validar");
      }
      if (Int32.Parse(this.DiasVencidos) > cValorMax)
      {
        this.FocoId = "txtbxMaxVencidos";
        throw new TmspException("El período de días vencidos no debe ser mayor a " + cValorMax.ToString() + ".",
          3, "TmspCxpAnalisisModel.Validar");
      }
      if (Int32.Parse(this.DiasPorVencer) < cValorMin)
      {
        this.FocoId = "txtbxMaxPorVencer";
        throw new TmspException("El período de días por vencer no debe ser menor a " + cValorMin.ToString() + ".",
          4, "TmspCxpAnalisisModel.Validar");
      }
      if (Int32.Parse(this.DiasPorVencer) > cValorMax)
      {
        this.FocoId = "txtbxMaxPorVencer";
        throw new TmspException("El período de días por vencer no debe ser mayor a " + cValorMax.ToString() + ".",
          5, "TmspCxpAnalisisModel.Validar");
      }
    }

    [DisplayName("Vencidos:")]
    public string DiasVencidos { get; set; }
    [DisplayName("Por vencer:")]
    public string DiasPorVencer { get; set; }

    public Dictionary<Int32, String> Filtro { get; set; }
    public int IdFiltroSeleccionado { get; set; }
    public string NombreFiltro { get; set; }
    [DisplayName("Tipo:")]
    public bool FiltrarPorChecked { get; set; }

    [DisplayName("De la moneda:")]
    public Dictionary<Int32, String> Monedas { get; set; }
    public int IdMonedaSeleccionada { get; set; }

    public void LlenarListas(System.Collections.ArrayList AListasSeleccion, 
      bool ASeleccionarMonedaDef)
    {
      // The supplier-type selector is loaded again on each call, and ObtenerDatos runs before
      // DatosSelector is read.
      TmspListaDeSeleccionTiposProveedores lListaSeleccionTipos
        = new TmspListaDeSeleccionTiposProveedores();
      lListaSeleccionTipos.ObtenerDatos();

      // Cleared first so a repeated call replaces the entries instead of adding to them.
      // Dictionary.Add throws ArgumentException if two rows share an id, and Int32.Parse throws on
      // a non-numeric id.
      this.Filtro.Clear();
      foreach (System.Data.DataRow row in lListaSeleccionTipos.DatosSelector.Rows)
      {
        this.Filtro.Add(Int32.Parse(row["TIPO_PROV_ID"].ToString()),
          row["NOMBRE"].ToString());
      }

      this.Monedas.Clear();
      TmspListaDeSeleccionMonedas lListaMonedas = new TmspListaDeSeleccionMonedas();
      lListaMonedas.ObtenerDatos();
      foreach (System.Data.DataRow row in lListaMonedas.DatosSelector.Rows)
      {
        this.Monedas.Add(Int32.Parse(row["MONEDA_ID"].ToString()),
          row["NOMBRE"].ToString());
      }
      // Picks the first row whose ES_PREDET value OpcStrToBool converts to true. If no row
      // matches, IdMonedaSeleccionada keeps its previous value, which is 0 on a new model.
      if (ASeleccionarMonedaDef)
      {
        foreach (System.Data.DataRow row in lListaMonedas.DatosSelector.Rows)
        {
          if (TmspOpcion.OpcStrToBool(row["ES_PREDET"].ToString()))
          {
            this.IdMonedaSeleccionada = Int32.Parse(row["MONEDA_ID"].ToString());
            break;
          }
        }
      }
    }

    /// <summary>
    /// A linear scan that gives the same result as Filtro.ContainsKey(AIdFiltro).
    /// </summary>
    public bool FindFiltro(int AIdFiltro)
    {
      foreach (KeyValuePair<Int32, String> Item in this.Filtro)
      {
        if (Item.Key == AIdFiltro)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// The same check against the keys of Monedas.
    /// </summary>
    public bool FindMoneda(int AIdFiltro)
    {
      foreach (KeyValuePair<Int32, String> Item in this.Monedas)
      {
        if (Item.Key == AIdFiltro)
        {
          return true;
        }
      }
      return false;
    }

    public bool CancelarVisible { get; set; }
    public string NombreFavorita { get; set; }
    public bool EsConsultaDefault { get; set; }

    /// <summary>
    /// Echoes the DiasVencidos text without parsing it, because string.ToString(IFormatProvider)
    /// returns the same string.
    /// </summary>
    public string TextoRangoVencido1
    {
      get
      {
        return "1 a " + this.DiasVencidos.ToString(CultureInfo.CurrentCulture) + " días";
      }
    }

    /// <summary>
    /// With DiasVencidos "30", the three range texts are "1 a 30 días", "31 a 60 días" and "61 o
    /// más". int.Parse throws FormatException on non-numeric text, so read these only after
    /// ValidarParametros has passed.
    /// </summary>
    public string TextoRangoVencido2
    {
      get
      {
        return (int.Parse(this.DiasVencidos) + 1).ToString(CultureInfo.CurrentCulture) + " a " +
          (int.Parse(this.DiasVencidos) * 2).ToString(CultureInfo.CurrentCulture) + " días";
      }
    }

    public string TextoRangoVencido3
    {
      get
      {
        return (int.Parse(this.DiasVencidos) * 2 + 1).ToString(CultureInfo.CurrentCulture) + " o más";
      }
    }

    /// <summary>
    /// The same three-range split applies to DiasPorVencer; for example, "15" gives 1 to 15, 16 to
    /// 30, and 31 or more.
    /// </summary>
    public string TextoRangoPorVencer1
    {
      get
      {
        return "1 a " + this.DiasPorVencer.ToString(CultureInfo.CurrentCulture) + " días";
      }
    }

    public string TextoRangoPorVencer2
    {
      get
      {
        return (int.Parse(this.DiasPorVencer) + 1).ToString(CultureInfo.CurrentCulture) + " a " +
          (int.Parse(this.DiasPorVencer) * 2).ToString(CultureInfo.CurrentCulture) + " días";
      }
    }

    public string TextoRangoPorVencer3
    {
      get
      {
        return (int.Parse(this.DiasPorVencer) * 2 + 1).ToString(CultureInfo.CurrentCulture) + " o más";
      }
    }

    /// <summary>
    /// Each amount below pairs a private decimal with a string property. The setter parses using
    /// the current culture and stores 0 on any failure, so bad input shows as a zero amount instead
    /// of raising an error.
    /// </summary>
    private decimal FSaldoActual;
    public string SaldoActual
    {
      get
      {
        // "#,#0" gives whole units with group separators; for example, 1234567.8 becomes
        // "1,234,568" under comma grouping, and 0 gives "0".
        return this.FSaldoActual.ToString("#,#0");
      }
      set
      {
        try
        {
          this.FSaldoActual = Decimal.Parse(value);
        }
        catch
        {
          this.FSaldoActual = 0;
        }
      }
    }

    private decimal FAnticipos;
    public string Anticipos
    {
      get
      {
        return this.FAnticipos.ToString("#,#0");
      }
      set
      {
        try
        {
          this.FAnticipos = Decimal.Parse(value);
        }
        catch
        {
          this.FAnticipos = 0;
        }
      }
    }

    private decimal FSaldoVencido;
    public string SaldoVencido
    {
      get
      {
        return this.FSaldoVencido.ToString("#,#0");
      }
      set
      {
        try
        {
          this.FSaldoVencido = Decimal.Parse(value);
        }
        catch
        {
          this.FSaldoVencido = 0;
        }
      }
    }

    private decimal FSaldoPorVencer;
    public string SaldoPorVencer
    {
      get
      {
        return this.FSaldoPorVencer.ToString("#,#0");
      }
      set
      {
        try
        {
          this.FSaldoPorVencer = Decimal.Parse(value);
        }
        catch
        {
          this.FSaldoPorVencer = 0;
        }
      }
    }

    private decimal FPercSaldoVencido;
    public string PercSaldoVencido
    {
      get
      {
        // The percent sign is appended after formatting, not placed inside the format string. The
        // stored value is therefore shown without the ×100 scaling a "%" in the format would
        // apply, so 12.3 gives "12.30%".
        return this.FPercSaldoVencido.ToString("#,#0.00") + "%";
      }
      set
      {
        try
        {
          this.FPercSaldoVencido = Decimal.Parse(value);
        }
        catch
        {
          this.FPercSaldoVencido = 0;
        }
      }
    }

    private decimal FPercSaldoPorVencer;
    public string PercSaldoPorVencer
    {
      get
      {
        return this.FPercSaldoPorVencer.ToString("#,#0.00") + "%";
      }
      set
      {
        try
        {
          this.FPercSaldoPorVencer = Decimal.Parse(value);
        }
        catch
        {
          this.FPercSaldoPorVencer = 0;
        }
      }
    }

    private decimal FPeriodo1Vencido;
    public string Periodo1Vencido
    {
      get
      {
        // The range amounts use "#,##0", which renders the same as "#,#0": whole units with group
        // separators.
        return this.FPeriodo1Vencido.ToString("#,##0");
      }
      set
      {
        try
        {
          this.FPeriodo1Vencido = Decimal.Parse(value);
        }
        catch
        {
          this.FPeriodo1Vencido = 0;
        }
      }
    }

    private decimal FPeriodo2Vencido;
    public string Periodo2Vencido
    {
      get
      {
        return this.FPeriodo2Vencido.ToString("#,##0");
      }
      set
      {
        try
        {
          this.FPeriodo2Vencido = Decimal.Parse(value);
        }
        catch
        {
          this.FPeriodo2Vencido = 0;
        }
      }
    }

    private decimal FPeriodo3Vencido;
    public string Periodo3Vencido
    {
      get
      {
        return this.FPeriodo3Vencido.ToString("#,##0");
      }
      set
      {
        try
        {
          this.FPeriodo3Vencido = Decimal.Parse(value);
        }
        catch
        {
          this.FPeriodo3Vencido = 0;
        }
      }
    }

    private decimal FPeriodo1PorVencer;
    public string Periodo1PorVencer
    {
      get
      {
        return this.FPeriodo1PorVencer.ToString("#,##0");
      }
      set
      {
        try
        {
          this.FPeriodo1PorVencer = Decimal.Parse(value);
        }
        catch
        {
          this.FPeriodo1PorVencer = 0;
        }
      }
    }

    private decimal FPeriodo2PorVencer;
    public string Periodo2PorVencer
    {
      get
      {
        return this.FPeriodo2PorVencer.ToString("#,##0");
      }
      set
      {
        try
        {
          this.FPeriodo2PorVencer = Decimal.Parse(value);
        }
        catch
        {
          this.FPeriodo2PorVencer = 0;
        }
      }
    }

    private decimal FPeriodo3PorVencer;
    public string Periodo3PorVencer
    {
      get
      {
        return this.FPeriodo3PorVencer.ToString("#,##0");
      }
      set
      {
        try
        {
          this.FPeriodo3PorVencer = Decimal.Parse(value);
        }
        catch
        {
          this.FPeriodo3PorVencer = 0;
        }
      }
    }

    /// <summary>
    /// The per-range percentages follow the same rule as PercSaldoVencido: two decimals with a
    /// literal "%" appended.
    /// </summary>
    private decimal FPercPeriodo1Vencido;
    public string PercPeriodo1Vencido
    {
      get
      {
        return this.FPercPeriodo1Vencido.ToString("#,#0.00") + "%";
      }
      set
      {
        try
        {
          this.FPercPeriodo1Vencido = Decimal.Parse(value);
        }
        catch
        {
          this.FPercPeriodo1Vencido = 0;
        }
      }
    }

    private decimal FPercPeriodo2Vencido;
    public string PercPeriodo2Vencido
    {
      get
      {
        return this.FPercPeriodo2Vencido.ToString("#,#0.00") + "%";
      }
      set
      {
        try
        {
          this.FPercPeriodo2Vencido = Decimal.Parse(value);
        }
        catch
        {
          this.FPercPeriodo2Vencido = 0;
        }
      }
    }

    private decimal FPercPeriodo3Vencido;
    public string PercPeriodo3Vencido
    {
      get
      {
        return this.FPercPeriodo3Vencido.ToString("#,#0.00") + "%";
      }
      set
      {
        try
        {
          this.FPercPeriodo3Vencido = Decimal.Parse(value);
        }
        catch
        {
          this.FPercPeriodo3Vencido = 0;
        }
      }
    }

    private decimal FPercPeriodo1PorVencer;
    public string PercPeriodo1PorVencer
    {
      get
      {
        return this.FPercPeriodo1PorVencer.ToString("#,#0.00") + "%";
      }
      set
      {
        try
        {
          this.FPercPeriodo1PorVencer = Decimal.Parse(value);
        }
        catch
        {
          this.FPercPeriodo1PorVencer = 0;
        }
      }
    }

    private decimal FPercPeriodo2PorVencer;
    public string PercPeriodo2PorVencer
    {
      get
      {
        return this.FPercPeriodo2PorVencer.ToString("#,#0.00") + "%";
      }
      set
      {
        try
        {
          this.FPercPeriodo2PorVencer = Decimal.Parse(value);
        }
        catch
        {
          this.FPercPeriodo2PorVencer = 0;
        }
      }
    }

    private decimal FPercPeriodo3PorVencer;
    public string PercPeriodo3PorVencer
    {
      get
      {
        return this.FPercPeriodo3PorVencer.ToString("#,#0.00") + "%";
      }
      set
      {
        try
        {
          this.FPercPeriodo3PorVencer = Decimal.Parse(value);
        }
        catch
        {
          this.FPercPeriodo3PorVencer = 0;
        }
      }
    }

    public string MonedaSaldoActual { get; set; }
    public string MonedaAnticipos { get; set; }

    /// <summary>
    /// Set by the caller; EncabezadoVencido and EncabezadoPorVencer below both return it unchanged.
    /// </summary>
    public string EncabezadoTotales { get; set; }
    public string EncabezadoVencido
    {
      get
      {
        return this.EncabezadoTotales;
      }
    }
    public string EncabezadoPorVencer
    {
      get
      {
        return this.EncabezadoTotales;
      }
    }

    public bool GraficaTotalesVisible { get; set; }

    /// <summary>
    /// Tested on the raw decimal, so a negative balance also shows the panel. Text that failed to
    /// parse is stored as 0 and hides it.
    /// </summary>
    public bool PanelVencidoVisible
    {
      get
      {
        return (this.FSaldoVencido != 0);
      }
    }

    public bool PanelPorVencerVisible
    {
      get
      {
        return (this.FSaldoPorVencer != 0);
      }
    }

    /// <summary>
    /// Same condition as GraficaTotalesVisibles below. Both depend only on FSaldoActual, unlike the
    /// settable GraficaTotalesVisible.
    /// </summary>
    public bool PorcentajesTotalesVisibles
    {
      get
      {
        return this.FSaldoActual != 0;
      }
    }

    public bool GraficaTotalesVisibles
    {
      get
      {
        return this.FSaldoActual != 0;
      }
    }

    #region ImspAgregarFavoritaModel Members

    /// <summary>
    /// Forwards to the base class's error state, so callers that use the interface see the same
    /// values as callers that use the model directly.
    /// </summary>
    bool ImspAgregarFavoritaModel.ErrorVisible
    {
      get { return base.ErrorVisible; }
    }

    string ImspAgregarFavoritaModel.ErrorHtml
    {
      get { return base.ErrorHtml; }
    }

    #endregion
  }
}
