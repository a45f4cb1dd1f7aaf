using System;
using System.Data;
using System.Globalization;
using System.Web.UI.DataVisualization.Charting;

namespace BrilalinConsultas
{
  /// <summary>
  /// Gráfica de las ventas del año: una columna por mes con las ventas del año (Series1) y, si se
  /// compara, otra con las del año anterior (Series2). Parámetros: la tabla de meses (NOMBRE,
  /// VENTA_CANTIDAD_ACTUAL, VENTA_CANTIDAD_ANTERIOR), el año y el año anterior (0 sin comparar).
  /// La gráfica ya trae las series y el área.
  /// </summary>
  public class TmspGraficaConsVentasAnio
  {
    public void ConfigurarGrafica(Chart AGrafica, params object[] AParametros)
    {
      var lMeses = (DataTable)AParametros[0];
      int lAnioAnterior = Convert.ToInt32(AParametros[2]);
      Series lActual = AGrafica.Series["Series1"], lAnterior = AGrafica.Series["Series2"];
      lActual.LegendText = Convert.ToString(AParametros[1], CultureInfo.InvariantCulture);
      lAnterior.LegendText = lAnioAnterior.ToString(CultureInfo.InvariantCulture);
      lAnterior.IsVisibleInLegend = lAnioAnterior != 0;
      foreach (DataRow lMes in lMeses.Rows)
      {
        string lNombre = lMes["NOMBRE"].ToString().Substring(0, 3);
        lActual.Points.AddXY(lNombre, Convert.ToDouble(lMes["VENTA_CANTIDAD_ACTUAL"]));
        if (lAnioAnterior != 0)
          lAnterior.Points.AddXY(lNombre, Convert.ToDouble(lMes["VENTA_CANTIDAD_ANTERIOR"]));
      }
    }
  }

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
