/*
 * Holds a supplier's advance-payment balance in Monto. Inicializar zeroes Monto and ProveedorId,
 * so the constructor assigns the ID only after calling it.
 */
namespace AllaVo
{
    /// <summary>
    ///     Saldo de anticipo de un proveedor.
    /// </summary>
    public class TmspProveedorSaldoAnticipo
    {
        public decimal Monto { get; set; }

        public int ProveedorId { get; set; }

        public TmspProveedorSaldoAnticipo(int AProveedorId)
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
