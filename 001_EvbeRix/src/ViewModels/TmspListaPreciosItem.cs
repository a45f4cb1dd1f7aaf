/*
 * One price-list row; PreciosStr shows Precio with two to six decimals and no currency symbol.
 */
using BrilalinComun;

namespace EvbeRix.ViewModels
{
    public class TmspListaPreciosItem
    {
        public string NombreLista { get; set; }

        public decimal Precio { get; set; }
        public string PreciosStr { get { return Precio.ToString("#,#0.00####"); } }

        public string Moneda { get; set; }
    }
}
