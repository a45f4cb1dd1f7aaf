/*
 * Reads a supplier's final accounts-payable balance into a TmspProveedorSaldo object. Recuperar
 * checks that the object exists and has a nonzero ProveedorId, then opens a read-only transaction.
 * It selects SALDO_FIN_CXP from ORSP_CP_AUX_PROV over the fixed 01/01/1900 start through the
 * current timestamp, and copies the first row into Monto. Any exception in the transaction rolls
 * it back before being rethrown; the other persistor operations always throw.
 */
using System;
using System.Data.Common;
using System.Text;
using BrilalinComun;

namespace AllaVo
{
    /// <summary>
    ///     Persistidor del saldo de un proveedor.
    /// </summary>
    public class TmspPersProveedorSaldo : TmspPersistor
    {
        public TmspProveedorSaldo ProveedorSaldo { get; set; }

        public TmspPersProveedorSaldo(TmspProveedorSaldo AProveedorSaldo)
        {
            FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
            ProveedorSaldo = AProveedorSaldo;
        }

        public override void Recuperar()
        {
            // Se valida que el objeto de negocio tenga un objeto de saldo de proveedor
            if (ProveedorSaldo == null)
            {
                throw new ApplicationException("El objeto de saldo de proveedor no ha sido asignado. No es posible recuperarlo.");
            }

            // Se valida que el objeto de saldo de proveedor tenga un Id de proveedor
            if (ProveedorSaldo.ProveedorId == 0)
            {
                throw new ApplicationException("El objeto de saldo de proveedor no tiene un ID de proveedor asignado. No es posible recuperarlo.");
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
                // The same function call and arguments also feed the credit-available persistor,
                // which subtracts this column from LIMITE_CREDITO, and the advance-balance
                // persistor, which reads SALDO_FIN_ANTICIPOS instead.
                txtQueryRecuperar.Append("A.SALDO_FIN_CXP ");
                // Tablas
                txtQueryRecuperar.Append("FROM ");
                txtQueryRecuperar.Append("ORSP_CP_AUX_PROV(@PROVEEDOR_ID, '01/01/1900', ");
                txtQueryRecuperar.Append("CURRENT_TIMESTAMP, 'N', 'N') A");

                // Filtros
                // No se incluyen filtros

                FSesionBD.SetQuery(txtQueryRecuperar.ToString());
                FSesionBD.SetQueryParamAsId("PROVEEDOR_ID", ProveedorSaldo.ProveedorId);
                DbDataReader drLectura = FSesionBD.EjecutarQuery();

                // Only the first row is used. With no row, Inicializar sets Monto to 0 and
                // ProveedorId to 0, so the object must get its ID again before another Recuperar.
                if (!drLectura.Read())
                {
                    ProveedorSaldo.Inicializar();
                }
                else
                {
                    // OpcStrToDecimal receives the column's text form; a DBNull value reaches it
                    // as an empty string.
                    ProveedorSaldo.Monto = TmspOpcion.OpcStrToDecimal(drLectura["SALDO_FIN_CXP"].ToString());
                }

                drLectura.Close();

                FSesionBD.CommitTransaction(this);
            }

            catch (Exception)
            {
                // This handler catches every exception type, unlike the ApplicationException-only
                // handlers of the charges, purchases and credit persistors.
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
