/*
 * Holds license, series, type and version text for a view as plain settable strings, on a
 * TmspViewModelCEO subclass that also implements ImspModeloAcercaDe; it has no logic of its own.
 */
using System;
using System.Web;
using BrilalinComunMVC.ViewModels;

namespace EvbeRix.ViewModels
{
    public class TmspHomeModel : TmspViewModelCEO , ImspModeloAcercaDe
    {
        public string Licencias
        {
            get;
            set;
        }
        public string Serie
        {
            get;
            set;
        }
        public string Tipo
        {
            get;
            set;
        }
        public string Version
        {
            get;
            set;
        }
        public TmspHomeModel()
        {
        }
    }
    
}
