using System;
using System.Data;
using BrilalinComun;

namespace BrilalinVentas
{
  /// <summary>
  /// Estrategia de la consulta de ventas del año: lee las ventas de su alcance.
  /// </summary>
  public interface ImspStrtgyConsVentasAnio
  {
    string LlaveRegistry { get; }
    void EjecutarConsulta(TmspConsVentasAnio AConsulta, TmspSesionBD ASesionBD);
    DataTable TblTotales { get; }
    DataTable TblDesglose { get; }
  }

  /// <summary>
  /// Ventas del año mes por mes: del 1 de enero al 31 de diciembre, o a hoy (del servidor) en el
  /// año en curso; el año anterior sobre las mismas fechas. Un renglón por mes hasta el último del
  /// período, y sin ventas en ninguno de los dos años, totales sin renglones.
  /// </summary>
  public abstract class TmspStrtgyConsVentasAnio : TmspStrtgyConsVentas, ImspStrtgyConsVentasAnio
  {
    protected TmspStrtgyConsVentasAnio(TmspTiposComunesVentas.TmspTipoConsultaVentas AAlcance)
      : base("VentasAnio", AAlcance)
    {
    }

    public void EjecutarConsulta(TmspConsVentasAnio AConsulta, TmspSesionBD ASesionBD)
    {
      DateTime lHoy = TmspInfoServerBd.GetFechaHoraServer().Date;
      DateTime lFin = AConsulta.Anio == lHoy.Year ? lHoy : new DateTime(AConsulta.Anio, 12, 31);
      TmspAgrupadorVentas lFiltro = AConsulta.FiltrarConsulta ? Elemento(AConsulta.TipoFiltro) : TmspAgrupadorVentas.Ninguno;
      DataTable lVentas = Sumar(ASesionBD, AConsulta, new DateTime(AConsulta.Anio, 1, 1), lFin, AConsulta.CompararAnioAnterior,
        TmspAgrupadorVentas.Mes, lFiltro, AConsulta.IdFiltro, AConsulta.IncluirDatosPdV);

      var lActual = new decimal[12];
      var lAnterior = new decimal[12];
      foreach (DataRow lRenglon in lVentas.Rows)
      {
        int lMes = Convert.ToInt32(lRenglon["NOMBRE"]) - 1;
        lActual[lMes] = Convert.ToDecimal(lRenglon["VENTA_CANTIDAD_ACTUAL"]);
        lAnterior[lMes] = Convert.ToDecimal(lRenglon["VENTA_CANTIDAD_ANTERIOR"]);
      }
      TblDesglose = TablaComparativa(true);
      for (int lMes = 0; lMes < lFin.Month; lMes++)
        AgregarComparativo(TblDesglose, AConsulta.CompararAnioAnterior, lActual[lMes], lAnterior[lMes], TmspPeriodoDeFechas.cMeses[lMes]);
      TblTotales = TablaComparativa(false);
      if (lVentas.Rows.Count > 0)
        AgregarComparativo(TblTotales, AConsulta.CompararAnioAnterior, Total(TblDesglose, "VENTA_CANTIDAD_ACTUAL"),
          Total(TblDesglose, "VENTA_CANTIDAD_ANTERIOR"));
    }

    private static TmspAgrupadorVentas Elemento(TmspConsVentasAnio.TmspFiltroConsulta AFiltro)
    {
      switch (AFiltro)
      {
        case TmspConsVentasAnio.TmspFiltroConsulta.tpLinea: return TmspAgrupadorVentas.Linea;
        case TmspConsVentasAnio.TmspFiltroConsulta.tpGrupoLineas: return TmspAgrupadorVentas.Grupo;
        case TmspConsVentasAnio.TmspFiltroConsulta.tpZona: return TmspAgrupadorVentas.Zona;
        case TmspConsVentasAnio.TmspFiltroConsulta.tpTipo: return TmspAgrupadorVentas.TipoCliente;
        default: return TmspAgrupadorVentas.Almacen;
      }
    }
  }

  /// <summary>Ventas del año de todos los clientes y artículos.</summary>
  public class TmspStrtgyConsVentasAnioTodas : TmspStrtgyConsVentasAnio
  {
    public TmspStrtgyConsVentasAnioTodas() : base(TmspTiposComunesVentas.TmspTipoConsultaVentas.tcvVendieronoCompraron) { }
  }

  /// <summary>Ventas del año al cliente ClienteId de la consulta.</summary>
  public class TmspStrtgyConsVentasAnioCliente : TmspStrtgyConsVentasAnio
  {
    public TmspStrtgyConsVentasAnioCliente() : base(TmspTiposComunesVentas.TmspTipoConsultaVentas.tcvPorCliente) { }
  }

  /// <summary>Ventas del año del artículo ArticuloId de la consulta.</summary>
  public class TmspStrtgyConsVentasAnioArticulo : TmspStrtgyConsVentasAnio
  {
    public TmspStrtgyConsVentasAnioArticulo() : base(TmspTiposComunesVentas.TmspTipoConsultaVentas.tcvPorArticulo) { }
  }
}
