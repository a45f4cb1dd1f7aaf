using System.Collections.Generic;

namespace BrilalinComunMVC
{
  /// <summary>
  /// Lee las bases de datos de empresas que se ofrecen al entrar. Al conectarse con el usuario y la
  /// contraseña dados, el servidor los valida.
  /// </summary>
  public interface ImspLectorBasesDatos
  {
    List<TmspBaseDatosEmpresa> LeerBasesDatos(TmspConexionBD AConexion, string AUsuario, string APassword);
  }
}
