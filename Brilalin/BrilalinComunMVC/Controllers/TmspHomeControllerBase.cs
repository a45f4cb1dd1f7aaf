using System.Configuration;
using System.Web.Mvc;
using BrilalinComunMVC.ViewModels;

namespace BrilalinComunMVC.Controllers
{
  /// <summary>
  /// Base de la página de inicio: sólo se ve después de entrar; sin usuario lleva a la entrada.
  /// </summary>
  public class TmspHomeControllerBase : TmspController
  {
    protected override void OnActionExecuting(ActionExecutingContext filterContext)
    {
      if (Session["Usuario"] == null)
        filterContext.Result = RedirectToAction("IndexM", "Login");
      base.OnActionExecuting(filterContext);
    }

    /// <summary>
    /// Llena los datos "Acerca de": la versión de la aplicación y, de la configuración, la serie, el
    /// tipo y las licencias de la instalación.
    /// </summary>
    protected void RecuperarInfo(ImspModeloAcercaDe AModelo)
    {
      AModelo.Version = GetType().Assembly.GetName().Version.ToString();
      AModelo.Serie = ConfigurationManager.AppSettings["Serie"] ?? string.Empty;
      AModelo.Tipo = ConfigurationManager.AppSettings["Tipo"] ?? string.Empty;
      AModelo.Licencias = ConfigurationManager.AppSettings["Licencias"] ?? string.Empty;
    }
  }
}
