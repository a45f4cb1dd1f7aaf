/*
 * Searches articles by key or by name for a TmspBuscadorArticulos and puts the result table in its
 * DtblBusqueda. Recuperar builds one shared SELECT/FROM/WHERE prefix. It first runs an exact-match
 * query and stops there if that finds rows; otherwise it runs a LIKE query ordered by the searched
 * column. Both queries run in one transaction of type None, which is rolled back on TmspException
 * and the exception rethrown.
 */
using System;
using System.Text;
using BrilalinComun;

namespace DorreRel
{
    public class TmspPersistorBuscadorArticulos : TmspPersistor
    {

        /// <summary>
        /// Supplies the search text and the options EsBusquedaXClave, CoincidirMayMin and
        /// CualquierPosicion, and receives the result table.
        /// </summary>
        private readonly TmspBuscadorArticulos FBuscador;



        public TmspPersistorBuscadorArticulos(TmspBuscadorArticulos ABuscador)
        {

            if (ABuscador == null)
            {
                throw new TmspException("No se indicó el Buscador de artículos.", 8, "Constructor de la clase TmspPersistorBuscadorArticulos");
            }

            this.FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
            this.FBuscador = ABuscador;
        }



        public override void Recuperar()
        {

            StringBuilder lcQuery = new StringBuilder();


            try
            {
                FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.None, false);
                FSesionBD.StartTransaction(this);

                //Obtener string de busqueda
                var lstrStringBusqueda = FBuscador.StringBusqueda ?? string.Empty;

                //Armar inicio de query para buscar por clave y por nombre
                lcQuery.AppendLine("SELECT A.ARTICULO_ID AS ID, A.NOMBRE, B.CLAVE_ARTICULO AS CLAVE ");

                // lCampoBusqueda is the column that both conditions compare and the pattern query
                // orders by.
                String lCampoBusqueda;
                if (FBuscador.EsBusquedaXClave)
                {
                    // The search by key starts from CLAVES_ARTICULOS, so an article with several
                    // matching keys can appear once per key.
                    lcQuery.Append("FROM CLAVES_ARTICULOS B ");

                    lcQuery.Append("LEFT JOIN ARTICULOS A ");
                    lcQuery.Append("  ON (B.ARTICULO_ID = A.ARTICULO_ID)");

                    lCampoBusqueda = "B.CLAVE_ARTICULO";
                }
                else
                {
                    // The search by name starts from ARTICULOS and takes each article's key from
                    // GET_CLAVE_ART.
                    lcQuery.Append("FROM ARTICULOS A ");
                    lcQuery.Append("LEFT JOIN GET_CLAVE_ART(A.ARTICULO_ID) B ");
                    lcQuery.Append("ON (A.ARTICULO_ID = B.ARTICULO_ID) ");

                    lCampoBusqueda = "A.NOMBRE";
                }

                /* Primero para intentar encontrar una coincidencia, buscar coincidencia 
                 * exacta de clave, o nombre. Y solo cuando no haya coincidencia exacta, buscar 
                 * por clave, o nombre que comience con lo.
                 */
                if (FBuscador.CoincidirMayMin)
                {
                    lcQuery.Append(" WHERE ");
                    lcQuery.Append(lCampoBusqueda);
                }
                else
                {
                    // For a case-insensitive search, both the column and the parameter are cast to
                    // ISO8859_1 with ES_ES collation and upper-cased, so "abc" matches "ABC".
                    lcQuery.Append(" WHERE UPPER(CAST(");
                    lcQuery.Append(lCampoBusqueda);
                    lcQuery.Append(" AS VARCHAR(200) CHARACTER SET ISO8859_1");
                    lcQuery.Append(") COLLATE ES_ES) ");
                }

                StringBuilder lSbCondicionExacta = new StringBuilder();
                if (FBuscador.CoincidirMayMin)
                {
                    lSbCondicionExacta.AppendLine(" = @BUSQUEDA");
                }
                else
                {
                    lSbCondicionExacta.AppendLine(" = UPPER(CAST(@BUSQUEDA AS VARCHAR(255) CHARACTER SET ISO8859_1) COLLATE ES_ES)");
                }

                // Both queries exclude articles whose ESTATUS is 'B'.
                lSbCondicionExacta.Append(" AND A.ESTATUS <> 'B' ");

                // Cleared before each run, so an exception leaves null in place of earlier
                // results.
                FBuscador.DtblBusqueda = null;
                FSesionBD.SetQuery(lcQuery.ToString() + lSbCondicionExacta.ToString());
                FSesionBD.SetQueryParam("BUSQUEDA", lstrStringBusqueda);
                FBuscador.DtblBusqueda = FSesionBD.EjecutarQueryVista();

                // An exact hit ends the search. For example, searching "ABC" when a key "ABC"
                // exists returns only that row, not "ABC1".
                if (FBuscador.DtblBusqueda.Rows.Count > 0)
                {
                    FSesionBD.CommitTransaction(this);
                    return;
                }

                String lPatron;
                // CualquierPosicion turns "abc" into "%abc%", a match anywhere; otherwise "abc%"
                // matches only a prefix. An empty search text gives "%", which matches every
                // article not in status 'B'.
                if (FBuscador.CualquierPosicion)
                {
                    lPatron = "%" + lstrStringBusqueda + "%";
                }
                else
                {
                    lPatron = lstrStringBusqueda + "%";
                }

                StringBuilder lSbCondicionPatron = new StringBuilder();
                if (FBuscador.CoincidirMayMin)
                {
                    lSbCondicionPatron.Append(" LIKE @BUSQUEDA");
                }
                else
                {
                    lSbCondicionPatron.AppendLine(" LIKE UPPER(CAST(@BUSQUEDA AS VARCHAR(255) CHARACTER SET ISO8859_1) COLLATE ES_ES)");
                }

                // Only the pattern query is ordered; ORDER BY has to come after the status filter.
                lSbCondicionPatron.Append(" AND A.ESTATUS <> 'B' ORDER BY ");
                lSbCondicionPatron.Append(lCampoBusqueda);

                FBuscador.DtblBusqueda = null;
                FSesionBD.SetQuery(lcQuery.ToString() + lSbCondicionPatron.ToString());
                FSesionBD.SetQueryParam("BUSQUEDA", lPatron);
                FBuscador.DtblBusqueda = FSesionBD.EjecutarQueryVista();

                FSesionBD.CommitTransaction(this);

            }
            catch (TmspException)
            {
                FSesionBD.RollbackTransaction(this);
                throw;
            }

        }
    }
}
