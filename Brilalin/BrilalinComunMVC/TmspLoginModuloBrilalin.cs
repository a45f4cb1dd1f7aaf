/*
 * Finds the user in the company's USUARIOS table and returns the id and trimmed name from the
 * first matching row. When no row matches, it throws TmspException code 1, which the login page
 * shows as an error. The reader is closed whether or not a row was found.
 */
using System;
using BrilalinComun;

namespace BrilalinComunMVC
{
  /// <summary>
  /// El usuario entra a la empresa sólo si está registrado en su tabla USUARIOS.
  /// </summary>
  public class TmspLoginModuloBrilalin : ImspLogin
  {
    public TmspBoUsuario ValidarLogin(TmspSesionBD ASesionEmpresa, string AUsuario)
    {
      ASesionEmpresa.SetQuery("SELECT USUARIO_ID, NOMBRE FROM USUARIOS WHERE NOMBRE = @NOMBRE");
      // The name is matched trimmed and upper-cased, so "admin " finds a stored "ADMIN".
      ASesionEmpresa.SetQueryParam("NOMBRE", AUsuario.Trim().ToUpperInvariant());
      var lLector = ASesionEmpresa.EjecutarQuery();
      try
      {
        if (!lLector.Read())
          throw new TmspException("El usuario " + AUsuario + " no tiene acceso a esta empresa.", 1, "TmspLoginModuloBrilalin.ValidarLogin");
        return new TmspBoUsuario { Id = Convert.ToInt32(lLector["USUARIO_ID"]), Nombre = lLector["NOMBRE"].ToString().Trim() };
      }
      finally
      {
        lLector.Close();
      }
    }
  }
}
