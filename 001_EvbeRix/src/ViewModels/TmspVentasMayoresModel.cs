/*
 * Holds the inputs and results of a top-sales query for an MVC view, optionally scoped to one
 * article or client. It covers period and date range, breakdown option, amount or units, a maximum
 * element count and paging. The constructor seeds the period and unit options and sets both dates
 * to today. LlenarListas then fills the breakdown options from the allowed list, dropping any that
 * do not fit an article or client query. ValidarParametros checks NumMaximoElementos and throws
 * TmspException after pointing FocoId at its input. Header getters build their text from the
 * selected breakdown and from totals stored as decimals.
 */
using BrilalinComun;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using DorreRel;
using BrilalinCxc;

namespace EvbeRix.ViewModels
{
    public class TmspVentasMayoresModel : TmspViewModelCEO, BrilalinComunMVC.ViewModels.ImspAgregarFavoritaModel
    {
        /// <summary>
        /// Messages thrown by ValidarParametros with codes 0 and 1 respectively.
        /// </summary>
        public const string cMensajeMaxNumerico = "El número máximo debe ser un valor numérico entero.";
        public const string cMensajeMin = "El número máximo no debe ser menor a 1.";
        /// <summary>
        /// Backing decimals for the string totals; each setter stores 0 when parsing fails.
        /// </summary>
        private decimal FVentaCantidadTotal;
        private decimal FPorcentajeTotal;
        private decimal FVentaNElementos;

        public bool OcultarItemsNoImprimibles { get; set; }

        /// <summary>
        /// Count shown in EncabezadoTotales; it also decides there whether the noun is singular or
        /// plural.
        /// </summary>
        public int NumTotalElementos{get;set;}

        public string EncabezadoTotales
        {
            get
            {
                // Maps the breakdown option to a plural noun; an unknown or null selection leaves
                // the noun empty, giving e.g. '0 ' with a trailing space.
                string lMensaje = string.Empty;
                switch (DetallarPorSeleccionado)
                {
                    case "Artículo": lMensaje = "artículos"; break;
                    case "Línea de artículos": lMensaje = "líneas"; break;
                    case "Grupo de líneas": lMensaje = "grupos"; break;
                    case "Almacén": lMensaje = "almacenes"; break;
                    case "Cliente": lMensaje = "clientes"; break;
                    case "Tipo de clientes": lMensaje = "tipos"; break;
                    case "Zona de clientes": lMensaje = "zonas"; break;
                    case "Vendedor": lMensaje = "vendedores"; break;
                }
                // With exactly one element the noun becomes singular: most lose their final letter
                // (líneas to línea), while vendedores and almacenes get explicit forms because
                // trimming would give vendedore and almacene; e.g. Zona de clientes gives '1 zona'
                // for one and '3 zonas' for three.
                if (NumTotalElementos == 1)
                {
                    if (lMensaje == "vendedores") { lMensaje = "vendedor"; }
                    else if(lMensaje == "almacenes") { lMensaje = "almacén"; }
                    else if (lMensaje.Length > 0) { lMensaje = lMensaje.Substring(0, lMensaje.Length - 1); }
                }
                return NumTotalElementos.ToString() + " " + lMensaje;
            }
        }

        public string EncabezadoDetalles
        {
            get
            {
                // Column title per breakdown option; anything else, including null, gives an empty
                // title.
                if (DetallarPorSeleccionado == "Artículo") { return "Artículo"; }
                else if (DetallarPorSeleccionado == "Línea de artículos") { return "Línea"; }
                else if (DetallarPorSeleccionado == "Grupo de líneas") { return "Grupo"; }
                else if (DetallarPorSeleccionado == "Almacén") { return "Almacén"; }
                else if (DetallarPorSeleccionado == "Cliente") { return "Cliente"; }
                else if (DetallarPorSeleccionado == "Tipo de clientes") { return "Tipo"; }
                else if (DetallarPorSeleccionado == "Zona de clientes") { return "Zona"; }
                else if (DetallarPorSeleccionado == "Vendedor") { return "Vendedor"; }
                else { return string.Empty; } 
            }
        }
        
        public List<string> Periodos { get; set; }

        public bool VisSegundaLineaEnc
        {
            get
            {
                // Compares the formatted strings, so totals that round to the same whole number
                // count as equal; e.g. 1000.2 and 1000.4 both show as 1,000 and give false.
                return VentaCantidadTotal != VentaNElementos;
            }
        }
        
        public string PeriodoSeleccionado{get;set;}

        public List<string> DetallarPor { get; set; }
        public string DetallarPorSeleccionado { get; set; }

        public int ArticuloId { get; set; }
        public int ClienteId { get; set; }
        public bool VisibilidadSelectorImporteUnidades
        {
            get
            {
                // The Importe/Unidades selector shows only for an article query; a client-only
                // query hides it.
                return ArticuloId != 0;
            }
        }

        [DisplayName("Fecha inicial:")]
        public string FechaInicial { get; set; }
        [DisplayName("Fecha final:")]
        public string FechaFinal { get; set; }

        public string VentasEnSeleccionado { get; set; }

        public string NombreElemento
        {
            get
            {
                // The article wins when both ids are set; each read builds a business object,
                // loads it by id through Recuperar and returns its name, so repeated reads repeat
                // the load.
                if (ArticuloId != 0)
                {
                    TmspBoArticulo lArticulo = new TmspBoArticulo();
                    lArticulo.Id = ArticuloId;
                    lArticulo.Recuperar(false);
                    return lArticulo.Nombre;
                }
                else if(ClienteId != 0)
                {
                    TmspBoCliente lCliente = new TmspBoCliente();
                    lCliente.Id = ClienteId;
                    lCliente.Recuperar(false); 
                    return lCliente.Nombre;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        
        public string PeriodoEnc { get; set; }

        public string UnidadesEnc
        {
            get
            {
                // Only null gives an empty header; otherwise the selection is lowercased, e.g.
                // Importe gives 'Ventas en importe'.
                if (VentasEnSeleccionado != null)
                {
                    return "Ventas en " + VentasEnSeleccionado.ToLower();
                }
                else { return string.Empty; }
            }
        }

        #region PagerGlobalAgrupador
        public bool MostrarPager
        {
            get
            {
                // A single page hides the pager; zero pages, or more than one, shows it.
                return (TotalPaginas == 1)? false : true;
            }
        }
        #endregion
        public bool ListaDetallesVisible
        {
            get
            {
                // False for a null list as well as an empty one.
                if(ListaDet != null && ListaDet.Count > 0)
                { return true; }
                else { return false; }
            }
        }

        /// <summary>
        /// Whole units with group separators in the current culture; the setter parses with the
        /// current culture and stores 0 on failure.
        /// </summary>
        public string VentaCantidadTotal
        {
            get
            { return FVentaCantidadTotal.ToString("#,##0"); }
            set
            {
                try { FVentaCantidadTotal = decimal.Parse(value); }
                catch { FVentaCantidadTotal = 0; }
            }
        }
        public string PorcentajeTotal {
            get {
                // Two decimals and no grouping: 12.347 shows as 12.35 and 1234.5 as 1234.50.
                return FPorcentajeTotal.ToString("##0.00");
            }
            set {
                try { FPorcentajeTotal = decimal.Parse(value); }
                catch { FPorcentajeTotal = 0; }
            }
        }
        /// <summary>
        /// Same format and parse fallback as VentaCantidadTotal, against which VisSegundaLineaEnc
        /// compares it.
        /// </summary>
        public string VentaNElementos
        {
            get
            { return FVentaNElementos.ToString("#,##0"); }
            set
            {
                try { FVentaNElementos = decimal.Parse(value); }
                catch { FVentaNElementos = 0; }
            }
        }
        
        public List<TmspVentasItemListaDet2> ListaDet { get; set; }
        
        [DisplayName("Ventas en:")]
        public List<string> VentasEn { get; set; }
        public bool CancelarVisible { get; set; }
        public int PaginaActual { get; set; }
        public int TotalPaginas { get; set; }
        public string NombreFavorita { get; set; }
        /// <summary>
        /// Kept as raw text; ValidarParametros checks that it parses as an integer of at least 1.
        /// </summary>
        public string NumMaximoElementos { get; set; }
        /// <summary>
        /// True when either id is nonzero.
        /// </summary>
        public bool EsConsultaClienteOArticulo { get { return (ClienteId != 0 || ArticuloId != 0); } }
        public bool EsConsultaDefault { get; set; }
        /// <summary>
        /// Método para buscar si la ACadena se encuentra dentro de la lista DetallarPor
        /// </summary>
        /// <param name="ACadena"></param>
        /// <returns></returns>
        public bool FindDetallarPor(string ACadena)
        {
            // Exact, case-sensitive match; DetallarPor must not be null.
            foreach (string lDetalle in DetallarPor)
            {
                if (lDetalle == ACadena)
                {
                    return true;
                }
            }
            return false;
        }

        public TmspVentasMayoresModel()
        {
            // Periods come in a fixed order and both dates default to today on the local clock as
            // dd/MM/yyyy; DetallarPor stays empty until LlenarListas runs.
            Periodos = new List<string>(){"Del día","De la semana","Del mes","Del año","Otro"};
            DetallarPor = new List<string>();
            VentasEn = new List<string>() {"Importe","Unidades"};
            FechaInicial = System.DateTime.Now.ToString("dd/MM/yyyy");
            FechaFinal = System.DateTime.Now.ToString("dd/MM/yyyy");
            ListaDet = new List<TmspVentasItemListaDet2>();
            PaginaActual = 1;
            OcultarItemsNoImprimibles = false;
            EsConsultaDefault = true;
        }
        /// <summary>
        /// Método para rellenar la lista 'Detallar por'
        /// </summary>
        /// <param name="AListasSeleccion"></param>            
        public void LlenarListas(ArrayList AListasSeleccion, bool AEsConsultaArticulo, bool AEsConsultaCliente)
        {
            // AListasSeleccion must not be null; options are matched as exact strings and appended
            // in the fixed order of the checks, so the result order does not depend on the input
            // order.
            ArrayList lListasSeleccion = AListasSeleccion;
            // Clearing first keeps repeated calls from adding duplicates.
            DetallarPor.Clear();
            // Article, line and group options are dropped for an article query, and client, type
            // and zone options for a client query; Almacén and Vendedor are kept whenever offered,
            // e.g. an article query given Artículo, Cliente and Vendedor yields Cliente, Vendedor.
            if (lListasSeleccion.IndexOf("Artículo") >= 0 && !AEsConsultaArticulo){
                DetallarPor.Add("Artículo");}
            
            if (lListasSeleccion.IndexOf("Línea de artículos") >= 0 && !AEsConsultaArticulo){
                DetallarPor.Add("Línea de artículos");}
            
            if (lListasSeleccion.IndexOf("Grupo de líneas") >= 0 && !AEsConsultaArticulo){
                DetallarPor.Add("Grupo de líneas");}
            
            if (lListasSeleccion.IndexOf("Almacén") >= 0){
                DetallarPor.Add("Almacén");}
            
            if (lListasSeleccion.IndexOf("Cliente") >= 0 && !AEsConsultaCliente){
                DetallarPor.Add("Cliente");}
            
            if (lListasSeleccion.IndexOf("Tipo de clientes") >= 0 && !AEsConsultaCliente){
                DetallarPor.Add("Tipo de clientes");}
            
            if (lListasSeleccion.IndexOf("Zona de clientes") >= 0 && !AEsConsultaCliente){
                DetallarPor.Add("Zona de clientes");}
            
            // Unlike the yearly model, no default selection is chosen here, so
            // DetallarPorSeleccionado keeps whatever value it already had.
            if (lListasSeleccion.IndexOf("Vendedor") >= 0){
                DetallarPor.Add("Vendedor");}
        }

        #region ValidacionParámetros
        /// <summary>
        /// Método para validar el componente 'NumMaximoElementos'
        /// </summary>
        public void ValidarParametros()
        {
            int lNumero;
            // TryParse rejects null, empty, fractional or out-of-range text; such input points
            // FocoId at the count input and throws with code 0.
            if (!Int32.TryParse(NumMaximoElementos, out lNumero))
            { 
                this.FocoId = "txtbxNumMax";
                throw new TmspException(cMensajeMaxNumerico, 0, "TmspVentasAnioModel.Validar");
            }
            else if (lNumero < 1) 
            {
                // Zero or negative counts throw with code 1, e.g. '0' fails while '1' passes.
                FocoId = "txtbxNumMax";
                throw new TmspException(cMensajeMin, 1, "TmspVentasAnioModel.Validar");
            }
        }
        #endregion
        #region Members of ImspAgregarFavoritaModel

        /// <summary>
        /// The explicit interface members forward to the base class values, so callers using
        /// ImspAgregarFavoritaModel see the same error state.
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
