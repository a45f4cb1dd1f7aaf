using System.Data;

namespace AllaVo
{
    /// <summary>
    ///     Plazos de cargo de un proveedor.
    /// </summary>
    public class TmspProveedorPlazosCargo
    {
        // DataTable o linea de cargos CXP
        public DataTable PlazosCargo { get; set; }

        /// <summary>
        /// Both ids are required by the persistor; 0 in either one is rejected there.
        /// </summary>
        public int ProveedorId { get; set; }
        public int CargoId { get; set; }

        public TmspProveedorPlazosCargo(int AProveedorId, int ACargoId)
        {
            this.ProveedorId = AProveedorId;
            this.CargoId = ACargoId;
        }
    }
}
