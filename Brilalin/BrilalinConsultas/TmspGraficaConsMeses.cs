using System;
using System.Data;
using System.Globalization;
using System.Web.UI.DataVisualization.Charting;

namespace BrilalinConsultas
{
  /// <summary>
  /// Gráfica de una consulta del año: una columna por mes con el año (Series1) y, si se compara,
  /// otra con el año anterior (Series2). Parámetros: la tabla de meses, el año y el año anterior (0
  /// sin comparar). La gráfica ya trae las series y el área; cada consulta da los nombres de sus
  /// columnas (mes, año y año anterior).
  /// </summary>
  public class TmspGraficaConsMeses
  {
    private readonly string FColumnaMes;
    private readonly string FColumnaActual;
    private readonly string FColumnaAnterior;

    protected TmspGraficaConsMeses(string AColumnaMes, string AColumnaActual, string AColumnaAnterior)
    {
      FColumnaMes = AColumnaMes;
      FColumnaActual = AColumnaActual;
      FColumnaAnterior = AColumnaAnterior;
    }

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
        string lEtiqueta = lMes[FColumnaMes].ToString().Substring(0, 3);
        lActual.Points.AddXY(lEtiqueta, lMes[FColumnaActual]);
        if (lAnioAnterior != 0)
          lAnterior.Points.AddXY(lEtiqueta, lMes[FColumnaAnterior]);
      }
    }
  }

  /// <summary>Gráfica de "Ventas del año".</summary>
  public class TmspGraficaConsVentasAnio : TmspGraficaConsMeses
  {
    public TmspGraficaConsVentasAnio() : base("NOMBRE", "VENTA_CANTIDAD_ACTUAL", "VENTA_CANTIDAD_ANTERIOR") { }
  }

  /// <summary>Gráfica de "Compras del año".</summary>
  public class TmspGraficaConsComprasAnio : TmspGraficaConsMeses
  {
    public TmspGraficaConsComprasAnio() : base("NOMBRE", "COMPRA_CANTIDAD_ACTUAL", "COMPRA_CANTIDAD_ANTERIOR") { }
  }

  /// <summary>Gráfica de "Inventario en el año".</summary>
  public class TmspGraficaConsInvValorAnio : TmspGraficaConsMeses
  {
    public TmspGraficaConsInvValorAnio() : base("MES", "VALOR_ACTUAL", "VALOR_ANTERIOR") { }
  }
}
