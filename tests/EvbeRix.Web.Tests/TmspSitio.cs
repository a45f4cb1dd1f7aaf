using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using EvbeRix.Db;
using FirebirdSql.Data.FirebirdClient;

namespace EvbeRix.Web.Tests
{
  /// <summary>
  /// A company database made for the tests, and a browser session on the running site
  /// (EVBERIX_URL, default http://127.0.0.1:8080) that follows redirects and keeps its cookies.
  /// </summary>
  public class TmspEmpresaPrueba
  {
    public static readonly TmspAdminBD Admin = TmspAdminBD.DeConfiguracion(BuscarWebConfig(), "Local");

    public TmspEmpresaPrueba()
    {
      NombreCorto = "PRUEBA_" + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant();
      Id = Admin.CrearEmpresa(NombreCorto, "Empresa " + NombreCorto);
    }

    public string NombreCorto { get; }
    public int Id { get; }

    /// <summary>Runs a statement with named parameters ("NAME", value) on a connection to the company.</summary>
    protected static void Ejecutar(FbConnection AConexion, string ASql, params (string, object)[] AParametros)
    {
      using (var lComando = new FbCommand(ASql, AConexion))
      {
        foreach (var (lNombre, lValor) in AParametros)
          lComando.Parameters.AddWithValue("@" + lNombre, lValor ?? DBNull.Value);
        lComando.ExecuteNonQuery();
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

  public class TmspSitio : IDisposable
  {
    private readonly HttpClient FCliente;

    public TmspSitio()
    {
      string lUrl = Environment.GetEnvironmentVariable("EVBERIX_URL") ?? "http://127.0.0.1:8080";
      FCliente = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(lUrl) };
    }

    /// <summary>Address of the last page received.</summary>
    public string UltimaRuta { get; private set; }

    public string Get(string ARuta)
    {
      return Leer(FCliente.GetAsync(ARuta));
    }

    public string Post(string ARuta, params (string, string)[] ACampos)
    {
      var lCampos = new List<KeyValuePair<string, string>>();
      foreach (var (lNombre, lValor) in ACampos)
        lCampos.Add(new KeyValuePair<string, string>(lNombre, lValor));
      return Leer(FCliente.PostAsync(ARuta, new FormUrlEncodedContent(lCampos)));
    }

    /// <summary>Logs in as a user would: credentials first, then the company.</summary>
    public string Entrar(string AUsuario, string APassword, int AEmpresaId)
    {
      string lHtml = Post("/Login/IndexM", ("Conexion", "Local"), ("Usuario", AUsuario), ("Password", APassword));
      if (!lHtml.Contains("id=\"BaseDatosId\""))
        return lHtml;
      return Post("/Login/IndexM", ("SeleccionarBaseDatos", "true"), ("Conexion", "Local"), ("Usuario", AUsuario), ("BaseDatosId", AEmpresaId.ToString()));
    }

    private string Leer(System.Threading.Tasks.Task<HttpResponseMessage> APeticion)
    {
      var lRespuesta = APeticion.Result;
      UltimaRuta = lRespuesta.RequestMessage.RequestUri.AbsolutePath;
      string lHtml = lRespuesta.Content.ReadAsStringAsync().Result;
      if (!lRespuesta.IsSuccessStatusCode)
        throw new HttpRequestException(UltimaRuta + " " + (int)lRespuesta.StatusCode + ": " + lHtml);
      return WebUtility.HtmlDecode(lHtml);
    }

    public static string Texto(string AHtml, string AId)
    {
      var lCoincidencia = Regex.Match(AHtml, "id=\"" + AId + "\"[^>]*>([^<]*)<");
      return lCoincidencia.Success ? lCoincidencia.Groups[1].Value.Trim() : null;
    }

    public void Dispose()
    {
      FCliente.Dispose();
    }
  }
}
