using System.Collections.Generic;
using System.Text;
using System.Web;

namespace BrilalinComunWeb
{
  /// <summary>
  /// Mensajes para mostrarse en las páginas.
  /// </summary>
  public static class TmspMensajesWeb
  {
    /// <summary>Los textos como lista HTML (ul), cada uno codificado; vacía si no hay textos.</summary>
    public static string FormatearLista(List<string> ATextos)
    {
      StringBuilder lHtml = new StringBuilder("<ul>");
      foreach (string lTexto in ATextos)
        lHtml.Append("<li>").Append(HttpUtility.HtmlEncode(lTexto)).Append("</li>");
      return lHtml.Append("</ul>").ToString();
    }
  }
}
