using System;
using System.Data;
using BrilalinComun;

namespace BrilalinVentas
{
  /// <summary>
  /// Estrategia de la consulta de ventas de un período: lee las ventas de su alcance.
  /// </summary>
  public interface ImspStrtgyConsVentasPorPeriodo
  {
    string LlaveRegistry { get; }
    void EjecutarConsulta(TmspConsVentasPorPeriodo AConsulta, TmspSesionBD ASesionBD);
    DataTable TblTotales { get; }
    DataTable TblDesglose { get; }
  }

  /// <summary>
  /// Ventas de FechaInicial a FechaFinal y, si se compara, del mismo período un año antes, en
  /// total y, si se desglosa, por elemento (de mayor a menor venta). Sin ventas en ninguno de los
  /// períodos, totales sin renglones.
  /// </summary>
  public abstract class TmspStrtgyConsVentasPorPeriodo : TmspStrtgyConsVentas, ImspStrtgyConsVentasPorPeriodo
  {
    protected TmspStrtgyConsVentasPorPeriodo(TmspTiposComunesVentas.TmspTipoConsultaVentas AAlcance)
      : base("VentasPeriodo", AAlcance)
    {
    }

    public void EjecutarConsulta(TmspConsVentasPorPeriodo AConsulta, TmspSesionBD ASesionBD)
    {
      bool lComparar = AConsulta.CompararAnioAnterior;
      DataRow lSuma = Sumar(ASesionBD, AConsulta, AConsulta.FechaInicial, AConsulta.FechaFinal, lComparar,
        TmspAgrupadorVentas.Ninguno, TmspAgrupadorVentas.Ninguno, 0, true).Rows[0];
      TblTotales = TablaComparativa(false);
      if (Convert.ToInt32(lSuma["RENGLONES"]) > 0)
        AgregarComparativo(TblTotales, lComparar, Convert.ToDecimal(lSuma["VENTA_CANTIDAD_ACTUAL"]), Convert.ToDecimal(lSuma["VENTA_CANTIDAD_ANTERIOR"]));

      TblDesglose = TablaComparativa(true);
      if (!AConsulta.DesglosarResultados)
        return;
      foreach (DataRow lRenglon in Sumar(ASesionBD, AConsulta, AConsulta.FechaInicial, AConsulta.FechaFinal, lComparar,
        Elemento(AConsulta.TipoDesglose), TmspAgrupadorVentas.Ninguno, 0, true).Rows)
        AgregarComparativo(TblDesglose, lComparar, Convert.ToDecimal(lRenglon["VENTA_CANTIDAD_ACTUAL"]),
          Convert.ToDecimal(lRenglon["VENTA_CANTIDAD_ANTERIOR"]), lRenglon["NOMBRE"].ToString());
    }

    private static TmspAgrupadorVentas Elemento(TmspConsVentasPorPeriodo.TmspDesgloseReporte ADesglose)
    {
      switch (ADesglose)
      {
        case TmspConsVentasPorPeriodo.TmspDesgloseReporte.tpLinea: return TmspAgrupadorVentas.Linea;
        case TmspConsVentasPorPeriodo.TmspDesgloseReporte.tpGrupoLineas: return TmspAgrupadorVentas.Grupo;
        case TmspConsVentasPorPeriodo.TmspDesgloseReporte.tpZonaClientes: return TmspAgrupadorVentas.Zona;
        case TmspConsVentasPorPeriodo.TmspDesgloseReporte.tpTipoClientes: return TmspAgrupadorVentas.TipoCliente;
        default: return TmspAgrupadorVentas.Almacen;
      }
    }
  }

  /// <summary>Ventas del período de todos los clientes y artículos.</summary>
  public class TmspStrtgyConsVentasPorPeriodoTodas : TmspStrtgyConsVentasPorPeriodo
  {
    public TmspStrtgyConsVentasPorPeriodoTodas() : base(TmspTiposComunesVentas.TmspTipoConsultaVentas.tcvVendieronoCompraron) { }
  }

  /// <summary>Ventas del período al cliente ClienteId de la consulta.</summary>
  public class TmspStrtgyConsVentasPorPeriodoCliente : TmspStrtgyConsVentasPorPeriodo
  {
    public TmspStrtgyConsVentasPorPeriodoCliente() : base(TmspTiposComunesVentas.TmspTipoConsultaVentas.tcvPorCliente) { }
  }

  /// <summary>Ventas del período del artículo ArticuloId de la consulta.</summary>
  public class TmspStrtgyConsVentasPorPeriodoArticulo : TmspStrtgyConsVentasPorPeriodo
  {
    public TmspStrtgyConsVentasPorPeriodoArticulo() : base(TmspTiposComunesVentas.TmspTipoConsultaVentas.tcvPorArticulo) { }
  }
}
