/*
 * Carries what an article page shows: price lists, volume-discount policies and their detail,
 * stock lists and last purchase prices, each with its own pager, visibility flags and error
 * message. Amounts are stored as decimals and formatted by read-only *Str properties, and several
 * flags are derived from list contents or error text rather than stored. The constructor gives all
 * five lists empty instances and starts both pagers on page 1. FocoEnMeses and ScrollPolsVol set
 * the base class's FocoId and ScrollId to fixed element ids.
 */
using System.Collections.Generic;
using BrilalinComun;
using BrilalinComunMVC;

namespace EvbeRix.ViewModels
{
    public class TmspExistenciasPreciosModel : TmspViewModelCEO
    {
        public int IdArticulo { get; set; }

        public bool MostrarPolsVol { get; set; }
        public string IdPoliticaVolSel { get; set; }

        /// <summary>
        /// The pager shows for any page count other than exactly 1, so the default count of 0 also
        /// shows it.
        /// </summary>
        public bool MostrarPagerExist { get { return TotalPaginasExistencias != 1; } }
        public int PaginaActualExistencias { get; set; }
        public int TotalPaginasExistencias { get; set; }

        /// <summary>
        /// Same rule as the stock pager: TotalPaginasPrecios of 0 or 2 and above shows it, and only
        /// 1 hides it.
        /// </summary>
        public bool MostrarPagerPrecios { get { return TotalPaginasPrecios != 1; } }
        public int PaginaActualPrecios { get; set; }
        public int TotalPaginasPrecios { get; set; }

        public int IdProveedorSeleccionado { get; set; }
        public string NombreProveedorSeleccionado { get; set; }
        public string FechaCompraDoctoSeleccionado { get; set; }
        
        public List<TmspListaPreciosItem> ListaPrecios { get; set; }
        public List<TmspValorDescripcion> ListaPoliticasDescVolumen { get; set; }
        public List<TmspDetallePolVolItem> ListaDetallePoliticasDescVolumen { get; set; }
        public List<TmspExistenciaItem> ListaExistencia { get; set; }
        public List<TmspPreciosCompraItem> ListaPreciosCompra { get; set; }

        public string NombreArticulo { get; set; }
        public decimal ExistenciaGral { get; set; }
        /// <summary>
        /// The format groups thousands and keeps up to five decimals, dropping trailing zeros:
        /// 1234.5 gives "1,234.5" and 0 gives "0", with separators from the current culture.
        /// </summary>
        public string ExistenciaGralStr { get { return ExistenciaGral.ToString("#,#0.#####"); } }
        public string UVentaExistencia { get; set; }
        public decimal PrecioLista { get; set; }
        /// <summary>
        /// The "$" is a literal prefix whatever MonedaPrecio holds, and "0.00####" keeps two to six
        /// decimals: 1234.5 gives "$1,234.50" and 1.1234567 gives "$1.123457".
        /// </summary>
        public string PrecioListaStr { get { return PrecioLista.ToString("$#,#0.00####"); } }
        public string MonedaPrecio { get; set; }
        public decimal PrecioUltimaCompra { get; set; }
        public string PrecioUltimaCompraStr { get { return PrecioUltimaCompra.ToString("$#,#0.00####"); } }
        public string MonedaUltCompra { get; set; }
        public bool OcultarItemsNoImprimibles { get; set; }

        public decimal ExistenciaDisponible { get; set; }
        public string ExistenciaDisponibleStr { get { return ExistenciaDisponible.ToString("#,#0.#####"); } }
        public string UVtaPnlEx { get; set; }
        public decimal PorRecibir { get; set; }
        public string PorRecibirStr { get { return PorRecibir.ToString("#,#0.#####"); } }
        public decimal PorSurtir { get; set; }
        public string PorSurtirStr { get { return PorSurtir.ToString("#,#0.#####"); } }
        

        public string TotalAlmacenes { get; set; }
        public string TotalListaPrecios { get; set; }
        /// <summary>
        /// Derived on each read: true only when the list is non-null and holds at least one item.
        /// ListaPreciosVisible below follows the same rule for ListaPrecios.
        /// </summary>
        public bool ListaPreciosUltCompraVisible { get { return this.ListaPreciosCompra != null && this.ListaPreciosCompra.Count > 0 ? true : false; } }
        public bool PanelListaPreciosUltCompraVisible { get; set; }
        public bool AnclaListaPreciosUltCompraVisible { get; set; }

        public bool ListaPreciosVisible { get { return ListaPrecios != null && ListaPrecios.Count > 0 ? true : false; } }
        public bool PanelListaPreciosVisible { get; set; }
        public bool AnclaListaPreciosVisible { get; set; }

        /// <summary>
        /// Unlike the two price-list flags, ListaExistenciaVisible is stored, so the caller must
        /// set it after loading ListaExistencia.
        /// </summary>
        public bool ListaExistenciaVisible { get; set; }
        public bool PanelExistenciaVisible { get; set; }
        public bool AnclaExistenciaVisible { get; set; }

        public string MensajePreciosCompra { get; set; }
        public bool UltimosMesesSeleccionado { get; set; }
        public string UltimosMeses { get; set; }
        public string TotalProveedores { get; set; }

        public string ErrorPreciosCompra { get; set; }
        /// <summary>
        /// Each of the three Ocurre* flags is true whenever its matching Error* text is non-empty,
        /// so setting the message alone marks the error.
        /// </summary>
        public bool OcurreErrorPreciosCompra { get { return ! string.IsNullOrEmpty(ErrorPreciosCompra); } }

        public string ErrorListaPrecios { get; set; }
        public bool OcurreErrorListaPrecios { get { return !string.IsNullOrEmpty(ErrorListaPrecios); } }

        public string ErrorExistencia { get; set; }
        public bool OcurreErrorExistencia { get { return !string.IsNullOrEmpty(ErrorExistencia); } }

        public bool PnlGeneralVisible { get; set; }
        public bool PnlPoliticasVolVisible { get; set; }

        public bool DatoListaPreciosVisible { get; set; }
        public bool DatoExistenciaVisible { get; set; }
        public bool DatoUltimaCompraVisible { get; set; }

        public TmspExistenciasPreciosModel() : base()
        {
            // The lists start empty rather than null, so views can enumerate them before any data
            // is loaded.
            this.ListaPrecios = new List<TmspListaPreciosItem>();
            this.ListaPoliticasDescVolumen = new List<TmspValorDescripcion>();
            this.ListaExistencia = new List<TmspExistenciaItem>();
            this.ListaPreciosCompra = new List<TmspPreciosCompraItem>();
            this.ListaDetallePoliticasDescVolumen = new List<TmspDetallePolVolItem>();

            // Both pagers start on page 1. MostrarPolsVol is set to false explicitly, which
            // matches its default.
            this.PaginaActualExistencias = 1;
            this.PaginaActualPrecios = 1;
            this.MostrarPolsVol = false;
        }

        public void FocoEnMeses()
        {
            this.FocoId = "UltimosMeses";
        }

        public void ScrollPolsVol()
        {
            this.ScrollId = "politicasvol";
        }
    }
}
