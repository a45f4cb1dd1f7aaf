using System;

namespace BrilalinCompras
{
  // Los enumerados de desglose y de filtro siguen el orden de las dimensiones de
  // TmspStrtgyConsCompras: línea, grupo de líneas, tipo de proveedor, almacén, artículo, proveedor.

  /// <summary>
  /// "Compras de un período": lo comprado en el período y, si se pide, en el mismo período del año
  /// anterior; en total y, si se pide, desglosado.
  /// </summary>
  [Serializable]
  public class TmspConsComprasPeriodo : TmspConsCompras
  {
    /// <summary>Del día, de la semana (desde el lunes), del mes, del año (hasta hoy) u otro (sus fechas).</summary>
    public enum TmspPeriodoReporte
    {
      prDiario,
      prSemanal,
      prMensual,
      prAnual,
      prOtroPeriodo
    }

    public enum TmspDesgloseReporte
    {
      drLinea,
      drGrupoLineas,
      drTipoProveedores,
      drAlmacen
    }

    /// <summary>Inicio del período; DateTime.MinValue mientras la consulta no se ha ejecutado.</summary>
    public DateTime FechaInicial { get; set; }

    public DateTime FechaFinal { get; set; }

    public TmspPeriodoReporte TipoFiltroPeriodo { get; set; }

    public TmspDesgloseReporte TipoDesglose { get; set; }

    public bool DesglosarResultados { get; set; }

    public bool CompararAnioAnterior { get; set; }
  }

  /// <summary>
  /// "Compras del año": lo comprado en cada mes del año (hasta el mes actual si es el año en curso)
  /// y, si se pide, en los mismos meses del año anterior; opcionalmente sólo de una línea, un grupo
  /// de líneas, un tipo de proveedor o un almacén.
  /// </summary>
  [Serializable]
  public class TmspConsComprasAnio : TmspConsCompras
  {
    public enum TmspFiltroConsulta
    {
      ftPorApLinea,
      ftPorApGL,
      ftPorTipoProv,
      ftPorAlmacen
    }

    /// <summary>Año consultado; 0 mientras no se ha elegido.</summary>
    public int Anio { get; set; }

    public bool CompararAnioAnterior { get; set; }

    public bool FiltrarConsulta { get; set; }

    public TmspFiltroConsulta TipoFiltro { get; set; }

    public int IdFiltro { get; set; }

    /// <summary>Título del filtro ("Línea de artículos", ...).</summary>
    public string NombreFiltro { get; set; } = string.Empty;
  }

  /// <summary>
  /// "Mayores compras": los elementos (artículos, líneas, proveedores, ...) a los que más se compró
  /// en el período, de mayor a menor, hasta NumMaximoElementos.
  /// </summary>
  [Serializable]
  public class TmspConsComprasMayores : TmspConsCompras
  {
    /// <summary>Del día, de la semana (desde el lunes), del mes, del año (hasta hoy) u otro (sus fechas).</summary>
    public enum TmspPeriodoConsulta
    {
      tpDia,
      tpSemana,
      tpMes,
      tpAnio,
      tpOtro
    }

    public enum TmspDesgloseConsulta
    {
      tdLinea,
      tdGrupoLineas,
      tdTipoProveedor,
      tdAlmacen,
      tdArticulo,
      tdProveedor
    }

    /// <summary>Inicio del período; DateTime.MinValue mientras la consulta no se ha ejecutado.</summary>
    public DateTime FechaInicial { get; set; }

    public DateTime FechaFinal { get; set; }

    public TmspPeriodoConsulta TipoFiltroPeriodo { get; set; }

    /// <summary>Por almacén en una consulta nueva: la forma lo ofrece en los tres alcances.</summary>
    public TmspDesgloseConsulta TipoDesglose { get; set; } = TmspDesgloseConsulta.tdAlmacen;

    public int NumMaximoElementos { get; set; } = 10;
  }
}
