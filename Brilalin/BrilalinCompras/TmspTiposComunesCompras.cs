using System;
using System.Data;
using System.Xml.Serialization;
using BrilalinComun;

namespace BrilalinCompras
{
  /// <summary>
  /// Tipos comunes de las consultas de compras.
  /// </summary>
  public class TmspTiposComunesCompras
  {
    /// <summary>
    /// Alcance de una consulta de compras: todas las compras, las de un proveedor o las de un
    /// artículo. Cada alcance tiene varios nombres, según el archivo que lo usa.
    /// </summary>
    public enum TmspTipoConsultaCompras
    {
      tcTodas = 0,
      tcTodos = tcTodas,
      tcpTodos = tcTodas,
      tcArticulos = tcTodas,
      tcProveedor = 1,
      tcpProveedor = tcProveedor,
      tcProveedores = tcProveedor,
      tcArticulo = 2,
      tcpArticulo = tcArticulo
    }

    /// <summary>Qué se suma de las compras: el importe en moneda nacional o las unidades.</summary>
    public enum TmspTipoDatosConsulta
    {
      tdImporte,
      tdUnidades
    }
  }

  /// <summary>
  /// Una consulta de compras con su alcance (todas, las de un proveedor o las de un artículo) y lo
  /// que suma (importe o unidades).
  /// </summary>
  public interface ImspConsultaComprasArtProv : ImspConsulta
  {
    TmspTiposComunesCompras.TmspTipoConsultaCompras TipoConsulta { get; set; }
    int ProveedorId { get; set; }
    int ArticuloId { get; set; }
    TmspTiposComunesCompras.TmspTipoDatosConsulta TipoDatosConsulta { get; set; }
  }

  /// <summary>
  /// Base de las consultas de compras: lo que comparten sus parámetros (se guardan como XML) y las
  /// tablas de resultados, que no se guardan.
  /// </summary>
  [Serializable]
  public abstract class TmspConsCompras : ImspConsultaComprasArtProv
  {
    /// <summary>Tipo de las compras consultadas; sólo hay uno, todas.</summary>
    public enum TmspTipoCompra
    {
      tcTodas
    }

    private TmspTiposComunesCompras.TmspTipoDatosConsulta FTipoDatosConsulta;

    public Guid Id { get; set; }

    public string NombreConsultaFavorita { get; set; } = string.Empty;

    public TmspTipoCompra TipoCompra { get; set; }

    public TmspTiposComunesCompras.TmspTipoConsultaCompras TipoConsulta { get; set; }

    public int ProveedorId { get; set; }

    public int ArticuloId { get; set; }

    /// <summary>
    /// Las unidades sólo se suman en las compras de un artículo (las de artículos distintos no se
    /// suman entre sí); cualquier otra consulta da el importe.
    /// </summary>
    public TmspTiposComunesCompras.TmspTipoDatosConsulta TipoDatosConsulta
    {
      get
      {
        return TipoConsulta == TmspTiposComunesCompras.TmspTipoConsultaCompras.tcArticulo
          ? FTipoDatosConsulta : TmspTiposComunesCompras.TmspTipoDatosConsulta.tdImporte;
      }
      set { FTipoDatosConsulta = value; }
    }

    /// <summary>Totales (un renglón); sin renglones cuando no hay compras que mostrar.</summary>
    [XmlIgnore]
    public DataTable TblTotales { get; set; }

    /// <summary>Desglose de los totales; una tabla (quizá vacía) después de cada ejecución.</summary>
    [XmlIgnore]
    public DataTable TblDesglose { get; set; }
  }
}
