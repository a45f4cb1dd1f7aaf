/*
 * Holds the inputs and output of a report page: which period and cut-off date inputs are visible,
 * the entered dates as strings, the rendered report HTML with its style, custom width settings and
 * a name for saving it as a favorite. It extends TmspViewModelCEO and implements
 * ImspAgregarFavoritaModel, whose error members read straight through to the base class's error
 * state.
 */
using BrilalinComun;
using BrilalinComunMVC;
using BrilalinComunMVC.ViewModels;
using BrilalinConsultas;
using System.Web.UI.DataVisualization.Charting;
using System.Web.UI.DataVisualization;
using System.Xml.XPath;
using System.Web.UI;
using System.Web.UI.WebControls;
using BrilalinConsultas.EstadosFinancieros;
using BrilalinComunWeb;

namespace EvbeRix.ViewModels
{
    public class TmspEdoFinModel : TmspViewModelCEO, ImspAgregarFavoritaModel
    {
        public bool CancelarVisible { get; set; }

        public bool Per1Visible { get; set; }
        public bool Per2Visible { get; set; }
        public bool CorteVisible { get; set; }
        public bool SegundaFechaCorteVisible { get; set; }

        /// <summary>
        /// True when HtmlEdoFin is either null or empty, so no separate flag has to be cleared.
        /// </summary>
        public bool HtmlReporteVacio {  get { return string.IsNullOrEmpty(this.HtmlEdoFin); } }
        
        public string FechaCorte1String { get; set; }
        public string FechaCorte2String { get; set; }

        public string FechaPeriodo1InicialString { get; set; }
        public string FechaPeriodo1FinalString { get; set; }
        public string FechaPeriodo2InicialString { get; set; }
        public string FechaPeriodo2FinalString { get; set; }
        public bool OcultarItemsNoImprimibles { get; set; }
        public string HtmlEdoFin { get; set; }
        public string EstiloEdoFin { get; set; }

        public bool AnchoPersonalizadoReporte { get; set; }
        public int AnchoPersonalizadoPixeles { get; set; }

        public bool GenerarReporte { get; set; }

        public string NombreFavorita { get; set; }

        public TmspEdoFinModel() : base()
        {
            // GenerarReporte defaults to true; every other bool here starts false and every string
            // null.
            this.GenerarReporte = true;
        }

        #region ImspAgregarFavoritaModel members

        /// <summary>
        /// Explicit interface members with getters only, so code holding the interface sees the
        /// base error state but cannot set it here.
        /// </summary>
        bool ImspAgregarFavoritaModel.ErrorVisible { get { return base.ErrorVisible; } }
        string ImspAgregarFavoritaModel.ErrorHtml { get { return base.ErrorHtml; } }

        #endregion
    }
}
