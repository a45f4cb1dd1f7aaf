using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using BrilalinComun;

namespace BrilalinComunMVC
{
  /// <summary>
  /// Conexión a un servidor de bases de datos, de la configuración: la llave "Conexiones" lista los
  /// nombres y cada "Conexion.&lt;nombre&gt;" lleva Servidor, Puerto, Carpeta (donde están la base de
  /// configuración CONFIG.FDB y las de las empresas) y Rol.
  /// </summary>
  public class TmspConexionBD
  {
    public const string cBaseConfiguracion = "CONFIG.FDB";

    public string Nombre { get; set; }
    public string Servidor { get; set; }
    public int Puerto { get; set; }
    public string Carpeta { get; set; }
    public string Rol { get; set; }

    public static List<TmspConexionBD> LeerConfiguracion()
    {
      var lNombres = (ConfigurationManager.AppSettings["Conexiones"] ?? string.Empty)
        .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim());
      var lConexiones = new List<TmspConexionBD>();
      foreach (string lNombre in lNombres)
      {
        var lValores = (ConfigurationManager.AppSettings["Conexion." + lNombre] ?? string.Empty)
          .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
          .Select(p => p.Split(new[] { '=' }, 2))
          .Where(p => p.Length == 2)
          .ToDictionary(p => p[0].Trim(), p => p[1].Trim(), StringComparer.OrdinalIgnoreCase);
        string lValor;
        lConexiones.Add(new TmspConexionBD
        {
          Nombre = lNombre,
          Servidor = lValores.TryGetValue("Servidor", out lValor) ? lValor : "127.0.0.1",
          Puerto = lValores.TryGetValue("Puerto", out lValor) ? int.Parse(lValor) : 3050,
          Carpeta = lValores.TryGetValue("Carpeta", out lValor) ? lValor : string.Empty,
          Rol = lValores.TryGetValue("Rol", out lValor) ? lValor : string.Empty
        });
      }
      return lConexiones;
    }

    /// <summary>Ruta en el servidor de una base de datos de la carpeta de la conexión.</summary>
    public string RutaBaseDatos(string AArchivo)
    {
      return Carpeta.TrimEnd('/', '\\') + "/" + AArchivo;
    }

    public TmspParametrosSesionBD Parametros(string AArchivo, string AUsuario, string APassword)
    {
      return new TmspParametrosSesionBD
      {
        Conexion = Nombre,
        Servidor = Servidor,
        Puerto = Puerto,
        DatabasePath = RutaBaseDatos(AArchivo),
        Usuario = AUsuario,
        Password = APassword,
        RoleName = Rol
      };
    }
  }

  /// <summary>
  /// Base de datos de una empresa, registrada en la base de configuración.
  /// </summary>
  public class TmspBaseDatosEmpresa
  {
    public int Id { get; set; }
    public string Nombre { get; set; }
    /// <summary>Archivo de la base de datos en la carpeta de la conexión.</summary>
    public string Archivo { get; set; }
  }
}
