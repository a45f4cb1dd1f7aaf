using System;
using System.Data;
using BrilalinComun;
using static BrilalinCompras.TmspTiposComunesCompras;

namespace BrilalinCompras
{
  public interface ImspStrtgyConsComprasPeriodo : ImspStrtgyConsCompras<TmspConsComprasPeriodo>
  {
  }

  /// <summary>
  /// "Compras de un período". TblDesglose: NOMBRE (elemento del desglose), COMPRA_CANTIDAD_ACTUAL,
  /// COMPRA_CANTIDAD_ANTERIOR (mismo período del año anterior) y PERC (variación), por nombre;
  /// vacía si no se desglosa. TblTotales: las sumas y su variación; sin renglones si no hubo compras.
  /// </summary>
  public abstract class TmspStrtgyConsComprasPeriodo : TmspStrtgyConsCompras, ImspStrtgyConsComprasPeriodo
  {
    protected TmspStrtgyConsComprasPeriodo(TmspTipoConsultaCompras AAlcance)
      : base(AAlcance, "ComprasPeriodo")
    {
    }

    /// <summary>Fija las fechas de un período fijo (hasta hoy, según el servidor) y ejecuta la consulta.</summary>
    public void EjecutarConsulta(TmspConsComprasPeriodo AConsulta, TmspSesionBD ASesionBD)
    {
      (AConsulta.FechaInicial, AConsulta.FechaFinal) = TmspPeriodoDeFechas.FechasPeriodo((int)AConsulta.TipoFiltroPeriodo, AConsulta.FechaInicial, AConsulta.FechaFinal);
      bool lComparar = AConsulta.CompararAnioAnterior;
      int lDesglose = (int)AConsulta.TipoDesglose;
      string lValor = Valor(AConsulta);
      PrepararConsulta(ASesionBD, AConsulta,
        NombreDimension(lDesglose) + ", SUM(IIF(FECHA BETWEEN @FECHA_INI AND @FECHA_FIN, " + lValor + ", 0)) AS ACTUAL, " +
        "SUM(IIF(FECHA BETWEEN @FECHA_INI_ANT AND @FECHA_FIN_ANT, " + lValor + ", 0)) AS ANTERIOR",
        "(FECHA BETWEEN @FECHA_INI AND @FECHA_FIN" + (lComparar ? " OR FECHA BETWEEN @FECHA_INI_ANT AND @FECHA_FIN_ANT)" : ")"),
        AgruparPor(lDesglose) + " ORDER BY 1");
      ASesionBD.SetQueryParam("FECHA_INI", AConsulta.FechaInicial);
      ASesionBD.SetQueryParam("FECHA_FIN", AConsulta.FechaFinal);
      ASesionBD.SetQueryParam("FECHA_INI_ANT", AConsulta.FechaInicial.AddYears(-1));
      ASesionBD.SetQueryParam("FECHA_FIN_ANT", AConsulta.FechaFinal.AddYears(-1));
      DataTable lCompras = ASesionBD.EjecutarQueryVista();

      TblDesglose = CrearTabla("NOMBRE", "COMPRA_CANTIDAD_ACTUAL", "COMPRA_CANTIDAD_ANTERIOR", "PERC");
      TblTotales = CrearTabla("COMPRA_CANTIDAD_ACTUAL", "COMPRA_CANTIDAD_ANTERIOR", "PERC");
      decimal lActual = 0, lAnterior = 0;
      foreach (DataRow lRenglon in lCompras.Rows)
      {
        decimal lCompraActual = Convert.ToDecimal(lRenglon["ACTUAL"]);
        decimal lCompraAnterior = lComparar ? Convert.ToDecimal(lRenglon["ANTERIOR"]) : 0;
        TblDesglose.Rows.Add(lRenglon["NOMBRE"], lCompraActual, lCompraAnterior, Variacion(lCompraActual, lCompraAnterior, lComparar));
        lActual += lCompraActual;
        lAnterior += lCompraAnterior;
      }
      if (lCompras.Rows.Count > 0)
        TblTotales.Rows.Add(lActual, lAnterior, Variacion(lActual, lAnterior, lComparar));
      if (!AConsulta.DesglosarResultados)
        TblDesglose.Rows.Clear();
    }
  }

  /// <summary>Compras de un período de todos los proveedores y artículos.</summary>
  public class TmspStrtgyConsComprasPeriodoTodas : TmspStrtgyConsComprasPeriodo
  {
    public TmspStrtgyConsComprasPeriodoTodas() : base(TmspTipoConsultaCompras.tcTodas) { }
  }

  /// <summary>Compras de un período al proveedor ProveedorId de la consulta.</summary>
  public class TmspStrtgyConsComprasPeriodoProveedor : TmspStrtgyConsComprasPeriodo
  {
    public TmspStrtgyConsComprasPeriodoProveedor() : base(TmspTipoConsultaCompras.tcProveedor) { }
  }

  /// <summary>Compras de un período del artículo ArticuloId de la consulta.</summary>
  public class TmspStrtgyConsComprasPeriodoArticulo : TmspStrtgyConsComprasPeriodo
  {
    public TmspStrtgyConsComprasPeriodoArticulo() : base(TmspTipoConsultaCompras.tcArticulo) { }
  }

  public class TmspPersConsComprasPeriodo : TmspPersConsCompras<TmspConsComprasPeriodo>
  {
    public TmspPersConsComprasPeriodo(ImspStrtgyConsComprasPeriodo AEstrategia) : base(AEstrategia) { }
  }
}
