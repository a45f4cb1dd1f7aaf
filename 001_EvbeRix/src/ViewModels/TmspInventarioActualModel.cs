/*
 * Carries the parameters and results of a current-inventory query for an MVC view: period,
 * valuation type, breakdown option, end date, unit choice and paging. The constructor seeds the
 * fixed option lists and defaults. LlenarListas must then run to fill the breakdown and valuation
 * lists before the view reads them. Several getters derive header text and visibility flags from
 * the selected values, and NombreElemento reads the article from storage on every access. Totals
 * are kept as decimals and exchanged as formatted strings.
 */
using BrilalinComun;
using DorreRel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.Mvc;

namespace EvbeRix.ViewModels
{
    public class TmspInventarioActualModel : TmspViewModelCEO, BrilalinComunMVC.ViewModels.ImspAgregarFavoritaModel
    {
        /// <summary>
        /// Backing value for TotalInventario, written only through its string setter, which falls
        /// back to zero when parsing fails.
        /// </summary>
        private decimal FTotalInventario;

        public bool OcultarItemsNoImprimibles { get; set; }

        /// <summary>
        /// A new one-item list is built on each read; with no valuation selected it holds just the
        /// label and a space.
        /// </summary>
        public List<string> EncabezadoConsulta
        {
            get
            {
                //Encabezado a lado de la opción 'Valuación'
                return new List<string>() { "Valuación: "+TipoValuacionSeleccionado };
            }
        }

        public string EncabezadoDetalles
        {
            get
            {
                // Maps the breakdown option to a short column title, e.g. 'Grupo de líneas' gives
                // 'Grupo'; any other value, including null, gives an empty title.
                if (DetallarPorSeleccionado == "Línea de artículos") { return "Línea"; }
                else if (DetallarPorSeleccionado == "Grupo de líneas") { return "Grupo"; }
                else if (DetallarPorSeleccionado == "Almacén") { return "Almacén"; }
                else { return string.Empty; }
            }
        }

        public List<string> Periodos{ get; set; }
        public string PeriodoSeleccionado{get; set;}

        [DisplayName("Valuación:")]
        public List<string> TipoValuacion { get; set; }
        public string TipoValuacionSeleccionado { get; set; }

        public List<string> DetallarPor { get; set; }
        public string DetallarPorSeleccionado { get; set; }
        [DisplayName("Detallar por:")]
        public bool DetallarPorChecked { get; set; }
        
        public int ArticuloId { get; set; }
        public bool VisibilidadSelectorValorUnidades
        {
            get
            {
                // The value/units selector shows only for a single-article query, that is, when a
                // nonzero article id was given.
                return ArticuloId != 0;
            }
        }

        [DisplayName("Fecha final:")]
        public string FechaFinal { get; set; }

        public bool CompararAnioAnterior { get; set; }

        public string InventarioEnSeleccionado { get; set; }
        public bool GraficaVisible { get; set; }

        public string NombreElemento
        {
            get
            {
                // Each read creates an article object, loads it by id through Recuperar and
                // returns its name, so repeated reads in a view repeat that load; a zero id skips
                // the load entirely.
                if (ArticuloId != 0)
                {
                    TmspBoArticulo lArticulo = new TmspBoArticulo();
                    lArticulo.Id = ArticuloId;
                    lArticulo.Recuperar(false);
                    return lArticulo.Nombre;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string UnidadesEnc
        {
            get
            {
                // Lowercases the selection, so 'Unidades' yields 'Inventario en unidades'; null or
                // empty yields an empty header.
                if (!string.IsNullOrEmpty(InventarioEnSeleccionado))
                {
                    return "Inventario en " + InventarioEnSeleccionado.ToLower();
                }
                else { return string.Empty; }
            }
        }

        #region PagerGlobalAgrupador
        public bool MostrarPager
        {
            get
            {
                // Only exactly one page hides the pager; zero pages, or any count above one, shows
                // it.
                return (TotalPaginas == 1) ? false : true;
            }
        }
        #endregion
        public bool ListaDetallesVisible
        {
            get
            {
                // Also checks for null, because ListaDet has a public setter and can be replaced
                // after construction.
                if (ListaDet != null && ListaDet.Count > 0)
                { return true; }
                else { return false; }
            }
        }

        /// <summary>
        /// The getter shows the stored decimal rounded to whole units with group separators in the
        /// current culture, e.g. 1234.6 becomes 1,235 where the comma groups thousands; the setter
        /// parses with the current culture and stores 0 for null or unparsable text instead of
        /// throwing.
        /// </summary>
        public string TotalInventario
        {
            get
            { return FTotalInventario.ToString("#,##0"); }
            set
            {
                try { FTotalInventario = decimal.Parse(value); }
                catch { FTotalInventario = 0; }
            }
        }

        public List<TmspInvItemListaDet1> ListaDet { get; set; }
        [DisplayName("Inventario en:")]
        public List<string> InventarioEn { get; set; }
        public bool CancelarVisible { get; set; }
        public int PaginaActual { get; set; }
        public int TotalPaginas { get; set; }
        public string NombreFavorita { get; set; }
        public bool EsConsultaArticulo { get { return (ArticuloId != 0); } }
        public bool EsConsultaDefault { get; set; }
        
        /// <summary>
        /// Método para buscar si la ACadena se encuentra dentro de la lista DetallarPor
        /// </summary>
        /// <param name="ACadena"></param>
        /// <returns></returns>
        public bool FindDetallarPor(string ACadena)
        {
            // Exact, case-sensitive comparison over the list; DetallarPor must not be null, since
            // its setter is public.
            foreach (string lAnalisis in DetallarPor)
            {
                if (lAnalisis == ACadena)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Periods go in a fixed order; DetallarPor and TipoValuacion start empty until
        /// LlenarListas fills them, and FechaFinal defaults to today on the local clock as
        /// dd/MM/yyyy.
        /// </summary>
        public TmspInventarioActualModel()
        {
            Periodos = new List<string>();
            TipoValuacion = new List<string>();

            Periodos.Add("Del día");
            Periodos.Add("De la semana");
            Periodos.Add("Del mes");
            Periodos.Add("Del año");
            Periodos.Add("Otro");

            DetallarPor = new List<string>();
            InventarioEn = new List<string>() {"Valor","Unidades"};

            FechaFinal = System.DateTime.Now.ToString("dd/MM/yyyy");
            ListaDet = new List<TmspInvItemListaDet1>();
            GraficaVisible = true;
            PaginaActual = 1;
            OcultarItemsNoImprimibles = false;
            EsConsultaDefault = true;
        }
        
        /// <summary>
        /// Método para rellenar la lista 'Detallar por' y la lista de tipos de valuación
        /// </summary>
        /// <param name="AListasSeleccion"></param>
        /// <param name="AEsConsultaArticulo"></param>
        public void LlenarListas(ArrayList AListasSeleccion, bool AEsConsultaArticulo)
        {
            // AListasSeleccion must not be null; entries are matched with ArrayList.IndexOf, so
            // only exact strings count.
            ArrayList lListasSeleccion = AListasSeleccion;
            // Clearing first keeps repeated calls from adding duplicates; options are appended in
            // the fixed order of the checks below, not the input order, e.g. input Almacén then
            // Línea de artículos gives Línea de artículos, Almacén.
            DetallarPor.Clear();
            
            //Checamos los combos de 'Detallar Por'
            if (lListasSeleccion.IndexOf("Línea de artículos") >= 0 && !AEsConsultaArticulo){
                // Line and group breakdowns are offered only when the query is not for a single
                // article; Almacén is offered either way.
                DetallarPor.Add("Línea de artículos");}
            
            if (lListasSeleccion.IndexOf("Grupo de líneas") >= 0 && !AEsConsultaArticulo){
                DetallarPor.Add("Grupo de líneas");}
            
            if (lListasSeleccion.IndexOf("Almacén") >= 0){
                DetallarPor.Add("Almacén");}

            string lTipoValuacion = string.Empty;

            //Buscar el tipo de valuación que esta en base de datos
            TmspBoPreferenciasEmpresaInventarios lPrefEmpInv = new TmspBoPreferenciasEmpresaInventarios();
            // The company inventory preferences are loaded to read the costing method code.
            lPrefEmpInv.Recuperar(false);
            // Codes C, P and U map to their method names; any other code leaves the name empty, so
            // only 'Último costo' ends up offered.
            switch (lPrefEmpInv.MetodoCosteo)
            {
                case "C": lTipoValuacion = "Costo promedio"; break;
                case "P": lTipoValuacion = "PEPS"; break;
                case "U": lTipoValuacion = "UEPS"; break;
            }


            TipoValuacion.Clear();
            if (!String.IsNullOrEmpty(lTipoValuacion)) { TipoValuacion.Add(lTipoValuacion); }
            // 'Último costo' is always added, after the company method when one exists, e.g. code
            // P gives PEPS, Último costo.
            TipoValuacion.Add("Último costo");
        }

        #region Members of ImspAgregarFavoritaModel

        /// <summary>
        /// The explicit interface members forward to the base class values, so callers working
        /// through ImspAgregarFavoritaModel see the same error state as the view.
        /// </summary>
        bool BrilalinComunMVC.ViewModels.ImspAgregarFavoritaModel.ErrorVisible
        {
            get { return base.ErrorVisible; }
        }

        string BrilalinComunMVC.ViewModels.ImspAgregarFavoritaModel.ErrorHtml
        {
            get { return base.ErrorHtml; }
        }

        #endregion
    }
}
