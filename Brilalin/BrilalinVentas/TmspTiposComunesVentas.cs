using BrilalinComun;

namespace BrilalinVentas
{
  /// <summary>
  /// Tipos comunes de las consultas de ventas.
  /// </summary>
  public class TmspTiposComunesVentas
  {
    /// <summary>
    /// Alcance de una consulta de ventas: todas las ventas, las de un cliente o las de un
    /// artículo. Cada alcance se escribe de varias formas en el código; las demás son alias.
    /// </summary>
    public enum TmspTipoConsultaVentas
    {
      tcvVendieronoCompraron = 0,
      tpTodosClientes = tcvVendieronoCompraron,
      tcTodos = tcvVendieronoCompraron,
      tpTodos = tcvVendieronoCompraron,
      tcvPorCliente = 1,
      tpCliente = tcvPorCliente,
      tcCliente = tcvPorCliente,
      tpClientes = tcvPorCliente,
      tcvPorArticulo = 2,
      tpArticulo = tcvPorArticulo,
      tcArticulo = tcvPorArticulo,
      tpArticulos = tcvPorArticulo
    }

    /// <summary>Lo que suman las consultas: el importe en moneda de la empresa o las unidades.</summary>
    public enum TmspTipoDatosConsulta
    {
      tdcImporte,
      tdcUnidades
    }
  }

  /// <summary>
  /// Consulta de ventas que puede limitarse a un cliente o a un artículo.
  /// </summary>
  public interface ImspConsultaVentasArtCli : ImspConsulta
  {
    TmspTiposComunesVentas.TmspTipoConsultaVentas TipoConsulta { get; set; }
    int ClienteId { get; set; }
    int ArticuloId { get; set; }
    TmspTiposComunesVentas.TmspTipoDatosConsulta TipoDatosConsulta { get; set; }
  }
}
