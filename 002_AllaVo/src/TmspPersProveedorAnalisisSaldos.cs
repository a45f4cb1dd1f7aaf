/*
 * Fills a TmspProveedorAnalisisSaldos object with period balances for one supplier from the
 * ORSP_CP_ANTSAL_PROV procedure. Recuperar runs the procedure with DiasPeriodoVencido and takes
 * the three SALDO_VENCIDO_PER and three SALDO_X_VENCER_PER columns. When DiasPeriodoxVencer
 * differs, it runs the procedure again with that value inside the same read transaction and
 * overwrites only the SALDO_X_VENCER amounts. The other persistor operations throw.
 */
using System;
using System.Text;

using BrilalinComun;

namespace AllaVo
{
    public class TmspPersProveedorAnalisisSaldos : TmspPersistor
    {
        /// <summary>
        /// Its ProveedorId and the two period-day values drive the query; its balance properties
        /// are overwritten by Recuperar.
        /// </summary>
        public TmspProveedorAnalisisSaldos ProveedorAnalisisSaldos { get; set; }

        /// <summary>
        /// Always uses the "Empresa" session; a null argument is accepted here and only rejected
        /// when Recuperar runs.
        /// </summary>
        public TmspPersProveedorAnalisisSaldos(TmspProveedorAnalisisSaldos AProveedorAnalisisSaldos)
        {
            FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
            ProveedorAnalisisSaldos = AProveedorAnalisisSaldos;
        }

        public override void Recuperar()
        {
            if (ProveedorAnalisisSaldos == null)
            {
                throw new ApplicationException("El objeto de análisis de saldos de proveedor no ha sido asignado. No es posible recuperarlo.");
            }

            if (ProveedorAnalisisSaldos.ProveedorId == 0)
            {
                throw new ApplicationException("El objeto de análisis de saldos de proveedor no tiene un ID de proveedor asignado. No es posible recuperarlo.");
            }

            StringBuilder sbQuery;

            try
            {
                FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.tntRead);
                FSesionBD.StartTransaction(this);

                sbQuery = new StringBuilder();

                sbQuery.Append("SELECT ");
                sbQuery.Append("A.PROVEEDOR_ID, A.SALDO_CXP, A.SALDO_ANTICIPOS, ");
                sbQuery.Append("A.SALDO_VENCIDO, A.SALDO_VENCIDO_PER1, ");
                sbQuery.Append("A.SALDO_VENCIDO_PER2, A.SALDO_VENCIDO_PER3, ");
                sbQuery.Append("A.SALDO_X_VENCER, A.SALDO_X_VENCER_PER1, ");
                sbQuery.Append("A.SALDO_X_VENCER_PER2, A.SALDO_X_VENCER_PER3, ");
                sbQuery.Append("A.FECHA_FIN_MES ");
                sbQuery.Append("FROM ");
                // The procedure receives the supplier id, a fixed start-date literal, the current
                // timestamp, the period length in days and 'N'. SALDO_CXP, SALDO_ANTICIPOS,
                // SALDO_VENCIDO and FECHA_FIN_MES are selected but not assigned below.
                sbQuery.Append("ORSP_CP_ANTSAL_PROV(@PROVEEDOR_ID, '01/01/1900', ");
                sbQuery.Append("CURRENT_TIMESTAMP, @DIAS_PERIODO, 'N') A ");

                FSesionBD.SetQuery(sbQuery.ToString());
                FSesionBD.SetQueryParamAsId("PROVEEDOR_ID", ProveedorAnalisisSaldos.ProveedorId);
                FSesionBD.SetQueryParamAsId("DIAS_PERIODO", ProveedorAnalisisSaldos.DiasPeriodoVencido);

                System.Data.Common.DbDataReader lData = FSesionBD.EjecutarQuery();

                // Only the first row the procedure returns is used.
                if (lData.Read())
                {
                    ProveedorAnalisisSaldos.ProveedorId = TmspOpcion.OpcStrToInt(lData["PROVEEDOR_ID"].ToString());
                    ProveedorAnalisisSaldos.SaldoVencido1 = TmspOpcion.OpcStrToDecimal(lData["SALDO_VENCIDO_PER1"].ToString());
                    ProveedorAnalisisSaldos.SaldoVencido2 = TmspOpcion.OpcStrToDecimal(lData["SALDO_VENCIDO_PER2"].ToString());
                    ProveedorAnalisisSaldos.SaldoVencido3 = TmspOpcion.OpcStrToDecimal(lData["SALDO_VENCIDO_PER3"].ToString());
                    ProveedorAnalisisSaldos.SaldoxVencer1 = TmspOpcion.OpcStrToDecimal(lData["SALDO_X_VENCER_PER1"].ToString());
                    ProveedorAnalisisSaldos.SaldoxVencer2 = TmspOpcion.OpcStrToDecimal(lData["SALDO_X_VENCER_PER2"].ToString());
                    ProveedorAnalisisSaldos.SaldoxVencer3 = TmspOpcion.OpcStrToDecimal(lData["SALDO_X_VENCER_PER3"].ToString());
                    // The reader is closed before the query runs again; the query text and the
                    // PROVEEDOR_ID binding stay on the session, so only DIAS_PERIODO is rebound.
                    lData.Close();
                    // With DiasPeriodoVencido 30 and DiasPeriodoxVencer 15, the first run fills
                    // both groups using 30, then a run with 15 replaces SaldoxVencer1 to 3. With
                    // equal values, the first run's figures stand.
                    if (ProveedorAnalisisSaldos.DiasPeriodoVencido != ProveedorAnalisisSaldos.DiasPeriodoxVencer)
                    {
                        FSesionBD.SetQueryParamAsId("DIAS_PERIODO", ProveedorAnalisisSaldos.DiasPeriodoxVencer);
                        lData = FSesionBD.EjecutarQuery();

                        if (lData.Read())
                        {
                            ProveedorAnalisisSaldos.SaldoxVencer1 = TmspOpcion.OpcStrToDecimal(lData["SALDO_X_VENCER_PER1"].ToString());
                            ProveedorAnalisisSaldos.SaldoxVencer2 = TmspOpcion.OpcStrToDecimal(lData["SALDO_X_VENCER_PER2"].ToString());
                            ProveedorAnalisisSaldos.SaldoxVencer3 = TmspOpcion.OpcStrToDecimal(lData["SALDO_X_VENCER_PER3"].ToString());
                        }
                        else
                        {
                            // Inicializar is called on the object even though the first run
                            // returned a row.
                            ProveedorAnalisisSaldos.Inicializar();
                        }
                        lData.Close();
                    }
                }
                else
                {
                    // No row from the first run resets the object and closes the reader here,
                    // since the other branch closes it earlier.
                    ProveedorAnalisisSaldos.Inicializar();
                    lData.Close();
                }
                FSesionBD.CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                FSesionBD.RollbackTransaction(this);
                throw;
            }
        }

        /// <summary>
        /// Always throws; load through Recuperar() after setting ProveedorId.
        /// </summary>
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
