using System.Configuration;
using System.IO;
using System.Text;
using System.Web.Mvc;

namespace BrilalinComunMVC.Controllers
{
  /// <summary>
  /// Base de los controladores de las páginas: dibujar una vista a texto, escribir una página HTML
  /// para enviarla por correo y redirigir desde una petición AJAX.
  /// </summary>
  public abstract class TmspController : Controller
  {
    /// <summary>Regresa un script que lleva al navegador a la acción indicada.</summary>
    protected ActionResult JSRedirect(string AAction, string AController)
    {
      return JavaScript("window.location.href = '" + Url.Action(AAction, AController) + "';");
    }

    /// <summary>Dibuja una vista parcial con el modelo dado y regresa el HTML.</summary>
    protected string RenderRazorViewToString(string AViewName, object AModel)
    {
      ViewData.Model = AModel;
      using (var lEscritor = new StringWriter())
      {
        var lResultado = ViewEngines.Engines.FindPartialView(ControllerContext, AViewName);
        if (lResultado.View == null)
          throw new FileNotFoundException("No se encontró la vista " + AViewName + ".");
        var lContexto = new ViewContext(ControllerContext, lResultado.View, ViewData, TempData, lEscritor);
        lResultado.View.Render(lContexto, lEscritor);
        lResultado.ViewEngine.ReleaseView(ControllerContext, lResultado.View);
        return lEscritor.ToString();
      }
    }

    /// <summary>Carpeta de archivos temporales (la llave "Temporal" bajo la raíz de la aplicación).</summary>
    protected string RutaTemporal
    {
      get { return Path.Combine(Request.PhysicalApplicationPath, ConfigurationManager.AppSettings["Temporal"] ?? "Temporal"); }
    }

    /// <summary>
    /// Escribe en la carpeta temporal una página completa con el HTML dado y los estilos del sitio
    /// incluidos, para anexarla a un correo.
    /// </summary>
    protected void EscribirHTMLPagina(string AHtml, string ANombreArchivo, string ATitulo)
    {
      string lCarpetaCss = Path.Combine(Request.PhysicalApplicationPath, "Content", "Sharedcss");
      var lPagina = new StringBuilder();
      lPagina.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"/><title>").Append(ATitulo).Append("</title>");
      foreach (string lArchivo in new[] { "Common.css", "Site.mobile.css" })
        lPagina.Append("<style type=\"text/css\">").Append(System.IO.File.ReadAllText(Path.Combine(lCarpetaCss, lArchivo))).Append("</style>");
      lPagina.Append("</head><body><div class=\"ui-bar-b PaddingDef\" style=\"font-weight:bold; font-size:large;\">")
        .Append(ATitulo).Append("</div>").Append(AHtml).Append("</body></html>");

      string lHtml = lPagina.ToString();
      HookProcesarHtml(ref lHtml);
      Directory.CreateDirectory(RutaTemporal);
      System.IO.File.WriteAllText(Path.Combine(RutaTemporal, ANombreArchivo), lHtml, Encoding.UTF8);
    }

    /// <summary>Permite a cada página ajustar el HTML que se guarda para el correo.</summary>
    protected virtual void HookProcesarHtml(ref string AHtml)
    {
    }
  }
}
