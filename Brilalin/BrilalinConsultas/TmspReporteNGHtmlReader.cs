using System.IO;
using System.Text.RegularExpressions;

namespace BrilalinConsultas
{
  /// <summary>
  /// Lee la página HTML que genera un reporte (estado financiero o consulta personalizada): el
  /// contenido del body, los estilos de sus elementos style y el ancho en pixeles del primer
  /// elemento del body que lo declara (width:NNNpx).
  /// </summary>
  public class TmspReporteNGHtmlReader
  {
    private static readonly Regex cStyle = new Regex(@"<style[^>]*>(.*?)</style>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
    private static readonly Regex cBody = new Regex(@"<body[^>]*>(.*)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
    private static readonly Regex cAncho = new Regex(@"width\s*:\s*(\d+)px", RegexOptions.IgnoreCase);

    private readonly string FArchivo;

    public TmspReporteNGHtmlReader(string AArchivo)
    {
      FArchivo = AArchivo;
    }

    public string BodyReporte { get; private set; }

    public string StyleReporte { get; private set; }

    public int AnchoReporte { get; private set; }

    public void LeerHtmlReporte()
    {
      string lHtml = File.ReadAllText(FArchivo);
      StyleReporte = string.Empty;
      foreach (Match lEstilo in cStyle.Matches(lHtml))
        StyleReporte += lEstilo.Groups[1].Value.Trim() + "\n";

      var lBody = cBody.Match(lHtml);
      BodyReporte = lBody.Success ? lBody.Groups[1].Value : lHtml;

      var lAncho = cAncho.Match(BodyReporte);
      AnchoReporte = lAncho.Success ? int.Parse(lAncho.Groups[1].Value) : 0;
    }
  }
}
