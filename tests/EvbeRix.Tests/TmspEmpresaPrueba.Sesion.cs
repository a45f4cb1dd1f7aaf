using System;
using BrilalinComun;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvbeRix
{
  /// <summary>
  /// The test company opened as the process' "Empresa" session (the way the login leaves it for a web
  /// session), with a user to own the stored options.
  /// </summary>
  public partial class TmspEmpresaPrueba : IDisposable
  {
    public TmspSesionBD Sesion { get; private set; }

    partial void Conectar()
    {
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

    public void Dispose()
    {
      Sesion.Desconectar();
    }
  }
}

namespace EvbeRix.Tests
{
  [CollectionDefinition("Empresa")]
  public class TmspColeccionEmpresa : ICollectionFixture<TmspEmpresaPrueba>
  {
  }
}
