using System;
using System.IO;
using System.Linq;

namespace EvbeRix.Db
{
  /// <summary>
  /// dotnet run --project db/EvbeRix.Db -- crear-empresa NOMBRE_CORTO "Nombre de la empresa"
  /// dotnet run --project db/EvbeRix.Db -- crear-usuario NOMBRE_CORTO USUARIO PASSWORD [C10 C20 ...]
  /// The server and folder come from the "Local" connection of 001_EvbeRix/src/Web.config
  /// (--config and --conexion change them); the SYSDBA password from FB_PASS (default masterkey).
  /// </summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      var lArgs = args.ToList();
      string lConfig = Opcion(lArgs, "--config") ?? BuscarWebConfig();
      string lConexion = Opcion(lArgs, "--conexion") ?? "Local";
      try
      {
        var lAdmin = TmspAdminBD.DeConfiguracion(lConfig, lConexion);
        if (lArgs.Count == 3 && lArgs[0] == "crear-empresa")
        {
          int lId = lAdmin.CrearEmpresa(lArgs[1], lArgs[2]);
          Console.WriteLine("Empresa " + lArgs[1].ToUpperInvariant() + " creada (EMPRESA_ID " + lId + ").");
          return 0;
        }
        if (lArgs.Count >= 4 && lArgs[0] == "crear-usuario")
        {
          lAdmin.CrearUsuario(lArgs[1], lArgs[2], lArgs[3], lArgs.Skip(4));
          Console.WriteLine("Usuario " + lArgs[2].ToUpperInvariant() + " registrado en " + lArgs[1].ToUpperInvariant() + ".");
          return 0;
        }
        Console.Error.WriteLine("Uso: crear-empresa NOMBRE_CORTO \"Nombre\" | crear-usuario NOMBRE_CORTO USUARIO PASSWORD [PRIVILEGIOS...]");
        return 2;
      }
      catch (Exception ex)
      {
        Console.Error.WriteLine(ex.Message);
        return 1;
      }
    }

    private static string Opcion(System.Collections.Generic.List<string> AArgs, string ANombre)
    {
      int i = AArgs.IndexOf(ANombre);
      if (i < 0 || i + 1 >= AArgs.Count)
        return null;
      string lValor = AArgs[i + 1];
      AArgs.RemoveRange(i, 2);
      return lValor;
    }

    private static string BuscarWebConfig()
    {
      for (var lDir = new DirectoryInfo(Directory.GetCurrentDirectory()); lDir != null; lDir = lDir.Parent)
      {
        string lRuta = Path.Combine(lDir.FullName, "001_EvbeRix", "src", "Web.config");
        if (File.Exists(lRuta))
          return lRuta;
      }
      throw new FileNotFoundException("No se encontró 001_EvbeRix/src/Web.config; indíquelo con --config.");
    }
  }
}
