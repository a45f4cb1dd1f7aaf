using System.Configuration;

namespace BrilalinConsultas
{
  /// <summary>
  /// Tiempo máximo, en segundos, que se espera a un programa que genera un reporte: la llave
  /// "TimeoutReportes" de la configuración, o 60.
  /// </summary>
  public sealed class TmspSngltnTimeoutReportes
  {
    private static readonly TmspSngltnTimeoutReportes FInstancia = new TmspSngltnTimeoutReportes();

    private TmspSngltnTimeoutReportes()
    {
      int lSegundos;
      Timeout = int.TryParse(ConfigurationManager.AppSettings["TimeoutReportes"], out lSegundos) ? lSegundos : 60;
    }

    public static TmspSngltnTimeoutReportes Instance
    {
      get { return FInstancia; }
    }

    public int Timeout { get; private set; }
  }
}
