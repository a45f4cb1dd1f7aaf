using System;
using System.Collections.Generic;
using BrilalinComun;

namespace BrilalinComunMVC
{
  /// <summary>
  /// Lee las empresas de la tabla EMPRESAS de la base de configuración de la conexión; cada empresa
  /// está en el archivo &lt;NOMBRE_CORTO&gt;.FDB de la misma carpeta.
  /// </summary>
  public class TmspLectorBasesDatosAppBrilalin : ImspLectorBasesDatos
  {
    public List<TmspBaseDatosEmpresa> LeerBasesDatos(TmspConexionBD AConexion, string AUsuario, string APassword)
    {
      var lSesion = new TmspSesionBDFirebird(AConexion.Parametros(TmspConexionBD.cBaseConfiguracion, AUsuario, APassword));
      var lBases = new List<TmspBaseDatosEmpresa>();
      try
      {
        lSesion.Conectar();
        lSesion.SetQuery("SELECT EMPRESA_ID, NOMBRE_CORTO, NOMBRE FROM EMPRESAS ORDER BY NOMBRE");
        var lLector = lSesion.EjecutarQuery();
        while (lLector.Read())
          lBases.Add(new TmspBaseDatosEmpresa
          {
            Id = Convert.ToInt32(lLector["EMPRESA_ID"]),
            Nombre = lLector["NOMBRE"].ToString(),
            Archivo = lLector["NOMBRE_CORTO"].ToString().Trim() + ".FDB"
          });
        lLector.Close();
      }
      finally
      {
        lSesion.Desconectar();
      }
      return lBases;
    }
  }
}
