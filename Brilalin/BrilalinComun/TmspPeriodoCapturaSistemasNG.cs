using System;
using System.Globalization;

namespace BrilalinComun
{
  /// <summary>Sistemas que tienen un período de captura.</summary>
  public enum TmspSistemasMspNG
  {
    mspCuentasPorPagar
  }

  /// <summary>
  /// Período en que un sistema admite documentos, de las preferencias de la empresa
  /// (\PreferenciasEmpresa\PeriodoCaptura\&lt;sistema&gt;, FECHA_INICIAL y FECHA_FINAL como yyyyMMdd).
  /// Sin preferencia guardada no hay límite.
  /// </summary>
  public class TmspPeriodoCapturaSistemasNG
  {
    private readonly TmspSesionBD FSesionBD;

    public TmspPeriodoCapturaSistemasNG(string ASesion)
    {
      FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion(ASesion);
    }

    public DateTime FechaInicial { get; private set; }

    public DateTime FechaFinal { get; private set; }

    public void ObtenerDatos(TmspSistemasMspNG ASistema)
    {
      FechaInicial = LeerFecha(ASistema, "FECHA_INICIAL", new DateTime(1900, 1, 1));
      FechaFinal = LeerFecha(ASistema, "FECHA_FINAL", new DateTime(9999, 12, 31));
    }

    private DateTime LeerFecha(TmspSistemasMspNG ASistema, string ANombre, DateTime AValorInicial)
    {
      var lOpcion = new TmspOpcion(@"\PreferenciasEmpresa\PeriodoCaptura\" + ASistema, ANombre);
      new TmspPersistorOpcion(FSesionBD).Recuperar(lOpcion);
      return string.IsNullOrEmpty(lOpcion.ValorString) ? AValorInicial : DateTime.ParseExact(lOpcion.ValorString, "yyyyMMdd", CultureInfo.InvariantCulture);
    }
  }
}
