using System.Web;
using BrilalinComun;

namespace BrilalinComunMVC
{
  /// <summary>
  /// Validaciones de la aplicación al terminar de entrar; dejan en la sesión web lo que la aplicación
  /// necesita.
  /// </summary>
  public interface ImspValidacionesLoginApp
  {
    void ValidarLogin(TmspBoUsuario AUsuario, HttpSessionStateBase ASesionWeb);
  }

  /// <summary>
  /// Último paso de la entrada: deja el usuario y sus sesiones de base de datos en la sesión web.
  /// </summary>
  public interface ImspTerminarLogin
  {
    void TerminarLogin(TmspBoUsuario AUsuario, TmspSesionBD ASesionEmpresa, TmspBaseDatosEmpresa AEmpresa, HttpSessionStateBase ASesionWeb);
  }
}
