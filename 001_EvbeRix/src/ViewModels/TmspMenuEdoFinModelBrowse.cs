/*
 * Holds the state for browsing a menu: the pre-rendered menu HTML, the id of the last link, and a
 * visibility flag that the constructor turns on.
 */
using System.Web.UI;
using BrilalinComunWeb;
using BrilalinComunMVC;
using BrilalinConsultas;
using BrilalinConsultas.EstadosFinancieros;
using BrilalinComun;

namespace EvbeRix.ViewModels
{
    public class TmspMenuEdoFinModelBrowse : TmspViewModelCEO
    {
        public string IdUltimaLiga { get; set; }
        public bool EdosFinVisibles { get; set; }
        public string HtmlMenu { get; set; }

        public TmspMenuEdoFinModelBrowse() : base()
        {
            this.EdosFinVisibles = true;
        }
    }
}
