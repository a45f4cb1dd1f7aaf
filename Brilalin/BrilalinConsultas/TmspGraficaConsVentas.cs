using System;
using System.Data;
using System.Globalization;
using System.Web.UI.DataVisualization.Charting;

namespace BrilalinConsultas
{
  /// <summary>
  /// Gráfica de las ventas de un período: una columna con las del período (Series1) y otra con las
  /// del mismo período del año anterior (Series2). Parámetros: la tabla de totales
  /// (VENTA_CANTIDAD_ACTUAL, VENTA_CANTIDAD_ANTERIOR) y el nombre del período ("Del mes", ...).
  /// </summary>
  public class TmspGraficaConsVentasPorPeriodo
  {
    public void ConfigurarGrafica(Chart AGrafica, params object[] AParametros)
    {
      var lTotales = (DataTable)AParametros[0];
      string lPeriodo = Convert.ToString(AParametros[1]);
      Series lActual = AGrafica.Series["Series1"], lAnterior = AGrafica.Series["Series2"];
      lActual.LegendText = "Período actual";
      lAnterior.LegendText = "Año anterior";
      if (lTotales.Rows.Count == 0)
        return;
      lActual.Points.AddXY(lPeriodo, Convert.ToDouble(lTotales.Rows[0]["VENTA_CANTIDAD_ACTUAL"]));
      lAnterior.Points.AddXY(lPeriodo, Convert.ToDouble(lTotales.Rows[0]["VENTA_CANTIDAD_ANTERIOR"]));
    }
  }
}
