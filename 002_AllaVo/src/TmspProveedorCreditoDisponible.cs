/*
 * Holds a supplier's available credit in Monto. TieneCredito returns false for every instance,
 * whatever Monto holds. The constructor sets ProveedorId after Inicializar, which zeroes both
 * fields.
 */
namespace AllaVo
{
    /// <summary>
    ///     Crédito disponible de un proveedor.
    /// </summary>
    public class TmspProveedorCreditoDisponible
    {
        public decimal Monto { get; set; }

        public int ProveedorId { get; set; }

        public bool TieneCredito
        {
            get { return false; }
        }

        public TmspProveedorCreditoDisponible(int AProveedorId)
        {
            Inicializar();
            ProveedorId = AProveedorId;
        }

        public void Inicializar()
        {
            Monto = 0;
            ProveedorId = 0;
        }
    }
}
