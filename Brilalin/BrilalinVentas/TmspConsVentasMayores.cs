using System;
using System.Data;
using System.Xml.Serialization;
using BrilalinComun;

namespace BrilalinVentas
{
  /// <summary>
  /// Los elementos (artículos, clientes, vendedores, ...) que más vendieron en un período, hasta
  /// NumMaximoElementos, con su parte del total.
  /// </summary>
  [Serializable]
  public class TmspConsVentasMayores : ImspConsultaVentasArtCli
  {
    /// <summary>Período; todos salvo pcOtro terminan el día de hoy del servidor.</summary>
    public enum TmspPeriodoConsulta
    {
      pcDia,
      pcSemana,
      pcMes,
      pcAño,
      pcOtro
    }

    public enum TmspDesgloseConsulta
    {
      dcArticulo,
      dcLineaArticulos,
      dcGrupoLineas,
      dcAlmacen,
      dcCliente,
      dcTipoClientes,
      dcZonaClientes,
      dcVendedor
    }

    public enum TmspTipoVenta
    {
      tvCantidad
    }

    public Guid Id { get; set; }
    public string NombreConsultaFavorita { get; set; }

    /// <summary>Fechas del período; las calcula ObtenerDatos salvo en pcOtro. DateTime.MinValue: nunca consultada.</summary>
    public DateTime FechaInicial { get; set; }
    public DateTime FechaFinal { get; set; }
    public TmspPeriodoConsulta TipoFiltroPeriodo { get; set; }

    public TmspDesgloseConsulta TipoDesglose { get; set; }
    public TmspTipoVenta TipoVenta { get; set; }
    public int NumMaximoElementos { get; set; }

    public TmspTiposComunesVentas.TmspTipoConsultaVentas TipoConsulta { get; set; }
    public int ClienteId { get; set; }
    public int ArticuloId { get; set; }
    public TmspTiposComunesVentas.TmspTipoDatosConsulta TipoDatosConsulta { get; set; }

    /// <summary>Un renglón: CANTIDAD_TOTAL (todos los elementos), CANTIDAD_N_ELEMENTOS (los mostrados) y PERC (su parte del total).</summary>
    [XmlIgnore]
    public DataTable TblTotales { get; set; }

    /// <summary>Los elementos mostrados, de mayor a menor: NOMBRE, VENTA_CANTIDAD y PERC (parte del total).</summary>
    [XmlIgnore]
    public DataTable TblDesglose { get; set; }

    public TmspConsVentasMayores()
    {
      NombreConsultaFavorita = string.Empty;
      NumMaximoElementos = 10;
      // Una consulta nueva se desglosa por almacén, que la forma ofrece en los tres alcances.
      TipoDesglose = TmspDesgloseConsulta.dcAlmacen;
    }
  }
}
