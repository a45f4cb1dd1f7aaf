/*
 * Loads a TmspBoConceptoCp from the CONCEPTOS_CP table together with its CP folio row, and fills
 * the business object passed to the constructor. Both constructors fix that object and a database
 * session; the default session is named "EmpresaMspRentas". The Recuperar overloads set Id or
 * IdInterno on the object and then share one read-only transaction path. That path runs the query,
 * copies the columns and commits, or rolls back and rethrows.
 */
using System;
using System.Data.Common;
using BrilalinComun;
using System.Text;

namespace MspCxc
{
    public class TmspPersistorConceptoCp : TmspPersistor
    {

        /// <summary>
        /// The concept being loaded; every Recuperar overload reads its key from this same instance
        /// and writes its results back into it.
        /// </summary>
        private readonly AllaVo.TmspBoConceptoCp FBoConcepto;

        public TmspPersistorConceptoCp(AllaVo.TmspBoConceptoCp AConcepto)
        {
            if (AConcepto == null)
            {
                throw new TmspException("No se indicó concepto.");
            }

            // FSesionBD is inherited; the session is resolved by name from the global
            // TmspStrgyVarGlobales instance.
            FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("EmpresaMspRentas");
            FBoConcepto = AConcepto;
        }

        public TmspPersistorConceptoCp(AllaVo.TmspBoConceptoCp AConcepto, string ASesion)
        {
            if (AConcepto == null)
            {
                throw new TmspException("No se indicó concepto.");
            }

            FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion(ASesion);
            FBoConcepto = AConcepto;
        }

        public override void Recuperar()
        {
            try
            {
                FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.ttReadOnly, false);
                FSesionBD.StartTransaction(this);

                // Id takes precedence: when it is nonzero the lookup uses it and ignores
                // IdInterno, so a search by IdInterno only happens while Id is still 0.
                if (FBoConcepto.Id != 0)
                {
                    StringBuilder SentenciaSQL = new StringBuilder();
                    // The inner join with FOLIOS_CONCEPTOS, filtered to SISTEMA 'CP', means a
                    // concept with no CP folio row is treated as not found.
                    SentenciaSQL.AppendLine("SELECT A.*, B.CONSECUTIVO AS SIG_FOLIO, B.SERIE AS SERIE ");
                    SentenciaSQL.AppendLine("FROM CONCEPTOS_CP A ");
                    SentenciaSQL.AppendLine("JOIN FOLIOS_CONCEPTOS B ON A.CONCEPTO_CP_ID = B.CONCEPTO_ID ");
                    SentenciaSQL.AppendLine("WHERE A.CONCEPTO_CP_ID = @CONCEPTO_CP_ID ");
                    SentenciaSQL.AppendLine("AND B.SISTEMA = 'CP' ");
                    FSesionBD.SetQuery(SentenciaSQL.ToString());
                    FSesionBD.SetQueryParamAsId("CONCEPTO_CP_ID", FBoConcepto.Id);
                }
                else
                {
                    StringBuilder SentenciaSQL = new StringBuilder();
                    SentenciaSQL.AppendLine("SELECT A.*, B.CONSECUTIVO AS SIG_FOLIO, B.SERIE AS SERIE ");
                    SentenciaSQL.AppendLine("FROM CONCEPTOS_CP A");
                    SentenciaSQL.AppendLine("JOIN FOLIOS_CONCEPTOS B ON A.CONCEPTO_CP_ID = B.CONCEPTO_ID ");
                    SentenciaSQL.AppendLine("WHERE A.ID_INTERNO = @ID_INTERNO ");
                    SentenciaSQL.AppendLine("AND B.SISTEMA = 'CP' ");
                    FSesionBD.SetQuery(SentenciaSQL.ToString());
                    FSesionBD.SetQueryParam("ID_INTERNO", FBoConcepto.IdInterno);
                }
                DbDataReader reader = FSesionBD.EjecutarQuery();
                // When no row is found, the object is reset with Inicializar instead of raising an
                // error.
                if (!reader.Read())
                {
                    FBoConcepto.Inicializar();
                }
                else
                {
                    FBoConcepto.Id = TmspOpcion.OpcStrToInt(reader["CONCEPTO_CP_ID"].ToString());
                    FBoConcepto.AplicaDsctoxPPago = TmspOpcion.OpcStrToBool(reader["APLICAR_DSCTO_PPAG"].ToString());
                    FBoConcepto.AplicaImpuestos = TmspOpcion.OpcStrToBool(reader["APLICAR_IMPUESTO"].ToString());
                    FBoConcepto.IdInterno = reader["ID_INTERNO"].ToString();
                    FBoConcepto.Naturaleza = reader["NATURALEZA"].ToString();
                    FBoConcepto.Nombre = reader["NOMBRE"].ToString();
                    FBoConcepto.NombreAbrev = reader["NOMBRE_ABREV"].ToString();
                    FBoConcepto.RetieneImpuestos = TmspOpcion.OpcStrToBool(reader["RETENER_ISR"].ToString());
                    FBoConcepto.RetieneIva = TmspOpcion.OpcStrToBool(reader["RETENER_IVA"].ToString());
                    // Folio joins the series and the next number as text: SERIE "A" and SIG_FOLIO
                    // "15" give Folio "A15" and Consecutivo "15".
                    FBoConcepto.Folio = reader["SERIE"].ToString() + reader["SIG_FOLIO"].ToString();
                    FBoConcepto.Consecutivo = reader["SIG_FOLIO"].ToString();
                    // Each setter above sets EsModificado, so both flags are cleared last to mark
                    // the object as freshly loaded.
                    FBoConcepto.EsModificado = false;
                    FBoConcepto.EsNuevo = false;
                }
                reader.Close();

                FSesionBD.CommitTransaction(this);
            }
            catch (Exception E)
            {
                // Any failure, including a conversion error while copying columns, rolls back the
                // transaction and is rethrown as a TmspException with code 99 and the method name
                // prefixed to the message.
                FSesionBD.RollbackTransaction(this);
                throw new TmspException("TmspPersistorConceptoCp.Recuperar: " + E.Message, 99);
            }
        }


        public override void Recuperar(int AElementoId)
        {
            // Sets the key on the concept and reuses the parameterless load.
            FBoConcepto.Id = AElementoId;
            Recuperar();
        }

        public void Recuperar(string AIdInterno)
        {
            // Sets IdInterno and reuses the parameterless load; the Id precedence described there
            // still applies.
            FBoConcepto.IdInterno = AIdInterno;
            Recuperar();
        }

    }
}
