using System;

namespace EvbeRix.ViewModels
{
    /// <summary>
    /// Clase para ser usada en la lista de resultados 
    /// </summary>
    public class TmspVentasItemListaDet1
    {
        /// <summary>
        /// One result row for the sales-by-year list.
        /// </summary>
        private string FNombre;
        private decimal FVentaCantidadActual;
        private decimal FPerc;
        private decimal FVentaCantidadAnterior;

        /// <summary>
        /// Propiedad para guardar el nombre de la línea de artículos, categoria cte, artículo, etc.
        /// </summary>
        public string Nombre
        {
            set { FNombre = value; }
            
            get 
            {
                // A blank name is shown as a single space so the table cell is not left empty.
                if (String.IsNullOrEmpty(FNombre))
                { return " "; }
                else { return FNombre; }
                 }
        }
        public string VentaCantidadActual
        {
            get
            { return FVentaCantidadActual.ToString("#,##0"); }
            set
            {
                // Unparsable text becomes 0; the value is shown rounded to a whole number with
                // thousands separators.
                try { FVentaCantidadActual = decimal.Parse(value); }
                catch { FVentaCantidadActual = 0; }
            }
        }
        /// <summary>
        /// Propiedad que convierte el dato 'Perc' a una cadena configurada
        /// </summary>
        public string Perc
        {
            get
            {
                // Percent shown with two decimals and thousands separators, e.g. 1234.5 shows as
                // "1,234.50".
                return FPerc.ToString("#,##0.00");
            }
            set
            {
                try { FPerc = decimal.Parse(value); }
                catch { FPerc = 0; }
            }
        }

        /// <summary>
        /// Propiedad que convierte el dato 'VentaCantidadAnterior' a una cadena configurada
        /// </summary>
        public string VentaCantidadAnterior
        {
            get
            {
                return FVentaCantidadAnterior.ToString("#,##0");
            }
            set
            {
                try { FVentaCantidadAnterior = decimal.Parse(value); }
                catch { FVentaCantidadAnterior = 0; }
            }
        }
    }
    
    /// <summary>
    /// Clase con una propiedad extra para ser usada en la lista de resultados 
    /// de la opción: ventas mayores
    /// </summary>
    public class TmspVentasItemListaDet2
    {
        /// <summary>
        /// Unlike TmspVentasItemListaDet1, Nombre here has no blank substitution, so null passes
        /// through.
        /// </summary>
        private decimal FVentaCantidad;
        private decimal FPerc;
        public string Nombre { get; set; }

        /// <summary>
        /// Propiedad que convierte el dato 'VentaCantidad' a una cadena configurada
        /// </summary>
        public string VentaCantidad
        {
            get
            {
                return FVentaCantidad.ToString("#,##0");
            }
            set
            {
                // Unparsable text becomes 0 instead of an exception.
                try { FVentaCantidad = decimal.Parse(value); }
                catch { FVentaCantidad = 0; }
            }
        }
        /// <summary>
        /// Propiedad que convierte el dato 'Perc' a una cadena configurada
        /// </summary>
        public string Perc
        {
            get
            {
                return FPerc.ToString("#,##0.00");
            }
            set
            {
                try { FPerc = decimal.Parse(value); }
                catch { FPerc = 0; }
            }
        }
    }
}
