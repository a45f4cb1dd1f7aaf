using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web;
using BrilalinComun;
using BrilalinComunMVC;
using BrilalinConsultas.EstadosFinancieros;

namespace BrilalinContabilidad
{
  /// <summary>
  /// Genera un estado financiero con el programa generador (GeneradorEdoFin.exe en ExePath, bajo
  /// Mono cuando la aplicación corre en Mono): le pasa la base de datos de la empresa, el estado y
  /// sus fechas, y la página HTML que debe escribir en OutputDirName; la contraseña va en la
  /// variable de ambiente EDOFIN_PASSWORD. Espera hasta TimeoutValue segundos (código -1 si no
  /// termina). Las fechas se revisan antes (códigos 105 a 108, TmspValidadorFechasEdoFin).
  /// </summary>
  public class TmspProcEdoFin
  {
    private const string cNombreExe = "GeneradorEdoFin.exe";
    private readonly HttpContext FContexto;

    public TmspProcEdoFin(HttpContext AContexto)
    {
      FContexto = AContexto;
    }

    /// <summary>Nombre de la conexión de la configuración (de ella se toman el puerto y el rol).</summary>
    public string DBConName { get; set; }
    public string DBPass { get; set; }
    public string DBUser { get; set; }
    public string DBPath { get; set; }
    public string DBServer { get; set; }
    public int EmpresaId { get; set; }
    public TmspDatosGeneracionEdoFin DatosGenEdoFin { get; set; }
    public string OutputDirName { get; set; }
    /// <summary>Segundos que se espera al generador.</summary>
    public int TimeoutValue { get; set; }
    public string WorkingDir { get; set; }
    /// <summary>Carpeta del generador.</summary>
    public string ExePath { get; set; }

    /// <summary>Nombre de la página generada, en OutputDirName.</summary>
    public string RutaNombreArchivo { get; private set; }

    public void GenerarReporte()
    {
      TmspValidadorFechasEdoFin.Validar(DatosGenEdoFin);
      TmspConexionBD lConexion = TmspConexionBD.LeerConfiguracion().Find(c => c.Nombre == DBConName) ?? new TmspConexionBD { Puerto = 3050, Rol = string.Empty };
      string lSesionWeb = FContexto != null && FContexto.Session != null ? FContexto.Session.SessionID : Guid.NewGuid().ToString("N");
      string lArchivo = "EdoFin_" + EmpresaId + "_" + DatosGenEdoFin.EspecEdoFin.Id + "_" + lSesionWeb + ".html";
      string lSalida = Path.Combine(OutputDirName, lArchivo);
      Directory.CreateDirectory(OutputDirName);
      File.Delete(lSalida);

      var lArgs = new StringBuilder();
      Argumento(lArgs, "servidor", DBServer);
      Argumento(lArgs, "puerto", lConexion.Puerto.ToString());
      Argumento(lArgs, "bd", DBPath);
      Argumento(lArgs, "usuario", DBUser);
      Argumento(lArgs, "rol", lConexion.Rol);
      Argumento(lArgs, "estado", DatosGenEdoFin.EspecEdoFin.Id.ToString());
      if (DatosGenEdoFin.UsarFechasCorte())
      {
        Argumento(lArgs, "corte1", Fecha(DatosGenEdoFin.FechaCorte1));
        if (DatosGenEdoFin.SonDosPeriodos())
          Argumento(lArgs, "corte2", Fecha(DatosGenEdoFin.FechaCorte2));
      }
      else
      {
        Argumento(lArgs, "inicial1", Fecha(DatosGenEdoFin.FechaInicial1));
        Argumento(lArgs, "final1", Fecha(DatosGenEdoFin.FechaFinal1));
        if (DatosGenEdoFin.SonDosPeriodos())
        {
          Argumento(lArgs, "inicial2", Fecha(DatosGenEdoFin.FechaInicial2));
          Argumento(lArgs, "final2", Fecha(DatosGenEdoFin.FechaFinal2));
        }
      }
      Argumento(lArgs, "salida", lSalida);

      string lExe = Path.Combine(ExePath, cNombreExe);
      var lInicio = new ProcessStartInfo
      {
        UseShellExecute = false,
        CreateNoWindow = true,
        RedirectStandardError = true,
        WorkingDirectory = WorkingDir
      };
      if (Type.GetType("Mono.Runtime") != null)
      {
        lInicio.FileName = Process.GetCurrentProcess().MainModule.FileName;
        lInicio.Arguments = "\"" + lExe + "\"" + lArgs;
      }
      else
      {
        lInicio.FileName = lExe;
        lInicio.Arguments = lArgs.ToString();
      }
      lInicio.EnvironmentVariables["EDOFIN_PASSWORD"] = DBPass;

      using (Process lProceso = Process.Start(lInicio))
      {
        var lError = lProceso.StandardError.ReadToEndAsync();
        if (!lProceso.WaitForExit(TimeoutValue * 1000))
        {
          try
          {
            lProceso.Kill();
          }
          catch (InvalidOperationException)
          {
            // Terminó entre la espera y el Kill.
          }
          throw new TmspException("El estado financiero no se generó en " + TimeoutValue + " segundos.", -1, "TmspProcEdoFin.GenerarReporte");
        }
        if (lProceso.ExitCode != 0 || !File.Exists(lSalida))
          throw new TmspException("No se pudo generar el estado financiero. " + lError.Result.Trim(), 1, "TmspProcEdoFin.GenerarReporte");
      }
      RutaNombreArchivo = lArchivo;
    }

    private static void Argumento(StringBuilder AArgs, string ANombre, string AValor)
    {
      AArgs.Append(" \"").Append(ANombre).Append('=').Append(AValor).Append('"');
    }

    private static string Fecha(DateTime AFecha)
    {
      return AFecha.ToString("yyyy-MM-dd");
    }
  }
}
