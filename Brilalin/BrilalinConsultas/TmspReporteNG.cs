using System.Collections.Generic;
using BrilalinComun;

namespace BrilalinConsultas
{
  /// <summary>
  /// Reporte personalizado de la empresa (tabla REPORTES_PERS), leído con la conexión del usuario.
  /// </summary>
  public class TmspReporteNG
  {
    public string Usuario { get; set; }
    public string Password { get; set; }
    public string DBPath { get; set; }
    public string Server { get; set; }
    public string RolBD { get; set; }
    public int EmpresaId { get; set; }

    /// <summary>Borra los datos del reporte y de la conexión.</summary>
    public void Inicializar()
    {
      Usuario = Password = DBPath = Server = RolBD = string.Empty;
      EmpresaId = 0;
    }

    /// <summary>Los nombres de los reportes personalizados de la empresa, en orden.</summary>
    public List<string> GetReportes()
    {
      var lSesion = new TmspSesionBDFirebird(new TmspParametrosSesionBD { Servidor = Server, DatabasePath = DBPath, Usuario = Usuario, Password = Password, RoleName = RolBD });
      var lNombres = new List<string>();
      try
      {
        lSesion.SetQuery("SELECT NOMBRE FROM REPORTES_PERS ORDER BY NOMBRE");
        var lLector = lSesion.EjecutarQuery();
        while (lLector.Read())
          lNombres.Add(lLector["NOMBRE"].ToString());
        lLector.Close();
      }
      finally
      {
        lSesion.Desconectar();
      }
      return lNombres;
    }
  }
}
