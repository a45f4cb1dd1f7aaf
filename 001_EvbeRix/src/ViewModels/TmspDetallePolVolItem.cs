/*
 * Holds a discount percentage shown with two to six decimals (5 prints "5.00") and units shown
 * with up to five decimals (10 prints "10").
 */
using System;

namespace EvbeRix.ViewModels
{
    public class TmspDetallePolVolItem
    {
        public Decimal PercDescuento { get; set; }
        public String PercDescuentoStr { get { return PercDescuento.ToString("#,#0.00####"); } }
        public Decimal Unidades { get; set; }
        public String UnidadesStr { get { return Unidades.ToString("#,#0.#####"); } }
    }
}
