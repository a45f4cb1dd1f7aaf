using System;
using System.Data;
using System.Xml.Serialization;
using BrilalinComun;

namespace BrilalinVentas
{
  /// <summary>
  /// Ventas de un período (el día, la semana, el mes o el año hasta hoy, u otro), comparadas si
  /// se pide con las del mismo período del año anterior y desglosadas si se pide por un elemento.
  /// </summary>
  [Serializable]
  public class TmspConsVentasPorPeriodo : ImspConsultaVentasArtCli
  {
    /// <summary>Período; todos salvo tpOtro terminan el día de hoy del servidor.</summary>
    public enum TmspPeriodoReporte
    {
      tpDia,
      tpSemana,
      tpMes,
      tpAnio,
      tpOtro
    }

    public enum TmspDesgloseReporte
    {
      tpLinea,
      tpGrupoLineas,
      tpZonaClientes,
      tpTipoClientes,
      tpAlmacen
    }

    public enum TmspTipoVenta
    {
      tpTodas
    }

    public Guid Id { get; set; }
    public string NombreConsultaFavorita { get; set; }

    /// <summary>Fechas del período; las calcula ObtenerDatos salvo en tpOtro. DateTime.MinValue: nunca consultada.</summary>
    public DateTime FechaInicial { get; set; }
    public DateTime FechaFinal { get; set; }
    public TmspPeriodoReporte TipoFiltroPeriodo { get; set; }

    public TmspDesgloseReporte TipoDesglose { get; set; }
    public bool DesglosarResultados { get; set; }
    public bool CompararAnioAnterior { get; set; }
    public TmspTipoVenta TipoVenta { get; set; }

    public TmspTiposComunesVentas.TmspTipoConsultaVentas TipoConsulta { get; set; }
    public int ClienteId { get; set; }
    public int ArticuloId { get; set; }
    public TmspTiposComunesVentas.TmspTipoDatosConsulta TipoDatosConsulta { get; set; }

    /// <summary>Un renglón: VENTA_CANTIDAD_ACTUAL, VENTA_CANTIDAD_ANTERIOR y PERC (variación).</summary>
    [XmlIgnore]
    public DataTable TblTotales { get; set; }

    /// <summary>Un renglón por elemento del desglose (ninguno sin desglose): NOMBRE, VENTA_CANTIDAD_ACTUAL, VENTA_CANTIDAD_ANTERIOR y PERC.</summary>
    [XmlIgnore]
    public DataTable TblDesglose { get; set; }

    public TmspConsVentasPorPeriodo()
    {
      NombreConsultaFavorita = string.Empty;
    }
  }
}
