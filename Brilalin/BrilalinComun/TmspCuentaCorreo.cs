using System;
using System.Collections.Generic;

namespace BrilalinComun
{
  /// <summary>
  /// Cuenta de correo desde la que se puede enviar: de la empresa (sin usuario) o de un usuario.
  /// </summary>
  public class TmspCuentaCorreo
  {
    public int Id { get; set; }

    public string Correo { get; set; }

    public string Nombre { get; set; }
  }

  /// <summary>
  /// Lee las cuentas de correo de la tabla CUENTAS_CORREO de la empresa.
  /// </summary>
  public class TmspPersCuentaCorreo
  {
    public List<TmspCuentaCorreo> RecuperarListaCorreosEmpresa()
    {
      return Recuperar("SELECT CUENTA_CORREO_ID, CORREO, NOMBRE FROM CUENTAS_CORREO WHERE USUARIO_ID IS NULL ORDER BY CUENTA_CORREO_ID", 0);
    }

    public List<TmspCuentaCorreo> RecuperarListaCorreosUsuario(int AUsuarioId)
    {
      return Recuperar("SELECT CUENTA_CORREO_ID, CORREO, NOMBRE FROM CUENTAS_CORREO WHERE USUARIO_ID = @USUARIO_ID ORDER BY CUENTA_CORREO_ID", AUsuarioId);
    }

    private List<TmspCuentaCorreo> Recuperar(string ASql, int AId)
    {
      var lSesion = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
      lSesion.SetQuery(ASql);
      if (ASql.Contains("@USUARIO_ID"))
        lSesion.SetQueryParamAsId("USUARIO_ID", AId);

      var lCuentas = new List<TmspCuentaCorreo>();
      var lLector = lSesion.EjecutarQuery();
      try
      {
        while (lLector.Read())
          lCuentas.Add(new TmspCuentaCorreo
          {
            Id = Convert.ToInt32(lLector["CUENTA_CORREO_ID"]),
            Correo = lLector["CORREO"].ToString(),
            Nombre = lLector["NOMBRE"].ToString()
          });
      }
      finally
      {
        lLector.Close();
      }
      return lCuentas;
    }
  }
}
