using System;
using System.Data;
using System.Xml.Serialization;
using BrilalinComun;

namespace DorreRel
{
  /// <summary>
  /// Tipos comunes de las consultas de inventarios. Cada valor tiene un solo significado; los
  /// nombres que los distintos archivos usan para el mismo significado son alias del mismo valor.
  /// </summary>
  public class TmspTiposComunesInventarios
  {
    /// <summary>Alcance de la consulta: todo el inventario o el de un artículo (ArticuloId).</summary>
    public enum TmspTipoConsultaInventarios
    {
      cistTodos = 0,
      tpTotalInventario = cistTodos,
      tiArticulos = cistTodos,
      cistArticulo = 1,
      tpArticulo = cistArticulo,
      tiGlobal = cistArticulo
    }

    /// <summary>Lo que se suma: el valor del inventario o sus unidades.</summary>
    public enum TmspTipoDatosConsulta
    {
      tdValor,
      tdUnidades
    }

    /// <summary>Ventas de un artículo que se suman; sólo hay un tipo: todas (facturas menos devoluciones).</summary>
    public enum TmspTipoVenta
    {
      Facturas
    }

    /// <summary>Compras de un artículo que se suman; sólo hay un tipo: todas.</summary>
    public enum TmspTipoCompra
    {
      Compra
    }

    /// <summary>Método de valuación del inventario, en el orden de TmspConsInvValor.TmspValuacionConsulta.</summary>
    public enum TmspTipoValuacion
    {
      PEPS,
      CostoProm,
      UEPS,
      UltCosto
    }

    /// <summary>El método de costeo de la empresa (el último costo si no tiene uno).</summary>
    public static TmspTipoValuacion ValuacionDeLaEmpresa()
    {
      TmspBoPreferenciasEmpresaInventarios lPreferencias = new TmspBoPreferenciasEmpresaInventarios();
      lPreferencias.Recuperar(false);
      switch (lPreferencias.MetodoCosteo)
      {
        case "C":
          return TmspTipoValuacion.CostoProm;
        case "P":
          return TmspTipoValuacion.PEPS;
        case "U":
          return TmspTipoValuacion.UEPS;
        default:
          return TmspTipoValuacion.UltCosto;
      }
    }
  }

  /// <summary>
  /// Consulta de inventarios que puede limitarse a un artículo y dar valor o unidades.
  /// </summary>
  public interface ImspConsultaInvArt : ImspConsulta
  {
    TmspTiposComunesInventarios.TmspTipoConsultaInventarios TipoConsulta { get; set; }
    int ArticuloId { get; set; }
    TmspTiposComunesInventarios.TmspTipoDatosConsulta TipoDatosConsulta { get; set; }
  }

  /// <summary>
  /// "Inventario actual": el inventario a la fecha final, valuado con TipoValuacion, en total y
  /// desglosado (si DesglosarResultados) por línea, grupo de líneas o almacén. Los resultados:
  /// TblTotales (VALOR_TOTAL_INVENTARIO) y TblDesglose (DETALLE_NOMBRE, VALOR_TOTAL).
  /// </summary>
  [Serializable]
  public class TmspConsInvValor : ImspConsultaInvArt
  {
    public enum TmspDesgloseConsulta
    {
      dcLinea,
      dcGpoLineas,
      dcAlmacen
    }

    public enum TmspValuacionConsulta
    {
      vcPEPS,
      vcPromedio,
      vcUEPS,
      vcUltimoCosto
    }

    /// <summary>Una consulta nueva se valúa con el método de costeo de la empresa.</summary>
    public TmspConsInvValor()
    {
      TipoValuacion = (TmspValuacionConsulta)TmspTiposComunesInventarios.ValuacionDeLaEmpresa();
    }

    public Guid Id { get; set; }
    public string NombreConsultaFavorita { get; set; }
    public DateTime FechaFinal { get; set; }
    public TmspDesgloseConsulta TipoDesglose { get; set; }
    public bool DesglosarResultados { get; set; }
    public TmspValuacionConsulta TipoValuacion { get; set; }
    public TmspTiposComunesInventarios.TmspTipoConsultaInventarios TipoConsulta { get; set; }
    public int ArticuloId { get; set; }
    public TmspTiposComunesInventarios.TmspTipoDatosConsulta TipoDatosConsulta { get; set; }

    [XmlIgnore]
    public DataTable TblTotales { get; set; }

    [XmlIgnore]
    public DataTable TblDesglose { get; set; }
  }

  /// <summary>
  /// "Inventario en el año": el inventario al cierre de cada mes del año (y del anterior, si se
  /// compara), valuado con TipoValuacion, de todo el inventario o filtrado por TipoFiltro e
  /// IdFiltro. La consulta deja en FechaFinalPeriodoActual el fin del período analizado: hoy en
  /// el año en curso, el 31 de diciembre en uno pasado.
  /// </summary>
  [Serializable]
  public class TmspConsInvValorAnio : ImspConsultaInvArt
  {
    /// <summary>
    /// Filtro: fltGrupo los artículos de una línea (el grupo de artículos que la línea forma),
    /// fltLinea los de las líneas de un grupo, fltAlmacen las existencias de un almacén.
    /// </summary>
    public enum TmspFiltroConsulta
    {
      fltGrupo,
      fltLinea,
      fltAlmacen
    }

    public enum TmspValuacionConsulta
    {
      valPEPS,
      valCostoPromedio,
      valUEPS,
      valUltimoCosto
    }

    /// <summary>Una consulta nueva se valúa con el método de costeo de la empresa.</summary>
    public TmspConsInvValorAnio()
    {
      TipoValuacion = (TmspValuacionConsulta)TmspTiposComunesInventarios.ValuacionDeLaEmpresa();
    }

    public Guid Id { get; set; }
    public string NombreConsultaFavorita { get; set; }
    public int Anio { get; set; }
    public bool CompararAnioAnterior { get; set; }
    public bool FiltrarConsulta { get; set; }
    public TmspFiltroConsulta TipoFiltro { get; set; }
    public int IdFiltro { get; set; }
    public string NombreFiltro { get; set; }
    public TmspValuacionConsulta TipoValuacion { get; set; }
    public TmspTiposComunesInventarios.TmspTipoConsultaInventarios TipoConsulta { get; set; }
    public int ArticuloId { get; set; }
    public TmspTiposComunesInventarios.TmspTipoDatosConsulta TipoDatosConsulta { get; set; }

    /// <summary>Fin del período analizado, que fija la consulta al ejecutarse.</summary>
    [XmlIgnore]
    public DateTime FechaFinalPeriodoActual { get; internal set; }

    public DateTime FechaFinal
    {
      get { return FechaFinalPeriodoActual; }
    }

    [XmlIgnore]
    public DataTable TblTotales { get; set; }

    [XmlIgnore]
    public DataTable TblDesglose { get; set; }
  }
}
