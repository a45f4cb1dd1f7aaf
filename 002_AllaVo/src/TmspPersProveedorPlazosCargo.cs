using System;
using System.Linq;
using System.Text;
using BrilalinComun;

namespace AllaVo
{
    /// <summary>
    ///     Persistidor de los plazos un cargo de un proveedor.
    /// </summary>
    public class TmspPersProveedorPlazosCargo : TmspPersistor
    {
        /// <summary>
        /// Must carry both ProveedorId and CargoId; receives the matching due-date rows in
        /// PlazosCargo.
        /// </summary>
        public TmspProveedorPlazosCargo ProveedorPlazosCargo { get; set; }

        public TmspPersProveedorPlazosCargo(TmspProveedorPlazosCargo AProveedorPlazosCargo)
        {
            FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
            ProveedorPlazosCargo = AProveedorPlazosCargo;
        }

        public override void Recuperar()
        {
            // Se valida que el objeto de negocio tenga un objeto de plazos de cargo de proveedor
            if (ProveedorPlazosCargo == null)
            {
                throw new ApplicationException("El objeto de plazos de cargo de proveedor no ha sido asignado. No es posible recuperarlo.");
            }

            // Se valida que el objeto de plazos de cargo de proveedor tenga un Id de proveedor
            if (ProveedorPlazosCargo.ProveedorId == 0)
            {
                throw new ApplicationException("El objeto de plazos de cargo de proveedor no tiene un ID de proveedor asignado. No es posible recuperarlo.");
            }
            // Se valida que el objeto de plazos de cargo de proveedor tenga un Id de cargo
            if (ProveedorPlazosCargo.CargoId == 0)
            {
                // A CargoId of 0 is rejected because the query filters on it and would match no
                // charge.
                throw new ApplicationException("El objeto de plazos de cargo de proveedor no tiene un ID de cargo de proveedor asignado. No es posible recuperarlo.");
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
                txtQueryRecuperar.Append("A.DOCTO_CP_ID, A.FECHA_VENCIMIENTO, ");
                txtQueryRecuperar.Append("A.SALDO_VENCIMIENTO ");
                // Tablas
                txtQueryRecuperar.Append("FROM ");
                // Both dates are set to 12/31/9999 so every scheduled due date of the supplier is
                // returned before filtering by charge.
                txtQueryRecuperar.Append("VENCIMIENTOS_PROV(@PROVEEDOR_ID, '12/31/9999', ");
                txtQueryRecuperar.Append("'12/31/9999', 0) A ");

                //Filtros
                txtQueryRecuperar.Append("WHERE A.DOCTO_CP_ID = @CARGO_ID");
                

                FSesionBD.SetQuery(txtQueryRecuperar.ToString());
                FSesionBD.SetQueryParamAsId("PROVEEDOR_ID", this.ProveedorPlazosCargo.ProveedorId);
                FSesionBD.SetQueryParamAsId("CARGO_ID", this.ProveedorPlazosCargo.CargoId);
                // Holds zero rows when the charge has no due dates; no error is raised for that
                // case.
                ProveedorPlazosCargo.PlazosCargo = FSesionBD.EjecutarQueryVista();

                FSesionBD.CommitTransaction(this);
            }

            catch (ApplicationException)
            {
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
