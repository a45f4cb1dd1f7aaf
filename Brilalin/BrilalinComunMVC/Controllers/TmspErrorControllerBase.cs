using System.Web.Mvc;

namespace BrilalinComunMVC.Controllers
{
  /// <summary>
  /// Página a la que lleva un error que no atendió la página donde ocurrió.
  /// </summary>
  public class TmspErrorControllerBase : Controller
  {
    public ActionResult Index()
    {
      return View("Error");
    }
  }
}
