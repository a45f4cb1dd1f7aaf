/*
 * Holds menu-editing state as two lists, one of bools and one of strings, plus a preference flag
 * and the id of the last link. The constructor gives both lists empty instances, and nothing here
 * keeps them the same length.
 */
using System.Collections.Generic;
using System.Web.UI;
using BrilalinComunWeb;
using BrilalinComunMVC;
using BrilalinConsultas;
using BrilalinConsultas.EstadosFinancieros;
using BrilalinComun;

namespace EvbeRix.ViewModels
{
    public class TmspMenuEdoFinModelEdicion : TmspViewModelCEO
    {
        public bool PrefVentasPeriodo { get; set; }
        public string IdUltimaLiga { get; set; }
        public List<bool> EstadosFinancierosBool { get; set; }
        public List<string> EstadosFinancierosCad { get; set; }

        public TmspMenuEdoFinModelEdicion()
        {
            this.EstadosFinancierosBool = new List<bool>();
            this.EstadosFinancierosCad= new List<string>();
        }

    }
}
