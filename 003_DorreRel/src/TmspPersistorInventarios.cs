/*
 * Reads inventory figures for one article in one warehouse from database procedures on the
 * "Empresa" session: the maximum number of assemblies, the available stock, and the units pending
 * receipt or delivery up to a date. Every method follows the same order: ConfigTransaction,
 * StartTransaction, a parameterized query, reading at most the first row, closing the reader and
 * committing. An ApplicationException is rolled back and rethrown. When no row comes back, each
 * method returns 0.
 */
using System;
using System.Text;
using BrilalinComun;

namespace DorreRel
{
    public class TmspPersistorInventarios : TmspPersistor
    {

        public TmspPersistorInventarios()
        {
            FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
        }

        public Double GetEnsamblesMaximos(int AArtId, int AAlmId)
        {
            // Starts at 0, so a call that reads no row returns 0.
            var ldEnsMax = 0.0;

            try
            {
                ConfigTransaction();
                StartTransaction(this);

                string qInventarios = "SELECT * FROM CALC_ENSAMMAX_ARTALM_S (@ARTICULO_ID, @ALMACEN_ID)";
                FSesionBD.SetQuery(qInventarios);
                FSesionBD.SetQueryParamAsId("ARTICULO_ID", AArtId);
                FSesionBD.SetQueryParamAsId("ALMACEN_ID", AAlmId);

                var lLector = FSesionBD.EjecutarQuery();


                if (lLector.Read())
                {
                    // The value is converted to text and then parsed with double.Parse.
                    ldEnsMax = double.Parse(lLector["MAX_ENSAMBLES"].ToString());
                    // A result of exactly 9999999999 is returned as 0, so the caller cannot tell
                    // it apart from a missing row.
                    if (ldEnsMax == 9999999999)
                    {
                        ldEnsMax = 0;
                    }

                }
                else
                {
                    ldEnsMax = 0;
                }


                lLector.Close();
                CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                FSesionBD.RollbackTransaction(this);
                throw;
            }
            return ldEnsMax;
        }

        public Double GetExistenciaDisponible(int AArtId, int AAlmId)
        {
            Double ldExistDisp;
            try
            {
                ConfigTransaction();
                StartTransaction(this);
                string qInventarios = "SELECT * FROM CALC_DISP_ARTALM_S (@ARTICULO_ID, @ALMACEN_ID)";
                FSesionBD.SetQuery(qInventarios);
                FSesionBD.SetQueryParamAsId("ARTICULO_ID", AArtId);
                FSesionBD.SetQueryParamAsId("ALMACEN_ID", AAlmId);

                var lLector = FSesionBD.EjecutarQuery();

                if (lLector.Read())
                {
                    // Only the first row's EXIS_DISP is used; any further rows are ignored.
                    ldExistDisp = double.Parse(lLector["EXIS_DISP"].ToString());
                }
                else
                {
                    ldExistDisp = 0;
                }

                lLector.Close();
                CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                FSesionBD.RollbackTransaction(this);
                throw;
            }
            return ldExistDisp;
        }

        public Double GetUnidadesPorRecibir(int AArtId, int AAlmId, DateTime AFecha)
        {
            Double ldUnidPorRec;
            var qInventarios = new StringBuilder();
            try
            {

                ConfigTransaction();
                StartTransaction(this);

                // COALESCE(SUM(...), 0) makes the aggregate return one row even when
                // PENDIENTES_REC yields nothing. For example, pending quantities 4 and 6 give 10,
                // and none gives 0, so the else branch is only a fallback.
                qInventarios.AppendLine("SELECT COALESCE(SUM(UNID_POR_RECIBIR),0) AS UNID_POR_RECIBIR");
                // The first procedure argument is always 0; only the article, the warehouse and
                // the date vary.
                qInventarios.AppendLine("FROM PENDIENTES_REC(0, @ARTICULO_ID, @ALMACEN_ID, @FECHA)");
                FSesionBD.SetQuery(qInventarios.ToString());
                FSesionBD.SetQueryParamAsId("ARTICULO_ID", AArtId);
                FSesionBD.SetQueryParamAsId("ALMACEN_ID", AAlmId);
                FSesionBD.SetQueryParam("FECHA", AFecha);

                var lLector = FSesionBD.EjecutarQuery();

                if (lLector.Read())
                {
                    ldUnidPorRec = double.Parse(lLector["UNID_POR_RECIBIR"].ToString());
                }
                else
                {
                    ldUnidPorRec = 0;
                }

                lLector.Close();
                CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                FSesionBD.RollbackTransaction(this);
                throw;
            }

            return ldUnidPorRec;

        }

        public Double GetUnidadesPorSurtir(int AArtId, int AAlmId, DateTime AFecha)
        {
            Double ldUnidPorSur;
            var qInventarios = new StringBuilder();
            try
            {

                ConfigTransaction();
                StartTransaction(this);

                // Same pattern as GetUnidadesPorRecibir, but over PENDIENTES_SURT. For example,
                // pending quantities 2 and 3 give 5, and none gives 0.
                qInventarios.AppendLine("SELECT COALESCE(SUM(UNID_POR_SURTIR),0) AS UNID_POR_SURTIR");
                qInventarios.AppendLine("FROM PENDIENTES_SURT(0, @ARTICULO_ID, @ALMACEN_ID, @FECHA)");
                FSesionBD.SetQuery(qInventarios.ToString());
                FSesionBD.SetQueryParamAsId("ARTICULO_ID", AArtId);
                FSesionBD.SetQueryParamAsId("ALMACEN_ID", AAlmId);
                FSesionBD.SetQueryParam("FECHA", AFecha);

                var lLector = FSesionBD.EjecutarQuery();

                if (lLector.Read())
                {
                    ldUnidPorSur = double.Parse(lLector["UNID_POR_SURTIR"].ToString());
                }
                else
                {
                    ldUnidPorSur = 0;
                }

                lLector.Close();
                CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                FSesionBD.RollbackTransaction(this);
                throw;
            }

            return ldUnidPorSur;

        }

    }
}
