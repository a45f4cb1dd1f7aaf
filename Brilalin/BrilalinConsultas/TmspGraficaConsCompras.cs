using System;
using System.Data;
using System.Web.UI.DataVisualization.Charting;

namespace BrilalinConsultas
{
  /// <summary>
  /// Gráfica de "Compras de un período": una columna con lo comprado en el período (Series1) y otra
  /// con lo comprado en el mismo período del año anterior (Series2).
  /// </summary>
  public class TmspGraficaConsComprasPeriodo
  {
    /// <param name="AParametros">Los totales (DataTable) y el texto del período ("Del mes", ...).</param>
    public void ConfigurarGrafica(Chart AGrafica, params object[] AParametros)
    {
      var lTotales = (DataTable)AParametros[0];
      string lPeriodo = (string)AParametros[1];
      if (lTotales.Rows.Count == 0)
        return;
      Series lActual = AGrafica.Series["Series1"];
      Series lAnterior = AGrafica.Series["Series2"];
      lActual.LegendText = "Actual";
      lAnterior.LegendText = "Año anterior";
      lActual.Points.AddXY(lPeriodo, lTotales.Rows[0]["COMPRA_CANTIDAD_ACTUAL"]);
      lAnterior.Points.AddXY(lPeriodo, lTotales.Rows[0]["COMPRA_CANTIDAD_ANTERIOR"]);
    }
  }
}
