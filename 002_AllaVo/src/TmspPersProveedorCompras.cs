/*
 * Reads the purchase total of one supplier, for a date range and purchase type, into a
 * TmspProveedorCompras object. Recuperar checks the object and its ProveedorId, then opens a
 * read-only transaction. It calls ORSP_CM_COMPRAS_PROV with the object's dates and a one-letter
 * type code, and copies COMPRA_IMPORTE from the first row into Monto. The other persistor
 * operations always throw.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Text;
using BrilalinComun;

namespace AllaVo
{
    /// <summary>
    ///     Persistidor de las compras de un proveedor.
    /// </summary>
    public class TmspPersProveedorCompras : TmspPersistor
    {
        public TmspProveedorCompras ProveedorCompras { get; set; }

        public TmspPersProveedorCompras(TmspProveedorCompras AProveedorCompras)
        {
            FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
            ProveedorCompras = AProveedorCompras;
        }

        public override void Recuperar()
        {
            // Se valida que el objeto de negocio tenga un objeto de compras de proveedor
            if (ProveedorCompras == null)
            {
                throw new ApplicationException("El objeto de compras de proveedor no ha sido asignado. No es posible recuperarlo.");
            }

            // Se valida que el objeto de compras de proveedor tenga un Id de proveedor
            if (ProveedorCompras.ProveedorId == 0)
            {
                throw new ApplicationException("El objeto de compras de proveedor no tiene un ID de proveedor asignado. No es posible recuperarlo.");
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
                txtQueryRecuperar.Append("A.COMPRA_IMPORTE ");
                // Tablas
                txtQueryRecuperar.Append("FROM ");
                // The fixed 'P' and 'N' arguments are passed to the function exactly as written;
                // only the supplier, dates and type vary per call.
                txtQueryRecuperar.Append("ORSP_CM_COMPRAS_PROV(@PROVEEDOR_ID, @FECHA_INI, @FECHA_FIN, ");
                txtQueryRecuperar.Append("@TIPO_COMPRA, 'P', 'N') A");

                FSesionBD.SetQuery(txtQueryRecuperar.ToString());
                // The dates are passed as held on the object. After Inicializar they are
                // DateTime.MinValue and DateTime.MaxValue unless the caller sets them.
                FSesionBD.SetQueryParam("PROVEEDOR_ID", this.ProveedorCompras.ProveedorId);
                FSesionBD.SetQueryParam("FECHA_INI", this.ProveedorCompras.FechaInicial);
                FSesionBD.SetQueryParam("FECHA_FIN", this.ProveedorCompras.FechaFinal);                        
                // Only tpcmprBruta maps to "B"; tpcmprNeta and tcComprasFac both send "N".
                // Example: TipoCompra = tcComprasFac gives @TIPO_COMPRA = 'N'.
                String vTipoCompra = "N";         

                if (this.ProveedorCompras.TipoCompra == TmspTiposComunesCxp.TmspTipoCompra.tpcmprBruta)
                    vTipoCompra = "B";

                FSesionBD.SetQueryParam("TIPO_COMPRA", vTipoCompra);

                DbDataReader drLectura = FSesionBD.EjecutarQuery();

                // Only the first row is read. With no row, Inicializar zeroes Monto and also
                // resets ProveedorId to 0 and the dates to their extremes, so a second Recuperar
                // on the same object fails the ID check.
                if (!drLectura.Read())
                {
                    ProveedorCompras.Inicializar();
                }
                else
                {
                    ProveedorCompras.Monto = TmspOpcion.OpcStrToDecimal(drLectura["COMPRA_IMPORTE"].ToString());
                }

                drLectura.Close();

                FSesionBD.CommitTransaction(this);
            }

            catch (ApplicationException)
            {
                // Any ApplicationException from the session or the conversion rolls the
                // transaction back and is rethrown.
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
