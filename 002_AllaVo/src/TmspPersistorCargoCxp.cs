/*
 * Saves and reads accounts-payable charge documents (DOCTOS_CP) with their amounts, tax rows, due
 * dates and received-CFDI links, all through one database session obtained from the
 * "EmpresaMspRentas" entry. Guardar drives the main write path: it validates the charge, inserts
 * the header, then calls GuardarImportes (which calls GuardarImportesImptos once per applicable
 * tax), GuardarVencimientos for each due date, and finally saves custom fields. Every id comes
 * from the same Firebird generator ID_DOCTOS, read through the single-row RDB$DATABASE table, so
 * headers, amounts, tax rows and CFDI links never share an id value. Each step opens and commits
 * its own transaction on the shared session, and catches ApplicationException to roll back and
 * rethrow. The remaining methods are lookups that return 0 or an empty string when no row matches.
 */
using BrilalinComun;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Linq;
using System.Configuration;

namespace AllaVo
{

  /// <summary>
  /// Clase que se encarga de guardar y actualizar los datos de los cargos por comisiones
  /// a los proveedores
  /// </summary>
  public class TmspPersistorCargoCxp : TmspPersistor
  {

    /// <summary>
    /// The charge that Guardar, the amount and tax writers, GuardarFolioConcepto, EliminarCargo and
    /// RecuperarPlazosCondPagCp read and update; ids generated during saving are written back into
    /// it.
    /// </summary>
    public TmspBoCargoCxp CargoCxp { get; set; }
    /// <summary>
    /// The CFDI link used only by LigarCargoConCFDI and GenerarCFDIRecibidoId; it is set only by
    /// the constructor that takes a link.
    /// </summary>
    public TmspLigaCargoCxpCFDI LigaCargoCxpCFDI { get; set; }


    /// <summary>
    /// Use this constructor before calling Guardar or any other member that reads CargoCxp. A null
    /// charge is rejected at once rather than failing later inside a transaction.
    /// </summary>
    public TmspPersistorCargoCxp(TmspBoCargoCxp ACargoCxp)
    {
      //Si no se indicó el cargo muestra un error, de lo contrario le 
      //asigna una sesión de Base de Datos.
      if (ACargoCxp != null)
      {
        CargoCxp = ACargoCxp;
        FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("EmpresaMspRentas");
      }
      else
        throw new TmspException("No se indicó el cargo.");
    }

    /// <summary>
    /// Use this constructor before LigarCargoConCFDI. It leaves CargoCxp null, so the
    /// charge-writing members cannot be used on this instance.
    /// </summary>
    public TmspPersistorCargoCxp(TmspLigaCargoCxpCFDI ALigaCargoCxpCFDI)
    {
      //Si no se indicó el cargo muestra un error, de lo contrario le 
      //asigna una sesión de Base de Datos.
      if (ALigaCargoCxpCFDI != null)
      {
        LigaCargoCxpCFDI = ALigaCargoCxpCFDI;
        FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("EmpresaMspRentas");
      }
      else
        throw new TmspException("No se indicó el cargo.");
    }

    /// <summary>
    /// Leaves both CargoCxp and LigaCargoCxpCFDI null. It is usable only for lookups that take all
    /// their input as arguments, such as RecuperarCargoAAcreditar, RecuperarIdCargo,
    /// RecuperarCargosPorLiquidar, RecuperarFoliosCargos and RecuperarDescripcionCargo.
    /// </summary>
    public TmspPersistorCargoCxp()
    {
      FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("EmpresaMspRentas");
    }



    /// <summary>
    /// Guarda el cargo, si se indicó que el cargo es un documento nuevo se inserta, en
    /// caso contrario se elimina y se vuelve a insertar con todos sus datos
    /// </summary>
    public override void Guardar()
    {
      // Only ApplicationException is caught here. It rolls back the session and rethrows, and
      // EsNuevo keeps its old value.
      try
      {
        // Validation runs before any transaction is started, so a charge that fails it leaves the
        // database untouched.
        CargoCxp.ValidarDatos();

        // The header insert uses read-committed isolation, while the helper steps it calls switch
        // the session to repeatable-read before they start their own transactions.
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.mspReadCommitted, false);

        FSesionBD.StartTransaction(this);


        StringBuilder LQuery = new StringBuilder();

        // Both branches build the same INSERT text. They differ only in that an existing charge is
        // first deleted, so saving always produces a fresh header row.
        if (CargoCxp.EsNuevo)
        {

          this.GenerarDoctosCpId();

          LQuery.AppendLine("INSERT INTO DOCTOS_CP (DOCTO_CP_ID, CONCEPTO_CP_ID, SUCURSAL_ID, FOLIO , NATURALEZA_CONCEPTO, ");
          LQuery.AppendLine("FECHA, CLAVE_PROV, PROVEEDOR_ID, TIPO_CAMBIO, CANCELADO, APLICADO, DESCRIPCION, ");
          LQuery.AppendLine("CUENTA_CONCEPTO, FORMA_EMITIDA, CONTABILIZADO, CONTABILIZADO_GYP, COND_PAGO_ID, ");
          LQuery.AppendLine("FECHA_DSCTO_PPAG, PCTJE_DSCTO_PPAG, EXPORTADO, SISTEMA_ORIGEN, INTEG_BA, ");
          LQuery.AppendLine("CONTABILIZADO_BA, TIENE_CFD) ");
          LQuery.AppendLine("VALUES (@DOCTO_CP_ID, @CONCEPTO_CP_ID, @SUCURSAL_ID, @FOLIO, @NATURALEZA_CONCEPTO, ");
          LQuery.AppendLine("@FECHA, @CLAVE_PROV, @PROVEEDOR_ID, @TIPO_CAMBIO, @CANCELADO, @APLICADO, @DESCRIPCION, ");
          LQuery.AppendLine("@CUENTA_CONCEPTO, @FORMA_EMITIDA, @CONTABILIZADO, @CONTABILIZADO_GYP, @COND_PAGO_ID, ");
          LQuery.AppendLine("@FECHA_DSCTO_PPAG, @PCTJE_DSCTO_PPAG, @EXPORTADO, @SISTEMA_ORIGEN, @INTEG_BA, ");
          LQuery.AppendLine("@CONTABILIZADO_BA, @TIENE_CFD) ");

        }
        else
        {
          // The old header row is removed under the charge's current Id before that Id is
          // replaced. Reversing these two calls would delete by the new id and leave the old row
          // in place.
          this.EliminarCargo();
          // An existing charge gets a new DOCTO_CP_ID on every save, so any caller that stored the
          // previous Id will be holding a stale value afterwards.
          this.GenerarDoctosCpId();

          LQuery.AppendLine("INSERT INTO DOCTOS_CP (DOCTO_CP_ID, CONCEPTO_CP_ID, SUCURSAL_ID, FOLIO, NATURALEZA_CONCEPTO, ");
          LQuery.AppendLine("FECHA, CLAVE_PROV, PROVEEDOR_ID, TIPO_CAMBIO, CANCELADO, APLICADO, DESCRIPCION, ");
          LQuery.AppendLine("CUENTA_CONCEPTO, FORMA_EMITIDA, CONTABILIZADO, CONTABILIZADO_GYP, COND_PAGO_ID, ");
          LQuery.AppendLine("FECHA_DSCTO_PPAG, PCTJE_DSCTO_PPAG, EXPORTADO, SISTEMA_ORIGEN, INTEG_BA, ");
          LQuery.AppendLine("CONTABILIZADO_BA, TIENE_CFD) ");
          LQuery.AppendLine("VALUES (@DOCTO_CP_ID, @CONCEPTO_CP_ID, @SUCURSAL_ID, @FOLIO, @NATURALEZA_CONCEPTO, ");
          LQuery.AppendLine("@FECHA, @CLAVE_PROV, @PROVEEDOR_ID, @TIPO_CAMBIO, @CANCELADO, @APLICADO, @DESCRIPCION, ");
          LQuery.AppendLine("@CUENTA_CONCEPTO, @FORMA_EMITIDA, @CONTABILIZADO, @CONTABILIZADO_GYP, @COND_PAGO_ID, ");
          LQuery.AppendLine("@FECHA_DSCTO_PPAG, @PCTJE_DSCTO_PPAG, @EXPORTADO, @SISTEMA_ORIGEN, @INTEG_BA, ");
          LQuery.AppendLine("@CONTABILIZADO_BA, @TIENE_CFD) ");
        }

        // The folio is stored in its justified form. RecuperarFoliosCargos turns it back into the
        // unjustified form for display.
        String LFolioJustificado = CargoCxp.FolioJustificado;
        String LClaveProv = CargoCxp.ClaveProv;
        // The branch is always the head office, not a branch stored on the charge.
        int sucursalId = new TmspPersistorSucursal(TmspStrgyVarGlobales.GetInstancia().SesionBDTorreniaRentas).RecuperarIdDeMatriz();


        // Parameters are bound after the query text is set. Optional values are written as NULL
        // instead of empty or default values.
        FSesionBD.SetQuery(LQuery.ToString());
        // CargoCxp.Id here is the value just assigned by GenerarDoctosCpId, which replaced any
        // previous id.
        FSesionBD.SetQueryParamAsId("DOCTO_CP_ID", CargoCxp.Id);
        FSesionBD.SetQueryParam("CONCEPTO_CP_ID", CargoCxp.ConceptoCpId);
        FSesionBD.SetQueryParam("SUCURSAL_ID", sucursalId);
        FSesionBD.SetQueryParam("FOLIO", LFolioJustificado);
        FSesionBD.SetQueryParam("NATURALEZA_CONCEPTO", CargoCxp.NaturalezaConcepto);
        FSesionBD.SetQueryParam("FECHA", CargoCxp.Fecha);

        // An empty or null supplier key becomes NULL in CLAVE_PROV rather than an empty string.
        if (String.IsNullOrEmpty(LClaveProv))
          FSesionBD.SetQueryParamToNull("CLAVE_PROV");
        else
          FSesionBD.SetQueryParam("CLAVE_PROV", LClaveProv);


        FSesionBD.SetQueryParam("PROVEEDOR_ID", CargoCxp.ProveedorId);
        FSesionBD.SetQueryParam("TIPO_CAMBIO", CargoCxp.TipoCambio);


        // Boolean flags are stored as the characters "S" or "N", and the same convention is used
        // for every flag column below.
        if (CargoCxp.Cancelado)
          FSesionBD.SetQueryParam("CANCELADO", "S");
        else
          FSesionBD.SetQueryParam("CANCELADO", "N");

        if (CargoCxp.Aplicado)
          FSesionBD.SetQueryParam("APLICADO", "S");
        else
          FSesionBD.SetQueryParam("APLICADO", "N");

        FSesionBD.SetQueryParam("DESCRIPCION", CargoCxp.Descripcion);

        if (String.IsNullOrEmpty(CargoCxp.CuentaConcepto))
          FSesionBD.SetQueryParamToNull("CUENTA_CONCEPTO");
        else
          FSesionBD.SetQueryParam("CUENTA_CONCEPTO", CargoCxp.CuentaConcepto);


        if (CargoCxp.FormaEmitida)
          FSesionBD.SetQueryParam("FORMA_EMITIDA", "S");
        else
          FSesionBD.SetQueryParam("FORMA_EMITIDA", "N");

        if (CargoCxp.Contabilizado)
          FSesionBD.SetQueryParam("CONTABILIZADO", "S");
        else
          FSesionBD.SetQueryParam("CONTABILIZADO", "N");

        if (CargoCxp.ContabilizadoGyp)
          FSesionBD.SetQueryParam("CONTABILIZADO_GYP", "S");
        else
          FSesionBD.SetQueryParam("CONTABILIZADO_GYP", "N");


        FSesionBD.SetQueryParam("COND_PAGO_ID", CargoCxp.CondPagoId);

        // DateTime.MinValue marks "no prompt-payment discount date" and is stored as NULL.
        if (CargoCxp.FechaDsctoPpag == DateTime.MinValue)
          FSesionBD.SetQueryParamToNull("FECHA_DSCTO_PPAG");
        else
          FSesionBD.SetQueryParam("FECHA_DSCTO_PPAG", CargoCxp.FechaDsctoPpag);

        FSesionBD.SetQueryParam("PCTJE_DSCTO_PPAG", CargoCxp.PctjeDsctoPpag);
        // A newly written header is always marked as not exported, whatever the charge object
        // holds.
        FSesionBD.SetQueryParam("EXPORTADO", "N");


        // Maps the origin enum to the two-letter code stored in SISTEMA_ORIGEN, for example
        // mspCuentasPorPagar gives "CP" and mspVentas gives "VE".
        switch (CargoCxp.SistemaOrigen)
        {
          case TmspBoDoctoCxp.TmspSistemaOrigen.mspBancos:
            FSesionBD.SetQueryParam("SISTEMA_ORIGEN", "BA");
            break;
          case TmspBoDoctoCxp.TmspSistemaOrigen.mspCompras:
            FSesionBD.SetQueryParam("SISTEMA_ORIGEN", "CM");
            break;
          case TmspBoDoctoCxp.TmspSistemaOrigen.mspContabilidad:
            FSesionBD.SetQueryParam("SISTEMA_ORIGEN", "CO");
            break;
          case TmspBoDoctoCxp.TmspSistemaOrigen.mspCuentasPorCobrar:
            FSesionBD.SetQueryParam("SISTEMA_ORIGEN", "CC");
            break;
          case TmspBoDoctoCxp.TmspSistemaOrigen.mspCuentasPorPagar:
            FSesionBD.SetQueryParam("SISTEMA_ORIGEN", "CP");
            break;
          case TmspBoDoctoCxp.TmspSistemaOrigen.dorreRel:
            FSesionBD.SetQueryParam("SISTEMA_ORIGEN", "IN");
            break;
          case TmspBoDoctoCxp.TmspSistemaOrigen.mspZennerexEnRuta:
            FSesionBD.SetQueryParam("SISTEMA_ORIGEN", "MR");
            break;
          case TmspBoDoctoCxp.TmspSistemaOrigen.mspNomina:
            FSesionBD.SetQueryParam("SISTEMA_ORIGEN", "NO");
            break;
          case TmspBoDoctoCxp.TmspSistemaOrigen.mspPuntoDeVenta:
            FSesionBD.SetQueryParam("SISTEMA_ORIGEN", "PV");
            break;
          case TmspBoDoctoCxp.TmspSistemaOrigen.mspVentas:
            FSesionBD.SetQueryParam("SISTEMA_ORIGEN", "VE");
            break;
        }

        if (CargoCxp.IntegBa)
          FSesionBD.SetQueryParam("INTEG_BA", "S");
        else
          FSesionBD.SetQueryParam("INTEG_BA", "N");

        if (CargoCxp.ContabilizadoBa)
          FSesionBD.SetQueryParam("CONTABILIZADO_BA", "S");
        else
          FSesionBD.SetQueryParam("CONTABILIZADO_BA", "N");

        if (CargoCxp.TieneCFD)
          FSesionBD.SetQueryParam("TIENE_CFD", "S");
        else
          FSesionBD.SetQueryParam("TIENE_CFD", "N");

        // Runs the header INSERT. It must come before GuardarImportes, because the amount row
        // references this DOCTO_CP_ID.
        FSesionBD.EjecutarQueryUpdate();

        // The header is committed here, before amounts, due dates and custom fields are written.
        // Those later steps run in their own transactions, and a failure in them is rolled back
        // and rethrown without undoing this commit.
        FSesionBD.CommitTransaction(this);


        // Writes one amount row and its tax rows, using the header id just committed.
        this.GuardarImportes();

        // Due dates come from CargoCxp.Vencimientos, for example as filled by
        // RecuperarPlazosCondPagCp. Each one produces one VENCIMIENTOS_CARGOS_CP row.
        foreach (TmspVencimientoCargoCxp LVencimiento in CargoCxp.Vencimientos)
        {
          // Each due date is stamped with the new header id, because the id changes on every save.
          LVencimiento.DoctoCpId = CargoCxp.Id;
          this.GuardarVencimientos(LVencimiento);
        }
        // Custom fields are saved against the mspDoctoCp object key using the same session. They
        // receive the EsNuevo value as it was before this save, because the flag is reset only
        // after this call.
        TmspPersCamposParticulares LPersistorCamposParticulares = new TmspPersCamposParticulares(
          this.FSesionBD,
          TmspCampoParticular.TmspClaveObjeto.mspDoctoCp);

        LPersistorCamposParticulares.GuardarCamposParticulares(
          CargoCxp.EsNuevo,
          CargoCxp.Id);

      }

      catch (ApplicationException)
      {
        FSesionBD.RollbackTransaction(this);
        throw;
      }
      // The flag is cleared only when every step above completed. Any later call to Guardar then
      // takes the delete-and-reinsert path.
      CargoCxp.EsNuevo = false;
    }


    /// <summary>
    /// Draws the next value from the ID_DOCTOS generator and stores it in CargoCxp.Id. If no row is
    /// read, the Id is left as it was.
    /// </summary>
    private void GenerarDoctosCpId()
    {
      try
      {
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.mspRepeatableRead, false);

        FSesionBD.StartTransaction(this);

        StringBuilder LQuery = new StringBuilder();

        // GEN_ID with step 1 increments the generator and returns the new value. The increment is
        // not undone if the surrounding transaction is rolled back, so ids can have gaps.
        LQuery.AppendLine("SELECT GEN_ID(ID_DOCTOS, 1) AS DOCTOS_CP_ID ");
        LQuery.AppendLine("FROM RDB$DATABASE ");

        FSesionBD.SetQuery(LQuery.ToString());

        System.Data.Common.DbDataReader LResultado = FSesionBD.EjecutarQuery();

        // RDB$DATABASE has exactly one row, so at most one id is read.
        if (LResultado.Read())
        {
          CargoCxp.Id = Convert.ToInt32(LResultado["DOCTOS_CP_ID"]);
        }

        LResultado.Close();

        FSesionBD.CommitTransaction(this);
      }
      catch (ApplicationException)
      {
        FSesionBD.RollbackTransaction(this);
        throw;
      }
    }

    /// <summary>
    /// Inserts the single IMPORTES_DOCTOS_CP row for the charge and then its tax rows. The charge
    /// Id must already be set, which Guardar ensures by generating it first.
    /// </summary>
    public void GuardarImportes()
    {
      try
      {
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.mspRepeatableRead, false);

        FSesionBD.StartTransaction(this);

        StringBuilder LQuery = new StringBuilder();

        // Assigns CargoCxp.ImpteDoctoCpId before the parameters are bound. The tax rows written
        // afterwards link back to the amount row through this id.
        this.GenerarImportesCpId();

        LQuery.AppendLine("INSERT INTO IMPORTES_DOCTOS_CP (IMPTE_DOCTO_CP_ID, DOCTO_CP_ID, CANCELADO, APLICADO, ");
        LQuery.AppendLine("TIPO_IMPTE, DOCTO_CP_ACR_ID, IMPORTE, IMPUESTO, IVA_RETENIDO, ISR_RETENIDO, DSCTO_PPAG) ");
        LQuery.AppendLine("VALUES (@IMPTE_DOCTO_CP_ID, @DOCTO_CP_ID, @CANCELADO, @APLICADO, ");
        LQuery.AppendLine("@TIPO_IMPTE, @DOCTO_CP_ACR_ID, @IMPORTE, @IMPUESTO, @IVA_RETENIDO, @ISR_RETENIDO, @DSCTO_PPAG) ");

        FSesionBD.SetQuery(LQuery.ToString());
        // ImpteDoctoCpId is the value just produced by GenerarImportesCpId, not a value supplied
        // by the caller.
        FSesionBD.SetQueryParam("IMPTE_DOCTO_CP_ID", CargoCxp.ImpteDoctoCpId);
        FSesionBD.SetQueryParam("DOCTO_CP_ID", CargoCxp.Id);


        if (CargoCxp.Cancelado)
          FSesionBD.SetQueryParam("CANCELADO", "S");
        else
          FSesionBD.SetQueryParam("CANCELADO", "N");

        if (CargoCxp.Aplicado)
          FSesionBD.SetQueryParam("APLICADO", "S");
        else
          FSesionBD.SetQueryParam("APLICADO", "N");


        FSesionBD.SetQueryParam("TIPO_IMPTE", CargoCxp.TipoImpte);
        // The amount row points DOCTO_CP_ACR_ID at its own charge. RecuperarFoliosCargos relies on
        // this column, with TIPO_IMPTE 'R', to tell which charges have been credited.
        FSesionBD.SetQueryParam("DOCTO_CP_ACR_ID", CargoCxp.Id);
        FSesionBD.SetQueryParam("IMPORTE", CargoCxp.Importe);
        FSesionBD.SetQueryParam("IMPUESTO", CargoCxp.ImporteImpuesto);
        FSesionBD.SetQueryParam("IVA_RETENIDO", CargoCxp.IVARetenido);
        FSesionBD.SetQueryParam("ISR_RETENIDO", CargoCxp.ISRRetenido);
        // The prompt-payment discount amount is always written as zero.
        FSesionBD.SetQueryParam("DSCTO_PPAG", 0);

        FSesionBD.EjecutarQueryUpdate();

        FSesionBD.CommitTransaction(this);

        // An IVA row is written for every charge, even when its tax amount is zero.
        this.GuardarImportesImptos("IVA");

        // Retention rows are added only for positive amounts. For example, with IVARetenido 0 and
        // ISRRetenido 12.5, two tax rows are written: IVA and RetencionISR.
        if (CargoCxp.IVARetenido > 0)
          this.GuardarImportesImptos("RetencionIVA");

        if (CargoCxp.ISRRetenido > 0)
          this.GuardarImportesImptos("RetencionISR");

      }
      catch (ApplicationException)
      {
        FSesionBD.RollbackTransaction(this);
        throw;
      }
    }

    private void GenerarImportesCpId()
    {
      try
      {
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.mspRepeatableRead, false);

        FSesionBD.StartTransaction(this);

        StringBuilder LQuery = new StringBuilder();

        LQuery.AppendLine("SELECT GEN_ID(ID_DOCTOS, 1) AS IMPORTE_DOCTOS_CP_ID ");
        LQuery.AppendLine("FROM RDB$DATABASE ");

        FSesionBD.SetQuery(LQuery.ToString());

        System.Data.Common.DbDataReader LResultado = FSesionBD.EjecutarQuery();

        if (LResultado.Read())
        {
          CargoCxp.ImpteDoctoCpId = Convert.ToInt32(LResultado["IMPORTE_DOCTOS_CP_ID"]);
        }

        LResultado.Close();

        FSesionBD.CommitTransaction(this);
      }
      catch (ApplicationException)
      {
        FSesionBD.RollbackTransaction(this);
        throw;
      }
    }

    /// <summary>
    /// Writes one IMPORTES_DOCTOS_CP_IMPTOS row for the tax kind named by ATipoImpuesto, which is
    /// "IVA", "RetencionIVA" or "RetencionISR". Each call draws a new row id.
    /// </summary>
    public void GuardarImportesImptos(String ATipoImpuesto)
    {
      try
      {
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.mspRepeatableRead, false);

        FSesionBD.StartTransaction(this);

        StringBuilder LQuery = new StringBuilder();

        // Generates the row id before binding, so each of the up to three tax rows for one amount
        // row gets a distinct id.
        this.GenerarImportesCpImptosId();

        LQuery.AppendLine("INSERT INTO IMPORTES_DOCTOS_CP_IMPTOS (IMPTE_DOCTO_CP_IMPTO_ID, IMPTE_DOCTO_CP_ID, IMPUESTO_ID, IMPORTE, ");
        LQuery.AppendLine("PCTJE_IMPUESTO, IMPUESTO) ");
        LQuery.AppendLine("VALUES (@IMPTE_DOCTO_CP_IMPTO_ID, @IMPTE_DOCTO_CP_ID, @IMPUESTO_ID, @IMPORTE, ");
        LQuery.AppendLine("@PCTJE_IMPUESTO, @IMPUESTO) ");

        FSesionBD.SetQuery(LQuery.ToString());

        // The three kinds share the row id, the parent amount id and the taxable base (Importe).
        // They differ only in the tax id, the percentage and the tax amount taken from the charge.
        if (ATipoImpuesto == "IVA")
        {
          FSesionBD.SetQueryParam("IMPTE_DOCTO_CP_IMPTO_ID", CargoCxp.ImpteDoctoCpImptoId);
          FSesionBD.SetQueryParam("IMPTE_DOCTO_CP_ID", CargoCxp.ImpteDoctoCpId);
          FSesionBD.SetQueryParam("IMPUESTO_ID", CargoCxp.ImpuestoId);
          FSesionBD.SetQueryParam("IMPORTE", CargoCxp.Importe);
          FSesionBD.SetQueryParam("PCTJE_IMPUESTO", CargoCxp.PctjeImpuesto);
          FSesionBD.SetQueryParam("IMPUESTO", CargoCxp.ImporteImpuesto);
        }
        if (ATipoImpuesto == "RetencionIVA")
        {
          FSesionBD.SetQueryParam("IMPTE_DOCTO_CP_IMPTO_ID", CargoCxp.ImpteDoctoCpImptoId);
          FSesionBD.SetQueryParam("IMPTE_DOCTO_CP_ID", CargoCxp.ImpteDoctoCpId);
          FSesionBD.SetQueryParam("IMPUESTO_ID", CargoCxp.RetencionId);
          FSesionBD.SetQueryParam("IMPORTE", CargoCxp.Importe);
          FSesionBD.SetQueryParam("PCTJE_IMPUESTO", CargoCxp.PctjeRetencion);
          FSesionBD.SetQueryParam("IMPUESTO", CargoCxp.IVARetenido);
        }
        if (ATipoImpuesto == "RetencionISR")
        {
          FSesionBD.SetQueryParam("IMPTE_DOCTO_CP_IMPTO_ID", CargoCxp.ImpteDoctoCpImptoId);
          FSesionBD.SetQueryParam("IMPTE_DOCTO_CP_ID", CargoCxp.ImpteDoctoCpId);
          FSesionBD.SetQueryParam("IMPUESTO_ID", CargoCxp.RetencionIsrId);
          FSesionBD.SetQueryParam("IMPORTE", CargoCxp.Importe);
          FSesionBD.SetQueryParam("PCTJE_IMPUESTO", CargoCxp.PctjeRetencionISR);
          FSesionBD.SetQueryParam("IMPUESTO", CargoCxp.ISRRetenido);
        }

        FSesionBD.EjecutarQueryUpdate();

        FSesionBD.CommitTransaction(this);
      }
      catch (ApplicationException)
      {
        FSesionBD.RollbackTransaction(this);
        throw;
      }
    }

    /// <summary>
    /// Draws the next ID_DOCTOS value into CargoCxp.ImpteDoctoCpImptoId. It is overwritten on each
    /// call, so the property holds only the last tax row's id.
    /// </summary>
    private void GenerarImportesCpImptosId()
    {
      try
      {
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.mspRepeatableRead, false);

        FSesionBD.StartTransaction(this);

        StringBuilder LQuery = new StringBuilder();

        LQuery.AppendLine("SELECT GEN_ID(ID_DOCTOS, 1) AS IMPORTE_DOCTOS_CP_IMPTO_ID ");
        LQuery.AppendLine("FROM RDB$DATABASE ");

        FSesionBD.SetQuery(LQuery.ToString());

        System.Data.Common.DbDataReader LResultado = FSesionBD.EjecutarQuery();

        if (LResultado.Read())
        {
          CargoCxp.ImpteDoctoCpImptoId = Convert.ToInt32(LResultado["IMPORTE_DOCTOS_CP_IMPTO_ID"]);
        }

        LResultado.Close();

        FSesionBD.CommitTransaction(this);
      }
      catch (ApplicationException)
      {
        FSesionBD.RollbackTransaction(this);
        throw;
      }
    }

    /// <summary>
    /// Inserts one due-date row. DoctoCpId must already hold the current charge id, which Guardar
    /// sets just before calling this method.
    /// </summary>
    public void GuardarVencimientos(TmspVencimientoCargoCxp AVencimientoCargoCxp)
    {
      try
      {
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.mspRepeatableRead, false);

        FSesionBD.StartTransaction(this);

        StringBuilder LQuery = new StringBuilder();

        LQuery.AppendLine("INSERT INTO VENCIMIENTOS_CARGOS_CP (DOCTO_CP_ID, FECHA_VENCIMIENTO, PCTJE_VEN) ");
        LQuery.AppendLine("VALUES (@DOCTO_CP_ID, @FECHA_VENCIMIENTO, @PCTJE_VEN)");

        FSesionBD.SetQuery(LQuery.ToString());
        FSesionBD.SetQueryParam("DOCTO_CP_ID", AVencimientoCargoCxp.DoctoCpId);
        FSesionBD.SetQueryParam("FECHA_VENCIMIENTO", AVencimientoCargoCxp.FechaVencimiento);
        FSesionBD.SetQueryParam("PCTJE_VEN", AVencimientoCargoCxp.PctjeVen);

        FSesionBD.EjecutarQueryUpdate();

        FSesionBD.CommitTransaction(this);
      }
      catch (ApplicationException)
      {
        FSesionBD.RollbackTransaction(this);
        throw;
      }
    }

    /// <summary>
    /// Reads one column for a concept id. ACampo selects which: "Folio" returns the next
    /// consecutive folio from FOLIOS_CONCEPTOS, while "NaturalezaConcepto" and
    /// "NombreAbrevConcepto" read CONCEPTOS_CP.
    /// </summary>
    public String RecuperarDatosConcepto(int AConceptoCpId, String ACampo)
    {
      // Returned unchanged when no row matches, so an unknown concept id yields an empty string.
      String Resultado = "";

      try
      {
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.mspRepeatableRead, false);

        FSesionBD.StartTransaction(this);

        StringBuilder LQuery = new StringBuilder();

        // The table and column depend on ACampo. The WHERE clause and parameter name below must
        // follow the same choice, because FOLIOS_CONCEPTOS is keyed by CONCEPTO_ID and
        // CONCEPTOS_CP by CONCEPTO_CP_ID.
        if (ACampo == "Folio")
          LQuery.AppendLine("SELECT CONSECUTIVO AS SIG_FOLIO FROM FOLIOS_CONCEPTOS ");
        else if (ACampo == "NaturalezaConcepto")
          LQuery.AppendLine("SELECT NATURALEZA FROM CONCEPTOS_CP ");
        else if (ACampo == "NombreAbrevConcepto")
          LQuery.AppendLine("SELECT NOMBRE_ABREV FROM CONCEPTOS_CP ");

        // Folios are looked up by CONCEPTO_ID, and every other field by CONCEPTO_CP_ID.
        if (ACampo == "Folio")
          LQuery.AppendLine("WHERE CONCEPTO_ID = @CONCEPTO_ID ");
        else
          LQuery.AppendLine("WHERE CONCEPTO_CP_ID = @CONCEPTO_CP_ID ");

        FSesionBD.SetQuery(LQuery.ToString());
        if (ACampo == "Folio")
          FSesionBD.SetQueryParam("CONCEPTO_ID", AConceptoCpId);
        else
          FSesionBD.SetQueryParam("CONCEPTO_CP_ID", AConceptoCpId);

        System.Data.Common.DbDataReader LResultado = FSesionBD.EjecutarQuery();

        // Only the first matching row is used, and its value is converted to a string.
        if (LResultado.Read())
        {
          if (ACampo == "Folio")
            Resultado = LResultado["SIG_FOLIO"].ToString();
          else if (ACampo == "NaturalezaConcepto")
            Resultado = LResultado["NATURALEZA"].ToString();
          else if (ACampo == "NombreAbrevConcepto")
            Resultado = LResultado["NOMBRE_ABREV"].ToString();
        }

        LResultado.Close();

        FSesionBD.CommitTransaction(this);
      }
      catch (ApplicationException ex)
      {
        FSesionBD.RollbackTransaction(this);
        // Unlike most methods here, the error is wrapped in a TmspException with code 99 and the
        // method name prefixed to the original message.
        throw new TmspException("TmspPersistorCargoCxP.RecuperarDatosConcepto: " + ex.Message, 99, "");
      }
      return Resultado;
    }

    /// <summary>
    /// Stores ASigFolio as the concept's consecutive folio. The concept is taken from
    /// CargoCxp.ConceptoCpId, so a charge must have been supplied to the constructor.
    /// </summary>
    public void GuardarFolioConcepto(String ASigFolio)
    {
      try
      {
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.mspRepeatableRead, false);

        FSesionBD.StartTransaction(this);

        StringBuilder LQuery = new StringBuilder();

        LQuery.AppendLine("UPDATE FOLIOS_CONCEPTOS SET CONSECUTIVO = @SIG_FOLIO ");
        LQuery.AppendLine("WHERE CONCEPTO_ID = @CONCEPTO_ID ");

        FSesionBD.SetQuery(LQuery.ToString());
        FSesionBD.SetQueryParam("SIG_FOLIO", ASigFolio);
        // Uses the same CONCEPTO_ID key that RecuperarDatosConcepto reads with "Folio", so a read
        // followed by this update works on the same counter.
        FSesionBD.SetQueryParam("CONCEPTO_ID", CargoCxp.ConceptoCpId);

        FSesionBD.EjecutarQueryUpdate();

        FSesionBD.CommitTransaction(this);
      }
      catch (ApplicationException ex)
      {
        FSesionBD.RollbackTransaction(this);
        throw new TmspException("TmspPersistorCargoCxP.GuardarFolioConcepto: " + ex.Message, 99, "");
      }
    }

    /// <summary>
    /// Deletes only the header row for the charge's current Id. Guardar calls this before assigning
    /// a new id on a re-save.
    /// </summary>
    public void EliminarCargo()
    {
      try
      {
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.mspRepeatableRead, false);

        FSesionBD.StartTransaction(this);

        StringBuilder LQuery = new StringBuilder();

        LQuery.AppendLine("DELETE FROM DOCTOS_CP ");
        LQuery.AppendLine("WHERE DOCTO_CP_ID = @DOCTO_CP_ID ");

        FSesionBD.SetQuery(LQuery.ToString());
        // The id is bound with SetQueryParamAsId, just as the INSERT in Guardar binds it.
        FSesionBD.SetQueryParamAsId("DOCTO_CP_ID", CargoCxp.Id);

        FSesionBD.EjecutarQueryUpdate();

        FSesionBD.CommitTransaction(this);
      }
      catch (ApplicationException)
      {
        FSesionBD.RollbackTransaction(this);
        throw;
      }
    }

    /// <summary>
    /// Links a received CFDI to a charge in three committed steps. First it inserts the
    /// CFD_RECIBIDOS row for a new link, then it sets the document type in REPOSITORIO_CFDI, and
    /// finally it sets TIENE_CFD on the charge header.
    /// </summary>
    public void LigarCargoConCFDI()
    {
      try
      {
        // Validation happens before any transaction is started.
        LigaCargoCxpCFDI.ValidarDatos();

        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.mspRepeatableRead, false);

        FSesionBD.StartTransaction(this);


        StringBuilder LQuery = new StringBuilder();

        // The insert is built and run only for a new link; a link that is not new goes on to the
        // updates below.
        if (LigaCargoCxpCFDI.EsNuevo)
        {

          // The new link's id comes from the shared ID_DOCTOS generator and is stored in
          // LigaCargoCxpCFDI.Id before it is bound below.
          this.GenerarCFDIRecibidoId();

          LQuery.AppendLine("INSERT INTO CFD_RECIBIDOS (CFD_RECIBIDO_ID, CLAVE_SISTEMA, DOCTO_ID, FECHA, ");
          LQuery.AppendLine("XML, CFDI_ID) ");
          LQuery.AppendLine("VALUES (@CFD_RECIBIDO_ID, @CLAVE_SISTEMA, @DOCTO_ID, @FECHA, @XML, ");
          LQuery.AppendLine("@CFDI_ID) ");

        }

        FSesionBD.SetQuery(LQuery.ToString());

        FSesionBD.SetQueryParamAsId("CFD_RECIBIDO_ID", LigaCargoCxpCFDI.Id);

        // Maps the system enum to the two-letter code stored in CLAVE_SISTEMA, using the same
        // letters as SISTEMA_ORIGEN in Guardar.
        switch (LigaCargoCxpCFDI.ClaveSistema)
        {
          case TmspLigaCargoCxpCFDI.TmspClaveSistema.mspBancos:
            FSesionBD.SetQueryParam("CLAVE_SISTEMA", "BA");
            break;
          case TmspLigaCargoCxpCFDI.TmspClaveSistema.mspCompras:
            FSesionBD.SetQueryParam("CLAVE_SISTEMA", "CM");
            break;
          case TmspLigaCargoCxpCFDI.TmspClaveSistema.mspContabilidad:
            FSesionBD.SetQueryParam("CLAVE_SISTEMA", "CO");
            break;
          case TmspLigaCargoCxpCFDI.TmspClaveSistema.mspCuentasPorCobrar:
            FSesionBD.SetQueryParam("CLAVE_SISTEMA", "CC");
            break;
          case TmspLigaCargoCxpCFDI.TmspClaveSistema.mspCuentasPorPagar:
            FSesionBD.SetQueryParam("CLAVE_SISTEMA", "CP");
            break;
          case TmspLigaCargoCxpCFDI.TmspClaveSistema.dorreRel:
            FSesionBD.SetQueryParam("CLAVE_SISTEMA", "IN");
            break;
          case TmspLigaCargoCxpCFDI.TmspClaveSistema.mspMicrosipEnRuta:
            FSesionBD.SetQueryParam("CLAVE_SISTEMA", "MR");
            break;
          case TmspLigaCargoCxpCFDI.TmspClaveSistema.mspNomina:
            FSesionBD.SetQueryParam("CLAVE_SISTEMA", "NO");
            break;
          case TmspLigaCargoCxpCFDI.TmspClaveSistema.mspPuntoDeVenta:
            FSesionBD.SetQueryParam("CLAVE_SISTEMA", "PV");
            break;
          case TmspLigaCargoCxpCFDI.TmspClaveSistema.mspVentas:
            FSesionBD.SetQueryParam("CLAVE_SISTEMA", "VE");
            break;
        }

        FSesionBD.SetQueryParam("DOCTO_ID", LigaCargoCxpCFDI.DoctoId);
        FSesionBD.SetQueryParam("FECHA", LigaCargoCxpCFDI.Fecha);
        FSesionBD.SetQueryParam("XML", LigaCargoCxpCFDI.XML);
        FSesionBD.SetQueryParam("CFDI_ID", LigaCargoCxpCFDI.CFDIId);

        // The insert is executed only for a new link. The parameters above are bound in both
        // cases.
        if (LigaCargoCxpCFDI.EsNuevo)
          FSesionBD.EjecutarQueryUpdate();

        // Commits the first step before the repository update is prepared.
        FSesionBD.CommitTransaction(this);



        // The builder is cleared so the update replaces the insert text.
        LQuery.Clear();
        LQuery.AppendLine("UPDATE REPOSITORIO_CFDI SET TIPO_DOCTO_MSP = @TIPO_DOCTO_MSP");
        LQuery.AppendLine("WHERE CFDI_ID = @CFDI_ID");

        FSesionBD.SetQuery(LQuery.ToString());

        FSesionBD.SetQueryParam("TIPO_DOCTO_MSP", LigaCargoCxpCFDI.TipoDoctoMsp);
        FSesionBD.SetQueryParam("CFDI_ID", LigaCargoCxpCFDI.CFDIId);

        FSesionBD.EjecutarQueryUpdate();

        FSesionBD.CommitTransaction(this);



        // Sets TIENE_CFD on the charge identified by DoctoId, with "S" or "N" following the link's
        // TieneCFD flag.
        LQuery.Clear();
        LQuery.AppendLine("UPDATE DOCTOS_CP SET TIENE_CFD = @TIENE_CFD");
        LQuery.AppendLine("WHERE DOCTO_CP_ID = @DOCTO_CP_ID");

        FSesionBD.SetQuery(LQuery.ToString());

        if (LigaCargoCxpCFDI.TieneCFD)
          FSesionBD.SetQueryParam("TIENE_CFD", "S");
        else
          FSesionBD.SetQueryParam("TIENE_CFD", "N");

        // DoctoId is the DOCTO_CP_ID of the charge, which is the same value that
        // RecuperarCargoAAcreditar reads back from CFD_RECIBIDOS.
        FSesionBD.SetQueryParam("DOCTO_CP_ID", LigaCargoCxpCFDI.DoctoId);

        FSesionBD.EjecutarQueryUpdate();

        FSesionBD.CommitTransaction(this);
      }

      catch (ApplicationException)
      {
        FSesionBD.RollbackTransaction(this);
        throw;
      }
      // Cleared only after every step succeeds, so a repeated call on the same link skips the
      // insert and runs only the two updates.
      LigaCargoCxpCFDI.EsNuevo = false;
    }


    /// <summary>
    /// Draws the next ID_DOCTOS value into LigaCargoCxpCFDI.Id. If no row is read, the Id is left
    /// as it was.
    /// </summary>
    private void GenerarCFDIRecibidoId()
    {
      try
      {
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.mspRepeatableRead, false);

        FSesionBD.StartTransaction(this);

        StringBuilder LQuery = new StringBuilder();

        LQuery.AppendLine("SELECT GEN_ID(ID_DOCTOS, 1) AS CFDI_RECIBIDO_ID ");
        LQuery.AppendLine("FROM RDB$DATABASE ");

        FSesionBD.SetQuery(LQuery.ToString());

        System.Data.Common.DbDataReader LResultado = FSesionBD.EjecutarQuery();

        if (LResultado.Read())
        {
          LigaCargoCxpCFDI.Id = Convert.ToInt32(LResultado["CFDI_RECIBIDO_ID"]);
        }

        LResultado.Close();

        FSesionBD.CommitTransaction(this);
      }
      catch (ApplicationException)
      {
        FSesionBD.RollbackTransaction(this);
        throw;
      }
    }

    /// <summary>
    /// Adds one due date to CargoCxp.Vencimientos for each term row of the charge's payment
    /// condition. Existing entries are not cleared, so calling this twice duplicates the due dates.
    /// </summary>
    public void RecuperarPlazosCondPagCp()
    {

      try
      {
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.mspRepeatableRead, false);

        FSesionBD.StartTransaction(this);

        StringBuilder LQuery = new StringBuilder();
        LQuery.AppendLine("SELECT DIAS_PLAZO, PCTJE_VEN ");
        LQuery.AppendLine("FROM PLAZOS_COND_PAG_CP ");
        LQuery.AppendLine("WHERE COND_PAGO_ID = @COND_PAGO_ID");

        FSesionBD.SetQuery(LQuery.ToString());
        FSesionBD.SetQueryParam("COND_PAGO_ID", CargoCxp.CondPagoId);

        System.Data.Common.DbDataReader LResultado = FSesionBD.EjecutarQuery();

        while (LResultado.Read())
        {
          TmspVencimientoCargoCxp LVencimiento = new TmspVencimientoCargoCxp();

          // The due date is the database server's current date and time plus the term's days. For
          // example, a term of 30 days gives a due date 30 days after the server's current time.
          LVencimiento.FechaVencimiento =
            TmspInfoServerBd.GetFechaHoraServerSesion("EmpresaMspRentas")
            .AddDays(Convert.ToInt32(LResultado["DIAS_PLAZO"]));

          LVencimiento.PctjeVen = Convert.ToDecimal(LResultado["PCTJE_VEN"]);

          // DoctoCpId is not set here; Guardar assigns it when the charge is saved.
          CargoCxp.Vencimientos.Add(LVencimiento);

        }
        LResultado.Close();

        FSesionBD.CommitTransaction(this);
      }
      catch (ApplicationException)
      {
        FSesionBD.RollbackTransaction(this);
        throw;
      }
    }

    /// <summary>
    /// Returns the DOCTO_ID linked to the given CFDI in CFD_RECIBIDOS, or 0 when there is no link.
    /// If several rows exist, only the first one read is used.
    /// </summary>
    public int RecuperarCargoAAcreditar(int CFDIId)
    {
      int LDoctoId = 0;

      try
      {
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.mspRepeatableRead, false);

        FSesionBD.StartTransaction(this);

        StringBuilder LQuery = new StringBuilder();

        LQuery.AppendLine("SELECT DOCTO_ID FROM CFD_RECIBIDOS ");
        LQuery.AppendLine("WHERE CFDI_ID = @CFDI_ID ");

        FSesionBD.SetQuery(LQuery.ToString());

        FSesionBD.SetQueryParam("CFDI_ID", CFDIId);

        System.Data.Common.DbDataReader LResultado = FSesionBD.EjecutarQuery();

        // Zero is kept as the "not found" value, so callers must treat 0 as "no charge".
        if (LResultado.Read())
        {
          LDoctoId = Convert.ToInt32(LResultado["DOCTO_ID"]);
        }

        LResultado.Close();

        FSesionBD.CommitTransaction(this);
      }
      catch (ApplicationException)
      {
        FSesionBD.RollbackTransaction(this);
        throw;
      }
      return LDoctoId;
    }

    /// <summary>
    /// Finds a charge id by folio, supplier and concept, and returns 0 when there is no match. The
    /// folio must be in the same form as stored, which is the justified form written by Guardar.
    /// </summary>
    public int RecuperarIdCargo(string AFolio, int AProveedorId, int AConceptoCpId)
    {
      int LDoctoId = 0;

      try
      {
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.mspRepeatableRead, false);

        FSesionBD.StartTransaction(this);

        StringBuilder LQuery = new StringBuilder();

        LQuery.AppendLine("SELECT DOCTO_CP_ID ");
        LQuery.AppendLine("FROM DOCTOS_CP ");
        LQuery.AppendLine("WHERE FOLIO = @FOLIO ");
        LQuery.AppendLine("AND PROVEEDOR_ID = @PROVEEDOR_ID ");
        LQuery.AppendLine("AND CONCEPTO_CP_ID = @CONCEPTO_CP_ID ");

        FSesionBD.SetQuery(LQuery.ToString());

        // The supplier and concept are bound as ids, while the folio is bound as plain text.
        FSesionBD.SetQueryParamAsId("PROVEEDOR_ID", AProveedorId);
        FSesionBD.SetQueryParam("FOLIO", AFolio);
        FSesionBD.SetQueryParamAsId("CONCEPTO_CP_ID", AConceptoCpId);

        System.Data.Common.DbDataReader LResultado = FSesionBD.EjecutarQuery();

        // Only the first row is read, so duplicate folios for the same supplier and concept return
        // whichever row comes first.
        if (LResultado.Read())
        {
          LDoctoId = Convert.ToInt32(LResultado["DOCTO_CP_ID"]);
        }

        LResultado.Close();

        FSesionBD.CommitTransaction(this);
      }
      catch (ApplicationException)
      {
        FSesionBD.RollbackTransaction(this);
        throw;
      }
      return LDoctoId;
    }


    /// <summary>
    /// Recupera los datos de los cargos por pagar que existen en la base de datos.
    /// </summary>
    /// <param name="AComisionesPorLiquidar">Tabla donde se guardaran los cargos recuperados.</param>
    public void RecuperarCargosPorLiquidar(DataTable AComisionesPorLiquidar)
    {

      //Genero una lista con los id de los proveedores contenidos en la tabla de comisiones
      //por liquidar que ingresa delmétodo, y una cadena con un parámetro por cada id.
      List<String> LProveedoresIds = AComisionesPorLiquidar.AsEnumerable()
        .Select(x => x["ProveedorId"].ToString()).Where(x => x != "").ToList();
      // Builds one numbered placeholder per non-empty supplier id. For example, three ids give
      // "@PROVEEDOR_ID0,@PROVEEDOR_ID1,@PROVEEDOR_ID2", and the loop below binds PROVEEDOR_ID0..2
      // in the same order.
      String LProveedoresIdsCadena = String.Join(",", LProveedoresIds.Select((x, i) => "@PROVEEDOR_ID" + i));

      //Genero una cadena con los folios de los proveedores contenidos en la tabla de comisiones
      //por liquidar que ingresa delmétodo.
      String LFoliosCadena = TmspFormatos.GenerarCadenaConsulta(AComisionesPorLiquidar, "CargoCxpFolio");

      //Si la cadena de ids es mayor a cero y la cadena de folios es mayor a cero ejecuto el resto del método
      //para recuperarlas comisionbes por liquidar de la base de datos.
      if (LProveedoresIdsCadena.Length > 0 && LFoliosCadena.Length > 0)
      {

        // This block is reached only when both lists are non-empty; otherwise the table is
        // returned unchanged.
        try
        {
          FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.mspRepeatableRead, false);

          FSesionBD.StartTransaction(this);

          StringBuilder LQuery = new StringBuilder();
          LQuery.AppendLine("SELECT A.DOCTO_CP_ID, A.FECHA, B.PROVEEDOR_ID, B.NOMBRE, C.IMPORTE, C.IMPUESTO, A.FOLIO, C.IVA_RETENIDO, C.ISR_RETENIDO ");
          LQuery.AppendLine("FROM DOCTOS_CP A ");
          LQuery.AppendLine("JOIN PROVEEDORES B ON A.PROVEEDOR_ID = B.PROVEEDOR_ID ");
          LQuery.AppendLine("JOIN IMPORTES_DOCTOS_CP C ON A.DOCTO_CP_ID = C.DOCTO_CP_ID ");
          // The IN lists restrict rows to the given suppliers and folios. The folio list is
          // spliced in as text produced by TmspFormatos.GenerarCadenaConsulta.
          LQuery.AppendLine("WHERE A.PROVEEDOR_ID IN ( " + LProveedoresIdsCadena + ") ");
          LQuery.AppendLine("AND A.FOLIO IN ( " + LFoliosCadena + ") ");
          LQuery.AppendLine("AND A.CONCEPTO_CP_ID = @CONCEPTO_CP_ID");

          FSesionBD.SetQuery(LQuery.ToString());
          // The bind index must match the position used when building the placeholder string, so
          // both use the same filtered list in the same order.
          for (int i = 0; i < LProveedoresIds.Count; i++)
            FSesionBD.SetQueryParam("PROVEEDOR_ID" + i, LProveedoresIds[i]);
          // The concept is read from the "ConceptoCpCargoId" application setting. A missing or
          // non-numeric setting makes Convert.ToInt32 throw before the query runs.
          FSesionBD.SetQueryParamAsId("CONCEPTO_CP_ID", Convert.ToInt32(ConfigurationManager.AppSettings["ConceptoCpCargoId"]));

          System.Data.Common.DbDataReader LResultado = FSesionBD.EjecutarQuery();

          //Ciclo a través de cada registro recuperado de la base para darles los valores correspondientes
          //en las columnas adecuadas.
          while (LResultado.Read())
          {
            //Busco en la tabla de comisiones por liquidar la fila que contiene el folio de la consulta, y
            //le asigno los demás datos recueperados.
            foreach (DataRow LComision in AComisionesPorLiquidar.Rows)
            {
              // Rows are matched by folio only. Every table row with that folio receives the
              // values, whatever supplier it has.
              if (LResultado["FOLIO"].ToString() == LComision["CargoCxpFolio"].ToString())
              {
                LComision["Fecha"] = Convert.ToDateTime(LResultado["FECHA"]);
                LComision["NombreProveedor"] = LResultado["NOMBRE"].ToString();
                // Net amount payable is the amount plus tax minus both retentions. For example,
                // 1000 + 160 - 106.67 - 100 gives 953.33.
                LComision["Monto"] = Convert.ToDecimal(LResultado["IMPORTE"])
                  + Convert.ToDecimal(LResultado["IMPUESTO"])
                  - Convert.ToDecimal(LResultado["IVA_RETENIDO"])
                  - Convert.ToDecimal(LResultado["ISR_RETENIDO"]);
                LComision["CargoCxpId"] = Convert.ToInt32(LResultado["DOCTO_CP_ID"]);
              }
            }

          }


          LResultado.Close();

          FSesionBD.CommitTransaction(this);
        }
        catch (ApplicationException)
        {
          FSesionBD.RollbackTransaction(this);

          throw;
        }
      }

    }


    /// <summary>
    /// Lists folios of charges (NATURALEZA_CONCEPTO 'C') that no 'R' amount row points to, with the
    /// DOCTO_CP_ID as value and the folio as description, filtered by ATexto.
    /// </summary>
    public List<TmspValorDescripcion> RecuperarFoliosCargos(String ATexto)
    {

      List<TmspValorDescripcion> Resultado = new List<TmspValorDescripcion>();

      try
      {
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.mspRepeatableRead, false);

        FSesionBD.StartTransaction(this);

        StringBuilder LQuery = new StringBuilder();

        LQuery.AppendLine("SELECT FOLIO, DOCTO_CP_ID ");
        LQuery.AppendLine("FROM DOCTOS_CP ");
        // Only documents whose concept nature is 'C' are listed.
        LQuery.AppendLine("WHERE NATURALEZA_CONCEPTO = 'C' ");
        // A charge is excluded once any amount row of type 'R' names it in DOCTO_CP_ACR_ID.
        LQuery.AppendLine("AND DOCTO_CP_ID NOT IN (SELECT DOCTO_CP_ACR_ID FROM IMPORTES_DOCTOS_CP ");
        LQuery.AppendLine("WHERE TIPO_IMPTE = 'R')");
        FSesionBD.SetQuery(LQuery.ToString());

        System.Data.Common.DbDataReader LResultado = FSesionBD.EjecutarQuery();

        while (LResultado.Read())
        {

          TmspValorDescripcion LFolio = new TmspValorDescripcion("", "")
          {
            Valor = LResultado["DOCTO_CP_ID"].ToString(),
            Descripcion = LResultado["FOLIO"].ToString()
          };
          Resultado.Add(LFolio);

        }

        LResultado.Close();

        FSesionBD.CommitTransaction(this);

        // The justified folios are converted for display after the transaction closes, and the
        // filter below runs on this display form.
        foreach (TmspValorDescripcion LFolioCargo in Resultado)
        {
          LFolioCargo.Descripcion = TmspFormatos.FolioSinJustificar(LFolioCargo.Descripcion);
        }


        // The filter is a case-sensitive Contains against the upper-cased search text, so it
        // relies on folios being upper case. An empty ATexto keeps every folio.
        Resultado = Resultado
          .Where(c => c.Descripcion.Contains(ATexto.ToUpper())).ToList();
      }
      catch (ApplicationException)
      {
        FSesionBD.RollbackTransaction(this);
        throw;
      }

      return Resultado;
    }

    /// <summary>
    /// Returns the DESCRIPCION of the given charge, or an empty string when the id does not exist.
    /// </summary>
    public String RecuperarDescripcionCargo(int ACargoCxpId)
    {
      String LDescripcion = "";
      try
      {
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.mspRepeatableRead, false);

        FSesionBD.StartTransaction(this);

        StringBuilder LQuery = new StringBuilder();

        LQuery.AppendLine("SELECT DESCRIPCION ");
        LQuery.AppendLine("FROM DOCTOS_CP ");
        LQuery.AppendLine("WHERE DOCTO_CP_ID = @DOCTO_CP_ID ");


        FSesionBD.SetQuery(LQuery.ToString());

        FSesionBD.SetQueryParam("DOCTO_CP_ID", ACargoCxpId);

        System.Data.Common.DbDataReader LResultado = FSesionBD.EjecutarQuery();

        // Only the first row is read. DOCTO_CP_ID identifies a single header, which Guardar
        // inserts with a newly generated id.
        if (LResultado.Read())
        {
          LDescripcion = LResultado["DESCRIPCION"].ToString();


        }

        LResultado.Close();
        FSesionBD.CommitTransaction(this);


      }
      catch (ApplicationException)
      {
        FSesionBD.RollbackTransaction(this);
        throw;
      }
      return LDescripcion;

    }

  }
}
