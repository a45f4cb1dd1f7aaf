/*
 * Holds an aging summary for one supplier: three overdue and three not-yet-due balance buckets,
 * with the period length in days for each group. Each total is computed on every read as the sum
 * of its three buckets. The constructor calls Inicializar before setting ProveedorId, because
 * Inicializar zeroes the ID, sets both periods to 30 and clears every bucket.
 */
namespace AllaVo
{
    /// <summary>
    ///     Análisis de saldos para un proveedor.
    /// </summary>
    public class TmspProveedorAnalisisSaldos
    {
        public int ProveedorId { get; set; }

        public int DiasPeriodoxVencer { get; set; }
        public int DiasPeriodoVencido { get; set; }

        public decimal SaldoVencido1 { get; set; }
        public decimal SaldoVencido2 { get; set; }
        public decimal SaldoVencido3 { get; set; }

        public decimal SaldoxVencer1 { get; set; }
        public decimal SaldoxVencer2 { get; set; }
        public decimal SaldoxVencer3 { get; set; }

        public decimal TotalSaldoVencido
        {
            // Example: buckets 100, 50 and 0 give 150.
            get { return SaldoVencido1 + SaldoVencido2 + SaldoVencido3; }
        }
        public decimal TotalSaldoxVencer
        {
            get { return SaldoxVencer1 + SaldoxVencer2 + SaldoxVencer3; }
        }

        public TmspProveedorAnalisisSaldos(int AProveedorId)
        {
            Inicializar();
            ProveedorId = AProveedorId;
        }

        public void Inicializar()
        {
            ProveedorId = 0;
            DiasPeriodoVencido = 30;
            DiasPeriodoxVencer = 30;
            SaldoVencido1 = 0;
            SaldoVencido2 = 0;
            SaldoVencido3 = 0;
            SaldoxVencer1 = 0;
            SaldoxVencer2 = 0;
            SaldoxVencer3 = 0;
        }
    }
}
