/*
 * Loads an article into a TmspBoArticulo and answers queries about it: by id, by key, or for its
 * tax ids. Each public method opens a transaction of type None on the shared FSesionBD, runs
 * parameterized queries and commits. Recuperar copies the ARTICULOS row into FBoArticulo and then
 * calls GetLineaGrupoClaveArt, which adds the line, the group and the main key inside the same
 * open transaction. Recuperar(int) and RecuperarPorClave both set FBoArticulo.Id and then reuse
 * Recuperar, so FBoArticulo has to be assigned by a constructor before any of these is called.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using BrilalinComun;

namespace DorreRel
{
    public class TmspPersistorArticulo : TmspPersistor
    {
        /// <summary>
        /// Every query reads its Id from this object and writes its results back into it; the
        /// session-only constructor does not assign it.
        /// </summary>
        private readonly TmspBoArticulo FBoArticulo;

        public TmspPersistorArticulo(TmspBoArticulo AArticulo)
        {
            // A null article is rejected before any session lookup, so no half-built persistor
            // exists.
            if (AArticulo == null)
            {
                throw new TmspException("No se indicó Artículo.", 0, "");
            }
            else
            {
                // Uses the session registered under "Empresa" in the global variables.
                FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
                FBoArticulo = AArticulo;
            }
        }

        /// <summary>
        /// Same as the constructor above, but all queries run on the session the caller supplies.
        /// </summary>
        public TmspPersistorArticulo(TmspBoArticulo AArticulo, TmspSesionBD ASesion)
        {
            if (AArticulo == null)
            {
                throw new TmspException("No se indicó Artículo.", 0, "");
            }
            else
            {
                FSesionBD = ASesion;
                FBoArticulo = AArticulo;
            }
        }

        public TmspPersistorArticulo(TmspSesionBD ASesion)
        {
            FSesionBD = ASesion;
        }

        public override void Recuperar()
        {
            FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.None, false);
            FSesionBD.StartTransaction(this);

            var lSbQuery = new StringBuilder();
            lSbQuery.AppendLine("SELECT A.*");
            lSbQuery.AppendLine("FROM ARTICULOS A ");
            lSbQuery.AppendLine("WHERE A.ARTICULO_ID = @ARTICULO_ID");
            FSesionBD.SetQuery(lSbQuery.ToString());
            FSesionBD.SetQueryParamAsId("ARTICULO_ID", FBoArticulo.Id);

            var lDtblArticulo = FSesionBD.EjecutarQueryVista();

            // A null table leaves FBoArticulo untouched, and the transaction is still committed.
            if (lDtblArticulo != null)
            {
                if (lDtblArticulo.Rows.Count == 0)
                {
                    // No row for the Id resets the object instead of keeping stale values from an
                    // earlier load.
                    FBoArticulo.Inicializar();
                }
                else
                {
                    FBoArticulo.Id = TmspOpcion.OpcStrToInt(lDtblArticulo.Rows[0]["ARTICULO_ID"].ToString());
                    FBoArticulo.Nombre = lDtblArticulo.Rows[0]["NOMBRE"].ToString();
                    FBoArticulo.UVenta = lDtblArticulo.Rows[0]["UNIDAD_VENTA"].ToString();
                    FBoArticulo.Seguimiento = lDtblArticulo.Rows[0]["SEGUIMIENTO"].ToString();
                    FBoArticulo.EsAlmacenable = TmspOpcion.OpcStrToBool(lDtblArticulo.Rows[0]["ES_ALMACENABLE"].ToString());
                    FBoArticulo.EsJuego = TmspOpcion.OpcStrToBool(lDtblArticulo.Rows[0]["ES_JUEGO"].ToString());
                    FBoArticulo.Estatus = lDtblArticulo.Rows[0]["ESTATUS"].ToString();
                    FBoArticulo.CausaSusp = lDtblArticulo.Rows[0]["CAUSA_SUSP"].ToString();

                    // Runs after Id is set from the row and before the commit, so its two queries
                    // share this transaction.
                    GetLineaGrupoClaveArt();

                    // Clears both flags so the object reads as freshly loaded, not as a new or
                    // edited record.
                    FBoArticulo.EsNuevo = false;
                    FBoArticulo.EsModificado = false;
                }
            }
            FSesionBD.CommitTransaction(this);
        }

        private void GetLineaGrupoClaveArt()
        {
            var lSbQuery = new StringBuilder();
            // The LEFT JOIN keeps the row even when the article has no line; the group column then
            // comes back empty.
            lSbQuery.AppendLine("SELECT A.LINEA_ARTICULO_ID, B.GRUPO_LINEA_ID");
            lSbQuery.AppendLine("FROM ARTICULOS A");
            lSbQuery.AppendLine("LEFT JOIN LINEAS_ARTICULOS B");
            lSbQuery.AppendLine("ON B.LINEA_ARTICULO_ID = A.LINEA_ARTICULO_ID");
            lSbQuery.AppendLine("WHERE A.ARTICULO_ID = @ARTICULO_ID");
            FSesionBD.SetQuery(lSbQuery.ToString());
            FSesionBD.SetQueryParamAsId("ARTICULO_ID", FBoArticulo.Id);
            
            var lDtblArticulo = FSesionBD.EjecutarQueryVista();
            
            if (lDtblArticulo != null && lDtblArticulo.Rows.Count > 0)
            {
                FBoArticulo.LineaId = TmspOpcion.OpcStrToInt(lDtblArticulo.Rows[0]["LINEA_ARTICULO_ID"].ToString());
                FBoArticulo.GrupoId = TmspOpcion.OpcStrToInt(lDtblArticulo.Rows[0]["GRUPO_LINEA_ID"].ToString());
            }

            lSbQuery = new StringBuilder();
            lSbQuery.AppendLine("SELECT A.CLAVE_ARTICULO");
            lSbQuery.AppendLine("FROM CLAVES_ARTICULOS A");
            lSbQuery.AppendLine("LEFT JOIN ROLES_CLAVES_ARTICULOS B ");
            lSbQuery.AppendLine("  ON (A.ROL_CLAVE_ART_ID = B.ROL_CLAVE_ART_ID) ");
            lSbQuery.AppendLine("WHERE A.ARTICULO_ID = @ARTICULO_ID");
            // Only keys whose role is marked ES_PPAL = 'S' count; with several, the first row
            // wins, and with none, Clave keeps its current value.
            lSbQuery.AppendLine("AND B.ES_PPAL = 'S'");
            FSesionBD.SetQuery(lSbQuery.ToString());
            FSesionBD.SetQueryParamAsId("ARTICULO_ID", FBoArticulo.Id);

            lDtblArticulo = FSesionBD.EjecutarQueryVista();

            if (lDtblArticulo != null && lDtblArticulo.Rows.Count > 0)
            {
                FBoArticulo.Clave = lDtblArticulo.Rows[0]["CLAVE_ARTICULO"].ToString();
            }
        }

        public override void Recuperar(int AElementoId)
        {
            // Resets the item so nothing of one it held before stays, then sets the id, because
            // Recuperar always queries by FBoArticulo.Id.
            FBoArticulo.Inicializar();
            FBoArticulo.Id = AElementoId;
            Recuperar();
        }

        public void RecuperarPorClave(string AClave)
        {
            FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.None, false);
            FSesionBD.StartTransaction(this);

            var lSbQuery = new StringBuilder();
            lSbQuery.AppendLine("SELECT A.ARTICULO_ID, A.CLAVE_ARTICULO");
            lSbQuery.AppendLine("FROM CLAVES_ARTICULOS A ");
            lSbQuery.AppendLine("WHERE A.CLAVE_ARTICULO = @CLAVE_ARTICULO");
            FSesionBD.SetQuery(lSbQuery.ToString());
            FSesionBD.SetQueryParam("CLAVE_ARTICULO", AClave);

            var lLector = FSesionBD.EjecutarQuery();

            // Reset first, so an unknown key leaves a blank object with no Id.
            FBoArticulo.Inicializar();
            while (lLector.Read())
            {
                // Equals is an exact, case-sensitive check on top of the SQL filter, whose
                // comparison may follow the database collation.
                if (lLector["CLAVE_ARTICULO"].ToString()
                    .Equals(AClave))
                {
                    FBoArticulo.Id = TmspOpcion.OpcStrToInt(lLector["ARTICULO_ID"].ToString());
                    // The reader is closed before Recuperar runs new queries on the same session.
                    lLector.Close();
                    Recuperar();
                    break;
                }
            }
            lLector.Close();

            FSesionBD.CommitTransaction(this);
        }

        public List<int> GetImpuestos()
        {
            FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.None, false);
            FSesionBD.StartTransaction(this);

            var lSbQuery = new StringBuilder();
            lSbQuery.AppendLine("SELECT A.ARTICULO_ID, B.IMPUESTO_ID");
            lSbQuery.AppendLine("FROM ARTICULOS A");
            // The LEFT JOIN from ARTICULOS returns one row with a null IMPUESTO_ID for an article
            // with no taxes.
            lSbQuery.AppendLine("LEFT JOIN IMPUESTOS_ARTICULOS B");
            lSbQuery.AppendLine("ON A.ARTICULO_ID = B.ARTICULO_ID");
            lSbQuery.AppendLine("WHERE A.ARTICULO_ID = @ARTICULO_ID");
            FSesionBD.SetQuery(lSbQuery.ToString());
            FSesionBD.SetQueryParamAsId("ARTICULO_ID", FBoArticulo.Id);

            DbDataReader lLector = FSesionBD.EjecutarQuery();
            var lImpuestosId = new List<int>();
            while (lLector.Read())
            {
                var lImpuestoId = TmspOpcion.OpcStrToInt(lLector["IMPUESTO_ID"].ToString());
                // Ids that convert to 0 are skipped. For example, taxes 3 and 5 give [3, 5], and
                // no taxes gives an empty list.
                if (lImpuestoId != 0)
                {
                    lImpuestosId.Add(lImpuestoId);
                }
            }
            lLector.Close();

            FSesionBD.CommitTransaction(this);

            return lImpuestosId;
        }
    }
}
