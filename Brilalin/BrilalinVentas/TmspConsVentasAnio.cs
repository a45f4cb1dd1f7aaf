using System;
using System.Data;
using System.Xml.Serialization;
using BrilalinComun;

namespace BrilalinVentas
{
  /// <summary>
  /// Ventas de un año mes por mes, comparadas si se pide con las del año anterior. Sus parámetros
  /// se guardan como XML (la última consulta usada o una favorita).
  /// </summary>
  [Serializable]
  public class TmspConsVentasAnio : ImspConsultaVentasArtCli
  {
    /// <summary>Elemento por el que se filtran las ventas (el texto es el de la lista de selección).</summary>
    public enum TmspFiltroConsulta
    {
      tpLinea,
      tpGrupoLineas,
      tpZona,
      tpTipo,
      tpAlmacen
    }

    public enum TmspTipoVenta
    {
      tpGeneral
    }

    public Guid Id { get; set; }
    public string NombreConsultaFavorita { get; set; }

    /// <summary>Año consultado; 0 mientras no se indica.</summary>
    public int Anio { get; set; }
    public bool CompararAnioAnterior { get; set; }

    /// <summary>Si se toman sólo las ventas del elemento IdFiltro de TipoFiltro.</summary>
    public bool FiltrarConsulta { get; set; }
    public TmspFiltroConsulta TipoFiltro { get; set; }
    public int IdFiltro { get; set; }
    public string NombreFiltro { get; set; }

    /// <summary>Si se incluyen las ventas del punto de venta.</summary>
    public bool IncluirDatosPdV { get; set; }
    public TmspTipoVenta TipoVenta { get; set; }

    public TmspTiposComunesVentas.TmspTipoConsultaVentas TipoConsulta { get; set; }
    public int ClienteId { get; set; }
    public int ArticuloId { get; set; }
    public TmspTiposComunesVentas.TmspTipoDatosConsulta TipoDatosConsulta { get; set; }

    /// <summary>Un renglón: VENTA_CANTIDAD_ACTUAL, VENTA_CANTIDAD_ANTERIOR y PERC (variación).</summary>
    [XmlIgnore]
    public DataTable TblTotales { get; set; }

    /// <summary>Un renglón por mes: NOMBRE, VENTA_CANTIDAD_ACTUAL, VENTA_CANTIDAD_ANTERIOR y PERC.</summary>
    [XmlIgnore]
    public DataTable TblDesglose { get; set; }

    public TmspConsVentasAnio()
    {
      NombreConsultaFavorita = string.Empty;
      NombreFiltro = string.Empty;
      IncluirDatosPdV = true;
    }
  }
}
