using System;
using BrilalinComun;
using DorreRel;

namespace BrilalinVentas
{
  /// <summary>
  /// Ventas a un cliente entre dos fechas (del primer día del año a hoy si no se dan), en moneda
  /// de la empresa, como las cuentan las consultas de ventas (VENTAS_DET).
  /// </summary>
  public class TmspClienteVentas
  {
    public TmspClienteVentas()
    {
      FechaInicial = TmspPeriodoDeFechas.GetFechaInicialAnio();
      FechaFinal = TmspPeriodoDeFechas.GetFechaDiaActual();
    }

    public int ClienteId { get; set; }
    public DateTime FechaInicial { get; set; }
    public DateTime FechaFinal { get; set; }
    public decimal ImporteVentas { get; set; }
  }

  /// <summary>Lee el importe de las ventas a un cliente.</summary>
  public class TmspPersClienteVentas : TmspPersistor
  {
    private readonly TmspClienteVentas FVentas;

    public TmspPersClienteVentas(TmspClienteVentas AVentas)
    {
      FVentas = AVentas;
      FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
    }

    public override void Recuperar()
    {
      FVentas.ImporteVentas = SumarVentas(FSesionBD, "CLIENTE_ID", FVentas.ClienteId, FVentas.FechaInicial, FVentas.FechaFinal);
    }

    /// <summary>El importe de las ventas (VENTAS_DET) entre dos fechas cuya columna AColumna es AId.</summary>
    internal static decimal SumarVentas(TmspSesionBD ASesionBD, string AColumna, int AId, DateTime AFechaInicial, DateTime AFechaFinal)
    {
      ASesionBD.SetQuery("SELECT COALESCE(SUM(IMPORTE), 0) FROM VENTAS_DET WHERE " + AColumna + " = @ID AND FECHA BETWEEN @FECHA_INI AND @FECHA_FIN");
      ASesionBD.SetQueryParamAsId("ID", AId);
      ASesionBD.SetQueryParam("FECHA_INI", AFechaInicial.Date);
      ASesionBD.SetQueryParam("FECHA_FIN", AFechaFinal.Date);
      return Convert.ToDecimal(ASesionBD.EjecutarQueryEscalar());
    }
  }

  /// <summary>
  /// Ventas de un artículo entre dos fechas, en moneda de la empresa, como las cuentan las
  /// consultas de ventas (VENTAS_DET).
  /// </summary>
  public class TmspArticuloVentas
  {
    public TmspArticuloVentas(int AArticuloId)
    {
      ArticuloId = AArticuloId;
    }

    public int ArticuloId { get; set; }
    public DateTime FechaInicial { get; set; }
    public DateTime FechaFinal { get; set; }
    public TmspTiposComunesInventarios.TmspTipoVenta TipoVenta { get; set; }
    public decimal ImporteVentas { get; set; }
  }

  /// <summary>Lee el importe de las ventas de un artículo.</summary>
  public class TmspPersArticuloVentas : TmspPersistor
  {
    private readonly TmspArticuloVentas FVentas;

    public TmspPersArticuloVentas(TmspArticuloVentas AVentas)
    {
      FVentas = AVentas;
      FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
    }

    public override void Recuperar()
    {
      FVentas.ImporteVentas = TmspPersClienteVentas.SumarVentas(FSesionBD, "ARTICULO_ID", FVentas.ArticuloId, FVentas.FechaInicial, FVentas.FechaFinal);
    }
  }
}
