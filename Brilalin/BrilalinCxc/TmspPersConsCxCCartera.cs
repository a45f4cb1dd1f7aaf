/*
 * Runs the receivables aging analysis for a TmspConsCxCCartera and stores its parameters through
 * FPersValorSerializado under a per-system, per-user key with the value name "default".
 * ObtenerDatos opens a repeatable-read transaction and calls Antiguedad once or twice. It then
 * builds TblTotales and TblDesglose from the summed rows, using Porcentaje for every percentage.
 * On a TmspException the transaction is rolled back, the error is passed to RedactarError and
 * rethrown.
 */
using System.Data;
using System.Text;
using BrilalinComun;

namespace BrilalinCxc
{
  /// <summary>
  /// Ejecuta el análisis de cartera de clientes y guarda sus parámetros (la última consulta usada y
  /// las favoritas) bajo \Sistema\Usuario\Consultas\CxCCartera.
  /// </summary>
  public class TmspPersConsCxCCartera : TmspPersConsulta
  {
    /// <summary>
    /// Aging columns copied into the breakdown, each followed by its PERC_ column; the
    /// SALDO_VENCIDO prefix decides which aging row supplies the value.
    /// </summary>
    private static readonly string[] cColumnasDesglose =
    {
      "SALDO_VENCIDO_PER1", "SALDO_VENCIDO_PER2", "SALDO_VENCIDO_PER3",
      "SALDO_X_VENCER_PER1", "SALDO_X_VENCER_PER2", "SALDO_X_VENCER_PER3"
    };

    protected override ImspConsulta Recuperar()
    {
      return FPersValorSerializado.Recuperar<TmspConsCxCCartera>();
    }

    protected override void GuardarSerializado(ImspConsulta AConsulta)
    {
      FPersValorSerializado.Guardar(AConsulta as TmspConsCxCCartera);
    }

    public override string GetLlaveRegistry()
    {
      // With system S and user U the key is \S\U\Consultas\CxCCartera.
      return @"\" + TmspStrgyVarGlobales.GetInstancia().Sistema + @"\" +
        TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + @"\Consultas\CxCCartera";
    }

    protected override string GetNombreValorRegistry()
    {
      return "default";
    }

    /// <summary>
    /// Suma la antigüedad de saldos de los clientes de la moneda (y de la zona o el tipo) a la fecha
    /// final. Lo vencido se divide en periodos de DiasPeriodoVencido días y lo por vencer en
    /// periodos de DiasPeriodoPorVencer; los porcentajes son del saldo. Sin saldo, anticipos ni
    /// créditos por acreditar, TblTotales queda sin renglones.
    /// </summary>
    public override void ObtenerDatos(ImspConsulta AConsulta)
    {
      TmspConsCxCCartera lCons = (TmspConsCxCCartera)AConsulta;
      // Both tables are cleared first, so a failed query leaves them null rather than holding
      // results from an earlier run.
      lCons.TblTotales = null;
      lCons.TblDesglose = null;
      try
      {
        // Repeatable read lets the two Antiguedad queries see the same data, so their figures
        // agree.
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.mspRepeatableRead, false);
        FSesionBD.StartTransaction(this);
        DataRow lVencido = Antiguedad(lCons, lCons.DiasPeriodoVencido);
        // With equal period lengths the overdue row already holds the due-later periods, so the
        // second query is skipped.
        DataRow lPorVencer = lCons.DiasPeriodoPorVencer == lCons.DiasPeriodoVencido ? lVencido : Antiguedad(lCons, lCons.DiasPeriodoPorVencer);
        FSesionBD.CommitTransaction(this);

        decimal lSaldo = (decimal)lVencido["SALDO_CXC"];
        DataTable lTotales = new DataTable();
        // If all three balances are zero the table gets no columns and no rows.
        if (lSaldo != 0 || (decimal)lVencido["SALDO_XACR"] != 0 || (decimal)lVencido["SALDO_ANTICIPOS"] != 0)
        {
          foreach (string lColumna in new[] { "SALDO_CXC", "SALDO_XACR", "SALDO_ANTICIPOS", "SALDO_VENCIDO", "PERC_SALDO_VENCIDO", "SALDO_X_VENCER", "PERC_SALDO_POR_VENCER" })
            lTotales.Columns.Add(lColumna, typeof(decimal));
          lTotales.Rows.Add(lSaldo, lVencido["SALDO_XACR"], lVencido["SALDO_ANTICIPOS"],
            lVencido["SALDO_VENCIDO"], Porcentaje(lVencido["SALDO_VENCIDO"], lSaldo),
            lPorVencer["SALDO_X_VENCER"], Porcentaje(lPorVencer["SALDO_X_VENCER"], lSaldo));
        }
        lCons.TblTotales = lTotales;

        // Sin saldo no hay de qué sacar porcentajes: el desglose queda vacío.
        DataTable lDesglose = new DataTable();
        if (lSaldo != 0)
        {
          foreach (string lColumna in cColumnasDesglose)
          {
            lDesglose.Columns.Add(lColumna, typeof(decimal));
            lDesglose.Columns.Add("PERC_" + lColumna, typeof(decimal));
          }
          DataRow lRenglon = lDesglose.NewRow();
          foreach (string lColumna in cColumnasDesglose)
          {
            // Overdue periods come from the row summed with DiasPeriodoVencido days, due-later
            // periods from the one with DiasPeriodoPorVencer days.
            object lValor = (lColumna.StartsWith("SALDO_VENCIDO") ? lVencido : lPorVencer)[lColumna];
            lRenglon[lColumna] = lValor;
            lRenglon["PERC_" + lColumna] = Porcentaje(lValor, lSaldo);
          }
          lDesglose.Rows.Add(lRenglon);
        }
        lCons.TblDesglose = lDesglose;
      }
      catch (TmspException ex)
      {
        FSesionBD.RollbackTransaction(this);
        RedactarError(ex, "generar");
        throw;
      }
    }

    /// <summary>La suma de la antigüedad de saldos de los clientes con periodos de ADias días (un renglón).</summary>
    private DataRow Antiguedad(TmspConsCxCCartera ACons, int ADias)
    {
      StringBuilder lQuery = new StringBuilder();
      lQuery.Append("SELECT ");
      lQuery.Append("COALESCE(SUM(B.SALDO_CXC), 0) AS SALDO_CXC, COALESCE(SUM(B.SALDO_XACR), 0) AS SALDO_XACR, ");
      lQuery.Append("COALESCE(SUM(B.SALDO_ANTICIPOS), 0) AS SALDO_ANTICIPOS, ");
      lQuery.Append("COALESCE(SUM(B.SALDO_VENCIDO), 0) AS SALDO_VENCIDO, ");
      lQuery.Append("COALESCE(SUM(B.SALDO_VENCIDO_PER1), 0) AS SALDO_VENCIDO_PER1, ");
      lQuery.Append("COALESCE(SUM(B.SALDO_VENCIDO_PER2), 0) AS SALDO_VENCIDO_PER2, ");
      lQuery.Append("COALESCE(SUM(B.SALDO_VENCIDO_PER3), 0) AS SALDO_VENCIDO_PER3, ");
      lQuery.Append("COALESCE(SUM(B.SALDO_X_VENCER), 0) AS SALDO_X_VENCER, ");
      lQuery.Append("COALESCE(SUM(B.SALDO_X_VENCER_PER1), 0) AS SALDO_X_VENCER_PER1, ");
      lQuery.Append("COALESCE(SUM(B.SALDO_X_VENCER_PER2), 0) AS SALDO_X_VENCER_PER2, ");
      lQuery.Append("COALESCE(SUM(B.SALDO_X_VENCER_PER3), 0) AS SALDO_X_VENCER_PER3 ");
      lQuery.Append("FROM CLIENTES A ");
      // Every column is a SUM without GROUP BY wrapped in COALESCE, so the query returns exactly
      // one row of zeros even with no matching clients; Rows[0] below depends on that.
      lQuery.Append("LEFT JOIN ORSP_CC_ANTSAL_CLIE(A.CLIENTE_ID, @V_FECHA_FIN, @V_PER_DIAS) B ON B.CLIENTE_ID = A.CLIENTE_ID ");
      lQuery.Append("WHERE A.MONEDA_ID = @V_MONEDA_ID");
      // Only zonaDeClientes filters by zone; any other TipoFiltro filters by client type.
      if (ACons.FiltrarConsulta)
        lQuery.Append(ACons.TipoFiltro == TmspConsCxCCartera.TmspFiltroConsulta.zonaDeClientes
          ? " AND A.ZONA_CLIENTE_ID = @V_ELEMENTO" : " AND A.TIPO_CLIENTE_ID = @V_ELEMENTO");

      FSesionBD.SetQuery(lQuery.ToString());
      FSesionBD.SetQueryParam("V_FECHA_FIN", ACons.FechaFinal.Date);
      FSesionBD.SetQueryParam("V_PER_DIAS", ADias);
      FSesionBD.SetQueryParamAsId("V_MONEDA_ID", ACons.MonedaId);
      // V_ELEMENTO is bound only when the SQL above contains it.
      if (ACons.FiltrarConsulta)
        FSesionBD.SetQueryParamAsId("V_ELEMENTO", ACons.IdFiltro);
      return FSesionBD.EjecutarQueryVista().Rows[0];
    }

    private static decimal Porcentaje(object AImporte, decimal ASaldo)
    {
      // The share of the balance in percent, 0 when the balance is zero; 250 of 1000 gives 25.
      return ASaldo == 0 ? 0 : (decimal)AImporte * 100 / ASaldo;
    }
  }
}
