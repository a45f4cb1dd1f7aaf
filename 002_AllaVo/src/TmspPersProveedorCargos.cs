/*
 * Loads a supplier's charges into the DataTable of a TmspProveedorCargos object, which this
 * persistor holds and overwrites. Recuperar runs a read-only transaction on the database session,
 * replaces Cargos with the rows from CARGOS_PROV joined to documents and concepts, and appends a
 * FOLIO_SIN_FORMATO column after the commit. RecuperarCargosPendientesDeAcreditar instead builds a
 * fixed column set on Cargos first and then adds one row per pending charge read from
 * CARGOS_POR_ACREDITAR_CP. Saving, deleting and lookup by ID all throw.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using BrilalinComun;

namespace AllaVo
{
    /// <summary>
    ///     Persistidor de los cargos de un proveedor.
    /// </summary>
    public class TmspPersProveedorCargos : TmspPersistor
    {
        public TmspProveedorCargos ProveedorCargos { get; set; }

        /// <summary>
        /// Uses the session registered as "Empresa"; the second constructor takes the session name
        /// from the caller instead.
        /// </summary>
        public TmspPersProveedorCargos(TmspProveedorCargos AProveedorCargos)
        {
            FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
            ProveedorCargos = AProveedorCargos;
        }

        public TmspPersProveedorCargos(TmspProveedorCargos AProveedorCargos, string ASesion)
        {
            FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion(ASesion);
            ProveedorCargos = AProveedorCargos;
        }

        /// <summary>
        /// Requires a non-null ProveedorCargos with a nonzero ProveedorId. Both checks run before
        /// any transaction is opened, so a failed check needs no rollback.
        /// </summary>
        public override void Recuperar()
        {
            // Se valida que el objeto de negocio tenga un objeto de cargos de proveedor
            if (ProveedorCargos == null)
            {
                throw new ApplicationException("El objeto de cargos de proveedor no ha sido asignado. No es posible recuperarlo.");
            }

            // Se valida que el objeto de cargos de proveedor tenga un Id de proveedor
            if (ProveedorCargos.ProveedorId == 0)
            {
                throw new ApplicationException("El objeto de cargos de proveedor no tiene un ID de proveedor asignado. No es posible recuperarlo.");
            }

            try
            {
                // Se establece el tipo de transacción
                FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.tstReadOnly);

                // Se inicia el modo de transacción
                FSesionBD.StartTransaction(this);

                // Selects each charge's concept short name, folio, due date, delay, balance and
                // document ID (as CARGO_ID), ordered from most to least delayed. A null delay is
                // read as 0 through COALESCE.
                StringBuilder txtQueryRecuperar = new StringBuilder();
                txtQueryRecuperar.Append("SELECT ");
                txtQueryRecuperar.Append("C.NOMBRE_ABREV AS NOMBRE_CONCEPTO, B.FOLIO, ");
                txtQueryRecuperar.Append("A.FECHA_VENCIMIENTO, COALESCE(A.ATRASO,0) AS ATRASO, ");
                txtQueryRecuperar.Append("A.SALDO_CARGO, A.DOCTO_CP_ID AS CARGO_ID ");
                // Tablas
                txtQueryRecuperar.Append("FROM ");
                txtQueryRecuperar.Append("CARGOS_PROV(@ID_PROVEEDOR, CURRENT_TIMESTAMP, CURRENT_TIMESTAMP, ");
                txtQueryRecuperar.Append("'N') A ");
                // The LEFT JOINs keep a charge even when no matching document or concept exists;
                // its FOLIO and NOMBRE_CONCEPTO then come back null.
                txtQueryRecuperar.Append("LEFT JOIN DOCTOS_CP B ");
                txtQueryRecuperar.Append("ON A.DOCTO_CP_ID = B.DOCTO_CP_ID ");
                txtQueryRecuperar.Append("LEFT JOIN CONCEPTOS_CP C ");
                txtQueryRecuperar.Append("ON B.CONCEPTO_CP_ID = C.CONCEPTO_CP_ID ");
                txtQueryRecuperar.Append("ORDER BY A.ATRASO DESC");
                
                //Filtros
                // No se incluyen filtros
                
                FSesionBD.SetQuery(txtQueryRecuperar.ToString());
                FSesionBD.SetQueryParamAsId("ID_PROVEEDOR", ProveedorCargos.ProveedorId);
                // Assigns the query result to Cargos, replacing whatever table was there before
                // along with its columns and rows.
                ProveedorCargos.Cargos = FSesionBD.EjecutarQueryVista();

                FSesionBD.CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                // Only an ApplicationException reaches this rollback, and it is rethrown unchanged
                // so the caller still sees it.
                FSesionBD.RollbackTransaction(this);
                throw;
            }

            // Runs after the commit, on the table already in memory, and Columns.Add with only a
            // name gives a text column. A DBNull FOLIO becomes an empty string through ToString
            // before it is passed to FolioSinJustificar.
            ProveedorCargos.Cargos.Columns.Add("FOLIO_SIN_FORMATO");
            for (int j = 0; j < ProveedorCargos.Cargos.Rows.Count; j++)
            {
                ProveedorCargos.Cargos.Rows[j]["FOLIO_SIN_FORMATO"] = TmspFormatos.FolioSinJustificar(ProveedorCargos.Cargos.Rows[j]["FOLIO"].ToString());
            }
        }

        public override void Recuperar(int AElementoId)
        {
            // Only the parameterless Recuperar and RecuperarCargosPendientesDeAcreditar read data;
            // this overload, Guardar and Eliminar always throw ApplicationException.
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

        /// <summary>
        /// Appends the pending-to-credit charges of ProveedorId to the current Cargos table. Cargos
        /// must not already hold any column that CrearColumnasCargosPendientes adds, because adding
        /// an existing name makes the DataTable throw. The query in Recuperar already selects
        /// CARGO_ID, FOLIO and several other of those names.
        /// </summary>
        public void RecuperarCargosPendientesDeAcreditar()
        {
            try
            {
                this.ProveedorCargos.CrearColumnasCargosPendientes();

                // Se establece el tipo de transacción
                FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.tstReadOnly);

                // Se inicia el modo de transacción
                FSesionBD.StartTransaction(this);

                StringBuilder txtQueryRecuperar = new StringBuilder();

                txtQueryRecuperar.AppendLine("SELECT A.*, B.DESCRIPCION ");
                // The inner JOIN drops any row whose DOCTO_CP_ACR_ID has no matching document.
                // DESCRIPCION is taken from that document, and rows arrive ordered by due date.
                txtQueryRecuperar.AppendLine("FROM CARGOS_POR_ACREDITAR_CP(@PROVEEDOR_ID, 0) A ");
                txtQueryRecuperar.AppendLine("JOIN DOCTOS_CP B ON A.DOCTO_CP_ACR_ID = B.DOCTO_CP_ID ");
                txtQueryRecuperar.AppendLine("ORDER BY A.FECHA_VENCIMIENTO ");

                FSesionBD.SetQuery(txtQueryRecuperar.ToString());
                FSesionBD.SetQueryParamAsId("PROVEEDOR_ID", ProveedorCargos.ProveedorId);
                
                DbDataReader drLectura = FSesionBD.EjecutarQuery();

                while (drLectura.Read())
                {
                    DataRow row = ProveedorCargos.Cargos.NewRow();

                    // Charges whose balance converts to 0 are skipped, so only rows with an
                    // outstanding balance are added. Example: SALDO_CARGO 0.00 is dropped and
                    // 150.00 is kept.
                    if (TmspOpcion.OpcStrToDecimal(drLectura["SALDO_CARGO"].ToString()) != 0)
                    {
                        // CARGO_ID here comes from DOCTO_CP_ACR_ID, the key that
                        // FiltrarCargosPendientes later matches against the caller's dictionary.
                        row["CARGO_ID"] = TmspOpcion.OpcStrToInt(drLectura["DOCTO_CP_ACR_ID"].ToString());
                        // Each date column is set only when the reader value is not DBNull;
                        // otherwise the cell stays DBNull. The date is written as text in the
                        // yyyyMMdd HH:mm:ss pattern and handed to OpcStrToDateTime.
                        if (drLectura["FECHA"] != null && drLectura["FECHA"] != DBNull.Value)
                        {
                            row["FECHA"] = TmspOpcion.OpcStrToDateTime(((DateTime)drLectura["FECHA"]).ToString("yyyyMMdd HH:mm:ss"));
                        }
                        if (drLectura["FECHA_VENCIMIENTO"] != null && drLectura["FECHA_VENCIMIENTO"] != DBNull.Value)
                        {
                            row["FECHA_VENCIMIENTO"] = TmspOpcion.OpcStrToDateTime(((DateTime)drLectura["FECHA_VENCIMIENTO"]).ToString("yyyyMMdd HH:mm:ss"));
                        }
                        if (drLectura["FECHA_DSCTO_PPAG"] != null && drLectura["FECHA_DSCTO_PPAG"] != DBNull.Value)
                        {
                            row["FECHA_DSCTO_PPAG"] = TmspOpcion.OpcStrToDateTime(((DateTime)drLectura["FECHA_DSCTO_PPAG"]).ToString("yyyyMMdd HH:mm:ss"));
                        }
                        // NOMBRE_CONCEPTO is created by CrearColumnasCargosPendientes but never
                        // filled here, so it stays DBNull in these rows.
                        row["FOLIO"] = drLectura["FOLIO"].ToString();
                        row["PCTJE_DSCTO_PPAG"] = TmspOpcion.OpcStrToDecimal(drLectura["PCTJE_DSCTO_PPAG"].ToString());
                        row["SALDO_CARGO"] = TmspOpcion.OpcStrToDecimal(drLectura["SALDO_CARGO"].ToString());
                        row["IMPORTE_ACREDITADO"] = TmspOpcion.OpcStrToDecimal(drLectura["IMPORTE_ACREDITADO"].ToString());
                        row["DESCRIPCION"] = drLectura["DESCRIPCION"].ToString();
                        ProveedorCargos.Cargos.Rows.Add(row);
                    }
                }
                drLectura.Close();

                FSesionBD.CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                FSesionBD.RollbackTransaction(this);
                throw;
            }
        }
    }
}
