using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace EvbeRix.ViewModels
{
    /// <summary>
    /// ViewModel para las opciones de reportes personalizados
    /// </summary>
    public class TmspReportesPersModel : TmspViewModelCEO, BrilalinComunMVC.ViewModels.ImspAgregarFavoritaModel
    {

        #region Propiedades

        /// <summary>
        /// True only when the parameter list is non-null and has at least one entry, so a report
        /// without parameters hides the toggle link.
        /// </summary>
        public bool ToggleFiltrosVisible { get { return this.ListaParams != null && this.ListaParams.Count > 0; } } // Visibilidad del LinkButton que mostrará/ocutará los parámetros del reporte

        public string NumParamEvento { get; set; } // Índice del este parámetro actual  para poder saber cuál fue el que disparó el evento onchange
        public bool AnchoPersonalizadoReporte { get; set; } // Indica si se mostrará el reporte con R un ancho en pixeles personalizado
        public bool MostrarOpciones { get; set; } // Indica si se han de mostrar las opciones para visualizar el reporte
        public int AnchoPersonalizadoPixeles { get; set; } // Ancho personalizado para el reporte
        public List<TmspReportePersParam> ListaParams { get; set; } // Parámetros para el frx
        public bool DvParamsVisible { get; set; } // Visibilidad del div que mostrará los parámetros del reporte
        public bool LnkbtnToggleFiltrosVisible { get; set; }
        /// <summary>
        /// Empty or null HtmlReporte both count as empty; callers read this as report generation
        /// having failed.
        /// </summary>
        public bool HtmlReporteVacio { get { return string.IsNullOrEmpty(this.HtmlReporte); } } // El HTML del reporte fue generado y bien (vacío indica error)
        public string HtmlReporte { get; set; }
        public string StyleReporte { get; set; } // Estilo css para el control que presentará el reporte
        public bool OcultarItemsNoImprimibles { get; set; }
        
        public bool CancelarVisible { get; set; } // Visibilidad del botón Cancelar
        public string NombreFavorita { get; set; } // Nombre ntroducido por el usuario para la consulta favorita

        public bool EsConsultaDefault { get; set; } // Indica si la consulta es Default (Ventas Diarias, o alguna otra consulta que siempre se esté ejecutando)
        #endregion

        #region Constructor

        /// <summary>
        /// Starts with an empty parameter list so ToggleFiltrosVisible reads false rather than
        /// touching a null list.
        /// </summary>
        public TmspReportesPersModel()
        {
            this.ListaParams = new List<TmspReportePersParam>();
            this.OcultarItemsNoImprimibles = false;
            // Defaults to true; a caller that builds a non-default query must set it to false
            // after construction.
            this.EsConsultaDefault = true; // El valor de la propiedad se debe asignar desde afuera del ViewModel
            this.MostrarDocType = false;   // Para que no se renderee la cabecera DOCTYPE
        }
        #endregion

        /// <summary>
        /// Explicit interface members expose the base class error state through the favourites
        /// interface without adding public members here.
        /// </summary>
        bool BrilalinComunMVC.ViewModels.ImspAgregarFavoritaModel.ErrorVisible
        {
            get { return base.ErrorVisible; }
        }
        string BrilalinComunMVC.ViewModels.ImspAgregarFavoritaModel.ErrorHtml
        {
            get { return base.ErrorHtml; }
        }
    }
}
