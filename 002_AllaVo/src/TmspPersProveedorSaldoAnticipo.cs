/*
 * Reads a supplier's final advance-payment balance into a TmspProveedorSaldoAnticipo object. After
 * checking that the object is set and has a nonzero ProveedorId, Recuperar opens a read-only
 * transaction. It selects SALDO_FIN_ANTICIPOS from ORSP_CP_AUX_PROV over the fixed 01/01/1900
 * start through the current timestamp, copies the first row into Monto and commits. Any exception
 * rolls back and is rethrown; the remaining persistor operations always throw.
 */
using System;
using System.Data.Common;
using System.Text;
using BrilalinComun;

namespace AllaVo
{
    /// <summary>
    ///     Persistidor del saldo de anticipos de un proveedor.
    /// </summary>
    public class TmspPersProveedorSaldoAnticipo : TmspPersistor
    {
        public TmspProveedorSaldoAnticipo ProveedorSaldoAnticipo { get; set; }

        public TmspPersProveedorSaldoAnticipo(TmspProveedorSaldoAnticipo AProveedorSaldoAnticipo)
        {
            FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
            ProveedorSaldoAnticipo = AProveedorSaldoAnticipo;
        }

        public override void Recuperar()
        {
            // Se valida que el objeto de negocio tenga un objeto de saldo de anticipo de proveedor
            if (ProveedorSaldoAnticipo == null)
            {
                throw new ApplicationException("El objeto de saldo de anticipo de proveedor no ha sido asignado. No es posible recuperarlo.");
            }

            // Se valida que el objeto de saldo de anticipo de proveedor tenga un Id de proveedor
            if (ProveedorSaldoAnticipo.ProveedorId == 0)
            {
                throw new ApplicationException("El objeto de saldo de anticipo de proveedor no tiene un ID de proveedor asignado. No es posible recuperarlo.");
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
                txtQueryRecuperar.Append("A.SALDO_FIN_ANTICIPOS ");
                // Tablas
                txtQueryRecuperar.Append("FROM ");
                // Same function call and arguments as the supplier balance persistor; only the
                // selected column differs.
                txtQueryRecuperar.Append("ORSP_CP_AUX_PROV(@PROVEEDOR_ID, '01/01/1900', ");
                txtQueryRecuperar.Append("CURRENT_TIMESTAMP, 'N', 'N') A");

                //Filtros
                // No se incluyen filtros
                
                FSesionBD.SetQuery(txtQueryRecuperar.ToString());
                // The ID is bound through SetQueryParamAsId, as in the balance and credit
                // persistors, while the purchases persistor uses plain SetQueryParam.
                FSesionBD.SetQueryParamAsId("PROVEEDOR_ID", ProveedorSaldoAnticipo.ProveedorId);
                DbDataReader drLectura = FSesionBD.EjecutarQuery();

                // Only the first row is read. With none, Inicializar zeroes both Monto and
                // ProveedorId, so a repeated Recuperar on the same object fails the ID check until
                // the ID is set again.
                if (!drLectura.Read())
                {
                    ProveedorSaldoAnticipo.Inicializar();
                }
                else
                {
                    // A DBNull column reaches OpcStrToDecimal as an empty string via ToString.
                    ProveedorSaldoAnticipo.Monto = TmspOpcion.OpcStrToDecimal(drLectura["SALDO_FIN_ANTICIPOS"].ToString());
                }
                drLectura.Close();

                FSesionBD.CommitTransaction(this);
            }

            catch (Exception)
            {
                // Every exception type rolls the read-only transaction back before propagating.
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
