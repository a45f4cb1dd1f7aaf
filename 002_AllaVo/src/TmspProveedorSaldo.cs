/*
 * Holds a supplier's accounts-payable balance. The constructor sets ProveedorId after Inicializar,
 * which zeroes both the ID and Monto.
 */
namespace AllaVo
{
    /// <summary>
    ///     Saldo de un proveedor.
    /// </summary>
    public class TmspProveedorSaldo
    {
        public decimal Monto { get; set; }

        public int ProveedorId { get; set; }

        public TmspProveedorSaldo(int AProveedorId)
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
