/*
 * One supplier row of purchase prices: supplier, last purchase date, price, discount and currency,
 * plus the purchase unit and its content used for a unit breakdown. Read-only *Str properties
 * format each value for display.
 */
using System;
using BrilalinComun;

namespace EvbeRix.ViewModels
{
    public class TmspPreciosCompraItem
    {
        public string Proveedor { get; set; }
        public int IdProveedor { get; set; }

        public DateTime FechaUltimaCompra { get; set; }
        public string FechaUltimaCompraStr { get { return FechaUltimaCompra.ToString("dd/MMM/yyyy"); } }

        public decimal Precio { get; set; }
        public string PrecioStr { get { return Precio.ToString("$#,##0.00####"); } }

        public string MonedaPrecio { get; set; }

        public decimal Descuento { get; set; }
        public string DescuentoStr { get { return Descuento.ToString("##0.00####"); } }

        public string PrecioPorUnidCompra { get; set; }
        public bool AplicaPolDesc { get; set; }

        public decimal EtPrecioUltimaCompra { get; set; }
        public string EtUnidadCompraUltimaCompra { get; set; }
        /// <summary>
        /// Empty when no unit is set; otherwise the trimmed unit is wrapped in slashes, e.g. " box
        /// " becomes "/box/".
        /// </summary>
        public string EtUnidadCompraUltimaCompraStr { get { return string.IsNullOrEmpty(EtUnidadCompraUltimaCompra) ? string.Empty : "/" + EtUnidadCompraUltimaCompra.Trim() + "/"; } }
        public decimal EtContenidoUnidadMedidaUltimaCompra { get; set; }
        public string EtUMedPnlUltCompra { get; set; }
        public string EtPrecioUltimaCompraStr { get { return EtPrecioUltimaCompra.ToString("$#,#0.00####"); } }
        /// <summary>
        /// The "#" format prints no digits for zero, so a content of 0 shows as an empty string,
        /// while 12.6 rounds to "13".
        /// </summary>
        public string EtContenidoUnidadMedidaUltimaCompraStr { get { return EtContenidoUnidadMedidaUltimaCompra.ToString("#"); } }

        /// <summary>
        /// True when the purchase unit and the panel unit differ after trimming; both must be set
        /// before this is read, since Trim is called on each.
        /// </summary>
        public bool VisibilidadDesgloseUltimaCompra { get { return EtUnidadCompraUltimaCompra.Trim() != EtUMedPnlUltCompra.Trim() ? true : false; } }

        public bool MostrarLigaDesctoVol { get; set; }
    }
}
