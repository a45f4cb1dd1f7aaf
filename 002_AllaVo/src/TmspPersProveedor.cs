/*
 * Reads, writes and looks up supplier rows in PROVEEDORES through a database session fetched by
 * name from the TmspStrgyVarGlobales singleton. Each database method follows the same pattern on
 * FSesionBD. It starts a read-type transaction owned by this object, binds one parameterized
 * query, reads a DbDataReader, closes it and commits; on ApplicationException it rolls back and
 * rethrows. Loading and saving move data between the database and BOProveedor, then hand the
 * particular fields to TmspPersCamposParticulares on the same session. The id-based lookups need
 * only a session, not a business object.
 */
using System;
using System.Text;

using BrilalinComun;

namespace AllaVo
{
    /// <summary>
    /// Persistor for one supplier business object; every constructor sets the inherited FSesionBD
    /// that all methods below rely on.
    /// </summary>
    public class TmspPersProveedor : TmspPersistor
    {
        /// <summary>
        /// Object filled by Recuperar and written by Guardar and the Existe checks; it stays null
        /// after the session-only constructor until assigned or until Recuperar(int) creates one.
        /// </summary>
        public TmspBoProveedor BOProveedor { get; set; }

        /// <summary>
        /// Uses the session registered as "Empresa"; a null business object is rejected before the
        /// session is fetched.
        /// </summary>
        public TmspPersProveedor(TmspBoProveedor ABoProveedor)
        {
            if (ABoProveedor == null)
            {
                throw new ApplicationException("El BO de proveedor no ha sido indicado.");
            }

            FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
            BOProveedor = ABoProveedor;
        }

        /// <summary>
        /// Same checks as the constructor above, but the caller names which session to fetch.
        /// </summary>
        public TmspPersProveedor(TmspBoProveedor ABoProveedor, string ASesion)
        {
            if (ABoProveedor == null)
            {
                throw new ApplicationException("El BO de proveedor no ha sido indicado.");
            }

            FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion(ASesion);
            BOProveedor = ABoProveedor;
        }

        /// <summary>
        /// Session-only form for the lookup helpers that take a supplier id; Recuperar() throws
        /// until BOProveedor is set.
        /// </summary>
        public TmspPersProveedor(string ASesion)
        {
            FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion(ASesion);
        }

        #region Metodos Publicos
        /// <summary>
        /// Both guard checks throw before any transaction starts, so they need no rollback.
        /// </summary>
        public override void Recuperar()
        {
            if (BOProveedor == null)
            {
                throw new ApplicationException("El proveedor no ha sido asignado. No es posible recuperarlo.");
            }

            if (BOProveedor.Id == 0)
            {
                throw new ApplicationException("El proveedor no tiene un ID asignado. No es posible recuperarlo.");
            }

            StringBuilder sbQuery;
            string[] lrEmail;

            try
            {
                // The transaction owner is this object, and the same owner is passed to the later
                // commit or rollback.
                FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.tntRead);
                FSesionBD.StartTransaction(this);

                sbQuery = new StringBuilder();

                sbQuery.Append("SELECT A.PROVEEDOR_ID, A.NOMBRE, A.CONTACTO1, A.CONTACTO2, A.CALLE,");
                sbQuery.Append("A.NOMBRE_CALLE, A.NUM_EXTERIOR, A.NUM_INTERIOR, A.COLONIA, A.POBLACION,");
                sbQuery.Append("REFERENCIA, A.CIUDAD_ID, A.ESTADO_ID, A.CODIGO_POSTAL, A.PAIS_ID,");
                sbQuery.Append("A.TELEFONO1, A.TELEFONO2, A.FAX, A.EMAIL, A.RFC_CURP, A.VIA_EMBARQUE_ID,");
                sbQuery.Append("A.ESTATUS, A.CAUSA_SUSP, A.FECHA_SUSP, A.CARGA_IMPUESTOS,");
                sbQuery.Append("A.RETENER_IMPUESTOS, A.EXTRANJERO, A.LIMITE_CREDITO, A.MONEDA_ID,");
                sbQuery.Append("A.COND_PAGO_ID, A.TIPO_PROV_ID, A.NOTAS, A.CUENTA_CXP,");
                sbQuery.Append("A.CUENTA_ANTICIPOS, A.CONCEPTO_BA_ID, A.ACTIVIDAD_PRINCIPAL,");
                sbQuery.Append("B.NOMBRE AS CIUDAD, C.NOMBRE_ABREV AS ESTADO, D.NOMBRE AS PAIS,");
                sbQuery.Append("E.CLAVE_PROV ");
                sbQuery.Append("FROM PROVEEDORES A ");
                // Left joins keep the supplier row even when a city, state or country id has no
                // match; those names then arrive as DBNull, and ToString turns DBNull into an
                // empty string.
                sbQuery.Append("LEFT JOIN CIUDADES B ");
                sbQuery.Append("ON A.CIUDAD_ID = B.CIUDAD_ID ");
                sbQuery.Append("LEFT JOIN ESTADOS C ");
                sbQuery.Append("ON A.ESTADO_ID = C.ESTADO_ID ");
                sbQuery.Append("LEFT JOIN PAISES D ");
                sbQuery.Append("ON A.PAIS_ID = D.PAIS_ID ");
                // GET_CLAVE_PROV is joined like a table, called with the supplier's own id, and
                // supplies CLAVE_PROV; RecuperarClaveProv reads the same procedure on its own.
                sbQuery.Append("LEFT JOIN GET_CLAVE_PROV(A.PROVEEDOR_ID) E ");
                sbQuery.Append("on A.PROVEEDOR_ID = E.PROVEEDOR_ID ");
                sbQuery.Append("WHERE A.PROVEEDOR_ID = @PROVEEDOR_ID");

                FSesionBD.SetQuery(sbQuery.ToString());
                FSesionBD.SetQueryParamAsId("PROVEEDOR_ID", BOProveedor.Id);

                System.Data.Common.DbDataReader lData = FSesionBD.EjecutarQuery();

                // Only the first row is read, since the WHERE clause targets one id; no match
                // resets the object with Inicializar instead of raising an error.
                if (lData.Read())
                {
                    // Numeric columns are converted from their text form by the TmspOpcion helpers
                    // rather than cast directly.
                    BOProveedor.Id = TmspOpcion.OpcStrToInt(lData["PROVEEDOR_ID"].ToString());
                    BOProveedor.Nombre = lData["NOMBRE"].ToString();
                    BOProveedor.Contacto1 = lData["CONTACTO1"].ToString();
                    BOProveedor.Contacto2 = lData["CONTACTO2"].ToString();
                    BOProveedor.Calle = lData["CALLE"].ToString();
                    BOProveedor.NombreCalle = lData["NOMBRE_CALLE"].ToString();
                    BOProveedor.NumeroExterior = lData["NUM_EXTERIOR"].ToString();
                    BOProveedor.NumeroInterior = lData["NUM_INTERIOR"].ToString();
                    BOProveedor.Colonia = lData["COLONIA"].ToString();
                    BOProveedor.Poblacion = lData["POBLACION"].ToString();
                    BOProveedor.Referencia = lData["REFERENCIA"].ToString();
                    BOProveedor.CiudadId = TmspOpcion.OpcStrToInt(lData["CIUDAD_ID"].ToString());
                    BOProveedor.Ciudad = lData["CIUDAD"].ToString();
                    BOProveedor.EstadoId = TmspOpcion.OpcStrToInt(lData["ESTADO_ID"].ToString());
                    BOProveedor.Estado = lData["ESTADO"].ToString();
                    BOProveedor.CodigoPostal = lData["CODIGO_POSTAL"].ToString();
                    BOProveedor.PaisId = TmspOpcion.OpcStrToInt(lData["PAIS_ID"].ToString());
                    BOProveedor.Pais = lData["PAIS"].ToString();
                    BOProveedor.Telefono1 = lData["TELEFONO1"].ToString();
                    BOProveedor.Telefono2 = lData["TELEFONO2"].ToString();
                    BOProveedor.Fax = lData["FAX"].ToString();
                    lrEmail = lData["EMAIL"].ToString().Split(Convert.ToChar(";"));
                    // The list is cleared first so that loading the same object twice does not
                    // append the addresses again.
                    BOProveedor.EMail.Clear();
                    foreach (string lEmail in lrEmail)
                    {
                        if (!string.IsNullOrEmpty(lEmail.Trim()))
                        {
                            BOProveedor.EMail.Add(lEmail.Trim());
                        }
                    }
                    BOProveedor.RFCCURP = lData["RFC_CURP"].ToString();
                    BOProveedor.ViaEmbarqueId = TmspOpcion.OpcStrToInt(lData["VIA_EMBARQUE_ID"].ToString());
                    BOProveedor.Estatus = lData["ESTATUS"].ToString();
                    BOProveedor.CausaSusp = lData["CAUSA_SUSP"].ToString();

                    // FechaSusp is only assigned when the column has a value, so a NULL column
                    // leaves whatever date the object already held.
                    if (lData["FECHA_SUSP"] != null && lData["FECHA_SUSP"] != DBNull.Value)
                    {
                        BOProveedor.FechaSusp = (DateTime)lData["FECHA_SUSP"];
                    }

                    // Flag columns are stored as text and turned into booleans by OpcStrToBool;
                    // Guardar writes them back as 'S' or 'N'.
                    BOProveedor.CargaImpuestos = TmspOpcion.OpcStrToBool(lData["CARGA_IMPUESTOS"].ToString());
                    BOProveedor.RetenerImpuestos = TmspOpcion.OpcStrToBool(lData["RETENER_IMPUESTOS"].ToString());
                    BOProveedor.Extranjero = TmspOpcion.OpcStrToBool(lData["EXTRANJERO"].ToString());
                    BOProveedor.LimiteCredito = TmspOpcion.OpcStrToDecimal(lData["LIMITE_CREDITO"].ToString());
                    BOProveedor.MonedaId = TmspOpcion.OpcStrToInt(lData["MONEDA_ID"].ToString());
                    BOProveedor.CondPagoId = TmspOpcion.OpcStrToInt(lData["COND_PAGO_ID"].ToString());
                    BOProveedor.TipoProvId = TmspOpcion.OpcStrToInt(lData["TIPO_PROV_ID"].ToString());
                    BOProveedor.Notas = lData["NOTAS"].ToString();
                    BOProveedor.CuentaCxp = lData["CUENTA_CXP"].ToString();
                    BOProveedor.CuentaAnticipos = lData["CUENTA_ANTICIPOS"].ToString();
                    BOProveedor.ConceptoBaId = TmspOpcion.OpcStrToInt(lData["CONCEPTO_BA_ID"].ToString());
                    BOProveedor.ActividadPrincipal = lData["ACTIVIDAD_PRINCIPAL"].ToString();
                    BOProveedor.Clave = lData["CLAVE_PROV"].ToString();

                    // A loaded record counts as existing and unchanged, so a later Guardar takes
                    // the UPDATE branch.
                    BOProveedor.EsNuevo = false;
                    BOProveedor.EsModificado = false;
                }
                else
                {
                    BOProveedor.Inicializar();
                }

                lData.Close();

                // Particular fields are loaded only after the main commit, through a helper that
                // shares this session, keyed by the supplier id and the general object key.
                FSesionBD.CommitTransaction(this);
                new TmspPersCamposParticulares(FSesionBD, BOProveedor.ListaCamposParticulares,
                    TmspCampoParticular.TmspClaveObjeto.cloGeneral).Recuperar(BOProveedor.Id);
            }
            catch (ApplicationException)
            {
                FSesionBD.RollbackTransaction(this);
                throw;
            }
        }

        /// <summary>
        /// Replaces any current BOProveedor with a new object holding only the id, then runs the
        /// full load above.
        /// </summary>
        public override void Recuperar(int AElementoId)
        {
            BOProveedor = new TmspBoProveedor { Id = AElementoId };
            Recuperar();
        }

        /// <summary>
        /// Chooses INSERT when BOProveedor.EsNuevo is true and UPDATE otherwise, binds the same
        /// parameter set for both, then saves the particular fields.
        /// </summary>
        public override void Guardar()
        {
            StringBuilder sbQuery;

            try
            {
                FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.tntRead);
                FSesionBD.StartTransaction(this);

                sbQuery = new StringBuilder();
                if (BOProveedor.EsNuevo == true)
                {
                    // The id must exist before binding, because PROVEEDOR_ID is bound from
                    // BOProveedor.Id a few lines below.
                    GenerarProveedorId();

                    // Only these columns are written. Contacts, second phone, fax, notes, accounts
                    // and the other fields that Recuperar reads are not part of this INSERT or of
                    // the UPDATE.
                    sbQuery.AppendLine("INSERT INTO PROVEEDORES(PROVEEDOR_ID, NOMBRE, CALLE, NOMBRE_CALLE, NUM_EXTERIOR, ");
                    sbQuery.AppendLine("NUM_INTERIOR, COLONIA, POBLACION, CIUDAD_ID, ESTADO_ID, CODIGO_POSTAL, PAIS_ID, TELEFONO1, ");
                    sbQuery.AppendLine("EMAIL, RFC_CURP, ESTATUS, CARGA_IMPUESTOS, RETENER_IMPUESTOS, SUJETO_IEPS, EXTRANJERO, ");
                    sbQuery.AppendLine("MONEDA_ID, COND_PAGO_ID, ACTIVIDAD_PRINCIPAL) ");
                    sbQuery.AppendLine("VALUES(@PROVEEDOR_ID, @NOMBRE, @CALLE, @NOMBRE_CALLE, @NUM_EXTERIOR, ");
                    sbQuery.AppendLine("@NUM_INTERIOR, @COLONIA, @POBLACION, @CIUDAD_ID, @ESTADO_ID, @CODIGO_POSTAL, @PAIS_ID, @TELEFONO1, ");
                    sbQuery.AppendLine("@EMAIL, @RFC_CURP, @ESTATUS, @CARGA_IMPUESTOS, @RETENER_IMPUESTOS, @SUJETO_IEPS, @EXTRANJERO, ");
                    sbQuery.AppendLine("@MONEDA_ID, @COND_PAGO_ID, @ACTIVIDAD_PRINCIPAL) ");
                }
                else
                {
                    sbQuery.AppendLine("UPDATE PROVEEDORES SET NOMBRE = @NOMBRE, CALLE = @CALLE, NOMBRE_CALLE = @NOMBRE_CALLE, NUM_EXTERIOR = @NUM_EXTERIOR, ");
                    sbQuery.AppendLine("NUM_INTERIOR = @NUM_INTERIOR, COLONIA = @COLONIA, POBLACION = @POBLACION, CIUDAD_ID = @CIUDAD_ID, ");
                    sbQuery.AppendLine("ESTADO_ID = @ESTADO_ID, CODIGO_POSTAL = @CODIGO_POSTAL, PAIS_ID = @PAIS_ID, TELEFONO1 = @TELEFONO1, EMAIL = @EMAIL, ");
                    sbQuery.AppendLine("RFC_CURP = @RFC_CURP, ESTATUS = @ESTATUS, CARGA_IMPUESTOS = @CARGA_IMPUESTOS, RETENER_IMPUESTOS = @RETENER_IMPUESTOS, ");
                    sbQuery.AppendLine("SUJETO_IEPS = @SUJETO_IEPS, EXTRANJERO = @EXTRANJERO, MONEDA_ID = @MONEDA_ID, COND_PAGO_ID = @COND_PAGO_ID, ACTIVIDAD_PRINCIPAL = @ACTIVIDAD_PRINCIPAL ");
                    // PROVEEDOR_ID appears only in the WHERE clause of the UPDATE, so one binding
                    // of it serves both branches.
                    sbQuery.AppendLine("WHERE PROVEEDOR_ID = @PROVEEDOR_ID");
                }

                FSesionBD.SetQuery(sbQuery.ToString());

                FSesionBD.SetQueryParam("PROVEEDOR_ID", BOProveedor.Id);
                FSesionBD.SetQueryParam("NOMBRE", BOProveedor.Nombre);
                FSesionBD.SetQueryParam("CALLE", BOProveedor.Calle);
                FSesionBD.SetQueryParam("NOMBRE_CALLE", BOProveedor.NombreCalle);
                FSesionBD.SetQueryParam("NUM_EXTERIOR", BOProveedor.NumeroExterior);
                FSesionBD.SetQueryParam("NUM_INTERIOR", BOProveedor.NumeroInterior);
                FSesionBD.SetQueryParam("COLONIA", BOProveedor.Colonia);
                FSesionBD.SetQueryParam("POBLACION", BOProveedor.Poblacion);
                FSesionBD.SetQueryParam("CIUDAD_ID", BOProveedor.CiudadId);
                FSesionBD.SetQueryParam("ESTADO_ID", BOProveedor.EstadoId);
                FSesionBD.SetQueryParam("CODIGO_POSTAL", BOProveedor.CodigoPostal);
                FSesionBD.SetQueryParam("PAIS_ID", BOProveedor.PaisId);
                FSesionBD.SetQueryParam("TELEFONO1", BOProveedor.Telefono1);
                // Recuperar splits this column on semicolons, so EMailImp is stored as the single
                // text that later becomes the EMail list.
                FSesionBD.SetQueryParam("EMAIL", BOProveedor.EMailImp);
                FSesionBD.SetQueryParam("RFC_CURP", BOProveedor.RFCCURP);
                FSesionBD.SetQueryParam("ESTATUS", BOProveedor.Estatus);

                // Booleans are stored as characters: for example, CargaImpuestos = true writes 'S'
                // and false writes 'N'.
                if (BOProveedor.CargaImpuestos)
                {
                    FSesionBD.SetQueryParam("CARGA_IMPUESTOS", 'S');
                }
                else
                {
                    FSesionBD.SetQueryParam("CARGA_IMPUESTOS", 'N');
                }

                if (BOProveedor.RetenerImpuestos)
                {
                    FSesionBD.SetQueryParam("RETENER_IMPUESTOS", 'S');
                }
                else
                {
                    FSesionBD.SetQueryParam("RETENER_IMPUESTOS", 'N');
                }

                // SUJETO_IEPS is written as the constant 'N' on every insert and update, whatever
                // the object holds.
                FSesionBD.SetQueryParam("SUJETO_IEPS", 'N');

                if (BOProveedor.Extranjero)
                {
                    FSesionBD.SetQueryParam("EXTRANJERO", 'S');
                }
                else
                {
                    FSesionBD.SetQueryParam("EXTRANJERO", 'N');
                }

                FSesionBD.SetQueryParam("MONEDA_ID", BOProveedor.MonedaId);
                FSesionBD.SetQueryParam("COND_PAGO_ID", BOProveedor.CondPagoId);
                FSesionBD.SetQueryParam("ACTIVIDAD_PRINCIPAL", BOProveedor.ActividadPrincipal);

                FSesionBD.EjecutarQueryUpdate();

                FSesionBD.CommitTransaction(this);

                // Runs after the main commit and receives EsNuevo while it is still true for a
                // just-inserted supplier, so the helper knows the record is new.
                new TmspPersCamposParticulares(FSesionBD, BOProveedor.ListaCamposParticulares,
                    TmspCampoParticular.TmspClaveObjeto.cloGeneral).GuardarCamposParticulares(BOProveedor.EsNuevo, BOProveedor.Id);
            }
            catch (ApplicationException)
            {
                FSesionBD.RollbackTransaction(this);
                throw;
            }

            // EsNuevo is cleared only after the whole save succeeds; if an ApplicationException
            // was rethrown, it stays true and a retry takes the INSERT branch again.
            BOProveedor.EsNuevo = false;
        }

        /// <summary>
        /// GEN_ID advances the ID_CATALOGOS generator by 1 and returns the new value, read from the
        /// single-row RDB$DATABASE table into BOProveedor.Id. Guardar calls this after it has
        /// started its own transaction, and this method starts and commits with the same owner.
        /// </summary>
        private void GenerarProveedorId()
        {
            StringBuilder sbQuery;

            try
            {
                FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.tntRead);
                FSesionBD.StartTransaction(this);

                sbQuery = new StringBuilder();
                sbQuery.AppendLine("SELECT GEN_ID(ID_CATALOGOS, 1) AS PROVEEDOR_ID ");
                sbQuery.AppendLine("FROM RDB$DATABASE ");

                FSesionBD.SetQuery(sbQuery.ToString());

                System.Data.Common.DbDataReader lData = FSesionBD.EjecutarQuery();
                if (lData.Read())
                {
                    // If no row comes back, Id keeps its previous value.
                    BOProveedor.Id = Convert.ToInt32(lData["PROVEEDOR_ID"]);
                }
                lData.Close();

                FSesionBD.CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                FSesionBD.RollbackTransaction(this);
                throw;
            }
        }

        /// <summary>
        /// Counts rows whose NOMBRE equals BOProveedor.Nombre and returns true for any count above
        /// zero (a count of 2 gives true). No id is excluded, so a saved supplier also matches its
        /// own name.
        /// </summary>
        public bool ExisteProveedorNombre()
        {
            StringBuilder sbQuery;
            int lExisteTercero = 0;

            try
            {
                FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.tntRead);
                FSesionBD.StartTransaction(this);

                sbQuery = new StringBuilder();
                sbQuery.AppendLine("SELECT COUNT(*) AS COUNTNOMBRE ");
                sbQuery.AppendLine("FROM PROVEEDORES ");
                sbQuery.AppendLine("WHERE NOMBRE = @NOMBRE ");

                FSesionBD.SetQuery(sbQuery.ToString());
                FSesionBD.SetQueryParam("NOMBRE", BOProveedor.Nombre);

                System.Data.Common.DbDataReader lData = FSesionBD.EjecutarQuery();

                if (lData.Read())
                {
                    lExisteTercero = Convert.ToInt32(lData["COUNTNOMBRE"]);
                }

                lData.Close();

                FSesionBD.CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                FSesionBD.RollbackTransaction(this);
                throw;
            }

            return lExisteTercero > 0;
        }

        /// <summary>
        /// Same count rule applied to RFC_CURP with BOProveedor.RFCCURP; a stored supplier matches
        /// its own RFC.
        /// </summary>
        public bool ExisteProveedorRfc()
        {
            StringBuilder sbQuery;
            int lExisteTercero = 0;

            try
            {
                FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.tntRead);
                FSesionBD.StartTransaction(this);

                sbQuery = new StringBuilder();
                sbQuery.AppendLine("SELECT COUNT(*) AS COUNTRFC ");
                sbQuery.AppendLine("FROM PROVEEDORES ");
                sbQuery.AppendLine("WHERE RFC_CURP = @RFC ");

                FSesionBD.SetQuery(sbQuery.ToString());
                FSesionBD.SetQueryParam("RFC", BOProveedor.RFCCURP);

                System.Data.Common.DbDataReader lData = FSesionBD.EjecutarQuery();

                if (lData.Read())
                {
                    lExisteTercero = Convert.ToInt32(lData["COUNTRFC"]);
                }

                lData.Close();

                FSesionBD.CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                FSesionBD.RollbackTransaction(this);
                throw;
            }

            return lExisteTercero > 0;
        }

        /// <summary>
        /// Always throws, whatever the object's state.
        /// </summary>
        public override void Eliminar()
        {
            throw new ApplicationException("La eliminación de proveedores no está implementada.");
        }

        /// <summary>
        /// Returns CLAVE_PROV from the first row of GET_CLAVE_PROV for the given id, or an empty
        /// string when no row comes back.
        /// </summary>
        public string RecuperarClaveProv(int AProveedorId)
        {
            string lClaveProv = "";
            StringBuilder sbQuery;

            try
            {
                FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.tntRead);
                FSesionBD.StartTransaction(this);

                sbQuery = new StringBuilder();
                sbQuery.AppendLine("SELECT CLAVE_PROV FROM GET_CLAVE_PROV(@PROVEEDOR_ID) ");
                FSesionBD.SetQuery(sbQuery.ToString());
                FSesionBD.SetQueryParam("PROVEEDOR_ID", AProveedorId);

                System.Data.Common.DbDataReader lData = FSesionBD.EjecutarQuery();
                if (lData.Read())
                {
                    lClaveProv = lData["CLAVE_PROV"].ToString();
                }
                lData.Close();

                FSesionBD.CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                FSesionBD.RollbackTransaction(this);
                throw;
            }

            return lClaveProv;
        }

        /// <summary>
        /// Returns one supplier field chosen by ACampo: "NombreBeneficiario" selects NOMBRE and
        /// "RFCBeneficiario" selects RFC_CURP. The same test picks both the selected column and the
        /// column read back. The result is an empty string when no supplier has the id.
        /// </summary>
        public string RecuperarDatosProveedor(int AProveedorId, string ACampo)
        {
            string lDatoProveedor = "";
            StringBuilder sbQuery;

            try
            {
                FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.tntRead);
                FSesionBD.StartTransaction(this);

                sbQuery = new StringBuilder();

                if (ACampo == "NombreBeneficiario")
                {
                    sbQuery.AppendLine("SELECT NOMBRE FROM PROVEEDORES ");
                }
                else if (ACampo == "RFCBeneficiario")
                {
                    sbQuery.AppendLine("SELECT RFC_CURP FROM PROVEEDORES ");
                }

                sbQuery.AppendLine("WHERE PROVEEDOR_ID = @PROVEEDOR_ID ");

                FSesionBD.SetQuery(sbQuery.ToString());
                FSesionBD.SetQueryParam("PROVEEDOR_ID", AProveedorId);

                System.Data.Common.DbDataReader lData = FSesionBD.EjecutarQuery();
                if (lData.Read())
                {
                    if (ACampo == "NombreBeneficiario")
                    {
                        lDatoProveedor = lData["NOMBRE"].ToString();
                    }
                    else if (ACampo == "RFCBeneficiario")
                    {
                        lDatoProveedor = lData["RFC_CURP"].ToString();
                    }
                }
                lData.Close();

                FSesionBD.CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                FSesionBD.RollbackTransaction(this);
                throw;
            }

            return lDatoProveedor;
        }

        /// <summary>
        /// Name search. The text is upper-cased and wrapped in wildcards, so "lopez" binds
        /// "%LOPEZ%". NOMBRE is cast to a Latin-1 VARCHAR(100) under the ES_ES_CI_AI collation and
        /// upper-cased before LIKE. Each row becomes a TmspValorDescripcion with the id as Valor
        /// and the name as Descripcion; no match returns an empty list.
        /// </summary>
        public System.Collections.Generic.List<TmspValorDescripcion> RecuperarProveedoresPorNombre(string ATexto)
        {
            System.Collections.Generic.List<TmspValorDescripcion> llistaProveedores = new System.Collections.Generic.List<TmspValorDescripcion>();
            StringBuilder sbQuery;

            try
            {
                FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.tntRead);
                FSesionBD.StartTransaction(this);

                sbQuery = new StringBuilder();

                sbQuery.AppendLine("SELECT PROVEEDOR_ID, NOMBRE ");
                sbQuery.AppendLine("FROM PROVEEDORES ");
                sbQuery.AppendLine("WHERE UPPER(");
                sbQuery.AppendLine("CAST(NOMBRE AS VARCHAR(100) CHARACTER SET ISO8859_1) COLLATE ES_ES_CI_AI");
                sbQuery.AppendLine(")  LIKE @TEXTO");

                FSesionBD.SetQuery(sbQuery.ToString());
                FSesionBD.SetQueryParam("TEXTO", "%" + ATexto.ToUpper() + "%");

                System.Data.Common.DbDataReader lData = FSesionBD.EjecutarQuery();
                while (lData.Read())
                {
                    TmspValorDescripcion lProveedor = new TmspValorDescripcion("", "");
                    lProveedor.Valor = lData["PROVEEDOR_ID"].ToString();
                    lProveedor.Descripcion = lData["NOMBRE"].ToString();

                    llistaProveedores.Add(lProveedor);
                }
                lData.Close();

                FSesionBD.CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                FSesionBD.RollbackTransaction(this);
                throw;
            }

            return llistaProveedores;
        }

        /// <summary>
        /// Returns the raw EMAIL text without splitting it into addresses, or an empty string when
        /// the id matches no supplier.
        /// </summary>
        public string RecuperarCorreosProveedor(int AProveedorId)
        {
            string lCorreos = "";
            StringBuilder sbQuery;

            try
            {
                FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.tntRead);
                FSesionBD.StartTransaction(this);

                sbQuery = new StringBuilder();
                sbQuery.AppendLine("SELECT EMAIL ");
                sbQuery.AppendLine("FROM PROVEEDORES ");
                sbQuery.AppendLine("WHERE PROVEEDOR_ID = @PROVEEDOR_ID ");

                FSesionBD.SetQuery(sbQuery.ToString());
                FSesionBD.SetQueryParam("PROVEEDOR_ID", AProveedorId);

                System.Data.Common.DbDataReader lData = FSesionBD.EjecutarQuery();
                if (lData.Read())
                {
                    lCorreos = lData["EMAIL"].ToString();
                }
                lData.Close();

                FSesionBD.CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                FSesionBD.RollbackTransaction(this);
                throw;
            }

            return lCorreos;
        }
        #endregion
    }
}
