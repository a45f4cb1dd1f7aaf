/*
 * Holds the inputs and results of a yearly sales query for an MVC view, optionally scoped to one
 * article or one client. LlenarListas fills the 'Analizar por' options and picks the first one
 * when none is selected. It then refills the Filtro dictionary for that choice through a helper,
 * so it must run after any change to the selection. ValidarParametros checks AnioConsulta against
 * 1900 and the database server's current year, and throws TmspException with a control id in
 * FocoId. Totals are stored as decimals and exposed as formatted strings; the name and year
 * getters may reach the database on each read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using BrilalinComun;
using DorreRel;
using BrilalinCxc;
using EvbeRix.Controllers;


namespace EvbeRix.ViewModels
{
    public class TmspVentasAnioModel : TmspViewModelCEO, BrilalinComunMVC.ViewModels.ImspAgregarFavoritaModel
    {
        /// <summary>
        /// Validation messages; ValidarParametros appends the bound and a period to the min and max
        /// ones.
        /// </summary>
        public const string cMensajeAnioNumerico = "El año debe ser un valor numérico.";
        public const int cAnioMenor = 1900;
        public const string cMensajeAnioMenorA = "El año no debe ser menor a " ;
        public const string cMensajeAnioMayorA = "El año no debe ser mayor a  " ;
        /// <summary>
        /// Backing decimals for the string totals below; each string setter stores 0 when parsing
        /// fails.
        /// </summary>
        private decimal FVentaCantidadActual;
        private decimal FPorcentajeTotal;
        private decimal FVentaAnteriorTot;
        #region Propiedades
         
        /// <summary>
        /// Propiedad de sólo lectura para obtener el año máximo del servidor de base de datos
        /// </summary>
        public int AnioMayor
        {
            get
            {
                try
                {
                    // Each access queries the server again; ValidarParametros reads it once into a
                    // local, so its comparison and its message use the same year.
                    DateTime fechaServidor = TmspInfoServerBd.GetFechaHoraServer();
                    return fechaServidor.Year;
                }
                catch
                {
                    return 2050;  //Se da el juego para que la aplicación no truene si el servidor de
                    //bases de datos no estuviera activo
                }
            }
        }

        public bool OcultarItemsNoImprimibles { set; get; }
        public string EncabezadoDetalles
        {
            get
            {
                // Unknown or null selection falls through to "Línea".
                if (AnalizarPorSeleccionado == "Línea de artículos") { return "Línea"; }
                if (AnalizarPorSeleccionado == "Grupo de líneas"){ return "Grupo"; }
                if (AnalizarPorSeleccionado == "Zona de clientes") { return "Zona"; }
                if (AnalizarPorSeleccionado == "Tipo de clientes") { return "Tipo"; }
                if (AnalizarPorSeleccionado == "Almacén") { return "Almacén"; }
                else { return "Línea"; }
            }
        }
        public List<string> AnalizarPor { get; set; }
        
        /// <summary>
        /// Propiedad para guardar la opción elegida en combo 'Analizar por'
        /// </summary>
        public string AnalizarPorSeleccionado { get; set; }
        
        /// <summary>
        /// Propiedad para guardar el estado de checkbox 'Analizar por'
        /// </summary>
        [DisplayName("Analizar por:")]
        public bool AnalizarPorChecked { get; set; }
        
        /// <summary>
        /// Propiedad de tipo diccionario para llenar la lista 'Filtro'
        /// </summary>
        public Dictionary<int, string> Filtro { set; get; }
        
        public int IdFiltroSeleccionado { get; set; }
        
        //Procedencia de consulta
        public int ArticuloId { get; set; }
        public int ClienteId { get; set; }
        
        public bool VisibilidadSelectorImporteUnidades
        {
            get
            {
                // The Importe/Unidades selector shows only when the query is for an article; a
                // client-only query hides it.
                return ArticuloId != 0;
            }
        }

        public bool CompararAnioAnterior { get; set; }

        public string VentasEnSeleccionado { get; set; }

        public string NombreElemento
        {
            get
            {
                // The article takes precedence, so when both ids are set only the article is
                // loaded; each read builds a business object, loads it by id through Recuperar and
                // returns its name, so repeated reads repeat the load.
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
        public string FiltrosEnc
        {
            // Joins the column title with NombreFiltro, e.g. 'Zona de clientes' with filter name
            // Norte gives 'Zona: Norte'; a null filter name leaves 'Zona: '.
            get { return EncabezadoDetalles + ": " + NombreFiltro; }
        }
        public string NombreFiltro { get; set; }
        
        /// <summary>
        /// Propiedad para exponer el encabezado a lado de 'Ventas en'
        /// </summary>
        public string UnidadesEnc
        {
            get
            {
                // Only null gives an empty header; an empty selection still gives 'Ventas en ',
                // unlike the inventory model, which checks for empty as well.
                if (VentasEnSeleccionado != null)
                { return "Ventas en " + VentasEnSeleccionado.ToLower(); }
                else { return string.Empty; }
            }
        }
        /// <summary>
        /// Propiedad para ocultar la lista de resultados
        /// </summary>
        public bool ListaDetallesVisible
        {
            get
            {
                // False for a null list as well as an empty one.
                if (ListaDet != null && ListaDet.Count > 0){ return true; }
                else { return false; }
            }
        }

        /// <summary>
        /// Rounded to whole units with group separators in the current culture; the setter parses
        /// with the current culture and stores 0 for null or bad text.
        /// </summary>
        public string VentaCantidadActual
        {
            get
            {
                return FVentaCantidadActual.ToString("#,##0");
                }
            set
            {
                try { FVentaCantidadActual = decimal.Parse(value); }
                catch { FVentaCantidadActual = 0; }
            }
        }
        public string PorcentajeTotal {
            get {
                // Two decimals and no grouping, e.g. 12.347 shows as 12.35, 1234.5 as 1234.50 and
                // 0 as 0.00.
                return FPorcentajeTotal.ToString("##0.00");
            }
            set  {
                try { FPorcentajeTotal = decimal.Parse(value); }
                catch { FPorcentajeTotal = 0; }
            }
        }
        public string VentaAnteriorTot
        {
            get
            {
                // Same whole-unit format and parse fallback as VentaCantidadActual.
                return FVentaAnteriorTot.ToString("#,##0");
                }
            set
            {
                try { FVentaAnteriorTot = decimal.Parse(value); }
                catch { FVentaAnteriorTot = 0; }
            }
        }
        public List<TmspVentasItemListaDet1> ListaDet { get; set; }
        
        [DisplayName("Ventas en:")]
        public List<string> VentasEn { get; set; }
        public bool CancelarVisible { get; set; }
       public string NombreFavorita { get; set; }
        [DisplayName("Año:")]
        public string AnioConsulta { get; set; }
        /// <summary>
        /// Propiedad de sólo lectura para obtener la cadena del año anterior a 
        /// 'AnioConsulta'
        /// </summary>
        public string AnioPrevioConsulta
        {
            get
            {
                int anio;
                // A numeric year N gives N-1 as text in the current culture; text that does not
                // parse, including null, is returned unchanged, so the header shows the raw input.
                if (int.TryParse(AnioConsulta, out anio))
                {
                    return (--anio).ToString(CultureInfo.CurrentCulture);
                }
                else { return AnioConsulta; }
            }
        }
        /// <summary>
        /// True when either id is nonzero, so a query scoped to a client counts the same as one
        /// scoped to an article.
        /// </summary>
        public bool EsConsultaClienteOArticulo { get { return (ClienteId != 0 || ArticuloId != 0); } }
        public bool EsConsultaDefault { get; set; }
#endregion
        /// <summary>
        /// Método para buscar si la ACadena se encuentra dentro de la lista AnalizarPor
        /// </summary>
        /// <param name="ACadena"></param>
        /// <returns></returns>
        public bool FindAnalizarPor(string ACadena)
        {
            // Exact, case-sensitive comparison; AnalizarPor must not be null.
            foreach (string lAnalisis in AnalizarPor)
            {
                if (lAnalisis == ACadena)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// AnalizarPor and Filtro start empty until LlenarListas runs; unlike the other query
        /// models, no period, date or paging is set here, and EsConsultaDefault keeps its default
        /// of false.
        /// </summary>
        public TmspVentasAnioModel()
        {
            AnalizarPor = new List<string>();
            Filtro = new Dictionary<int, string>();
            VentasEn = new List<string>() { "Importe", "Unidades" };
            ListaDet = new List<TmspVentasItemListaDet1>();
            
            OcultarItemsNoImprimibles = false;
        }

       
        /// <summary>
        /// Método para validar componentes 'AnioConsulta'
        /// </summary>
        public void ValidarParametros()
        {
            int anio;
            //Método para validar que se haya introducido un número, no una cadena
            if (!int.TryParse(AnioConsulta, out anio))
            {
                // FocoId names the year input so the view can focus it; it is set before each
                // throw because the exception ends the method.
                FocoId = "spnbxAnio";
                // Code 0 marks a non-numeric year; this check must run first, because the
                // Int32.Parse calls below would otherwise throw FormatException on the same text.
                throw new TmspException(cMensajeAnioNumerico, 0, "TmspVentasAnioModel.Validar");
            }
            //Método para validar que no sea menor a cAnioMenor
            if (Int32.Parse(AnioConsulta) < cAnioMenor)
            {
                FocoId = "spnbxAnio";
                // Code 1, e.g. '1899' fails with the minimum message ending in 1900, while '1900'
                // passes.
                throw new TmspException(cMensajeAnioMenorA + cAnioMenor.ToString()
                    +".", 1, "TmspVentasAnioModel.Validar");
            }
            // Método para validar que no sea mayor a AnioMayor
            int mYear = AnioMayor;
            // The bound is the server year read once into mYear; if the server is unreachable,
            // AnioMayor's fallback becomes the bound instead.
            if (Int32.Parse(AnioConsulta) > mYear)
            {
                FocoId = "spnbxAnio";
                // Code 2 for a year past the bound; the codes 0, 1 and 2 follow the order in which
                // the checks run.
                throw new TmspException(cMensajeAnioMayorA + mYear.ToString() + ".", 2, "TmspVentasAnioModel.Validar");
            }

        }
        
        /// <summary>
        /// Método para rellenar la lista 'Analizar por'
        /// </summary>
        /// <param name="AListasSeleccion"></param>
        public void LlenarListas(ArrayList AListasSeleccion, bool AEsConsultaArticulo, bool AEsConsultaCliente)
        {
            // AListasSeleccion must not be null; options are matched as exact strings and appended
            // in the fixed order of the checks, not the input order.
            ArrayList lListasSeleccion = AListasSeleccion;
            // Clearing first keeps repeated calls from adding duplicates.
            AnalizarPor.Clear();
            // Article-based breakdowns are skipped for an article query and client-based ones for
            // a client query, while Almacén is kept whenever offered; e.g. a client query given
            // all five options yields Línea de artículos, Grupo de líneas, Almacén.
            if (lListasSeleccion.IndexOf("Línea de artículos") >= 0 && !AEsConsultaArticulo){
                AnalizarPor.Add("Línea de artículos");}
            
            if (lListasSeleccion.IndexOf("Grupo de líneas") >= 0 && !AEsConsultaArticulo){
                AnalizarPor.Add("Grupo de líneas");}
            
            if (lListasSeleccion.IndexOf("Tipo de clientes") >= 0 && !AEsConsultaCliente) {
                AnalizarPor.Add("Tipo de clientes"); }

            if (lListasSeleccion.IndexOf("Zona de clientes") >= 0 && !AEsConsultaCliente){
                AnalizarPor.Add("Zona de clientes");}

            if(lListasSeleccion.IndexOf("Almacén") >= 0){
                AnalizarPor.Add("Almacén"); }

            // An existing selection is kept even if it is no longer in AnalizarPor; only a null or
            // empty selection is replaced by the first option.
            if (AnalizarPor.Count > 0 && string.IsNullOrEmpty(AnalizarPorSeleccionado))
            { 
                AnalizarPorSeleccionado = AnalizarPor[0]; 
            }
            
            //Método para llenar la lista de 'Filtros'
            TmspHelperListasSeleccion helper = new TmspHelperListasSeleccion();
            // Filtro is cleared and refilled by the helper for the current selection, so this must
            // follow the default selection above; the helper fills this same dictionary instance.
            Filtro.Clear();
            helper.LlenarFiltrosAnalizarPor(AnalizarPorSeleccionado, Filtro);
        }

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
