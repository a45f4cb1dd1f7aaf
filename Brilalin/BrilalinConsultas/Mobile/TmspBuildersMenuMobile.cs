using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace BrilalinConsultas.Mobile
{
  /// <summary>
  /// Menú de las consultas predefinidas visibles; cada una abre sus parámetros con la consulta
  /// predefinida (la última usada) y sin filtro de artículo, cliente o proveedor.
  /// </summary>
  public class TmspBuilderMenuConsPredisMobile : ImspBuilderMenuConsPredis
  {
    public string GetMenu(TmspMenuConsultas AMenu)
    {
      return TmspHtmlMenuMobile.Lista(AMenu.ListaMenuConsultas.Where(i => i.Visible).Select(i => new[] {
        "PRED" + i.Controlador, i.Controlador + "/ActionParametros?consulta=default&tipoconsulta=todos", i.Descripcion }));
    }
  }

  /// <summary>Menú de los reportes personalizados de la empresa.</summary>
  public class TmspBuilderMenuReportesPersMobile : ImspBuilderMenuReportesPers
  {
    public string GetMenuReportesPers(List<string> ANombresReportes)
    {
      return TmspHtmlMenuMobile.Lista(ANombresReportes.Select((n, i) => new[] {
        "PERS" + i, "ReportesPers/ActionParametros?consulta=" + TmspHtmlMenuMobile.NombreEnLiga(n), n }));
    }
  }

  /// <summary>
  /// Menú de las consultas favoritas del usuario; cada una se abre ya ejecutada, en el alcance y
  /// para el elemento con que se guardó.
  /// </summary>
  public class TmspBuilderMenuFavoritasMobile : ImspBuilderMenuFavoritas
  {
    public string GetMenu(TmspConsultasFavoritas AFavoritas)
    {
      return TmspHtmlMenuMobile.Lista(AFavoritas.Select(f => new[] {
        "FAV" + f.Id.ToString("N"), f.Controlador + "/ActionMostrarConsultaFavorita?consulta="
          + (string.IsNullOrEmpty(f.NombreReporte) ? f.Id + "&tipoconsulta=" + f.Alcance + (f.ElementoId == 0 ? string.Empty : "&id=" + f.ElementoId)
            : TmspHtmlMenuMobile.NombreEnLiga(f.NombreReporte) + "&idfav=" + f.Id), f.Nombre }));
    }
  }

  /// <summary>
  /// Lista de ligas del menú (id, dirección bajo la raíz de la aplicación, texto) para jQuery
  /// Mobile; sin ligas, texto vacío.
  /// </summary>
  internal static class TmspHtmlMenuMobile
  {
    public static string Lista(IEnumerable<string[]> ALigas)
    {
      var lHtml = new StringBuilder();
      foreach (string[] lLiga in ALigas)
        lHtml.Append("<li><a id=\"").Append(lLiga[0]).Append("\" class=\"LigaMenuCons\" data-ajax=\"false\" href=\"")
          .Append(HttpUtility.HtmlAttributeEncode(VirtualPathUtility.AppendTrailingSlash(HttpRuntime.AppDomainAppVirtualPath) + lLiga[1])).Append("\">").Append(HttpUtility.HtmlEncode(lLiga[2])).Append("</a></li>");
      return lHtml.Length == 0 ? string.Empty : "<ul data-role=\"listview\" data-inset=\"true\">" + lHtml + "</ul>";
    }

    /// <summary>
    /// Nombre de reporte para la liga: ReportesPers lo decodifica una vez más después de leerlo de
    /// la dirección, así que va codificado dos veces.
    /// </summary>
    public static string NombreEnLiga(string ANombre)
    {
      return HttpUtility.UrlEncode(HttpUtility.UrlEncode(ANombre));
    }
  }
}
