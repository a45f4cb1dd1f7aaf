using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace EvbeRix.Web.Tests
{
  /// <summary>
  /// A browser session on the running site (EVBERIX_URL, default http://127.0.0.1:8080) that follows
  /// redirects and keeps its cookies.
  /// </summary>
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

    /// <summary>The page, its character references decoded unless ADecodificar is false.</summary>
    public string Get(string ARuta, bool ADecodificar = true)
    {
      return Leer(FCliente.GetAsync(ARuta), ADecodificar);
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

    private string Leer(System.Threading.Tasks.Task<HttpResponseMessage> APeticion, bool ADecodificar = true)
    {
      var lRespuesta = APeticion.Result;
      UltimaRuta = lRespuesta.RequestMessage.RequestUri.AbsolutePath;
      string lHtml = lRespuesta.Content.ReadAsStringAsync().Result;
      if (!lRespuesta.IsSuccessStatusCode)
        throw new HttpRequestException(UltimaRuta + " " + (int)lRespuesta.StatusCode + ": " + lHtml);
      return ADecodificar ? WebUtility.HtmlDecode(lHtml) : lHtml;
    }

    public static string Texto(string AHtml, string AId)
    {
      var lCoincidencia = Regex.Match(AHtml, "id=\"" + AId + "\"[^>]*>([^<]*)<");
      return lCoincidencia.Success ? lCoincidencia.Groups[1].Value.Trim() : null;
    }

    public static string[] Textos(string AHtml, params string[] AIds)
    {
      return AIds.Select(i => Texto(AHtml, i)).ToArray();
    }

    public void Dispose()
    {
      FCliente.Dispose();
    }
  }

  /// <summary>Mail the site left in its pickup folder (appSetting CorreoCarpetaRecogida).</summary>
  public static class TmspCorreoRecogido
  {
    /// <summary>The mail with this (plain ASCII) subject.</summary>
    public static string Correo(string AAsunto)
    {
      string lWebConfig = TmspEmpresaPrueba.BuscarWebConfig();
      string lCarpeta = XDocument.Load(lWebConfig).Descendants("add").Single(e => (string)e.Attribute("key") == "CorreoCarpetaRecogida").Attribute("value").Value;
      return Directory.GetFiles(Path.Combine(Path.GetDirectoryName(lWebConfig), lCarpeta), "*.eml")
        .Select(File.ReadAllText).Single(c => c.Contains("Subject: " + AAsunto));
    }

    /// <summary>The HTML page attached to the mail with this subject, as a file whose name matches ANombre (a pattern).</summary>
    public static string Anexo(string AAsunto, string ANombre = "[^\"]+")
    {
      Match lAnexo = Regex.Match(Correo(AAsunto), "filename=\"" + ANombre + "\"\\r?\\n(?:[^\\r\\n]+\\r?\\n)*\\r?\\n([A-Za-z0-9+/=\\r\\n]+)");
      return Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Replace(lAnexo.Groups[1].Value, "\\s", "")));
    }
  }
}
