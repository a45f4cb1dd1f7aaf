using System.Data;
using System.Web.UI.DataVisualization.Charting;

namespace BrilalinConsultas
{
  /// <summary>
  /// Gráficas del análisis de cuentas por pagar. Los parámetros van por posición: [0] la tabla de
  /// la consulta (totales o desglose) y, en las de desglose, [1] a [3] los textos de los tres
  /// rangos de días.
  /// </summary>
  public class TmspGraficaConsCxPAnalisis
  {
    /// <summary>Título de la gráfica de totales.</summary>
    protected virtual string TituloTotales
    {
      get { return "Saldo de cuentas por pagar"; }
    }

    /// <summary>Saldo vencido (Series1) y por vencer (Series2) del renglón de totales.</summary>
    public void ConfigurarGraficaTotales(Chart AGrafica, object[] AParametros)
    {
      DataRow lTotales = ((DataTable)AParametros[0]).Rows[0];
      AGrafica.Titles.Add(TituloTotales);
      Serie(AGrafica.Series["Series1"], "Vencido").Points.AddXY("Saldo", lTotales["SALDO_VENCIDO"]);
      Serie(AGrafica.Series["Series2"], "Por vencer").Points.AddXY("Saldo", lTotales["SALDO_X_VENCER"]);
    }

    /// <summary>Saldo vencido en cada uno de los tres rangos de días.</summary>
    public void ConfigurarGraficaVencido(Chart AGrafica, object[] AParametros)
    {
      Desglose(AGrafica, AParametros, "Saldo vencido", "SALDO_VENCIDO_PER");
    }

    /// <summary>Saldo por vencer en cada uno de los tres rangos de días.</summary>
    public void ConfigurarGraficaPorVencer(Chart AGrafica, object[] AParametros)
    {
      Desglose(AGrafica, AParametros, "Saldo por vencer", "SALDO_X_VENCER_PER");
    }

    private static void Desglose(Chart AGrafica, object[] AParametros, string ATitulo, string AColumna)
    {
      DataRow lDesglose = ((DataTable)AParametros[0]).Rows[0];
      AGrafica.Titles.Add(ATitulo);
      Series lSerie = Serie(AGrafica.Series["Series1"], ATitulo);
      for (int i = 1; i <= 3; i++)
        lSerie.Points.AddXY(AParametros[i], lDesglose[AColumna + i]);
    }

    private static Series Serie(Series ASerie, string ALeyenda)
    {
      ASerie.ChartType = SeriesChartType.Column;
      ASerie.LegendText = ALeyenda;
      return ASerie;
    }
  }
}
