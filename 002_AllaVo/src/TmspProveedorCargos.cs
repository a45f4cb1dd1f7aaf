/*
 * Holds a supplier's charges as an untyped DataTable that the charges persistor fills.
 * CrearColumnasCargosPendientes prepares columns for pending charges. FiltrarCargosPendientes then
 * narrows the table to selected charge IDs and writes each one's amount to credit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AllaVo
{
    /// <summary>
    ///     Cargos de un proveedor.
    /// </summary>
    public class TmspProveedorCargos
    {
        public DataTable Cargos { get; set; }

        public int ProveedorId { get; set; }

        public TmspProveedorCargos(int AProveedorId)
        {
            this.ProveedorId = AProveedorId;
            this.Cargos = new DataTable();
        }

        /// <summary>
        /// Columns.Add with only a name creates string columns, so numbers and dates stored here
        /// are kept as text. Calling this twice throws on the duplicate names.
        /// </summary>
        public void CrearColumnasCargosPendientes()
        {
            this.Cargos.Columns.Add("CARGO_ID");
            this.Cargos.Columns.Add("FECHA");
            this.Cargos.Columns.Add("FECHA_VENCIMIENTO");
            this.Cargos.Columns.Add("FECHA_DSCTO_PPAG");
            this.Cargos.Columns.Add("FOLIO");
            this.Cargos.Columns.Add("PCTJE_DSCTO_PPAG");
            this.Cargos.Columns.Add("NOMBRE_CONCEPTO");
            this.Cargos.Columns.Add("SALDO_CARGO");
            this.Cargos.Columns.Add("IMPORTE_ACREDITADO");
            this.Cargos.Columns.Add("DESCRIPCION");
        }

        /// <summary>
        ///     Filtra los cargos pendientes a considerar en la acreditación. 
        /// </summary>
        /// <param name="ACargosAcreditar">Contiene el Id del cargo y el importe a acreditar del cargo</param>
        public void FiltrarCargosPendientes(Dictionary<int, decimal> ACargosAcreditar)
        {
            // Example: dictionary keys 5 and 8 build the filter CARGO_ID IN (5,8).
            string idsCargos = String.Join(",", ACargosAcreditar.Keys);
            
            DataView dataView = new DataView(this.Cargos);
            dataView.RowFilter = "CARGO_ID IN ("+ idsCargos +")";

            // Cargos is replaced by a new filtered table; any reference to the previous table
            // still sees all its rows.
            this.Cargos = dataView.ToTable();

            foreach (DataRow fila in this.Cargos.Rows)
            {
                decimal importe = default(decimal);
                ACargosAcreditar.TryGetValue(Convert.ToInt32(fila["CARGO_ID"]), out importe);
                fila["IMPORTE_ACREDITADO"] = importe;
            }
        }
    }
}
