using System.Configuration;
using System.Web;

namespace BrilalinComun
{
  /// <summary>
  /// Variables globales del usuario: una instancia por sesión web (fuera de una petición web, una
  /// sola instancia del proceso). Guarda el usuario, la empresa y las sesiones de base de datos.
  /// </summary>
  public class TmspStrgyVarGlobales
  {
    private const string cLlaveSesionWeb = "TmspStrgyVarGlobales";
    private static TmspStrgyVarGlobales FInstanciaProceso;

    public static TmspStrgyVarGlobales GetInstancia()
    {
      var lContexto = HttpContext.Current;
      if (lContexto == null || lContexto.Session == null)
        return FInstanciaProceso ?? (FInstanciaProceso = new TmspStrgyVarGlobales());

      var lInstancia = lContexto.Session[cLlaveSesionWeb] as TmspStrgyVarGlobales;
      if (lInstancia == null)
      {
        lInstancia = new TmspStrgyVarGlobales();
        lContexto.Session[cLlaveSesionWeb] = lInstancia;
      }
      return lInstancia;
    }

    public TmspStrgyVarGlobales()
    {
      ListaSesiones = new TmspListaSesionesBD();
    }

    /// <summary>Usuario que entró al sistema; null mientras nadie ha entrado.</summary>
    public TmspBoUsuario Usuario { get; set; }

    public TmspListaSesionesBD ListaSesiones { get; set; }

    /// <summary>Id de la empresa elegida al entrar.</summary>
    public int EmpresaId { get; set; }

    public string NombreEmpresa { get; set; }

    /// <summary>Nombre del sistema, usado en las llaves de las preferencias.</summary>
    public string Sistema
    {
      get { return ConfigurationManager.AppSettings["Sistema"] ?? "EvbeRix"; }
    }

    /// <summary>Sesión de la base de datos de la empresa con la que trabajan los documentos de cuentas por pagar.</summary>
    public TmspSesionBD SesionBDTorreniaRentas
    {
      get { return GetSesion("EmpresaMspRentas"); }
    }

    public TmspSesionBD GetSesion(string ANombre)
    {
      return ListaSesiones.GetSesion(ANombre);
    }
  }
}
