using System;

namespace BrilalinComun
{
  /// <summary>
  /// Consulta en la base de datos de la empresa si un usuario tiene un privilegio (C10, C20, ...).
  /// </summary>
  public static class TmspVerificadorDePrivilegio
  {
    public static bool VerificarPrivilegio(TmspBoUsuario AUsuario, string ACodPrivilegio)
    {
      if (AUsuario == null)
        return false;

      var lSesion = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
      lSesion.SetQuery("SELECT COUNT(*) FROM PRIVILEGIOS_USUARIOS WHERE USUARIO_ID = @USUARIO_ID AND CLAVE_PRIVILEGIO = @CLAVE_PRIVILEGIO");
      lSesion.SetQueryParamAsId("USUARIO_ID", AUsuario.Id);
      lSesion.SetQueryParam("CLAVE_PRIVILEGIO", ACodPrivilegio);
      return Convert.ToInt32(lSesion.EjecutarQueryEscalar()) > 0;
    }
  }
}
