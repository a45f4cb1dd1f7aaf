using System;
using BrilalinComun;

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
      FSesionBD.SetQuery("SELECT COALESCE(SUM(IMPORTE), 0) FROM VENTAS_DET WHERE CLIENTE_ID = @CLIENTE_ID AND FECHA BETWEEN @FECHA_INI AND @FECHA_FIN");
      FSesionBD.SetQueryParamAsId("CLIENTE_ID", FVentas.ClienteId);
      FSesionBD.SetQueryParam("FECHA_INI", FVentas.FechaInicial.Date);
      FSesionBD.SetQueryParam("FECHA_FIN", FVentas.FechaFinal.Date);
      FVentas.ImporteVentas = Convert.ToDecimal(FSesionBD.EjecutarQueryEscalar());
    }
  }
}
