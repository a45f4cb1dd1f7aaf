using System;
using System.Data;
using System.Text;
using BrilalinComun;

namespace BrilalinCxc
{
  /// <summary>Un plazo (vencimiento) de un cargo con lo que queda por pagar de él.</summary>
  public class TmspPlazoSaldo
  {
    public DateTime FechaVencimiento { get; set; }

    public decimal Saldo { get; set; }
  }

  /// <summary>
  /// Cartera de un cliente a la fecha del servidor: saldo, créditos por acreditar, anticipos, crédito
  /// disponible, lo vencido y lo por vencer en tres periodos, sus cargos (los del cliente, ver
  /// TmspBoCliente.CargarCargosyPlazos) y los cobros cuyo dinero aún no se libera.
  /// </summary>
  public class TmspCarteraCliente
  {
    public TmspCarteraCliente()
    {
      DiasPeriodoVencido = 30;
      DiasPeriodoxVencer = 30;
    }

    public TmspBoCliente Cliente { get; set; }

    /// <summary>Días de cada uno de los tres periodos de lo vencido.</summary>
    public int DiasPeriodoVencido { get; set; }

    /// <summary>Días de cada uno de los tres periodos de lo por vencer.</summary>
    public int DiasPeriodoxVencer { get; set; }

    public decimal ClienteSaldo { get; set; }

    /// <summary>Créditos registrados que aún no se aplican al saldo.</summary>
    public decimal ClienteSaldoPorAcreditar { get; set; }

    public decimal ClienteTotalAnticipos { get; set; }

    public decimal SaldoVencido1 { get; set; }
    public decimal SaldoVencido2 { get; set; }
    public decimal SaldoVencido3 { get; set; }
    public decimal SaldoxVencer1 { get; set; }
    public decimal SaldoxVencer2 { get; set; }
    public decimal SaldoxVencer3 { get; set; }

    public decimal TotalSaldoVencido
    {
      get { return SaldoVencido1 + SaldoVencido2 + SaldoVencido3; }
    }

    public decimal TotalSaldoxVencer
    {
      get { return SaldoxVencer1 + SaldoxVencer2 + SaldoxVencer3; }
    }

    /// <summary>
    /// Límite de crédito menos el saldo cuando la política de crédito del cliente verifica el
    /// límite (negativo si lo excede); 0 cuando no lo verifica.
    /// </summary>
    public decimal ClienteCreditoDisponible
    {
      get
      {
        var lPolitica = Cliente.StrategyPoliticasCredito;
        return lPolitica != null && lPolitica.VerificarLimiteCredito ? Cliente.LimiteCredito - ClienteSaldo : 0;
      }
    }

    /// <summary>Cargos con saldo del cliente (columnas en TmspPersCargosCliente).</summary>
    public DataTable CargosDelCliente
    {
      get { return Cliente.Cargos; }
    }

    /// <summary>Cobros por liberar: FECHA, FECHA_APLICACION, NOMBRE (forma de cobro), REFERENCIA, IMPORTE.</summary>
    public DataTable CobrosXLiberar { get; set; }

    /// <summary>Calcula la cartera con los periodos de días actuales.</summary>
    public void CalcularCartera()
    {
      new TmspPersCarteraCliente(this).Recuperar();
    }
  }

  /// <summary>Lee de la base de datos la cartera de un cliente (TmspCarteraCliente.CalcularCartera).</summary>
  public class TmspPersCarteraCliente : TmspPersistor
  {
    private readonly TmspCarteraCliente FCartera;

    public TmspPersCarteraCliente(TmspCarteraCliente ACartera)
    {
      FCartera = ACartera;
      FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
    }

    public override void Recuperar()
    {
      try
      {
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.mspRepeatableRead, false);
        FSesionBD.StartTransaction(this);
        DataRow lVencido = Antiguedad(FCartera.DiasPeriodoVencido);
        DataRow lPorVencer = FCartera.DiasPeriodoxVencer == FCartera.DiasPeriodoVencido ? lVencido : Antiguedad(FCartera.DiasPeriodoxVencer);
        FCartera.ClienteSaldo = (decimal)lVencido["SALDO_CXC"];
        FCartera.ClienteSaldoPorAcreditar = (decimal)lVencido["SALDO_XACR"];
        FCartera.ClienteTotalAnticipos = (decimal)lVencido["SALDO_ANTICIPOS"];
        FCartera.SaldoVencido1 = (decimal)lVencido["SALDO_VENCIDO_PER1"];
        FCartera.SaldoVencido2 = (decimal)lVencido["SALDO_VENCIDO_PER2"];
        FCartera.SaldoVencido3 = (decimal)lVencido["SALDO_VENCIDO_PER3"];
        FCartera.SaldoxVencer1 = (decimal)lPorVencer["SALDO_X_VENCER_PER1"];
        FCartera.SaldoxVencer2 = (decimal)lPorVencer["SALDO_X_VENCER_PER2"];
        FCartera.SaldoxVencer3 = (decimal)lPorVencer["SALDO_X_VENCER_PER3"];

        StringBuilder lQuery = new StringBuilder();
        lQuery.Append("SELECT D.FECHA, D.FECHA_APLICACION, F.NOMBRE, D.REFERENCIA, SUM(I.IMPORTE + I.IMPUESTO) AS IMPORTE ");
        lQuery.Append("FROM DOCTOS_CC D ");
        lQuery.Append("JOIN FORMAS_COBRO F ON F.FORMA_COBRO_ID = D.FORMA_COBRO_ID ");
        lQuery.Append("JOIN IMPORTES_DOCTOS_CC I ON I.DOCTO_CC_ID = D.DOCTO_CC_ID AND I.TIPO_IMPTE = 'R' AND I.CANCELADO = 'N' ");
        lQuery.Append("WHERE D.CLIENTE_ID = @CLIENTE_ID AND D.NATURALEZA_CONCEPTO = 'R' AND D.CANCELADO = 'N' ");
        lQuery.Append("AND D.FECHA <= CURRENT_DATE AND D.FECHA_APLICACION > CURRENT_DATE ");
        lQuery.Append("GROUP BY D.DOCTO_CC_ID, D.FECHA, D.FECHA_APLICACION, F.NOMBRE, D.REFERENCIA ");
        lQuery.Append("ORDER BY D.FECHA_APLICACION, D.DOCTO_CC_ID");
        FSesionBD.SetQuery(lQuery.ToString());
        FSesionBD.SetQueryParamAsId("CLIENTE_ID", FCartera.Cliente.Id);
        FCartera.CobrosXLiberar = FSesionBD.EjecutarQueryVista();
        FSesionBD.CommitTransaction(this);
      }
      catch (TmspException)
      {
        FSesionBD.RollbackTransaction(this);
        throw;
      }
    }

    /// <summary>La antigüedad de saldos del cliente a hoy con periodos de ADias días (un renglón).</summary>
    private DataRow Antiguedad(int ADias)
    {
      FSesionBD.SetQuery("SELECT * FROM ORSP_CC_ANTSAL_CLIE(@CLIENTE_ID, CURRENT_DATE, @DIAS_PERIODO)");
      FSesionBD.SetQueryParamAsId("CLIENTE_ID", FCartera.Cliente.Id);
      FSesionBD.SetQueryParam("DIAS_PERIODO", ADias);
      return FSesionBD.EjecutarQueryVista().Rows[0];
    }
  }
}
