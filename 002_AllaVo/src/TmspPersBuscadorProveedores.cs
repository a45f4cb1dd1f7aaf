/*
 * Runs the supplier search for TmspBuscadorProveedores inside one transaction on the "Empresa"
 * session. Recuperar first tries an exact match on the supplier name, or on the supplier key when
 * the searcher asks for key search, and commits and stops if that returns any row. Otherwise it
 * runs a LIKE query, anchored at the start or matching anywhere, ordered by the searched column.
 * Both queries skip suppliers whose status is 'B', and the result replaces the searcher's
 * DtblBusqueda.
 */
using System;
using System.Text;
using BrilalinComun;
using BrilalinVentas;

namespace AllaVo
{
    /// <summary>
    /// CLASE PERSISTOR DEL BUSCADOR DE PROVEEDORES
    /// </summary>
    public class TmspPersBuscadorProveedores
        : TmspPersistor
    {
        /// <summary>
        /// Searcher whose options are read and whose DtblBusqueda receives the result.
        /// </summary>
        readonly TmspBuscadorProveedores FBuscador;

        /// <summary>
        /// Constructor del persistor del buscador de proveedores
        /// </summary>
        public TmspPersBuscadorProveedores(TmspBuscadorProveedores ABuscador)
        {
            // The session is taken from the global settings once, when the persistor is created,
            // not on each search.
            FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
            FBuscador = ABuscador;
        }

        /// <summary>
        /// Recupera los proveedores que coinciden con la búsqueda
        /// </summary>
        public override void Recuperar()
        {
            // Holds the SELECT and FROM part shared by the exact and partial queries.
            StringBuilder SqlQuery = new StringBuilder(); 
            // The search text has its single quotes doubled, e.g. O'Hara becomes O''Hara, so it
            // stays inside the SQL literal it is pasted into; a null text becomes empty.
            try
            {
                // Se configura la transacción.
                FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.TABLE_STABILITY, false);
                // Se comienza una transacción.
                FSesionBD.StartTransaction(this);
                // Variables del método.
                string StringBusqueda = (FBuscador.StringBusqueda ?? string.Empty).Replace("'", "''");

                // Se prepara el query común de las búsquedas.
                SqlQuery.AppendLine("SELECT A.PROVEEDOR_ID AS ID, A.NOMBRE, B.CLAVE_PROV AS CLAVE ");
                string StrCampoBusqueda = "";
                // Key search drives from CLAVES_PROVEEDORES, so each matching key gives a row;
                // name search drives from PROVEEDORES and gets its key from GET_CLAVE_PROV.
                if (FBuscador.EsBusquedaXClave)
                {
                    SqlQuery.Append("FROM CLAVES_PROVEEDORES B ");
                    SqlQuery.Append("LEFT JOIN PROVEEDORES A ");
                    SqlQuery.Append("  ON (B.PROVEEDOR_ID = A.PROVEEDOR_ID)");
                    StrCampoBusqueda = "B.CLAVE_PROV";
                }
                else
                {
                    SqlQuery.Append("FROM PROVEEDORES A ");
                    SqlQuery.Append("LEFT JOIN GET_CLAVE_PROV(A.PROVEEDOR_ID) B ");
                    SqlQuery.Append("ON (A.PROVEEDOR_ID = B.PROVEEDOR_ID) ");
                    StrCampoBusqueda = "A.NOMBRE";
                }

                // Case-sensitive search compares the column as is; otherwise both sides are cast
                // to ISO8859_1 with ES_ES collation and upper-cased, so 'acme' matches 'ACME'.
                if (FBuscador.CoincidirMayMin)
                {
                    SqlQuery.Append(" WHERE ");
                    SqlQuery.Append(StrCampoBusqueda);
                }
                else
                {
                    SqlQuery.Append(" WHERE UPPER(CAST(");
                    SqlQuery.Append(StrCampoBusqueda);
                    SqlQuery.Append(" AS VARCHAR(200) CHARACTER SET ISO8859_1");
                    SqlQuery.Append(") COLLATE ES_ES) ");
                }
                
                // Exact comparison; the status filter is appended after it, so it applies in both
                // case modes.
                StringBuilder SqlCoincidenciaExacta = new StringBuilder();
                if (FBuscador.CoincidirMayMin)
                {
                    SqlCoincidenciaExacta.Append(" = '");
                    SqlCoincidenciaExacta.Append(StringBusqueda);
                    SqlCoincidenciaExacta.AppendLine("'");
                }
                else
                {
                    SqlCoincidenciaExacta.Append(" = UPPER(_ISO8859_1 '");
                    SqlCoincidenciaExacta.Append(StringBusqueda);
                    SqlCoincidenciaExacta.AppendLine("' COLLATE ES_ES)");
                }
                // Se excluyen los proveedores con estatus 'B'
                SqlCoincidenciaExacta.Append(" AND A.ESTATUS <> 'B' ");

                // Realiza la búsqueda incializando el dataTable del buscador
                FBuscador.DtblBusqueda = null;
                // SqlQuery plus the exact clause, e.g. ... WHERE A.NOMBRE = 'ACME' AND A.ESTATUS
                // <> 'B'.
                FSesionBD.SetQuery(SqlQuery + SqlCoincidenciaExacta.ToString());
                FBuscador.DtblBusqueda = FSesionBD.EjecutarQueryVista();

                // Se evalua si se encontraron coincidencias exactas.
                // Commit de termino de transacción.
                if (FBuscador.DtblBusqueda.Rows.Count > 0)
                {
                    // Exact hits end the search; partial matches are never mixed in.
                    FSesionBD.CommitTransaction(this);
                    return;
                }
                // En caso de no encontrar coincidencias, se buscan coincidencias parciales.

                StringBuilder SqlCoincidenciaParcial = new StringBuilder();
                // CualquierPosicion wraps the text as '%acme%'; otherwise it is a prefix, 'acme%'.
                if (FBuscador.CualquierPosicion)
                {
                    if (FBuscador.CoincidirMayMin)
                    {
                        SqlCoincidenciaParcial.Append(" LIKE '%");
                        SqlCoincidenciaParcial.Append(StringBusqueda);
                        SqlCoincidenciaParcial.Append("%'");
                    }
                    else
                    {
                        SqlCoincidenciaParcial.Append(" LIKE UPPER(_ISO8859_1 '%");
                        SqlCoincidenciaParcial.Append(StringBusqueda);
                        SqlCoincidenciaParcial.AppendLine("%' COLLATE ES_ES)");
                    }
                }
                else
                {
                    if (FBuscador.CoincidirMayMin)
                    {
                        SqlCoincidenciaParcial.Append(" LIKE '");
                        SqlCoincidenciaParcial.Append(StringBusqueda);
                        SqlCoincidenciaParcial.Append("%'");
                    }
                    else
                    {
                        SqlCoincidenciaParcial.Append(" LIKE UPPER(_ISO8859_1 '");
                        SqlCoincidenciaParcial.Append(StringBusqueda);
                        SqlCoincidenciaParcial.AppendLine("%' COLLATE ES_ES)");
                    }
                }
                // Se excluyen los proveedores con estatus 'B'
                SqlCoincidenciaParcial.Append(" AND A.ESTATUS <> 'B' ORDER BY ");
                // Only the partial query is ordered; the exact query has no ORDER BY.
                SqlCoincidenciaParcial.Append(StrCampoBusqueda);

                // Realiza la búsqueda incializando el dataTable del buscador
                FBuscador.DtblBusqueda = null;
                // The partial query reuses the same SELECT and WHERE column, so the result columns
                // stay ID, NOMBRE, CLAVE.
                FSesionBD.SetQuery(SqlQuery + SqlCoincidenciaParcial.ToString());
                FBuscador.DtblBusqueda = FSesionBD.EjecutarQueryVista();

                // Se termina la transacción.
                FSesionBD.CommitTransaction(this);
            }
            catch (TmspException)
            {
                // Only TmspException is caught; the transaction is rolled back and the exception
                // is rethrown to the caller.
                FSesionBD.RollbackTransaction(this);
                throw;
            }
        }
    }
}
