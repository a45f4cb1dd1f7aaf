/*
 * Exercises the payables objects against the shared test company. Each test creates its own
 * supplier and documents through the same persistor classes the application uses. It then checks
 * the outcome either through those classes or with raw SQL run by FEmpresa.Ejecutar on the
 * Firebird tables. The helpers chain into one path: a charge is saved with evenly split due dates,
 * and a credit is applied by loading the supplier's pending charges and handing them the amounts
 * chosen per charge. Open balances are then read back per charge. The expected figures all follow
 * from a 16% tax on the amounts before tax.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AllaVo;
using BrilalinComun;
using MspCxc;
using Xunit;

namespace EvbeRix.Tests
{
  /// <summary>Payables (AllaVo): suppliers, charges, credits and their balances on a test company.</summary>
  [Collection("Empresa")]
  public class CxpTests
  {
    /// <summary>
    /// This is evaluated once, when the class is first used, so every test in it dates its
    /// documents from the same day.
    /// </summary>
    private static readonly DateTime cHoy = DateTime.Today;
    /// <summary>
    /// This is the company fixture xUnit shares across the "Empresa" collection; here it serves
    /// only for direct SQL setup and checks.
    /// </summary>
    private readonly TmspEmpresaPrueba FEmpresa;

    public CxpTests(TmspEmpresaPrueba AEmpresa)
    {
      FEmpresa = AEmpresa;
    }

    /// <summary>
    /// The supplier is saved with fixed street, RFC, phone and two e-mail addresses; the second
    /// test reads these back, with the e-mails joined into one string.
    /// </summary>
    private static TmspBoProveedor NuevoProveedor(string ANombre, decimal ALimiteCredito = 0)
    {
      var lProveedor = new TmspBoProveedor { Nombre = ANombre, Calle = "Av. Juárez 10", RFCCURP = "XAXX010101000", Telefono1 = "555-0101", MonedaId = 1 };
      lProveedor.EMail.Add("compras@proveedor.mx");
      lProveedor.EMail.Add("pagos@proveedor.mx");
      new TmspPersProveedor(lProveedor).Guardar();
      return lProveedor;
    }

    /// <summary>
    /// Each due date gets an equal share of 100 percent: one date gets 100, two get 50 each. With
    /// no dates the loop body never runs, so the division by a zero Length is never evaluated.
    /// </summary>
    private static TmspBoCargoCxp NuevoCargo(int AProveedorId, string AFolio, decimal AImporte, DateTime AFecha, params DateTime[] AVencimientos)
    {
      var lCargo = new TmspBoCargoCxp
      {
        ConceptoCpId = 1, Folio = AFolio, Fecha = AFecha, ProveedorId = AProveedorId, TipoCambio = 1,
        CondPagoId = 1, Descripcion = "Factura " + AFolio, Importe = AImporte
      };
      foreach (var lFecha in AVencimientos)
        lCargo.Vencimientos.Add(new TmspVencimientoCargoCxp { FechaVencimiento = lFecha, PctjeVen = 100m / AVencimientos.Length });
      new TmspPersistorCargoCxp(lCargo).Guardar();
      return lCargo;
    }

    /// <summary>A credit allocated over the supplier's pending charges the way the credit form does.</summary>
    private static TmspBoCreditoCxp Acreditar(int AProveedorId, string AFolio, DateTime AFecha, Dictionary<int, decimal> AImportes)
    {
      // The supplier's charges with a balance are loaded, then narrowed with AImportes, which maps
      // a charge id to the amount this credit applies to it, before the table becomes
      // CargosPorAcreditar.
      var lCargos = new TmspProveedorCargos(AProveedorId);
      new TmspPersProveedorCargos(lCargos).RecuperarCargosPendientesDeAcreditar();
      lCargos.FiltrarCargosPendientes(AImportes);
      // The credit's total is the sum of its allocations, for example 116 + 84 = 200 for the first
      // credit of the first test.
      var lCredito = new TmspBoCreditoCxp { ConceptoCpId = 2, Folio = AFolio, Fecha = AFecha, ProveedorId = AProveedorId, TipoCambio = 1, Descripcion = "Pago", Importe = AImportes.Values.Sum() };
      lCredito.CargosPorAcreditar = lCargos.Cargos;
      new TmspPersistorCreditoCxp(lCredito).Guardar();
      return lCredito;
    }

    private static Dictionary<int, decimal> SaldosDeCargos(int AProveedorId)
    {
      var lCargos = new TmspProveedorCargos(AProveedorId);
      new TmspPersProveedorCargos(lCargos).Recuperar();
      // A fully paid charge is not among the rows returned, as the first test shows, so callers
      // check ContainsKey. ToDictionary throws if a charge id comes back twice.
      return lCargos.Cargos.AsEnumerable().ToDictionary(r => Convert.ToInt32(r["CARGO_ID"]), r => Convert.ToDecimal(r["SALDO_CARGO"]));
    }

    [Fact]
    public void UnCreditoRepartidoEntreCargosAbonaACadaUnoLoQueSeLeAsigno()
    {
      var lProveedor = NuevoProveedor("Herrajes del Golfo");
      var lPrimero = NuevoCargo(lProveedor.Id, "H1", 100m, cHoy, cHoy.AddDays(30));
      var lSegundo = NuevoCargo(lProveedor.Id, "H2", 500m, cHoy, cHoy.AddDays(30));

      // At 16% tax the charges total 116 and 580. R1 pays the first in full and 84 of the second.
      Acreditar(lProveedor.Id, "R1", cHoy, new Dictionary<int, decimal> { { lPrimero.Id, 116m }, { lSegundo.Id, 84m } });
      var lSaldos = SaldosDeCargos(lProveedor.Id);
      Assert.False(lSaldos.ContainsKey(lPrimero.Id));
      // The 84 is taken from the taxed total of 580, not from the 500 before tax, leaving 496.
      Assert.Equal(580m - 84m, lSaldos[lSegundo.Id]);
      var lSaldo = new TmspProveedorSaldo(lProveedor.Id);
      new TmspPersProveedorSaldo(lSaldo).Recuperar();
      // The supplier's balance is both taxed totals less the 200 credited, 496, the same as its
      // one open charge.
      Assert.Equal(116m + 580m - 200m, lSaldo.Monto);

      var lCredito = Acreditar(lProveedor.Id, "R2", cHoy, new Dictionary<int, decimal> { { lSegundo.Id, 96m } });
      // A second credit on the same charge takes 96 more, leaving 400; this credit is then saved
      // again below.
      Assert.Equal(580m - 84m - 96m, SaldosDeCargos(lProveedor.Id)[lSegundo.Id]);

      // Saved again under a new id, the credit leaves the custom fields of a receivables credit with that id alone.
      int lNuevoId = Convert.ToInt32(FEmpresa.Ejecutar("SELECT GEN_ID(ID_DOCTOS, 0) + 1 FROM RDB$DATABASE"));
      FEmpresa.Ejecutar("INSERT INTO CAMPOS_PARTICULARES (CLAVE_OBJETO, OBJETO_ID, NOMBRE_CAMPO, VALOR) VALUES ('mspcpCreditoDocumentoCxC', @ID, 'BANCO', 'Norte')", ("ID", lNuevoId));
      new TmspPersistorCreditoCxp(lCredito).Guardar();
      Assert.Equal(lNuevoId, lCredito.Id);
      Assert.Equal("Norte", FEmpresa.Ejecutar("SELECT VALOR FROM CAMPOS_PARTICULARES WHERE OBJETO_ID = @ID", ("ID", lNuevoId)));
    }

    [Fact]
    public void UnProveedorSeGuardaYSeLeeDeNuevo()
    {
      var lGuardado = NuevoProveedor("Papelera del Norte");
      // Guardar on a new supplier fills its Id and clears EsNuevo; the reads below rely on that
      // Id.
      Assert.False(lGuardado.EsNuevo);

      var lLeido = new TmspBoProveedor { Id = lGuardado.Id };
      new TmspPersProveedor(lLeido).Recuperar();
      Assert.Equal("Papelera del Norte", lLeido.Nombre);
      Assert.Equal("XAXX010101000", lLeido.RFCCURP);
      Assert.Equal("Av. Juárez 10", lLeido.Calle);
      // The two addresses added separately come back as one string joined by "; ".
      Assert.Equal("compras@proveedor.mx; pagos@proveedor.mx", lLeido.EMailImp);
      // A custom field that was never stored reads as null, without throwing.
      Assert.Null(lLeido.GetCampo("SIN_CAMPO"));

      lLeido.Telefono1 = "555-0202";
      new TmspPersProveedor(lLeido).Guardar();
      var lOtraVez = new TmspBoProveedor { Id = lGuardado.Id };
      new TmspPersProveedor(lOtraVez).Recuperar();
      Assert.Equal("555-0202", lOtraVez.Telefono1);
      // The phone changes, while the street, untouched by the update, keeps its value.
      Assert.Equal("Av. Juárez 10", lOtraVez.Calle);
    }

    [Fact]
    public void UnCargoSeGuardaConSusImportesYVencimientosYSeElimina()
    {
      var lProveedor = NuevoProveedor("Aceros Unidos");
      var lCargo = NuevoCargo(lProveedor.Id, "F100", 1000m, cHoy, cHoy.AddDays(15), cHoy.AddDays(30));

      // Tax is 16% of the 1000 before tax.
      Assert.Equal(160m, lCargo.ImporteImpuesto);
      Assert.Equal("C", FEmpresa.Ejecutar("SELECT NATURALEZA_CONCEPTO FROM DOCTOS_CP WHERE DOCTO_CP_ID = @ID", ("ID", lCargo.Id)));
      // The amount rows add up to 1000 + 160 = 1160.
      Assert.Equal(1160m, Convert.ToDecimal(FEmpresa.Ejecutar("SELECT SUM(IMPORTE + IMPUESTO) FROM IMPORTES_DOCTOS_CP WHERE DOCTO_CP_ID = @ID", ("ID", lCargo.Id))));
      // There is one row per due date: two here, at 50% each.
      Assert.Equal(2, Convert.ToInt32(FEmpresa.Ejecutar("SELECT COUNT(*) FROM VENCIMIENTOS_CARGOS_CP WHERE DOCTO_CP_ID = @ID", ("ID", lCargo.Id))));

      new TmspPersistorCargoCxp(lCargo).EliminarCargo();
      Assert.Equal(0, Convert.ToInt32(FEmpresa.Ejecutar("SELECT COUNT(*) FROM IMPORTES_DOCTOS_CP WHERE DOCTO_CP_ID = @ID", ("ID", lCargo.Id))));

      // A new charge reads its tax rate on a connection of its own, and lets it go.
      Func<int> lConexiones = () => Convert.ToInt32(FEmpresa.Ejecutar("SELECT COUNT(*) FROM MON$ATTACHMENTS WHERE MON$ATTACHMENT_ID <> CURRENT_CONNECTION"));
      int lAntes = lConexiones();
      for (int i = 0; i < 3; i++)
        new TmspBoCargoCxp();
      // If each of the three charges kept its own connection open, the count would rise by three.
      // At most one more is allowed.
      Assert.True(lConexiones() <= lAntes + 1);
    }

    [Fact]
    public void UnCargoSinImporteOConVencimientosQueNoSumanCienSeRechaza()
    {
      var lProveedor = NuevoProveedor("Maderas Finas");
      var lCargo = new TmspBoCargoCxp { ConceptoCpId = 1, Folio = "F1", Fecha = cHoy, ProveedorId = lProveedor.Id, TipoCambio = 1, CondPagoId = 1, Importe = 0 };
      // With amount 0 and no due dates yet, the error reported is the one about the amount.
      Assert.Equal("El importe no ha sido indicado.", Assert.Throws<TmspException>(() => new TmspPersistorCargoCxp(lCargo).Guardar()).Message);

      lCargo.Importe = 100;
      lCargo.Vencimientos.Add(new TmspVencimientoCargoCxp { FechaVencimiento = cHoy.AddDays(10), PctjeVen = 60 });
      // A single due date at 60% leaves the schedule short of 100%, so saving throws.
      Assert.Throws<TmspException>(() => new TmspPersistorCargoCxp(lCargo).Guardar());
    }

    [Fact]
    public void UnConceptoSeLeeConSuSiguienteFolio()
    {
      var lConcepto = new TmspBoConceptoCp();
      // Concept 1 is the one NuevoCargo uses. It is read from the test company's setup, and its
      // nature "C" matches what the charge test finds stored.
      new TmspPersistorConceptoCp(lConcepto).Recuperar(1);
      Assert.Equal("Cargo", lConcepto.NombreAbrev);
      Assert.Equal("C", lConcepto.Naturaleza);
      // Only that a next folio is offered is checked, not its value.
      Assert.False(string.IsNullOrEmpty(lConcepto.Folio));
    }

    [Fact]
    public void UnCargoSeLigaConSuCfdi()
    {
      var lProveedor = NuevoProveedor("Servicios Digitales");
      var lCargo = NuevoCargo(lProveedor.Id, "X1", 200m, cHoy, cHoy.AddDays(10));
      // The link names the CFDI by id, so a repository row with id 77 is inserted first.
      FEmpresa.Ejecutar("INSERT INTO REPOSITORIO_CFDI (CFDI_ID) VALUES (@ID)", ("ID", 77));
      var lLiga = new TmspLigaCargoCxpCFDI
      {
        EsNuevo = true, ClaveSistema = TmspLigaCargoCxpCFDI.TmspClaveSistema.mspCuentasPorPagar, DoctoId = lCargo.Id,
        Fecha = cHoy, XML = new byte[] { 60, 99, 47, 62 }, CFDIId = 77, TipoDoctoMsp = "Cargo"
      };
      new TmspPersistorCargoCxp(lLiga).LigarCargoConCFDI();

      Assert.Equal(lCargo.Id, Convert.ToInt32(FEmpresa.Ejecutar("SELECT DOCTO_ID FROM CFD_RECIBIDOS WHERE CFDI_ID = @ID", ("ID", 77))));
      Assert.Equal("S", FEmpresa.Ejecutar("SELECT TIENE_CFD FROM DOCTOS_CP WHERE DOCTO_CP_ID = @ID", ("ID", lCargo.Id)));

      // Linked again, the link already recorded marks the charge without being recorded twice.
      FEmpresa.Ejecutar("UPDATE DOCTOS_CP SET TIENE_CFD = 'N' WHERE DOCTO_CP_ID = @ID", ("ID", lCargo.Id));
      new TmspPersistorCargoCxp(lLiga).LigarCargoConCFDI();
      Assert.Equal("S", FEmpresa.Ejecutar("SELECT TIENE_CFD FROM DOCTOS_CP WHERE DOCTO_CP_ID = @ID", ("ID", lCargo.Id)));
      Assert.Equal(1, Convert.ToInt32(FEmpresa.Ejecutar("SELECT COUNT(*) FROM CFD_RECIBIDOS WHERE CFDI_ID = @ID", ("ID", 77))));
    }
  }
}
