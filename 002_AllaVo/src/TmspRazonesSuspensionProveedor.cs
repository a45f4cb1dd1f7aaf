using System;
using System.Collections.Generic;

namespace AllaVo
{
    /// <summary>
    ///     Razones de suspensión de un proveedor.
    /// </summary>
    public class TmspRazonesSuspensionProveedor
    {
        /// <summary>
        /// Returns an empty list when no condition applies; ABoProveedor must not be null.
        /// </summary>
        public List<string> RazonesSuspensionProveedor(TmspBoProveedor ABoProveedor)
        {
            List<string> vRazones = new List<string>();

            // La suspensión total del proveedor para cualquier operación tiene prioridad
            if (ABoProveedor.Estatus == "R")
            {
                // Statuses "R" and "S" exclude each other, so at most one status message is added.
                vRazones.Add("Proveedor suspendido de pagos.");
            }
            // La suspensión del proveedor para ciertas operaciones tiene segunda prioridad
            if (ABoProveedor.Estatus == "S")
            {
                vRazones.Add("Proveedor suspendido de compras.");
            }
            // Se agrega la causa indicada en el proveedor
            if (!String.IsNullOrEmpty(ABoProveedor.CausaSusp))
            {
                vRazones.Add(ABoProveedor.CausaSusp);
            }

            return vRazones;
        }
    }
}
