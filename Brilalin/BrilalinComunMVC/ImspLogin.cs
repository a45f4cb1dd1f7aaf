using BrilalinComun;

namespace BrilalinComunMVC
{
  /// <summary>
  /// Validaciones propias del módulo al entrar a una empresa; regresa el usuario del sistema.
  /// </summary>
  public interface ImspLogin
  {
    TmspBoUsuario ValidarLogin(TmspSesionBD ASesionEmpresa, string AUsuario);
  }
}
