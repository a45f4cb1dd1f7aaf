/*
 * Runs the bank-position query for one currency and cut-off date, stores its parameters as a
 * serialized value, and builds totals from the per-account breakdown. ObtenerDatos clears both
 * result tables, builds the SQL with an optional bank or account-type filter, and reads the
 * breakdown in a read-only transaction. Totalizar sums it only after the commit. On a
 * TmspException it rolls back, reports the error and rethrows, so both tables stay null.
 */
using System;
using System.Data;
using System.Text;
using BrilalinComun;

namespace BrilalinBancos
{
  /// <summary>
  /// Ejecuta la consulta de posición bancaria y guarda sus parámetros bajo
  /// \Sistema\Usuario\Consultas\BancosPosicion.
  /// </summary>
  public class TmspPersConsBancosPosicion : TmspPersConsulta
  {
    protected override ImspConsulta Recuperar()
    {
      return FPersValorSerializado.Recuperar<TmspConsBancosPosicion>();
    }

    protected override void GuardarSerializado(ImspConsulta AConsulta)
    {
      FPersValorSerializado.Guardar(AConsulta as TmspConsBancosPosicion);
    }

    /// <summary>
    /// Llena el desglose por cuenta (en orden de nombre) y sus totales. El saldo total suma los
    /// depósitos y resta los retiros con fecha hasta la fecha final; los que el banco no había
    /// aplicado a esa fecha están en tránsito, y el saldo disponible es el total menos los
    /// depósitos en tránsito.
    /// </summary>
    public override void ObtenerDatos(ImspConsulta AConsulta)
    {
      TmspConsBancosPosicion lConsulta = AConsulta as TmspConsBancosPosicion;
      // Clearing first keeps a failed run from leaving the previous run's results in place.
      lConsulta.TblTotales = null;
      lConsulta.TblDesglose = null;

      StringBuilder lQuery = new StringBuilder();
      lQuery.AppendLine("SELECT A.CUENTA_BAN_NOMBRE, A.SALDO_TOTAL, A.SALDO_TOTAL - A.DEPOSITOS_TRAN AS SALDO_DISP,");
      lQuery.AppendLine("A.DEPOSITOS_TRAN, A.RETIROS_TRAN FROM (");
      lQuery.AppendLine("SELECT C.NOMBRE AS CUENTA_BAN_NOMBRE,");
      // Example: an applied deposit of 500, an unapplied deposit of 200 and a withdrawal of 100
      // give SALDO_TOTAL 600, DEPOSITOS_TRAN 200 and SALDO_DISP 400.
      lQuery.AppendLine("COALESCE(SUM(IIF(M.NATURALEZA = 'D', M.IMPORTE, -M.IMPORTE)), 0) AS SALDO_TOTAL,");
      lQuery.AppendLine("COALESCE(SUM(IIF(M.NATURALEZA = 'D' AND (M.FECHA_APLIC_BANCO IS NULL OR M.FECHA_APLIC_BANCO > @FECHA_FIN), M.IMPORTE, 0)), 0) AS DEPOSITOS_TRAN,");
      lQuery.AppendLine("COALESCE(SUM(IIF(M.NATURALEZA = 'R' AND (M.FECHA_APLIC_BANCO IS NULL OR M.FECHA_APLIC_BANCO > @FECHA_FIN), M.IMPORTE, 0)), 0) AS RETIROS_TRAN");
      lQuery.AppendLine("FROM CUENTAS_BANCARIAS C");
      // The movement conditions sit in the LEFT JOIN rather than the WHERE, so an account with no
      // matching movements still appears, with COALESCE turning its null sums into 0.
      lQuery.AppendLine("LEFT JOIN MOVTOS_BAN M ON M.CUENTA_BAN_ID = C.CUENTA_BAN_ID AND M.CANCELADO = 'N' AND M.FECHA <= @FECHA_FIN");
      lQuery.AppendLine("WHERE C.MONEDA_ID = @MONEDA_ID");
      // The same condition guards the ELEMENTO_ID parameter below, so that parameter is set only
      // when the clause uses it.
      if (lConsulta.FiltrarConsulta)
      {
        if (lConsulta.TipoFiltro == TmspConsBancosPosicion.TmspFiltroConsulta.Banco)
          lQuery.AppendLine("AND C.BANCO_ID = @ELEMENTO_ID");
        else
          lQuery.AppendLine("AND C.TIPO_CTABAN_ID = @ELEMENTO_ID");
      }
      // Grouping by the id as well as the name keeps two accounts with the same name as separate
      // rows.
      lQuery.AppendLine("GROUP BY C.CUENTA_BAN_ID, C.NOMBRE) A");
      lQuery.Append("ORDER BY A.CUENTA_BAN_NOMBRE");

      try
      {
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.tstReadOnly);
        FSesionBD.StartTransaction(this);
        FSesionBD.SetQuery(lQuery.ToString());
        FSesionBD.SetQueryParam("FECHA_FIN", lConsulta.FechaFinal);
        FSesionBD.SetQueryParamAsId("MONEDA_ID", lConsulta.MonedaId);
        if (lConsulta.FiltrarConsulta)
          FSesionBD.SetQueryParamAsId("ELEMENTO_ID", lConsulta.IdFiltro);
        lConsulta.TblDesglose = FSesionBD.EjecutarQueryVista();
        FSesionBD.CommitTransaction(this);
      }
      catch (TmspException ex)
      {
        FSesionBD.RollbackTransaction(this);
        RedactarError(ex, "generar");
        throw;
      }

      // Totals come from the breakdown already read, so they match its rows without a second
      // query.
      lConsulta.TblTotales = Totalizar(lConsulta.TblDesglose);
    }

    /// <summary>Los totales del desglose; sin renglones si el desglose no tiene cuentas.</summary>
    private static DataTable Totalizar(DataTable ADesglose)
    {
      DataTable lTotales = new DataTable();
      lTotales.Columns.Add("NUMERO_CUENTAS", typeof(int));
      lTotales.Columns.Add("SALDO_TOTAL", typeof(decimal));
      lTotales.Columns.Add("SALDO_DISP", typeof(decimal));
      lTotales.Columns.Add("TOTAL_DEPOSITOS_TRAN", typeof(decimal));
      lTotales.Columns.Add("TOTAL_RETIROS_TRAN", typeof(decimal));
      // An empty breakdown yields the columns with no row rather than a row of zeros.
      if (ADesglose.Rows.Count == 0)
        return lTotales;

      decimal lSaldoTotal = 0, lSaldoDisp = 0, lDepositos = 0, lRetiros = 0;
      foreach (DataRow lFila in ADesglose.Rows)
      {
        lSaldoTotal += Convert.ToDecimal(lFila["SALDO_TOTAL"]);
        lSaldoDisp += Convert.ToDecimal(lFila["SALDO_DISP"]);
        lDepositos += Convert.ToDecimal(lFila["DEPOSITOS_TRAN"]);
        lRetiros += Convert.ToDecimal(lFila["RETIROS_TRAN"]);
      }
      // NUMERO_CUENTAS is the breakdown's row count, one per account.
      lTotales.Rows.Add(ADesglose.Rows.Count, lSaldoTotal, lSaldoDisp, lDepositos, lRetiros);
      return lTotales;
    }

    public override string GetLlaveRegistry()
    {
      // The key includes the system and user names, so each user keeps their own saved parameters.
      return @"\" + TmspStrgyVarGlobales.GetInstancia().Sistema + @"\" +
        TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + @"\Consultas\BancosPosicion";
    }

    protected override string GetNombreValorRegistry()
    {
      // A single fixed value name means one saved parameter set per user key.
      return "default";
    }
  }
}
