using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace BrilalinComunMVC.ViewModels
{
  /// <summary>
  /// Base de los modelos de las páginas: los errores que se muestran, el elemento que recibe el foco
  /// y el que se desplaza a la vista.
  /// </summary>
  public class TmspViewModel
  {
    public TmspViewModel()
    {
      Error = new List<string>();
      MostrarDocType = true;
    }

    /// <summary>Mensajes de error que muestra la página.</summary>
    public List<string> Error { get; set; }

    public bool ErrorVisible
    {
      get { return Error != null && Error.Count > 0; }
    }

    /// <summary>Los errores como HTML, uno por renglón.</summary>
    public string ErrorHtml
    {
      get { return Error == null ? string.Empty : string.Join("<br/>", Error.Select(e => HttpUtility.HtmlEncode(e))); }
    }

    /// <summary>Id del elemento que recibe el foco al mostrar la página.</summary>
    public string FocoId { get; set; }

    /// <summary>Id del elemento al que se desplaza la página al mostrarse.</summary>
    public string ScrollId { get; set; }

    /// <summary>Si la página lleva la cabecera DOCTYPE.</summary>
    public bool MostrarDocType { get; set; }
  }
}
