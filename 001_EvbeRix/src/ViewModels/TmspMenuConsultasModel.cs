/*
 * Defines two view models for a query menu. The browse model holds pre-rendered HTML for favorite,
 * custom and predesigned query sections plus accordion and last-link ids, and shows a section only
 * when its HTML is non-empty. The edit model carries one boolean per query preference.
 */
using System;
using System.Web;

namespace EvbeRix.ViewModels
{
    /// <summary>
    /// Clase TmspMenuConsultasModelBrowse
    /// </summary>
    public class TmspMenuConsultasModelBrowse : TmspViewModelCEO
    {
        public string HtmlConsFavoritas { get; set; }
        public string HtmlConsPersonalizadas { get; set; }
        public string HtmlConsPrediseñadas { get; set; }
        
        //Es el ID de un acordeón completo (div multiple)
        public string IdAcordeonVisible { get; set; }
        
        //Es el ID de la liga que se le dió clic fuera del div multiple
        public string IdUltimaLiga { get; set; }

        public bool ConsFavoritasVisibles
        {
            get
            {
                // Null or empty HTML hides the favorites section; any other text, even whitespace,
                // shows it.
                if (String.IsNullOrEmpty(HtmlConsFavoritas))
                { return false;}
                else { return true; }
                
            }
        }

        public bool ConsPersVisibles
        {
            get
            {
                // Same rule as the favorites section, applied to the custom queries HTML.
                if (String.IsNullOrEmpty(HtmlConsPersonalizadas))
                { return false; }
                else { return true; }
            }
        }

        //Siempre permanece visible
        public bool ConsPredisVisibles
        { get { return true; } }
        public TmspMenuConsultasModelBrowse()
        {
        }

    }

    /// <summary>
    /// Clase TmspMenuConsultasModelEdicion
    /// </summary>
    public class TmspMenuConsultasModelEdicion : TmspViewModelCEO 
    {
        /// <summary>
        /// Each flag is an independent settable preference; the model enforces no rules among them.
        /// </summary>
        public bool PrefVentasPeriodo { get; set; }
        public bool PrefVentasAnio { get; set; }
        public bool PrefVentasMayores { get; set; }

        public bool PrefInvActual { get; set; }
        public bool PrefInvAnio { get; set; }
        public bool PrefCartera { get; set; }

        public bool PrefComprasPeriodo { get; set; }
        public bool PrefComprasAnio { get; set; }
        public bool PrefMayoresCompras { get; set; }
        public bool PrefCuentasPorPagar { get; set; }
        public bool PrefPosicionBancaria { get; set; }
        public TmspMenuConsultasModelEdicion()
        {
        }

    }
}
