using System;
using System.Data;
using System.Web.UI.DataVisualization.Charting;

namespace BrilalinConsultas
{
  /// <summary>
  /// Gráfica de una consulta de un período: una columna con el período (Series1) y otra con el
  /// mismo período del año anterior (Series2). Parámetros: la tabla de totales y el nombre del
  /// período ("Del mes", ...). Cada consulta da los nombres de sus columnas y la leyenda del período.
  /// </summary>
  public class TmspGraficaConsPeriodo
  {
    private readonly string FColumnaActual;
    private readonly string FColumnaAnterior;
    private readonly string FLeyendaActual;

    protected TmspGraficaConsPeriodo(string AColumnaActual, string AColumnaAnterior, string ALeyendaActual)
    {
      FColumnaActual = AColumnaActual;
      FColumnaAnterior = AColumnaAnterior;
      FLeyendaActual = ALeyendaActual;
    }

    public void ConfigurarGrafica(Chart AGrafica, params object[] AParametros)
    {
      var lTotales = (DataTable)AParametros[0];
      string lPeriodo = Convert.ToString(AParametros[1]);
      Series lActual = AGrafica.Series["Series1"], lAnterior = AGrafica.Series["Series2"];
      lActual.LegendText = FLeyendaActual;
      lAnterior.LegendText = "Año anterior";
      if (lTotales.Rows.Count == 0)
        return;
      lActual.Points.AddXY(lPeriodo, lTotales.Rows[0][FColumnaActual]);
      lAnterior.Points.AddXY(lPeriodo, lTotales.Rows[0][FColumnaAnterior]);
    }
  }

  /// <summary>Gráfica de "Ventas de un período".</summary>
  public class TmspGraficaConsVentasPorPeriodo : TmspGraficaConsPeriodo
  {
    public TmspGraficaConsVentasPorPeriodo() : base("VENTA_CANTIDAD_ACTUAL", "VENTA_CANTIDAD_ANTERIOR", "Período actual") { }
  }

  /// <summary>Gráfica de "Compras de un período".</summary>
  public class TmspGraficaConsComprasPeriodo : TmspGraficaConsPeriodo
  {
    public TmspGraficaConsComprasPeriodo() : base("COMPRA_CANTIDAD_ACTUAL", "COMPRA_CANTIDAD_ANTERIOR", "Actual") { }
  }
}
