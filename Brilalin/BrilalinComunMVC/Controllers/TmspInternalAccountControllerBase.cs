using System.Web.Mvc;

namespace BrilalinComunMVC.Controllers
{
  /// <summary>
  /// Cuenta del usuario dentro de la aplicación: salir termina la sesión web (y con ella las sesiones
  /// de base de datos) y regresa a la entrada.
  /// </summary>
  public class TmspInternalAccountControllerBase : Controller
  {
    public ActionResult LogOff()
    {
      Session.Abandon();
      return RedirectToAction("IndexM", "Login");
    }
  }
}
