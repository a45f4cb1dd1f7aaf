/*
 * Computes how much credit a supplier has left and stores it in a TmspProveedorCreditoDisponible
 * object. Recuperar validates the object and its ProveedorId, then opens a read-only transaction.
 * It subtracts the final payable balance returned by ORSP_CP_AUX_PROV from the supplier's
 * LIMITE_CREDITO and writes the first row's result to Monto, clamped at zero. The ID overload,
 * Guardar and Eliminar always throw.
 */
using System;
using System.Data.Common;
using System.Text;
using BrilalinComun;

namespace AllaVo
{
    /// <summary>
    ///     Persistidor del crédito disponible de un proveedor.
    /// </summary>
    public class TmspPersProveedorCreditoDisponible : TmspPersistor
    {
        public TmspProveedorCreditoDisponible ProveedorCreditoDisponible { get; set; }

        public TmspPersProveedorCreditoDisponible(TmspProveedorCreditoDisponible AProveedorCreditoDisponible)
        {
            FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
            ProveedorCreditoDisponible = AProveedorCreditoDisponible;
        }

        public override void Recuperar()
        {
            // Se valida que el objeto de negocio tenga un objeto de crédito disponible de proveedor
            if (ProveedorCreditoDisponible == null)
            {
                throw new ApplicationException("El objeto de crédito disponible de proveedor no ha sido asignado. No es posible recuperarlo.");
            }

            // Se valida que el objeto de crédito disponible de proveedor tenga un Id de proveedor
            if (ProveedorCreditoDisponible.ProveedorId == 0)
            {
                throw new ApplicationException("El objeto de crédito disponible de proveedor no tiene un ID de proveedor asignado. No es posible recuperarlo.");
            }

            try
            {
                // Se establece el tipo de transacción
                FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.tstReadOnly);

                // Se inicia el modo de transacción
                FSesionBD.StartTransaction(this);

                StringBuilder txtQueryRecuperar = new StringBuilder();
                // Campos
                txtQueryRecuperar.Append("SELECT ");
                // The balance spans the fixed 01/01/1900 start through the current server
                // timestamp. Example: LIMITE_CREDITO 10000 and SALDO_FIN_CXP 7500 give
                // CREDITO_DISPONIBLE 2500.
                txtQueryRecuperar.Append("(B.LIMITE_CREDITO - A.SALDO_FIN_CXP) ");
                txtQueryRecuperar.Append("AS CREDITO_DISPONIBLE ");
                // Tablas
                txtQueryRecuperar.Append("FROM ");
                txtQueryRecuperar.Append("ORSP_CP_AUX_PROV(@PROVEEDOR_ID, '01/01/1900', ");
                txtQueryRecuperar.Append("CURRENT_TIMESTAMP, 'N', 'N') A ");
                // The LEFT JOIN keeps the balance row even when no PROVEEDORES row matches;
                // LIMITE_CREDITO is then null, and so is the subtraction.
                txtQueryRecuperar.Append("LEFT JOIN ");
                txtQueryRecuperar.Append("PROVEEDORES B ");
                txtQueryRecuperar.Append("ON A.PROVEEDOR_ID = B.PROVEEDOR_ID");

                // Filtros
                // No se incluyen filtros

                FSesionBD.SetQuery(txtQueryRecuperar.ToString());
                FSesionBD.SetQueryParamAsId("PROVEEDOR_ID", ProveedorCreditoDisponible.ProveedorId);
                DbDataReader drLectura = FSesionBD.EjecutarQuery();

                // Only the first row counts. With none, Inicializar sets Monto to 0 and also
                // ProveedorId to 0, so the object needs its ID again before another Recuperar.
                if (!drLectura.Read())
                {
                    ProveedorCreditoDisponible.Inicializar();
                }
                else
                {
                    // The clamp that follows applies to both branches. Example: a limit of 1000
                    // against a balance of 1500 gives -500, which is stored as 0.
                    ProveedorCreditoDisponible.Monto = TmspOpcion.OpcStrToDecimal(drLectura["CREDITO_DISPONIBLE"].ToString());
                }

                // Si el monto es negativo, forzar a 0.
                if (ProveedorCreditoDisponible.Monto < 0) { ProveedorCreditoDisponible.Monto = 0; }

                drLectura.Close();

                FSesionBD.CommitTransaction(this);
            }

            catch (ApplicationException)
            {
                // Only ApplicationException triggers this rollback, and it is rethrown to the
                // caller.
                FSesionBD.RollbackTransaction(this);
                throw;
            }
        }

        public override void Recuperar(int AElementoId)
        {
            throw new ApplicationException("La recuperación con ID no está implementada para este persistor.");
        }

        public override void Guardar()
        {
            throw new ApplicationException("El guardado no está implementado para este  persistor.");
        }

        public override void Eliminar()
        {
            throw new ApplicationException("La eliminación no está implementada para este persistor.");
        }
    }
}
