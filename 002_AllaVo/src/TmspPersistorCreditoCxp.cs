/*
 * Writes an accounts-payable credit document and its related rows through one database session.
 * Guardar drives the sequence: it validates, takes a new id from the ID_DOCTOS generator (deleting
 * the old row first when the credit is not new), inserts the DOCTOS_CP row, saves particular
 * fields, resolves the beneficiary, optionally writes bank info, then adds an amount row and a
 * folio update per charge. The helpers share CreditoCxp as state: the generators write Id and
 * ImpteDoctoCpId into it and GuardarBeneficario writes BeneficiarioId, which later steps read.
 * Each helper starts and commits its own transaction, rolling back and rethrowing on
 * ApplicationException.
 */
using System;
using System.Text;
using BrilalinComun;
using System.Data;
using BrilalinVentas;

namespace AllaVo
{
    public class TmspPersistorCreditoCxp : TmspPersistor
    {
        /// <summary>
        /// The credit being saved: it supplies every column value and receives the generated ids
        /// back. Only the one-argument constructor sets it.
        /// </summary>
        public TmspBoCreditoCxp CreditoCxp;

        /// <summary>
        /// A null credit is rejected with TmspException; both constructors bind to the
        /// "EmpresaMspRentas" session.
        /// </summary>
        public TmspPersistorCreditoCxp(TmspBoCreditoCxp ACreditoCxp)
        {
            if (ACreditoCxp != null)
            {
                CreditoCxp = ACreditoCxp;
                base.FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("EmpresaMspRentas");
            }
            else
                throw new TmspException("No se indicó el crédito.", 0, "");
        }

        /// <summary>
        /// Leaves CreditoCxp null, so it must be assigned before calling any method that reads it,
        /// which is every method except RecuperarCuentasBancarias.
        /// </summary>
        public TmspPersistorCreditoCxp()
        {
            base.FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("EmpresaMspRentas");
        }

        public override void Guardar()
        {
            try
            {
                // Validation runs before any transaction starts or any row is touched.
                CreditoCxp.ValidarDatos();


                // The helpers called below set their own transaction type to ttWrite and start
                // their own transactions on this same session.
                base.FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.ttRead, false);
                base.FSesionBD.StartTransaction(this);
 
                StringBuilder VSql = new StringBuilder();

                // A new credit only needs an id; an existing one is deleted by its current id and
                // reinserted under a freshly generated one, so Id changes on every save. Example:
                // a credit stored as 120 and saved again gets the next generator value, say 135,
                // and row 120 no longer exists.
                if (CreditoCxp.EsNuevo)
                {
                    GenerarDoctosCpId();

                    // Both branches build the same INSERT and differ only in the steps run before
                    // it, so the column and parameter lists must be kept identical between them.
                    VSql.AppendLine("INSERT INTO DOCTOS_CP (DOCTO_CP_ID, CONCEPTO_CP_ID, SUCURSAL_ID, FOLIO, NATURALEZA_CONCEPTO, ");
                    VSql.AppendLine("FECHA, CLAVE_PROV, PROVEEDOR_ID, TIPO_CAMBIO, CANCELADO, APLICADO, DESCRIPCION, ");
                    VSql.AppendLine("CUENTA_CONCEPTO, FORMA_EMITIDA, CONTABILIZADO, CONTABILIZADO_GYP, COND_PAGO_ID, ");
                    VSql.AppendLine("FECHA_DSCTO_PPAG, PCTJE_DSCTO_PPAG, EXPORTADO, SISTEMA_ORIGEN, INTEG_BA, ");
                    VSql.AppendLine("CONTABILIZADO_BA, TIENE_CFD) ");
                    VSql.AppendLine("VALUES (@DOCTO_CP_ID, @CONCEPTO_CP_ID, @SUCURSAL_ID ,@FOLIO, @NATURALEZA_CONCEPTO, ");
                    VSql.AppendLine("@FECHA, @CLAVE_PROV, @PROVEEDOR_ID, @TIPO_CAMBIO, @CANCELADO, @APLICADO, @DESCRIPCION, ");
                    VSql.AppendLine("@CUENTA_CONCEPTO, @FORMA_EMITIDA, @CONTABILIZADO, @CONTABILIZADO_GYP, @COND_PAGO_ID, ");
                    VSql.AppendLine("@FECHA_DSCTO_PPAG, @PCTJE_DSCTO_PPAG, @EXPORTADO, @SISTEMA_ORIGEN, @INTEG_BA, ");
                    VSql.AppendLine("@CONTABILIZADO_BA, @TIENE_CFD) ");
                }
                else
                {
                    // EliminarCredito must run before GenerarDoctosCpId because it deletes by the
                    // current Id, which the generator then overwrites.
                    EliminarCredito();
                    GenerarDoctosCpId();

                    VSql.AppendLine("INSERT INTO DOCTOS_CP (DOCTO_CP_ID, CONCEPTO_CP_ID, SUCURSAL_ID ,FOLIO, NATURALEZA_CONCEPTO, ");
                    VSql.AppendLine("FECHA, CLAVE_PROV, PROVEEDOR_ID, TIPO_CAMBIO, CANCELADO, APLICADO, DESCRIPCION, ");
                    VSql.AppendLine("CUENTA_CONCEPTO, FORMA_EMITIDA, CONTABILIZADO, CONTABILIZADO_GYP, COND_PAGO_ID, ");
                    VSql.AppendLine("FECHA_DSCTO_PPAG, PCTJE_DSCTO_PPAG, EXPORTADO, SISTEMA_ORIGEN, INTEG_BA, ");
                    VSql.AppendLine("CONTABILIZADO_BA, TIENE_CFD) ");
                    VSql.AppendLine("VALUES (@DOCTO_CP_ID, @CONCEPTO_CP_ID, @SUCURSAL_ID, @FOLIO, @NATURALEZA_CONCEPTO, ");
                    VSql.AppendLine("@FECHA, @CLAVE_PROV, @PROVEEDOR_ID, @TIPO_CAMBIO, @CANCELADO, @APLICADO, @DESCRIPCION, ");
                    VSql.AppendLine("@CUENTA_CONCEPTO, @FORMA_EMITIDA, @CONTABILIZADO, @CONTABILIZADO_GYP, @COND_PAGO_ID, ");
                    VSql.AppendLine("@FECHA_DSCTO_PPAG, @PCTJE_DSCTO_PPAG, @EXPORTADO, @SISTEMA_ORIGEN, @INTEG_BA, ");
                    VSql.AppendLine("@CONTABILIZADO_BA, @TIENE_CFD) ");
                }

                string clave_prov = CreditoCxp.ClaveProv;

                // The branch id always comes from the head-office branch, whatever branch the user
                // is in.
                TmspPersistorSucursal persistorSucursal = new TmspPersistorSucursal(TmspStrgyVarGlobales.GetInstancia().SesionBDTorreniaRentas);
                // The head-office lookup runs through its own persistor on a separate session
                // object, not FSesionBD.
                int sucursalId = persistorSucursal.RecuperarIdDeMatriz();

                base.FSesionBD.SetQuery(VSql.ToString());

                base.FSesionBD.SetQueryParamAsId("DOCTO_CP_ID", CreditoCxp.Id);
                base.FSesionBD.SetQueryParam("CONCEPTO_CP_ID", CreditoCxp.ConceptoCpId);
                base.FSesionBD.SetQueryParam("SUCURSAL_ID", sucursalId);
                base.FSesionBD.SetQueryParam("FOLIO", CreditoCxp.FolioJustificado);
                base.FSesionBD.SetQueryParam("NATURALEZA_CONCEPTO", CreditoCxp.NaturalezaConcepto);
                base.FSesionBD.SetQueryParam("FECHA", CreditoCxp.Fecha);

                // A null or empty supplier key is stored as SQL NULL rather than an empty string;
                // CUENTA_CONCEPTO below follows the same rule.
                if (String.IsNullOrEmpty(clave_prov))
                    base.FSesionBD.SetQueryParamToNull("CLAVE_PROV");
                else
                    base.FSesionBD.SetQueryParam("CLAVE_PROV", clave_prov);
                        
                base.FSesionBD.SetQueryParam("PROVEEDOR_ID", CreditoCxp.ProveedorId);
                base.FSesionBD.SetQueryParam("TIPO_CAMBIO", CreditoCxp.TipoCambio);

                // Boolean flags are stored as the single characters "S" or "N"; the same mapping
                // repeats for every flag column here and in GuardarImportes.
                if (CreditoCxp.Cancelado)
                    base.FSesionBD.SetQueryParam("CANCELADO", "S");
                else
                    base.FSesionBD.SetQueryParam("CANCELADO", "N");

                if (CreditoCxp.Aplicado)
                    base.FSesionBD.SetQueryParam("APLICADO", "S");
                else
                    base.FSesionBD.SetQueryParam("APLICADO", "N");

                base.FSesionBD.SetQueryParam("DESCRIPCION", CreditoCxp.Descripcion);

                if (String.IsNullOrEmpty(CreditoCxp.CuentaConcepto))
                {
                    base.FSesionBD.SetQueryParamToNull("CUENTA_CONCEPTO");
                }
                else
                {
                    base.FSesionBD.SetQueryParam("CUENTA_CONCEPTO", CreditoCxp.CuentaConcepto);
                }

                if (CreditoCxp.FormaEmitida)
                    base.FSesionBD.SetQueryParam("FORMA_EMITIDA", "S");
                else
                    base.FSesionBD.SetQueryParam("FORMA_EMITIDA", "N");

                if (CreditoCxp.Contabilizado)
                    base.FSesionBD.SetQueryParam("CONTABILIZADO", "S");
                else
                    base.FSesionBD.SetQueryParam("CONTABILIZADO", "N");

                if (CreditoCxp.ContabilizadoGyp)
                    base.FSesionBD.SetQueryParam("CONTABILIZADO_GYP", "S");
                else
                    base.FSesionBD.SetQueryParam("CONTABILIZADO_GYP", "N");

                // The prompt-payment discount date and percentage are always written as NULL and 0
                // whatever the credit holds, and COND_PAGO_ID is likewise always NULL.
                base.FSesionBD.SetQueryParamToNull("FECHA_DSCTO_PPAG");
                base.FSesionBD.SetQueryParam("PCTJE_DSCTO_PPAG", 0);

                if (CreditoCxp.Exportado)
                    base.FSesionBD.SetQueryParam("EXPORTADO", "S");
                else
                    base.FSesionBD.SetQueryParam("EXPORTADO", "N");

                // Each origin system maps to a two-letter code; for example mspCuentasPorPagar is
                // stored as "CP" and mspVentas as "VE".
                switch (CreditoCxp.SistemaOrigen)
                {
                    case TmspBoDoctoCxp.TmspSistemaOrigen.mspBancos:
                        base.FSesionBD.SetQueryParam("SISTEMA_ORIGEN", "BA");
                        break;
                    case TmspBoDoctoCxp.TmspSistemaOrigen.mspCompras:
                        base.FSesionBD.SetQueryParam("SISTEMA_ORIGEN", "CM");
                        break;
                    case TmspBoDoctoCxp.TmspSistemaOrigen.mspContabilidad:
                        base.FSesionBD.SetQueryParam("SISTEMA_ORIGEN", "CO");
                        break;
                    case TmspBoDoctoCxp.TmspSistemaOrigen.mspCuentasPorCobrar:
                        base.FSesionBD.SetQueryParam("SISTEMA_ORIGEN", "CC");
                        break;
                    case TmspBoDoctoCxp.TmspSistemaOrigen.mspCuentasPorPagar:
                        base.FSesionBD.SetQueryParam("SISTEMA_ORIGEN", "CP");
                        break;
                    case TmspBoDoctoCxp.TmspSistemaOrigen.dorreRel:
                        base.FSesionBD.SetQueryParam("SISTEMA_ORIGEN", "IN");
                        break;
                    case TmspBoDoctoCxp.TmspSistemaOrigen.mspZennerexEnRuta:
                        base.FSesionBD.SetQueryParam("SISTEMA_ORIGEN", "MR");
                        break;
                    case TmspBoDoctoCxp.TmspSistemaOrigen.mspNomina:
                        base.FSesionBD.SetQueryParam("SISTEMA_ORIGEN", "NO");
                        break;
                    case TmspBoDoctoCxp.TmspSistemaOrigen.mspPuntoDeVenta:
                        base.FSesionBD.SetQueryParam("SISTEMA_ORIGEN", "PV");
                        break;
                    case TmspBoDoctoCxp.TmspSistemaOrigen.mspVentas:
                        base.FSesionBD.SetQueryParam("SISTEMA_ORIGEN", "VE");
                        break;
                    default:
                        break;
                }

                if (CreditoCxp.IntegBa)
                    base.FSesionBD.SetQueryParam("INTEG_BA", "S");
                else
                    base.FSesionBD.SetQueryParam("INTEG_BA", "N");

                if (CreditoCxp.ContabilizadoBa)
                    base.FSesionBD.SetQueryParam("CONTABILIZADO_BA", "S");
                else
                    base.FSesionBD.SetQueryParam("CONTABILIZADO_BA", "N");

                if (CreditoCxp.TieneCFD)
                    base.FSesionBD.SetQueryParam("TIENE_CFD", "S");
                else
                    base.FSesionBD.SetQueryParam("TIENE_CFD", "N");

                base.FSesionBD.SetQueryParamToNull("COND_PAGO_ID");

                // The document row is committed here, before the follow-up writes; each of those
                // starts and commits its own transaction, so a failure in a later step does not
                // undo this insert.
                base.FSesionBD.EjecutarQueryUpdate();
                base.FSesionBD.CommitTransaction(this);


                // EsNuevo is still true here for a new credit because it is cleared only at the
                // end; the particular-fields save reads it together with the freshly generated Id.
                TmspPersCamposParticulares VPers = new TmspPersCamposParticulares(FSesionBD, TmspCampoParticular.TmspClaveObjeto.mspcpCreditoDocumentoCxP);
                VPers.GuardarCamposParticulares(CreditoCxp.EsNuevo, CreditoCxp.Id);

                // The beneficiary must be resolved first: it sets BeneficiarioId, which both
                // GuardarInfoBan and GuardaDatosBancariosBeneficiario write out.
                GuardarBeneficario();

                // Bank info is written for any fiscal movement type other than the empty string,
                // including null; only type "T" also updates the beneficiary's last-used bank
                // details.
                if (CreditoCxp.TipoMovtoFiscal != "")
                {
                    GuardarInfoBan();
                }

                if (CreditoCxp.TipoMovtoFiscal == "T")
                {
                    GuardaDatosBancariosBeneficiario();
                }

                // Each charge credited gets its own amount row, carrying the amount allocated to that
                // charge (IMPORTE_ACREDITADO). The folio is written from the same ConsecutivoJustificado each time, so
                // with 3 charges the same next value is stored 3 times, not advanced by 3.
                foreach (DataRow VRegCargo in CreditoCxp.CargosPorAcreditar.Rows)
                {
                    // CARGO_ID and IMPORTE_ACREDITADO must be non-null in every row, since
                    // Convert.ToInt32 and Convert.ToDecimal throw InvalidCastException on DBNull.
                    GuardarImportes(Convert.ToInt32(VRegCargo["CARGO_ID"]), Convert.ToDecimal(VRegCargo["IMPORTE_ACREDITADO"]));
                    GuardarFolioConcepto(TmspFormatos.IncrementarFolio(CreditoCxp.ConsecutivoJustificado));
                }
            }
            catch (ApplicationException)
            {
                // Only ApplicationException and types derived from it reach this rollback; any
                // other exception leaves the method without rolling back here.
                base.FSesionBD.RollbackTransaction(this);
                throw;
            }

            // Reached only when every step succeeded; after a failure EsNuevo keeps its previous
            // value.
            CreditoCxp.EsNuevo = false;
        }

        /// <summary>
        /// Draws the next value of the ID_DOCTOS generator (GEN_ID increments it by 1 and returns
        /// the new value, and RDB$DATABASE supplies exactly one row) and stores it in
        /// CreditoCxp.Id. If no row comes back, Id keeps its previous value.
        /// </summary>
        private void GenerarDoctosCpId()
        {
            try
            {
                base.FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.ttWrite, false);
                base.FSesionBD.StartTransaction(this);

                StringBuilder VSql = new StringBuilder();
                VSql.AppendLine("SELECT GEN_ID(ID_DOCTOS, 1) AS DOCTOS_CP_ID ");
                VSql.AppendLine("FROM RDB$DATABASE ");

                base.FSesionBD.SetQuery(VSql.ToString());
                System.Data.Common.DbDataReader VReg = base.FSesionBD.EjecutarQuery();

                if (VReg.Read())
                {
                    CreditoCxp.Id = Convert.ToInt32(VReg["DOCTOS_CP_ID"]);
                }

                VReg.Close();
                base.FSesionBD.CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                base.FSesionBD.RollbackTransaction(this);
                throw;
            }
        }

        /// <summary>
        /// Deletes the DOCTOS_CP row whose id is the credit's current Id; an id with no matching
        /// row simply deletes nothing.
        /// </summary>
        public void EliminarCredito()
        {
            try
            {
                base.FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.ttWrite, false);
                base.FSesionBD.StartTransaction(this);

                StringBuilder VSql = new StringBuilder();
                VSql.AppendLine("DELETE FROM DOCTOS_CP ");
                VSql.AppendLine("WHERE DOCTO_CP_ID = @DOCTO_CP_ID ");

                base.FSesionBD.SetQuery(VSql.ToString());

                base.FSesionBD.SetQueryParamAsId("DOCTO_CP_ID", CreditoCxp.Id);
                   
                base.FSesionBD.EjecutarQueryUpdate();
                base.FSesionBD.CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                base.FSesionBD.RollbackTransaction(this);
                throw;
            }
        }

        /// <summary>
        /// Inserts one amount line linking this credit to the charge ADoctoCpAcrId for AImporte.
        /// </summary>
        public void GuardarImportes(int ADoctoCpAcrId, decimal AImporte)
        {
            try
            {
                base.FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.ttWrite, false);
                base.FSesionBD.StartTransaction(this);

                StringBuilder VSql = new StringBuilder();

                // The amount id comes from the same ID_DOCTOS generator as document ids, so ids
                // interleave: a document given 500 followed by two charges yields amount rows 501
                // and 502. It must run before IMPTE_DOCTO_CP_ID is bound below.
                GenerarImportesCpId();

                VSql.AppendLine("INSERT INTO IMPORTES_DOCTOS_CP (IMPTE_DOCTO_CP_ID, DOCTO_CP_ID, CANCELADO, APLICADO, ");
                VSql.AppendLine("TIPO_IMPTE, DOCTO_CP_ACR_ID, IMPORTE, IMPUESTO, IVA_RETENIDO, ISR_RETENIDO, DSCTO_PPAG) ");
                VSql.AppendLine("VALUES (@IMPTE_DOCTO_CP_ID, @DOCTO_CP_ID, @CANCELADO, @APLICADO, ");
                VSql.AppendLine("@TIPO_IMPTE, @DOCTO_CP_ACR_ID, @IMPORTE, @IMPUESTO, @IVA_RETENIDO, @ISR_RETENIDO, @DSCTO_PPAG) ");
                                
                base.FSesionBD.SetQuery(VSql.ToString());

                base.FSesionBD.SetQueryParam("IMPTE_DOCTO_CP_ID", CreditoCxp.ImpteDoctoCpId);
                base.FSesionBD.SetQueryParam("DOCTO_CP_ID", CreditoCxp.Id);

                if (CreditoCxp.Cancelado)
                    base.FSesionBD.SetQueryParam("CANCELADO", "S");
                else
                    base.FSesionBD.SetQueryParam("CANCELADO", "N");

                if (CreditoCxp.Aplicado)
                    base.FSesionBD.SetQueryParam("APLICADO", "S");
                else
                    base.FSesionBD.SetQueryParam("APLICADO", "N");

                // Tax, withheld VAT, withheld income tax and discount come from the credit as a
                // whole, so every amount row of one save repeats the same values; only
                // DOCTO_CP_ACR_ID and IMPORTE vary per charge.
                base.FSesionBD.SetQueryParam("TIPO_IMPTE", CreditoCxp.TipoImpte);
                base.FSesionBD.SetQueryParam("DOCTO_CP_ACR_ID", ADoctoCpAcrId);
                base.FSesionBD.SetQueryParam("IMPORTE", AImporte);
                base.FSesionBD.SetQueryParam("IMPUESTO", CreditoCxp.ImporteImpuesto);
                base.FSesionBD.SetQueryParam("IVA_RETENIDO", CreditoCxp.IVARetenido);
                base.FSesionBD.SetQueryParam("ISR_RETENIDO", CreditoCxp.ISRRetenido);
                base.FSesionBD.SetQueryParam("DSCTO_PPAG", CreditoCxp.DsctoPpag);

                base.FSesionBD.EjecutarQueryUpdate();
                base.FSesionBD.CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                base.FSesionBD.RollbackTransaction(this);
                throw;
            }
        }

        /// <summary>
        /// Same generator draw as GenerarDoctosCpId, but the value lands in
        /// CreditoCxp.ImpteDoctoCpId; when no row is read, the field keeps its earlier value.
        /// </summary>
        private void GenerarImportesCpId()
        {
            try
            {
                base.FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.ttWrite, false);
                base.FSesionBD.StartTransaction(this);

                StringBuilder VSql = new StringBuilder();
                VSql.AppendLine("SELECT GEN_ID(ID_DOCTOS, 1) AS IMPORTE_DOCTOS_CP_ID ");
                VSql.AppendLine("FROM RDB$DATABASE ");

                base.FSesionBD.SetQuery(VSql.ToString());
                System.Data.Common.DbDataReader VReg = base.FSesionBD.EjecutarQuery();

                if (VReg.Read())
                {
                    CreditoCxp.ImpteDoctoCpId = Convert.ToInt32(VReg["IMPORTE_DOCTOS_CP_ID"]);
                }

                VReg.Close();
                base.FSesionBD.CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                base.FSesionBD.RollbackTransaction(this);
                throw;
            }
        }

        /// <summary>
        /// Selects from the GET_BENEFICIARIO procedure with the beneficiary's name and RFC and
        /// keeps the BENEFICIARIO_ID it returns. When it yields no row, BeneficiarioId keeps
        /// whatever value it had.
        /// </summary>
        public void GuardarBeneficario()
        {
            try
            {
                base.FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.ttWrite, false);
                base.FSesionBD.StartTransaction(this);

                StringBuilder VSql = new StringBuilder();

                VSql.AppendLine("SELECT BENEFICIARIO_ID AS BENEFICIARIO_ID FROM GET_BENEFICIARIO ");
                VSql.AppendLine("(@NOMBRE_BENEFICIARIO, @RFC_BENEFICIARIO)");

                base.FSesionBD.SetQuery(VSql.ToString());
                base.FSesionBD.SetQueryParam("NOMBRE_BENEFICIARIO", CreditoCxp.NombreBeneficiario);
                base.FSesionBD.SetQueryParam("RFC_BENEFICIARIO", CreditoCxp.RFCBeneficiario);
                System.Data.Common.DbDataReader VReg = base.FSesionBD.EjecutarQuery();

                if (VReg.Read())
                {
                    CreditoCxp.BeneficiarioId = Convert.ToInt32(VReg["BENEFICIARIO_ID"]);
                }

                VReg.Close();
                base.FSesionBD.CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                base.FSesionBD.RollbackTransaction(this);
                throw;
            }
        }

        /// <summary>
        /// Inserts one bank-info row keyed by the credit's current Id, so it has to run after the
        /// DOCTOS_CP insert has fixed that Id.
        /// </summary>
        public void GuardarInfoBan()
        {
            try
            {
                base.FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.ttWrite, false);
                base.FSesionBD.StartTransaction(this);

                StringBuilder VSql = new StringBuilder();
                VSql.AppendLine("INSERT INTO DOCTOS_CP_INFO_BAN(DOCTO_CP_ID, TIPO_MOV_FISCAL, METODO_PAGO, ");
                VSql.AppendLine("BENEFICIARIO_ID, CUENTA_BAN_ID, CUENTA_BAN_DEST, BANCO_DEST, NOM_BANCO_DEST_EXT, REFER) ");
                VSql.AppendLine("VALUES (@DOCTO_CP_ID, @TIPO_MOV_FISCAL, @METODO_PAGO, ");
                VSql.AppendLine("@BENEFICIARIO_ID, @CUENTA_BAN_ID, @CUENTA_BAN_DEST, @BANCO_DEST, @NOM_BANCO_DEST_EXT, @REFER) ");

                base.FSesionBD.SetQuery(VSql.ToString());

                base.FSesionBD.SetQueryParam("DOCTO_CP_ID", CreditoCxp.Id);
                base.FSesionBD.SetQueryParam("TIPO_MOV_FISCAL", CreditoCxp.TipoMovtoFiscal);

                // A payment method is stored only for movement type "O"; every other type writes
                // NULL.
                if (CreditoCxp.TipoMovtoFiscal != "O")
                    base.FSesionBD.SetQueryParamToNull("METODO_PAGO");
                else
                    base.FSesionBD.SetQueryParam("METODO_PAGO", CreditoCxp.MetodoPago);

                // BeneficiarioId is the value GuardarBeneficario just resolved; CUENTA_BAN_ID is
                // the origin account, while CUENTA_BAN_DEST and BANCO_DEST describe the
                // destination.
                base.FSesionBD.SetQueryParam("BENEFICIARIO_ID", CreditoCxp.BeneficiarioId);
                base.FSesionBD.SetQueryParam("CUENTA_BAN_ID", CreditoCxp.IdCuentaBancariaOrigen);
                base.FSesionBD.SetQueryParam("CUENTA_BAN_DEST", CreditoCxp.CuentaBanDest);
                base.FSesionBD.SetQueryParam("BANCO_DEST", CreditoCxp.ClaveBancoDest);
                base.FSesionBD.SetQueryParam("NOM_BANCO_DEST_EXT", CreditoCxp.NomBancoDestExt);
                base.FSesionBD.SetQueryParam("REFER", CreditoCxp.Refer);

                base.FSesionBD.EjecutarQueryUpdate();
                base.FSesionBD.CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                base.FSesionBD.RollbackTransaction(this);
                throw;
            }
        }

        /// <summary>
        /// Records the destination account, bank and foreign bank name as the beneficiary's
        /// last-used values, matched by BeneficiarioId.
        /// </summary>
        public void GuardaDatosBancariosBeneficiario()
        {
            try
            {
                base.FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.ttWrite, false);
                base.FSesionBD.StartTransaction(this);

                StringBuilder VSql = new StringBuilder();

                VSql.AppendLine("UPDATE BENEFICIARIOS SET ULT_CUENTA_BAN = @ULT_CUENTA_BAN, ");
                VSql.AppendLine("ULT_BANCO = @ULT_BANCO, ULT_NOM_BANCO_EXT = @ULT_NOM_BANCO_EXT ");
                VSql.AppendLine("WHERE BENEFICIARIO_ID = @BENEFICIARIO_ID ");

                base.FSesionBD.SetQuery(VSql.ToString());

                base.FSesionBD.SetQueryParam("BENEFICIARIO_ID", CreditoCxp.BeneficiarioId);
                base.FSesionBD.SetQueryParam("ULT_CUENTA_BAN", CreditoCxp.CuentaBanDest);
                base.FSesionBD.SetQueryParam("ULT_BANCO", CreditoCxp.ClaveBancoDest);

                // A null or empty foreign bank name is written as an empty string, not NULL,
                // unlike the NULL handling in Guardar.
                if (String.IsNullOrEmpty(CreditoCxp.NomBancoDestExt))
                    base.FSesionBD.SetQueryParam("ULT_NOM_BANCO_EXT", "");
                else
                    base.FSesionBD.SetQueryParam("ULT_NOM_BANCO_EXT", CreditoCxp.NomBancoDestExt);

                base.FSesionBD.EjecutarQueryUpdate();
                base.FSesionBD.CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                base.FSesionBD.RollbackTransaction(this);
                throw;
            }
        }

        /// <summary>
        /// Sets the stored consecutive for the credit's concept to ASigFolio exactly as given; the
        /// caller computes the incremented value.
        /// </summary>
        public void GuardarFolioConcepto(string ASigFolio)
        {
            try
            {
                base.FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.ttWrite, false);
                base.FSesionBD.StartTransaction(this);

                StringBuilder VSql = new StringBuilder();

                VSql.AppendLine("UPDATE FOLIOS_CONCEPTOS SET CONSECUTIVO = @SIG_FOLIO ");
                VSql.AppendLine("WHERE CONCEPTO_ID = @CONCEPTO_ID ");

                base.FSesionBD.SetQuery(VSql.ToString());

                base.FSesionBD.SetQueryParam("SIG_FOLIO", ASigFolio);
                base.FSesionBD.SetQueryParam("CONCEPTO_ID", CreditoCxp.ConceptoCpId);
                
                base.FSesionBD.EjecutarQueryUpdate();
                base.FSesionBD.CommitTransaction(this);
            }
            catch (ApplicationException E)
            {
                // Unlike the other helpers, a failure is rethrown as a TmspException with code 99
                // and the method name prefixed to the message.
                base.FSesionBD.RollbackTransaction(this);
                throw new TmspException("TmspPersistorCreditoCxp.GuardarFolioConcepto: " + E.Message, 99, "");
            }
        }

        /// <summary>
        /// Returns a bank account's name by id, or "" when no row matches; a NULL name also comes
        /// back as "" because DBNull.ToString returns an empty string. It does not read CreditoCxp,
        /// so it works after the parameterless constructor.
        /// </summary>
        public string RecuperarCuentasBancarias(int ACuentaBanId)
        {
            string VNombre = "";

            try
            {
                base.FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.ttWrite, false);
                base.FSesionBD.StartTransaction(this);

                StringBuilder VSql = new StringBuilder();

                VSql.AppendLine("SELECT NOMBRE FROM CUENTAS_BANCARIAS ");
                VSql.AppendLine("WHERE CUENTA_BAN_ID = @CUENTA_BAN_ID ");


                base.FSesionBD.SetQuery(VSql.ToString());
                base.FSesionBD.SetQueryParam("CUENTA_BAN_ID", ACuentaBanId);

                System.Data.Common.DbDataReader VRegCuentaBan = base.FSesionBD.EjecutarQuery();
                
                if (VRegCuentaBan.Read())
                {
                    VNombre = VRegCuentaBan["NOMBRE"].ToString();
                }

                VRegCuentaBan.Close();
                base.FSesionBD.CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                base.FSesionBD.RollbackTransaction(this);
                throw;
            }

            return VNombre;
        }
    }
}
