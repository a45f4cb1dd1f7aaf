using System;
using System.Data;
using System.Web.UI.DataVisualization.Charting;

namespace BrilalinConsultas
{
  /// <summary>
  /// Gráfica de "Inventario en el año": columnas por mes (MES del desglose) del inventario del año
  /// (Series1) y, si se compara, del año anterior (Series2). El llamador ya agregó las series y el área.
  /// </summary>
  public class TmspGraficaConsInvValorAnio
  {
    /// <param name="AParametros">El desglose (DataTable), el año y el año anterior (0 si no se compara).</param>
    public void ConfigurarGrafica(Chart AGrafica, params object[] AParametros)
    {
      var lDesglose = (DataTable)AParametros[0];
      int lAnioAnterior = Convert.ToInt32(AParametros[2]);
      Series lActual = AGrafica.Series["Series1"];
      Series lAnterior = AGrafica.Series["Series2"];
      lActual.LegendText = AParametros[1].ToString();
      lAnterior.LegendText = lAnioAnterior.ToString();
      lAnterior.IsVisibleInLegend = lAnioAnterior != 0;
      foreach (DataRow lMes in lDesglose.Rows)
      {
        string lEtiqueta = lMes["MES"].ToString().Substring(0, 3);
        lActual.Points.AddXY(lEtiqueta, lMes["VALOR_ACTUAL"]);
        if (lAnioAnterior != 0)
          lAnterior.Points.AddXY(lEtiqueta, lMes["VALOR_ANTERIOR"]);
      }
    }
  }
}
