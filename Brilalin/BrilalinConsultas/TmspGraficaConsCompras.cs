using System;
using System.Data;
using System.Web.UI.DataVisualization.Charting;

namespace BrilalinConsultas
{
  /// <summary>
  /// Gráfica de "Compras del año": columnas por mes (NOMBRE del desglose) del año (Series1) y, si
  /// se compara, del año anterior (Series2). El llamador ya agregó las series y el área.
  /// </summary>
  public class TmspGraficaConsComprasAnio
  {
    /// <param name="AParametros">El desglose (DataTable), el año y el año anterior (0 si no se compara).</param>
    public void ConfigurarGrafica(Chart AGrafica, params object[] AParametros)
    {
      var lDesglose = (DataTable)AParametros[0];
      int lAnioAnterior = Convert.ToInt32(AParametros[2]);
      Series lActual = AGrafica.Series["Series1"];
      Series lAnterior = AGrafica.Series["Series2"];
      lActual.LegendText = AParametros[1].ToString();
      if (lAnioAnterior != 0)
        lAnterior.LegendText = lAnioAnterior.ToString();
      foreach (DataRow lMes in lDesglose.Rows)
      {
        string lEtiqueta = lMes["NOMBRE"].ToString().Substring(0, 3);
        lActual.Points.AddXY(lEtiqueta, lMes["COMPRA_CANTIDAD_ACTUAL"]);
        if (lAnioAnterior != 0)
          lAnterior.Points.AddXY(lEtiqueta, lMes["COMPRA_CANTIDAD_ANTERIOR"]);
      }
    }
  }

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
