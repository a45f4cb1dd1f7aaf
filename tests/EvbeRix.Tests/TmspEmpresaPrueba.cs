using System;
using System.IO;
using BrilalinComun;
using EvbeRix.Db;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvbeRix.Tests
{
  /// <summary>
  /// A company database made for the tests, opened as the process' "Empresa" session (the way the
  /// login leaves it for a web session), with a user to own the stored options.
  /// </summary>
  public class TmspEmpresaPrueba : IDisposable
  {
    public static readonly TmspAdminBD Admin = TmspAdminBD.DeConfiguracion(BuscarWebConfig(), "Local");

    public TmspEmpresaPrueba()
    {
      NombreCorto = "PRUEBA_" + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant();
      Admin.CrearEmpresa(NombreCorto, "Empresa " + NombreCorto);
      var lConexion = new FbConnectionStringBuilder(Admin.CadenaConexion(NombreCorto + ".FDB"));
      Sesion = new TmspSesionBDFirebird(new TmspParametrosSesionBD
      {
        Servidor = lConexion.DataSource,
        Puerto = lConexion.Port,
        DatabasePath = lConexion.Database,
        Usuario = lConexion.UserID,
        Password = lConexion.Password
      });
      Sesion.Conectar();
      var lVarGlobales = TmspStrgyVarGlobales.GetInstancia();
      lVarGlobales.ListaSesiones = new TmspListaSesionesBD();
      lVarGlobales.ListaSesiones.Agregar("Empresa", Sesion);
      lVarGlobales.ListaSesiones.Agregar("EmpresaMspRentas", Sesion);
      lVarGlobales.Usuario = new TmspBoUsuario { Id = 1, Nombre = "PRUEBAS" };
    }

    public string NombreCorto { get; }

    public TmspSesionBD Sesion { get; }

    /// <summary>Runs a statement with parameters ("@NAME", value, ...) as SYSDBA; returns the first column of the first row.</summary>
    public object Ejecutar(string ASql, params object[] AParametros)
    {
      using (var lConexion = Admin.ConectarEmpresa(NombreCorto))
      using (var lComando = new FbCommand(ASql, lConexion))
      {
        for (int i = 0; i < AParametros.Length; i += 2)
          lComando.Parameters.AddWithValue((string)AParametros[i], AParametros[i + 1] ?? DBNull.Value);
        return lComando.ExecuteScalar();
      }
    }

    public void Dispose()
    {
      Sesion.Desconectar();
    }

    private static string BuscarWebConfig()
    {
      for (var lDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); lDir != null; lDir = lDir.Parent)
      {
        string lRuta = Path.Combine(lDir.FullName, "001_EvbeRix", "src", "Web.config");
        if (File.Exists(lRuta))
          return lRuta;
      }
      throw new FileNotFoundException("001_EvbeRix/src/Web.config");
    }
  }

  [CollectionDefinition("Empresa")]
  public class TmspColeccionEmpresa : ICollectionFixture<TmspEmpresaPrueba>
  {
  }
}
