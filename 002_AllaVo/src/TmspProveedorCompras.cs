/*
 * Carries the inputs and result of a supplier purchase-total query: ProveedorId, a date range,
 * TipoCompra and the resulting Monto. Inicializar resets the range to DateTime.MinValue through
 * DateTime.MaxValue and zeroes the ID, so the constructor sets the ID afterwards.
 */
using System;

namespace AllaVo
{
    /// <summary>
    ///     Compras de un proveedor.
    /// </summary>
    public class TmspProveedorCompras
    {
        public decimal Monto { get; set; }

        public DateTime FechaInicial { get; set; }
        public DateTime FechaFinal { get; set; }

        public int ProveedorId { get; set; }

        public TmspTiposComunesCxp.TmspTipoCompra TipoCompra { get; set; }

        public TmspProveedorCompras(int AProveedorId)
        {
            Inicializar();
            ProveedorId = AProveedorId;
        }

        public void Inicializar()
        {
            Monto = 0;
            ProveedorId = 0;
            FechaInicial = DateTime.MinValue;
            FechaFinal = DateTime.MaxValue;
        }
    }
}
