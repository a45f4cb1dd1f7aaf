using System;
using System.Data;
using System.Xml.Serialization;
using BrilalinComun;

namespace BrilalinBancos
{
  /// <summary>
  /// Consulta de la posición bancaria: saldos de las cuentas bancarias de una moneda a una fecha,
  /// opcionalmente sólo las de un banco o de un tipo de cuenta.
  /// </summary>
  [Serializable]
  public class TmspConsBancosPosicion : ImspConsulta
  {
    /// <summary>Por qué catálogo se filtran las cuentas.</summary>
    public enum TmspFiltroConsulta
    {
      Banco,
      TiposCuenta
    }

    public Guid Id { get; set; }

    /// <summary>Fecha de corte: cuentan los movimientos con fecha hasta ella.</summary>
    public DateTime FechaFinal { get; set; }

    /// <summary>Indica si se filtran las cuentas por TipoFiltro e IdFiltro.</summary>
    public bool FiltrarConsulta { get; set; }

    public TmspFiltroConsulta TipoFiltro { get; set; }

    /// <summary>Id del banco o del tipo de cuenta del filtro.</summary>
    public int IdFiltro { get; set; }

    public string NombreFiltro { get; set; }

    /// <summary>Moneda de las cuentas consultadas.</summary>
    public int MonedaId { get; set; }

    public string NombreConsultaFavorita { get; set; }

    /// <summary>
    /// Un renglón con NUMERO_CUENTAS, SALDO_TOTAL, SALDO_DISP, TOTAL_DEPOSITOS_TRAN y
    /// TOTAL_RETIROS_TRAN; sin renglones si ninguna cuenta cumple los parámetros.
    /// </summary>
    [XmlIgnore]
    public DataTable TblTotales { get; set; }

    /// <summary>
    /// Un renglón por cuenta con CUENTA_BAN_NOMBRE, SALDO_TOTAL, SALDO_DISP, DEPOSITOS_TRAN y
    /// RETIROS_TRAN.
    /// </summary>
    [XmlIgnore]
    public DataTable TblDesglose { get; set; }

    public TmspConsBancosPosicion()
    {
      FiltrarConsulta = false;
      TipoFiltro = TmspFiltroConsulta.Banco;
      IdFiltro = 0;
      NombreFiltro = string.Empty;
      MonedaId = 0;
      NombreConsultaFavorita = string.Empty;
      Id = Guid.Empty;
    }
  }
}
