using System;
using System.IO;
using System.Text.RegularExpressions;

namespace BrilalinComunWeb
{
  /// <summary>
  /// Procesa el HTML de los reportes generados.
  /// </summary>
  public class TmspHtmlParser
  {
    private static readonly Regex cSrcImagen = new Regex(@"(<img\b[^>]*?\bsrc\s*=\s*)([""'])(.*?)\2", RegexOptions.IgnoreCase | RegexOptions.Singleline);

    /// <summary>
    /// Cambia el src de cada imagen que es un archivo de la carpeta ARutaTemporal (por su nombre)
    /// por la imagen misma en base64 (data:image/...), para que la página no dependa de los archivos.
    /// Las demás imágenes quedan igual.
    /// </summary>
    public void ConvertirImagenesABase64(ref string AHtml, string ARutaTemporal)
    {
      if (string.IsNullOrEmpty(AHtml))
        return;
      AHtml = cSrcImagen.Replace(AHtml, m =>
      {
        string lSrc = m.Groups[3].Value;
        if (lSrc.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
          return m.Value;
        string lArchivo = Path.Combine(ARutaTemporal, Path.GetFileName(lSrc.Replace('\\', '/')));
        if (!File.Exists(lArchivo))
          return m.Value;
        string lTipo = Path.GetExtension(lArchivo).TrimStart('.').ToLowerInvariant();
        lTipo = lTipo == "jpg" ? "jpeg" : lTipo == "svg" ? "svg+xml" : lTipo;
        return m.Groups[1].Value + m.Groups[2].Value + "data:image/" + lTipo + ";base64," + Convert.ToBase64String(File.ReadAllBytes(lArchivo)) + m.Groups[2].Value;
      });
    }
  }
}
