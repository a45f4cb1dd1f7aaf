using System.Web;
using BrilalinComun;

namespace BrilalinComunMVC
{
  /// <summary>
  /// Deja en la sesión web el usuario (Session["Usuario"]) y la lista de sesiones de base de datos
  /// (Session["ListaBDs"]), con la sesión de la empresa bajo los nombres "Empresa" y
  /// "EmpresaMspRentas"; luego corre las validaciones de la aplicación.
  /// </summary>
  public class TmspTerminarLoginAppBrilalin : ImspTerminarLogin
  {
    private readonly ImspValidacionesLoginApp FValidaciones;

    public TmspTerminarLoginAppBrilalin(ImspValidacionesLoginApp AValidaciones)
    {
      FValidaciones = AValidaciones;
    }

    public void TerminarLogin(TmspBoUsuario AUsuario, TmspSesionBD ASesionEmpresa, TmspBaseDatosEmpresa AEmpresa, HttpSessionStateBase ASesionWeb)
    {
      var lVarGlobales = TmspStrgyVarGlobales.GetInstancia();
      var lSesiones = new TmspListaSesionesBD();
      lSesiones.Agregar("Empresa", ASesionEmpresa);
      lSesiones.Agregar("EmpresaMspRentas", ASesionEmpresa);

      lVarGlobales.ListaSesiones = lSesiones;
      lVarGlobales.Usuario = AUsuario;
      lVarGlobales.EmpresaId = AEmpresa.Id;
      lVarGlobales.NombreEmpresa = AEmpresa.Nombre;
      ASesionWeb["ListaBDs"] = lSesiones;
      ASesionWeb["Usuario"] = AUsuario;

      FValidaciones.ValidarLogin(AUsuario, ASesionWeb);
    }
  }
}
