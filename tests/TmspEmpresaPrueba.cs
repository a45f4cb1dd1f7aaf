using System;
using System.IO;
using EvbeRix.Db;
using FirebirdSql.Data.FirebirdClient;

namespace EvbeRix
{
  /// <summary>
  /// A company database made for the tests, filled and given users as SYSDBA. Both test projects
  /// compile this file; the library tests add the session they open on it (TmspEmpresaPrueba.Sesion.cs).
  /// </summary>
  public partial class TmspEmpresaPrueba
  {
    public static readonly TmspAdminBD Admin = TmspAdminBD.DeConfiguracion(BuscarWebConfig(), "Local");

    public TmspEmpresaPrueba()
    {
      NombreCorto = "PRUEBA_" + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant();
      Id = Admin.CrearEmpresa(NombreCorto, "Empresa " + NombreCorto);
      Conectar();
    }

    /// <summary>What a test project does once the company exists.</summary>
    partial void Conectar();

    public string NombreCorto { get; }
    public int Id { get; }

    /// <summary>Runs a statement with named parameters ("NAME", value) on a connection of its own; returns the first column of the first row.</summary>
    public object Ejecutar(string ASql, params (string, object)[] AParametros)
    {
      using (FbConnection lConexion = Admin.ConectarEmpresa(NombreCorto))
        return Ejecutar(lConexion, ASql, AParametros);
    }

    /// <summary>Runs a statement with named parameters ("NAME", value) on a connection to the company; returns the first column of the first row.</summary>
    protected static object Ejecutar(FbConnection AConexion, string ASql, params (string, object)[] AParametros)
    {
      using (var lComando = new FbCommand(ASql, AConexion))
      {
        foreach (var (lNombre, lValor) in AParametros)
          lComando.Parameters.AddWithValue("@" + lNombre, lValor ?? DBNull.Value);
        return lComando.ExecuteScalar();
      }
    }

    /// <summary>Creates a server user registered in this company with the privileges given; returns his name.</summary>
    public string CrearUsuario(string APassword, params string[] APrivilegios)
    {
      string lUsuario = "U" + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant();
      Admin.CrearUsuario(NombreCorto, lUsuario, APassword, APrivilegios);
      return lUsuario;
    }

    internal static string BuscarWebConfig()
    {
      for (var lDir = new DirectoryInfo(AppContext.BaseDirectory); lDir != null; lDir = lDir.Parent)
      {
        string lRuta = Path.Combine(lDir.FullName, "001_EvbeRix", "src", "Web.config");
        if (File.Exists(lRuta))
          return lRuta;
      }
      throw new FileNotFoundException("001_EvbeRix/src/Web.config");
    }
  }
}
