using System.Linq;
using System.Web;
using System.Web.WebPages;

[assembly: PreApplicationStartMethod(typeof(BrilalinComunMVC.TmspInicioAplicacion), "Iniciar")]

namespace BrilalinComunMVC
{
  /// <summary>
  /// Se ejecuta antes de iniciar la aplicación. Todas las páginas son para móvil y las vistas
  /// "Nombre.mobile" se piden por su nombre completo, así que se quita el modo de despliegue
  /// "Mobile" de MVC: con él, al hallar "Consulta" MVC pregunta por "Consulta.Mobile.cshtml" y su
  /// caché de archivos, que no distingue mayúsculas, guarda que "Consulta.mobile.cshtml" no existe.
  /// </summary>
  public static class TmspInicioAplicacion
  {
    public static void Iniciar()
    {
      foreach (IDisplayMode lModo in DisplayModeProvider.Instance.Modes.Where(m => m.DisplayModeId == DisplayModeProvider.MobileDisplayModeId).ToList())
        DisplayModeProvider.Instance.Modes.Remove(lModo);
    }
  }
}
