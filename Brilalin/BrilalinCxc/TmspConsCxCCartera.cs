using System;
using System.Data;
using System.Xml.Serialization;
using BrilalinComun;

namespace BrilalinCxc
{
  /// <summary>
  /// Parámetros y resultados del análisis de cartera de clientes: saldo, vencido y por vencer en
  /// tres periodos, de los clientes de una moneda, opcionalmente de una zona o de un tipo de cliente.
  /// </summary>
  [Serializable]
  public class TmspConsCxCCartera : ImspConsulta
  {
    /// <summary>Por qué catálogo se filtran los clientes.</summary>
    public enum TmspFiltroConsulta
    {
      tipoDeClientes,
      zonaDeClientes
    }

    public TmspConsCxCCartera()
    {
      DiasPeriodoPorVencer = 30;
      DiasPeriodoVencido = 30;
      NombreConsultaFavorita = string.Empty;
      NombreFiltro = string.Empty;
    }

    public Guid Id { get; set; }

    /// <summary>Fecha de corte: lo vencido y lo por vencer se miden a esta fecha.</summary>
    public DateTime FechaFinal { get; set; }

    public int DiasPeriodoPorVencer { get; set; }

    public int DiasPeriodoVencido { get; set; }

    public bool FiltrarConsulta { get; set; }

    public TmspFiltroConsulta TipoFiltro { get; set; }

    /// <summary>Id de la zona o del tipo de cliente, según TipoFiltro.</summary>
    public int IdFiltro { get; set; }

    public string NombreFiltro { get; set; }

    public int MonedaId { get; set; }

    public string NombreConsultaFavorita { get; set; }

    /// <summary>Un renglón: SALDO_CXC, SALDO_XACR, SALDO_ANTICIPOS, SALDO_VENCIDO, PERC_SALDO_VENCIDO, SALDO_X_VENCER, PERC_SALDO_POR_VENCER; sin renglones si no hay saldos.</summary>
    [XmlIgnore]
    public DataTable TblTotales { get; set; }

    /// <summary>Un renglón con SALDO_VENCIDO_PER1..3, SALDO_X_VENCER_PER1..3 y sus porcentajes (PERC_...) del saldo.</summary>
    [XmlIgnore]
    public DataTable TblDesglose { get; set; }
  }
}
