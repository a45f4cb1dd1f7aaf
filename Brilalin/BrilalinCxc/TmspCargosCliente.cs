/*
 * Reads, through the company session, a client's charges with balance, the balance of each of
 * their installments, and the client's main address. RecuperarCargos runs its two queries inside
 * one repeatable-read transaction, so charges and installments come from the same view of the
 * data. It fills the installment dictionary the caller passes in, keyed by charge id, and adds a
 * computed folio column only after the commit. RecuperarDireccionPrincipal reads the first main
 * address by DIR_CLI_ID and splits its emails into a list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using BrilalinComun;

namespace BrilalinCxc
{
  /// <summary>Dirección de un cliente: calle, teléfono y sus correos.</summary>
  public class TmspDireccionCliente
  {
    public TmspDireccionCliente()
    {
      Direccion = string.Empty;
      Telefono = string.Empty;
      Email = new List<string>();
    }

    public string Direccion { get; set; }

    public string Telefono { get; set; }

    public List<string> Email { get; private set; }
  }

  /// <summary>Lee los cargos, los plazos y la dirección principal de un cliente.</summary>
  public class TmspPersCargosCliente : TmspPersistor
  {
    private readonly TmspBoCliente FCliente;

    public TmspPersCargosCliente(TmspBoCliente ACliente)
    {
      FCliente = ACliente;
      FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
    }

    /// <summary>
    /// Los cargos con saldo a AFechaCorte, los más atrasados primero: NOMBRE_CONCEPTO, FOLIO,
    /// FOLIO_SIN_FORMATO, FECHA_VENCIMIENTO (NULL si tiene varios plazos), ATRASO (días), SALDO_CARGO,
    /// CARGO_ID. Deja en APlazos los plazos con saldo de cada cargo.
    /// </summary>
    public DataTable RecuperarCargos(DateTime AFechaCorte, Dictionary<int, List<TmspPlazoSaldo>> APlazos)
    {
      DataTable lCargos;
      try
      {
        // Repeatable read keeps both queries on the same data; only a TmspException triggers the
        // rollback in the catch.
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.mspRepeatableRead, false);
        FSesionBD.StartTransaction(this);
        StringBuilder lQuery = new StringBuilder();
        lQuery.Append("SELECT C.NOMBRE_ABREV AS NOMBRE_CONCEPTO, B.FOLIO, A.FECHA_VENCIMIENTO, A.ATRASO, ");
        lQuery.Append("A.SALDO_CARGO, A.DOCTO_CC_ID AS CARGO_ID ");
        lQuery.Append("FROM CARGOS_CLIE(@CLIENTE_ID, @FECHA_CORTE) A ");
        lQuery.Append("JOIN DOCTOS_CC B ON B.DOCTO_CC_ID = A.DOCTO_CC_ID ");
        lQuery.Append("JOIN CONCEPTOS_CC C ON C.CONCEPTO_CC_ID = B.CONCEPTO_CC_ID ");
        lQuery.Append("ORDER BY A.ATRASO DESC, B.FECHA, A.DOCTO_CC_ID");
        FSesionBD.SetQuery(lQuery.ToString());
        FSesionBD.SetQueryParamAsId("CLIENTE_ID", FCliente.Id);
        FSesionBD.SetQueryParam("FECHA_CORTE", AFechaCorte);
        lCargos = FSesionBD.EjecutarQueryVista();

        FSesionBD.SetQuery("SELECT DOCTO_CC_ID, FECHA_VENCIMIENTO, SALDO_VENCIMIENTO FROM VENCIMIENTOS_CLIE(@CLIENTE_ID, @FECHA_CORTE, 0)");
        FSesionBD.SetQueryParamAsId("CLIENTE_ID", FCliente.Id);
        FSesionBD.SetQueryParam("FECHA_CORTE", AFechaCorte);
        // The dictionary belongs to the caller and may still hold installments from an earlier cut
        // date, so it is cleared first. A charge with no installment rows ends up with no key, and
        // TmspBoCliente.GetPlazos then returns an empty list.
        APlazos.Clear();
        foreach (DataRow lRenglon in FSesionBD.EjecutarQueryVista().Rows)
        {
          int lCargoId = (int)lRenglon["DOCTO_CC_ID"];
          // Rows with the same DOCTO_CC_ID are added to one list in the order the query returns
          // them; for example, two rows for charge 7 give that key a list of two installments.
          if (!APlazos.ContainsKey(lCargoId))
            APlazos[lCargoId] = new List<TmspPlazoSaldo>();
          APlazos[lCargoId].Add(new TmspPlazoSaldo { FechaVencimiento = (DateTime)lRenglon["FECHA_VENCIMIENTO"], Saldo = (decimal)lRenglon["SALDO_VENCIMIENTO"] });
        }
        FSesionBD.CommitTransaction(this);
      }
      catch (TmspException)
      {
        FSesionBD.RollbackTransaction(this);
        throw;
      }
      // The column is derived in memory from FOLIO after the data has been read, so it is the
      // table's last column and never comes from the database.
      lCargos.Columns.Add("FOLIO_SIN_FORMATO");
      foreach (DataRow lRenglon in lCargos.Rows)
        lRenglon["FOLIO_SIN_FORMATO"] = TmspFormatos.FolioSinJustificar(lRenglon["FOLIO"].ToString());
      return lCargos;
    }

    /// <summary>La dirección principal; sus correos vienen separados por ',' o ';'.</summary>
    public TmspDireccionCliente RecuperarDireccionPrincipal()
    {
      TmspDireccionCliente lDireccion = new TmspDireccionCliente();
      FSesionBD.SetQuery("SELECT FIRST 1 CALLE, TELEFONO1, EMAIL FROM DIRS_CLIENTES WHERE CLIENTE_ID = @CLIENTE_ID AND ES_DIR_PPAL = 'S' ORDER BY DIR_CLI_ID");
      FSesionBD.SetQueryParamAsId("CLIENTE_ID", FCliente.Id);
      DataTable lTabla = FSesionBD.EjecutarQueryVista();
      // With no main address, the method returns the blank instance (empty strings, empty email
      // list) and never null.
      if (lTabla.Rows.Count == 0)
        return lDireccion;
      lDireccion.Direccion = lTabla.Rows[0]["CALLE"].ToString();
      lDireccion.Telefono = lTabla.Rows[0]["TELEFONO1"].ToString();
      // Both separators are accepted and each piece is trimmed; a value such as "one; two,,"
      // yields two entries, and pieces made only of spaces are dropped.
      foreach (string lCorreo in lTabla.Rows[0]["EMAIL"].ToString().Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
        if (lCorreo.Trim().Length > 0)
          lDireccion.Email.Add(lCorreo.Trim());
      return lDireccion;
    }
  }
}
