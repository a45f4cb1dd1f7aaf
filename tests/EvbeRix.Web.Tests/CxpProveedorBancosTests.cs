/*
 * Adds a third supplier and bank accounts to the payables company. It then checks the supplier
 * page (ranges, paging, terms, saved periods, privilege, mail) and the bank position query
 * (balances, paging, filters, favorites, mail). TmspEmpresaBancos derives from TmspEmpresaCxp, so
 * the base constructor has already added suppliers 1 and 2 and mail account 1 before this
 * constructor writes to the same company. Movimiento numbers bank movements from a static counter.
 * Tests log in newly created users through Entrar, and PosicionPorFiltro posts the bank position
 * parameters.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using FirebirdSql.Data.FirebirdClient;
using Xunit;
using static EvbeRix.Web.Tests.TmspSitio;

namespace EvbeRix.Web.Tests
{
  /// <summary>
  /// The payables company plus supplier 3 (credit limit 10,000) with twelve charges: F11 1,000 due
  /// 100 days ago, F12 300 due 45 days ago, F13 400 due half 10 days ago and half in 40 days,
  /// F14 500 due in 20 days and F15..F22 100 each due in 100 days (3,000 in all). And bank
  /// accounts: "Cuenta 01".."Cuenta 12" in the local currency (odd ones of Banco Norte, even ones
  /// of Banco Sur; 01..06 Cheques, 07..12 Inversión), each with a deposit of 1,000 times its
  /// number applied 29 days ago; Cuenta 01 also has a withdrawal of 300 and a deposit of 200 of
  /// yesterday that the bank had not applied by today, a cancelled deposit and a deposit dated in
  /// 5 days. One account in dollars (currency 2) of Banco Norte holds 50.
  /// </summary>
  public class TmspEmpresaBancos : TmspEmpresaCxp
  {
    public TmspEmpresaBancos()
    {
      using (FbConnection lConexion = Admin.ConectarEmpresa(NombreCorto))
      {
        // A limit of 10,000 against a 3,000 balance gives the 7,000 of available credit.
        Ejecutar(lConexion, "INSERT INTO PROVEEDORES (PROVEEDOR_ID, NOMBRE, MONEDA_ID, LIMITE_CREDITO) VALUES (3, 'Papelera del Norte', 1, 10000)");
        // (charge, days from today of the charge, amount, days from today of each due date)
        var lCargos = new[] { (11, -100, 1000, new[] { -100 }), (12, -45, 300, new[] { -45 }), (13, -20, 400, new[] { -10, 40 }), (14, -5, 500, new[] { 20 }) }
          .Concat(Enumerable.Range(15, 8).Select(c => (c, -1, 100, new[] { 100 })));
        // Enumerable.Range(15, 8) yields 15..22: eight charges of 100, dated yesterday and due in
        // 100 days. That makes twelve charges totalling 3000.
        foreach (var (lCargo, lFecha, lImporte, lVencimientos) in lCargos)
        {
          Ejecutar(lConexion, "INSERT INTO DOCTOS_CP (DOCTO_CP_ID, CONCEPTO_CP_ID, FOLIO, NATURALEZA_CONCEPTO, FECHA, PROVEEDOR_ID) VALUES (@ID, 1, @FOLIO, 'C', DATEADD(@DIAS DAY TO CURRENT_DATE), 3)",
            ("ID", lCargo), ("FOLIO", "F" + lCargo), ("DIAS", lFecha));
          Ejecutar(lConexion, "INSERT INTO IMPORTES_DOCTOS_CP (IMPTE_DOCTO_CP_ID, DOCTO_CP_ID, TIPO_IMPTE, DOCTO_CP_ACR_ID, IMPORTE) VALUES (@ID, @ID, 'C', @ID, @IMPORTE)",
            ("ID", lCargo), ("IMPORTE", lImporte));
          // The percentage is 100 divided by the number of terms: 100 for one term, 50 for F13's
          // two, so each F13 term is 200.
          foreach (int lVence in lVencimientos)
            Ejecutar(lConexion, "INSERT INTO VENCIMIENTOS_CARGOS_CP (DOCTO_CP_ID, FECHA_VENCIMIENTO, PCTJE_VEN) VALUES (@ID, DATEADD(@DIAS DAY TO CURRENT_DATE), @PCTJE)",
              ("ID", lCargo), ("DIAS", lVence), ("PCTJE", 100m / lVencimientos.Length));
        }

        // The dollar currency is used only by account 13.
        Ejecutar(lConexion, "INSERT INTO MONEDAS (MONEDA_ID, NOMBRE, SIMBOLO) VALUES (2, 'Dólar', 'USD')");
        Ejecutar(lConexion, "INSERT INTO BANCOS (BANCO_ID, NOMBRE) VALUES (1, 'Banco Norte')");
        Ejecutar(lConexion, "INSERT INTO BANCOS (BANCO_ID, NOMBRE) VALUES (2, 'Banco Sur')");
        Ejecutar(lConexion, "INSERT INTO TIPOS_CTAS_BAN (TIPO_CTABAN_ID, NOMBRE) VALUES (1, 'Cheques')");
        Ejecutar(lConexion, "INSERT INTO TIPOS_CTAS_BAN (TIPO_CTABAN_ID, NOMBRE) VALUES (2, 'Inversión')");
        // Accounts 1–12 are in local currency and 13 in dollars. Odd numbers go to bank 1 and even
        // ones to bank 2. Type 1 covers 1–6 and 13; type 2 covers 7–12.
        for (int i = 1; i <= 13; i++)
        {
          Ejecutar(lConexion, "INSERT INTO CUENTAS_BANCARIAS (CUENTA_BAN_ID, NOMBRE, BANCO_ID, TIPO_CTABAN_ID, MONEDA_ID) VALUES (@ID, @NOMBRE, @BANCO, @TIPO, @MONEDA)",
            ("ID", i), ("NOMBRE", i < 13 ? "Cuenta " + i.ToString("00") : "Cuenta dólares"), ("BANCO", i % 2 == 1 ? 1 : 2), ("TIPO", i <= 6 || i == 13 ? 1 : 2), ("MONEDA", i < 13 ? 1 : 2));
          // Opening deposit of 1000 × i (7000 for Cuenta 07, 50 for the dollar account), made 30
          // days ago and applied by the bank 29 days ago.
          Movimiento(lConexion, i, -30, "D", i < 13 ? 1000 * i : 50, -29, "N");
        }
        // A withdrawal with no bank application date, so it is still pending.
        Movimiento(lConexion, 1, -1, "R", 300, null, "N");
        // A deposit the bank applies in 2 days, so it is still pending today.
        Movimiento(lConexion, 1, -1, "D", 200, 2, "N");
        // A cancelled deposit of 5000 that the tests expect in no balance.
        Movimiento(lConexion, 1, -1, "D", 5000, -1, "S");
        // A deposit dated in 5 days. Without it and the cancelled one, Cuenta 01 ends at 1000 −
        // 300 + 200 = 900.
        Movimiento(lConexion, 1, 5, "D", 7000, 5, "N");
      }
    }

    /// <summary>
    /// Static counter for MOVTOS_BAN ids. It is incremented before use, so ids start at 1, and it
    /// is never reset in this code.
    /// </summary>
    private static int FMovimiento;

    private static void Movimiento(FbConnection AConexion, int ACuenta, int AFecha, string ANaturaleza, decimal AImporte, int? AAplicacion, string ACancelado)
    {
      // A null AAplicacion makes DATEADD yield NULL, leaving FECHA_APLIC_BANCO empty.
      Ejecutar(AConexion, "INSERT INTO MOVTOS_BAN (MOVTO_BAN_ID, CUENTA_BAN_ID, FECHA, NATURALEZA, IMPORTE, FECHA_APLIC_BANCO, CANCELADO) " +
        "VALUES (@ID, @CUENTA, DATEADD(@FECHA DAY TO CURRENT_DATE), @NATURALEZA, @IMPORTE, DATEADD(@APLICACION DAY TO CURRENT_DATE), @CANCELADO)",
        ("ID", ++FMovimiento), ("CUENTA", ACuenta), ("FECHA", AFecha), ("NATURALEZA", ANaturaleza), ("IMPORTE", AImporte), ("APLICACION", AAplicacion), ("CANCELADO", ACancelado));
    }
  }

  public class CxpProveedorBancosTests : IClassFixture<TmspEmpresaBancos>
  {
    private readonly TmspEmpresaBancos FEmpresa;

    public CxpProveedorBancosTests(TmspEmpresaBancos AEmpresa)
    {
      FEmpresa = AEmpresa;
    }

    /// <summary>
    /// Logs in a user the caller has created, with the shared password "clave".
    /// </summary>
    private TmspSitio Entrar(string AUsuario)
    {
      var lSitio = new TmspSitio();
      lSitio.Entrar(AUsuario, "clave", FEmpresa.Id);
      return lSitio;
    }

    private static string PosicionPorFiltro(TmspSitio ASitio, string AAnalizarPor, int AFiltro, int AMoneda)
    {
      // A null AAnalizarPor turns the filter off but still posts "Banco" as the selection.
      // Otherwise the query filters by that criterion with id AFiltro, in currency AMoneda.
      return ASitio.Post("/BancosPosicion/ActionProcesarParametros", ("AnalizarPorChecked", AAnalizarPor == null ? "false" : "true"),
        ("AnalizarPorSeleccionado", AAnalizarPor ?? "Banco"), ("IdFiltroSeleccionado", AFiltro.ToString()), ("IdMonedaSeleccionada", AMoneda.ToString()));
    }

    [Fact]
    public void LaPaginaDelProveedorMuestraSusCargosPaginadosSusPlazosYSusRangos()
    {
      using (TmspSitio lSitio = Entrar(FEmpresa.CrearUsuario("clave", "C40", "C42")))
      {
        string lHtml = lSitio.Get("/CxpProveedor/ActionInicial?idproveedor=3");
        // Balance 3000 = 1000 + 300 + 400 + 500 + 8 × 100, and available credit is 10000 − 3000 =
        // 7000. Overdue 1500 = 1000 + 300 + F13's first 200, which is 50%. Upcoming 1500 = 200 +
        // 500 + 800.
        Assert.Equal(new[] { "Papelera del Norte", "$3,000.00", "$7,000.00", "$1,500.00", "50.00%", "$1,500.00" },
          Textos(lHtml, "nombreProveedor", "saldoActual", "creditoDisp", "saldoVencido", "pctjeVencido", "saldoPorVencer"));
        // Overdue at 30-day ranges: 200 (10 days), 300 (45) and 1000 (100). Upcoming: 500 in 20
        // days, F13's other 200 in 40, and 800 in 100.
        Assert.Equal(new[] { "$200.00", "$300.00", "$1,000.00", "$500.00", "$200.00", "$800.00" },
          Textos(lHtml, "vencido1", "vencido2", "vencido3", "porVencer1", "porVencer2", "porVencer3"));
        // Charges are listed oldest first with their days late: F11 100, F12 45. Twelve rows take
        // two pages.
        Assert.Equal(new[] { "12 cargos", "$3,000.00", "Página 1 de 2", "F11", "100", "F12", "45", "F13" },
          Textos(lHtml, "totalCargos", "importeCargos", "numPagina", "folio1", "atraso1", "folio2", "atraso2", "folio3"));

        // A charge with two due dates has no single one: its link shows its terms.
        string lPlazos = Regex.Match(lHtml, "id=\"vence3\">\\s*<a [^>]*href=\"([^\"]+)\"").Groups[1].Value;
        // The terms link of the third row, F13, is followed.
        lHtml = lSitio.Get(lPlazos);
        // F13's 400 split into two terms of 200 each.
        Assert.Equal(new[] { "F13", "200.00", "200.00", "2 plazos", "$400.00" }, Textos(lHtml, "folioPlazo", "importePlazo1", "importePlazo2", "totalPlazos", "cantTotalPlazos"));
        Assert.Contains("data-scroll=\"aPlazos\"", lHtml);

        // Page 2 holds folio1 and folio2 but no folio3, so two of the twelve rows are left over
        // and a page holds ten.
        lHtml = lSitio.Post("/CxpProveedor/ActionRefrescar", ("IdProveedor", "3"), ("PaginaActualCargos", "2"));
        Assert.Equal(new[] { "Página 2 de 2", "Papelera del Norte" }, Textos(lHtml, "numPagina", "nombreProveedor"));
        Assert.NotNull(TmspSitio.Texto(lHtml, "folio2"));
        Assert.Null(TmspSitio.Texto(lHtml, "folio3"));
      }
    }

    [Fact]
    public void LosDiasDeLosRangosSeGuardanParaElUsuario()
    {
      string lUsuario = FEmpresa.CrearUsuario("clave", "C40", "C42");
      using (TmspSitio lSitio = Entrar(lUsuario))
      {
        lSitio.Get("/CxpProveedor/ActionInicial?idproveedor=3");
        // With 60-day ranges, 200 + 300 both fall within 60 days (500), and 1000 at 100 days falls
        // in 61–120.
        string lHtml = lSitio.Post("/CxpProveedor/ActionAplicarVencido", ("IdProveedor", "3"), ("DiasPeriodoVencido", "60"));
        Assert.Equal(new[] { "$500.00", "$1,000.00", "$0.00" }, Textos(lHtml, "vencido1", "vencido2", "vencido3"));
      }
      using (TmspSitio lSitio = Entrar(lUsuario))
        Assert.Equal("$1,000.00", TmspSitio.Texto(lSitio.Get("/CxpProveedor/ActionInicial?idproveedor=3"), "vencido2"));
      using (TmspSitio lSitio = Entrar(FEmpresa.CrearUsuario("clave", "C40", "C42")))
        Assert.Equal("$300.00", TmspSitio.Texto(lSitio.Get("/CxpProveedor/ActionInicial?idproveedor=3"), "vencido2"));
    }

    [Theory]
    [InlineData("ActionAplicarVencido", "DiasPeriodoVencido", "0", "El valor de Días del Período Vencido debe estar entre 1 y 365.")]
    [InlineData("ActionAplicarPorVencer", "DiasPeriodoPorVencer", "366", "El valor de Días del Período por Vencer debe estar entre 1 y 365.")]
    [InlineData("ActionAplicarVencido", "DiasPeriodoVencido", "treinta", "El valor de Días del Período Vencido debe ser un número entero.")]
    public void UnNumeroDeDiasFueraDe1A365SeRechaza(string AAccion, string ACampo, string ADias, string AMensaje)
    {
      using (TmspSitio lSitio = Entrar(FEmpresa.CrearUsuario("clave", "C40", "C42")))
      {
        lSitio.Get("/CxpProveedor/ActionInicial?idproveedor=3");
        string lHtml = lSitio.Post("/CxpProveedor/" + AAccion, ("IdProveedor", "3"), (ACampo, ADias));
        // Each field has its own message element.
        Assert.Equal(AMensaje, TmspSitio.Texto(lHtml, ACampo == "DiasPeriodoVencido" ? "mensajeVencido" : "mensajePorVencer"));
        // After the rejection the ranges stay at 30 days: 300 in the second overdue range and
        // F13's 200 in the second upcoming one.
        Assert.Equal(new[] { "$300.00", "$200.00" }, Textos(lHtml, "vencido2", "porVencer2"));
      }
    }

    [Fact]
    public void SinElPrivilegioC42LaPaginaDelProveedorLlevaAlInicio()
    {
      using (TmspSitio lSitio = Entrar(FEmpresa.CrearUsuario("clave", "C40")))
      {
        lSitio.Get("/CxpProveedor/ActionInicial?idproveedor=3");
        // Holding C40 without C42 sends the user to the root.
        Assert.Equal("/", lSitio.UltimaRuta);
      }
    }

    [Fact]
    public void ElCorreoDelProveedorLlevaTodosSusCargos()
    {
      string lUsuario = FEmpresa.CrearUsuario("clave", "C40", "C42");
      using (TmspSitio lSitio = Entrar(lUsuario))
      {
        lSitio.Get("/CxpProveedor/ActionInicial?idproveedor=3");
        string lHtml = lSitio.Post("/CxpProveedor/ActionEnviarCorreo", ("IdProveedor", "3"));
        // The mail form names the attachment after the supplier plus a number, and its cancel link
        // goes back through ActionRefrescar.
        Assert.Matches("id=\"etiquetaAdjunto\">Papelera del Norte \\d+\\.html<", lHtml);
        Assert.Contains("href=\"/CxpProveedor/ActionRefrescar\" id=\"ligaCancelar\"", lHtml);
        lHtml = lSitio.Post("/CxpProveedor/ActionProcesarEnviarCorreo", ("CuentaCorreoId", "1"), ("Para", "jefe@empresa.example"), ("Asunto", "Proveedor " + lUsuario));
        // After sending, the supplier page is shown again.
        Assert.Equal("$3,000.00", TmspSitio.Texto(lHtml, "saldoActual"));
      }
      string lPagina = TmspCorreoRecogido.Anexo("Proveedor " + lUsuario);
      Assert.Equal(new[] { "$3,000.00", "F11" }, Textos(lPagina, "saldoActual", "folio1"));
      // The attachment lists all twelve charges on one page, with no pager and no apply button.
      Assert.NotNull(TmspSitio.Texto(lPagina, "folio12"));
      Assert.DoesNotContain("numPagina", lPagina);
      Assert.DoesNotContain("btnAplicarVencido", lPagina);
    }

    [Fact]
    public void LaPosicionBancariaDaLosSaldosDeLasCuentasPaginadosYFiltrados()
    {
      using (TmspSitio lSitio = Entrar(FEmpresa.CrearUsuario("clave", "C10")))
      {
        // The menu entry is found by its text.
        Match lLiga = Regex.Match(lSitio.Get("/MenuConsultas/MenuBrowse"), "href=\"([^\"]+)\">Posición bancaria<");
        Assert.Equal("Posición bancaria", TmspSitio.Texto(lSitio.Get(lLiga.Groups[1].Value), "tituloConsulta"));

        string lHtml = PosicionPorFiltro(lSitio, null, 0, 1);
        // 77900 = 1000 × (1 + … + 12) − 300 + 200. Available 77700 = 77900 less the 200 deposit
        // still pending at the bank. The cancelled 5000 and the future 7000 are absent.
        Assert.Equal(new[] { "Moneda nacional", "12 cuentas", "77,900", "77,700", "200", "300", "Página 1 de 2" },
          Textos(lHtml, "encabezadoConsulta", "numElementos", "saldoTotal", "saldoDisponible", "depositos", "retiros", "numPagina"));
        // Cuenta 01: 1000 − 300 + 200 = 900, of which 700 is available.
        Assert.Equal(new[] { "Cuenta 01", "900", "700", "200", "300", "Cuenta 10", "10,000" },
          Textos(lHtml, "cuenta1", "saldoTotal1", "saldoDisponible1", "depositos1", "retiros1", "cuenta10", "saldoTotal10"));

        lHtml = lSitio.Post("/BancosPosicion/ActionRefrescarLista", ("PaginaActual", "2"));
        // Page 2 holds only Cuenta 11 and 12, and row numbers start again at 1.
        Assert.Equal(new[] { "Página 2 de 2", "Cuenta 11", "Cuenta 12", null }, Textos(lHtml, "numPagina", "cuenta1", "cuenta2", "cuenta3"));

        lHtml = PosicionPorFiltro(lSitio, "Tipo de cuenta", 2, 1);
        // Type 2 covers accounts 07–12: 7000 + … + 12000 = 57000. Six accounts fit on one page, so
        // there is no pager.
        Assert.Equal(new[] { "Tipo de cuenta: Inversión | Moneda nacional", "6 cuentas", "57,000", "Cuenta 07", null },
          Textos(lHtml, "encabezadoConsulta", "numElementos", "saldoTotal", "cuenta1", "numPagina"));

        // Bank 1 in dollars has only the dollar account with 50. Bank 2 has no dollar account, so
        // the query reports that no data exists.
        Assert.Equal(new[] { "1 cuenta", "50" }, Textos(PosicionPorFiltro(lSitio, "Banco", 1, 2), "numElementos", "saldoTotal"));
        lHtml = PosicionPorFiltro(lSitio, "Banco", 2, 2);
        Assert.Equal("No existe información con las características seleccionadas.", TmspSitio.Texto(lHtml, "error"));
      }
    }

    [Fact]
    public void LaPosicionBancariaSeGuardaComoFavoritaYSeEnviaCompletaPorCorreo()
    {
      string lUsuario = FEmpresa.CrearUsuario("clave", "C10");
      using (TmspSitio lSitio = Entrar(lUsuario))
      {
        lSitio.Get("/BancosPosicion/ActionParametros?consulta=default");
        PosicionPorFiltro(lSitio, null, 0, 1);
        lSitio.Get("/BancosPosicion/ActionEnviarCorreo");
        lSitio.Post("/BancosPosicion/ActionProcesarEnviarCorreo", ("CuentaCorreoId", "1"), ("Para", "jefe@empresa.example"), ("Asunto", "Bancos " + lUsuario));
        string lPagina = TmspCorreoRecogido.Anexo("Bancos " + lUsuario);
        // The attachment carries all twelve accounts on one page, so cuenta12 exists and no pager
        // appears.
        Assert.Equal(new[] { "Cuenta 01", "Cuenta 12", "77,900" }, Textos(lPagina, "cuenta1", "cuenta12", "saldoTotal"));
        Assert.DoesNotContain("numPagina", lPagina);

        PosicionPorFiltro(lSitio, "Banco", 2, 1);
        // The favorite is saved from the query processed last: bank 2 in local currency.
        Assert.NotNull(TmspSitio.Texto(lSitio.Post("/BancosPosicion/ActionProcesarFavorita", ("NombreFavorita", "Banco Sur")), "ligaEliminarFavorita"));
      }
      using (TmspSitio lSitio = Entrar(lUsuario))
      {
        Match lLiga = Regex.Match(lSitio.Get("/MenuConsultas/MenuBrowse"), "href=\"(/BancosPosicion/ActionMostrarConsultaFavorita\\?consulta=[^\"]+)\">Banco Sur<");
        string lHtml = lSitio.Get(lLiga.Groups[1].Value);
        // Bank 2 holds the even accounts: 2000 + 4000 + … + 12000 = 42000, with Cuenta 02 first.
        Assert.Equal(new[] { "Banco Sur", "Banco: Banco Sur | Moneda nacional", "6 cuentas", "42,000", "Cuenta 02" },
          Textos(lHtml, "tituloConsulta", "encabezadoConsulta", "numElementos", "saldoTotal", "cuenta1"));
        // Deleting the opened favorite leads back to the menu, and the menu no longer lists it.
        Assert.Contains("/MenuConsultas/MenuBrowse", lSitio.Post("/BancosPosicion/ActionEliminarFavorita"));
        Assert.DoesNotContain("Banco Sur", lSitio.Get("/MenuConsultas/MenuBrowse"));
      }
    }
  }
}
