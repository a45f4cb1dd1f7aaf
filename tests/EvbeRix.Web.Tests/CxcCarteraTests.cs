/*
 * Seeds a receivables company once and checks it through the web site: the portfolio query with
 * its totals, day ranges, zone filter and favorites, and the per-client portfolio page with its
 * terms, paging, saved periods and mail. TmspEmpresaCxc writes zones, currencies, clients and
 * documents, using Docto for each document. xUnit shares that one fixture across the tests of
 * CxcCarteraTests. Each test creates its own user through Entrar, so saved periods and favorites
 * stay apart between tests. Pages are read by element id through TmspSitio sessions. Sent mail is
 * found again by a subject that carries the user name.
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
  /// A company with receivables (days relative to today). Cliente Norte (zone Norte, limit 5000):
  /// charge 1 of 1000 + 160 tax due 60 days ago; charge 2 of 3000 in two terms of 1500 (10 days ago
  /// and in 20 days) paid 500 with a cheque released in 5 days; a credit note of 200 not applied and
  /// a cancelled charge. Cliente Sur: 800 due 100 days ago and an advance of 300. Cliente Dólares
  /// (US$): eleven charges of 10. In pesos: 4460, 2960 overdue (1000, 1160, 800), 1500 upcoming.
  /// </summary>
  public class TmspEmpresaCxc : TmspEmpresaPrueba
  {
    /// <summary>
    /// xUnit builds this once for CxcCarteraTests. Every figure asserted in the tests below is
    /// derived from the rows inserted here, so changing an amount or a date changes the expected
    /// totals.
    /// </summary>
    public TmspEmpresaCxc()
    {
      using (FbConnection lConexion = Admin.ConectarEmpresa(NombreCorto))
      {
        // Zone ids 1 and 2 are the values that Consultar posts as IdFiltroSeleccionado.
        Ejecutar(lConexion, "INSERT INTO ZONAS_CLIENTES (ZONA_CLIENTE_ID, NOMBRE) VALUES (1, 'Norte')");
        Ejecutar(lConexion, "INSERT INTO ZONAS_CLIENTES (ZONA_CLIENTE_ID, NOMBRE) VALUES (2, 'Sur')");
        // Currency 2 puts client 3 in dollars. Its charges therefore stay out of the queries
        // below, which all post currency 1.
        Ejecutar(lConexion, "INSERT INTO MONEDAS (MONEDA_ID, NOMBRE, SIMBOLO) VALUES (2, 'Dólar', 'US$')");
        // Mail account 1 is the CuentaCorreoId posted when the tests send mail.
        Ejecutar(lConexion, "INSERT INTO CUENTAS_CORREO (CUENTA_CORREO_ID, CORREO) VALUES (1, 'cobranza@empresa.example')");
        // Tuples are (id, name, zone, currency, credit limit). Only client 1 has a limit, and the
        // client page derives available credit from it: 5000 − 3660 = 1340.
        foreach (var (lId, lNombre, lZona, lMoneda, lLimite) in new[] { (1, "Cliente Norte", 1, 1, 5000), (2, "Cliente Sur", 2, 1, 0), (3, "Cliente Dólares", 1, 2, 0) })
          Ejecutar(lConexion, "INSERT INTO CLIENTES (CLIENTE_ID, NOMBRE, ZONA_CLIENTE_ID, MONEDA_ID, LIMITE_CREDITO) VALUES (@ID, @NOMBRE, @ZONA, @MONEDA, @LIMITE)",
            ("ID", lId), ("NOMBRE", lNombre), ("ZONA", lZona), ("MONEDA", lMoneda), ("LIMITE", lLimite));
        // One address row holds two addresses separated by "; ". The client mail form is expected
        // to show them joined by ", ".
        Ejecutar(lConexion, "INSERT INTO DIRS_CLIENTES (DIR_CLI_ID, CLIENTE_ID, EMAIL, ES_DIR_PPAL) VALUES (1, 1, 'pagos@norte.example; dueno@norte.example', 'S')");

        // Charge 1 credits itself and has no row in VENCIMIENTOS_CARGOS_CC. The tests expect its
        // 1000 + 160 = 1160 in the 31–60 day overdue range when periods are 30 days.
        Docto(lConexion, 1, 1, 1, -60, 1000, 160, 1);
        Docto(lConexion, 2, 1, 1, -20, 3000, 0, 2);
        // Charge 2 is split 50/50: 1500 falls due 10 days ago and 1500 falls due in 20 days (next
        // line).
        Ejecutar(lConexion, "INSERT INTO VENCIMIENTOS_CARGOS_CC (DOCTO_CC_ID, FECHA_VENCIMIENTO, PCTJE_VEN) VALUES (2, DATEADD(-10 DAY TO CURRENT_DATE), 50)");
        Ejecutar(lConexion, "INSERT INTO VENCIMIENTOS_CARGOS_CC (DOCTO_CC_ID, FECHA_VENCIMIENTO, PCTJE_VEN) VALUES (2, DATEADD(20 DAY TO CURRENT_DATE), 50)");
        // A payment of 500 credited to charge 2, carrying payment form 2 and released by the bank
        // in 5 days. The tests expect it to cut the first term to 1000, to appear as the 500 por
        // depositar, and to show its reference "REF 3".
        Docto(lConexion, 3, 1, 2, -5, 500, 0, 2, AForma: 2, ALibera: 5);
        // The credit note is not applied (APLICADO "N"). It is expected as the 200 por acreditar
        // rather than as a deduction from the balance.
        Docto(lConexion, 4, 1, 3, -3, 200, 0, 1, AAplicado: "N");
        // The cancelled charge of 999 must not show anywhere: client 1 lists only cargo1 and
        // cargo2.
        Docto(lConexion, 5, 1, 1, -30, 999, 0, 5, ACancelado: "S");
        // Client 2's 800, dated 100 days back, is the only amount in the third overdue range of
        // the portfolio query.
        Docto(lConexion, 6, 2, 1, -100, 800, 0, 6);
        // This payment credits no charge (AAcredita null). The tests count it as the 300 of
        // advances (anticipos) for zone Sur.
        Docto(lConexion, 7, 2, 2, -2, 300, 0, null, AForma: 1);
        // Ids 101..111 are dated 100 − i days. Charge 101 is one day old and charge 111 eleven
        // days old. Eleven charges of 10 give 110 US$, which is one more than a page of ten.
        for (int i = 101; i <= 111; i++)
          Docto(lConexion, i, 3, 1, 100 - i, 10, 0, i);
      }
    }

    /// <summary>A document of concept 1 (charge), 2 (payment) or 3 (credit note) with one amount line.</summary>
    private static void Docto(FbConnection AConexion, int AId, int ACliente, int AConcepto, int ADias, decimal AImporte, decimal AImpuesto, int? AAcredita,
      string AAplicado = "S", string ACancelado = "N", int? AForma = null, int? ALibera = null)
    {
      // Only concept 1 is a charge ("C"). Payments and credit notes are "R". The same letter fills
      // NATURALEZA_CONCEPTO and the amount line's TIPO_IMPTE.
      string lNaturaleza = AConcepto == 1 ? "C" : "R";
      // The folio is "A" plus the id padded to eight digits, so 7 gives "A00000007". REFERENCIA is
      // set only when a payment form is given. A null ALibera makes DATEADD yield NULL, which
      // leaves FECHA_APLICACION empty.
      Ejecutar(AConexion, "INSERT INTO DOCTOS_CC (DOCTO_CC_ID, CONCEPTO_CC_ID, FOLIO, NATURALEZA_CONCEPTO, FECHA, CLIENTE_ID, APLICADO, CANCELADO, FORMA_COBRO_ID, REFERENCIA, FECHA_APLICACION) " +
        "VALUES (@ID, @CONCEPTO, @FOLIO, @NATURALEZA, DATEADD(@DIAS DAY TO CURRENT_DATE), @CLIENTE, @APLICADO, @CANCELADO, @FORMA, @REFERENCIA, DATEADD(@LIBERA DAY TO CURRENT_DATE))",
        ("ID", AId), ("CONCEPTO", AConcepto), ("FOLIO", "A" + AId.ToString("00000000")), ("NATURALEZA", lNaturaleza), ("DIAS", ADias), ("CLIENTE", ACliente),
        ("APLICADO", AAplicado), ("CANCELADO", ACancelado), ("FORMA", AForma), ("REFERENCIA", AForma == null ? null : "REF " + AId), ("LIBERA", ALibera));
      // The amount line reuses the document id as its own id, giving one line per document.
      // DOCTO_CC_ACR_ID names the charge being credited. A charge names itself, a payment or
      // credit note names its charge, and an advance names none.
      Ejecutar(AConexion, "INSERT INTO IMPORTES_DOCTOS_CC (IMPTE_DOCTO_CC_ID, DOCTO_CC_ID, TIPO_IMPTE, DOCTO_CC_ACR_ID, IMPORTE, IMPUESTO) VALUES (@ID, @ID, @TIPO, @ACR, @IMPORTE, @IMPUESTO)",
        ("ID", AId), ("TIPO", lNaturaleza), ("ACR", AAcredita), ("IMPORTE", AImporte), ("IMPUESTO", AImpuesto));
    }
  }

  public class CxcCarteraTests : IClassFixture<TmspEmpresaCxc>
  {
    private readonly TmspEmpresaCxc FEmpresa;

    public CxcCarteraTests(TmspEmpresaCxc AEmpresa)
    {
      FEmpresa = AEmpresa;
    }

    /// <summary>
    /// Creates a new user with password "clave" and the given privileges in the shared company,
    /// then returns a logged-in session. The caller disposes the session.
    /// </summary>
    private TmspSitio Entrar(out string AUsuario, params string[] APrivilegios)
    {
      AUsuario = FEmpresa.CrearUsuario("clave", APrivilegios);
      var lSitio = new TmspSitio();
      lSitio.Entrar(AUsuario, "clave", FEmpresa.Id);
      return lSitio;
    }

    /// <summary>
    /// Runs the portfolio query with 30-day overdue and upcoming periods in currency 1. AFiltrar
    /// "true" restricts the query to zone AZona. With "false" the posted zone id is ignored.
    /// </summary>
    private static string Consultar(TmspSitio ASitio, string AFiltrar, string AZona)
    {
      return ASitio.Post("/CxcCartera/ActionProcesarParametros", ("DiasVencidos", "30"), ("DiasPorVencer", "30"), ("AnalizarPorChecked", AFiltrar),
        ("AnalizarPorSeleccionado", "Zona de clientes"), ("IdFiltroSeleccionado", AZona), ("IdMonedaSeleccionada", "1"));
    }

    [Fact]
    public void LaCarteraDelMenuTotalizaYRepartePorRangosYZona()
    {
      string lUsuario;
      using (TmspSitio lSitio = Entrar(out lUsuario, "C10"))
      {
        // The href in the menu is HTML-encoded, hence the &amp; replacement before the link is
        // followed.
        string lLiga = Regex.Match(lSitio.Get("/MenuConsultas/MenuBrowse"), "id=\"PREDCxcCartera\"[^>]*href=\"([^\"]+)\"").Groups[1].Value;
        Assert.Equal("Cartera", TmspSitio.Texto(lSitio.Get(lLiga.Replace("&amp;", "&")), "tituloConsulta"));
        string lHtml = Consultar(lSitio, "false", "1");
        // 4460 = 1000 + 1160 + 800 + 1500. The overdue 2960 = 1000 + 1160 + 800, and 2960 / 4460 =
        // 66.37%. The dollar client's 110 is absent.
        Assert.Equal(new[] { "4,460", "200", "300", "2,960", "66.37%", "1,500" },
          Textos(lHtml, "saldoActual", "saldoPorAcreditar", "anticipos", "saldoVencido", "percsaldoVencido", "saldoPorVencer"));
        // 1000 is charge 2's first term after the payment (10 days late). 1160 is charge 1 (60
        // days late) and 800 is client 2 (100 days late). 1500 falls due within 30 days, and
        // nothing falls 31–60 days ahead.
        Assert.Equal(new[] { "1,000", "1,160", "800", "1,500", "0" }, Textos(lHtml, "vencido1", "vencido2", "vencido3", "porVencer1", "porVencer2"));

        // Zone 2 holds only client 2: an 800 balance, all of it in the third range, plus the 300
        // advance.
        lHtml = Consultar(lSitio, "true", "2");
        Assert.Equal(new[] { "Zona: Sur", "800", "300", "800" }, Textos(lHtml, "encabezadoTotales", "saldoActual", "anticipos", "vencido3"));
      }
    }

    [Fact]
    public void UnaFavoritaPorZonaSeAbreConSuZona()
    {
      string lUsuario;
      using (TmspSitio lSitio = Entrar(out lUsuario, "C10"))
      {
        lSitio.Get("/CxcCartera/ActionParametros?consulta=default");
        Consultar(lSitio, "true", "2");
        // The favorite is saved from the query processed last in this session, which is zone 2
        // with the filter on.
        lSitio.Post("/CxcCartera/ActionProcesarFavorita", ("NombreFavorita", "Cartera del sur"));
        string lLiga = Regex.Match(lSitio.Get("/MenuConsultas/MenuBrowse"), "href=\"(/CxcCartera/ActionMostrarConsultaFavorita\\?consulta=[^\"]+)\">Cartera del sur<").Groups[1].Value;
        // A second session of the same user shows that the favorite is stored for the user and not
        // held in the first session.
        using (var lOtraSesion = new TmspSitio())
        {
          lOtraSesion.Entrar(lUsuario, "clave", FEmpresa.Id);
          Assert.Equal(new[] { "Cartera del sur", "Zona: Sur", "800" }, Textos(lOtraSesion.Get(lLiga), "tituloConsulta", "encabezadoTotales", "saldoActual"));
          // Going back to the parameters must preselect zone 2.
          Assert.Matches("<option selected=\"selected\" value=\"2\">Sur<", lOtraSesion.Get("/CxcCartera/ActionRegresarAParametros"));
        }
      }
    }

    [Fact]
    public void LaCarteraDeUnClienteMuestraCargosCobrosPlazosYRangos()
    {
      string lUsuario;
      // This user has C30 and C32. The second block further down shows that a user lacking C32 is
      // sent to the root instead.
      using (TmspSitio lSitio = Entrar(out lUsuario, "C30", "C32"))
      {
        string lHtml = lSitio.Get("/CarteraCliente/ActionInicial?idcliente=1");
        // Balance 3660 = 1160 + 1000 + 1500. Available credit is 5000 − 3660 = 1340. Overdue 2160
        // = 1160 + 1000. The 500 cheque not yet released is the por depositar amount.
        Assert.Equal(new[] { "Cliente Norte", "$3,660.00", "$200.00", "$500.00", "$1,340.00", "$2,160.00", "$1,500.00" },
          Textos(lHtml, "nombreCliente", "saldoActual", "saldoPorAcreditar", "saldoPorDepositar", "creditoDisp", "saldoVencido", "saldoxVencer"));
        // At 30-day ranges client 1 has nothing more than 60 days late, so vencido3 is zero.
        Assert.Equal(new[] { "$1,000.00", "$1,160.00", "$0.00", "$1,500.00" }, Textos(lHtml, "vencido1", "vencido2", "vencido3", "porVencer1"));
        Assert.Equal(new[] { "2 cargos", "$3,660.00", "1 cobro", "$500.00" }, Textos(lHtml, "totalCargos", "importeCargos", "totalCobros", "importeCobros"));
        // Row ids carry the document id. Charge 5 is cancelled and so is missing from the list.
        Assert.Equal(new[] { "cargo1", "cargo2" }, Regex.Matches(lHtml, "<tr id=\"(cargo\\d+)\"").Select(m => m.Groups[1].Value));
        Assert.Contains("<td>REF 3</td>", lHtml);

        string lPlazos = Regex.Match(lHtml, "href=\"([^\"]+)\" id=\"ligaPlazos2\"").Groups[1].Value.Replace("&amp;", "&");
        lHtml = lSitio.Get(lPlazos);
        // 2500 = the 1000 left of the first term after the 500 payment + the 1500 of the second
        // term.
        Assert.Equal(new[] { "2 plazos", "$2,500.00" }, Textos(lHtml, "totalPlazos", "cantTotPlazos"));
        Assert.Equal(new[] { "1,000.00", "1,500.00" }, Regex.Matches(lHtml, "<td class=\"Numero\">([\\d,.]+)</td></tr>").Select(m => m.Groups[1].Value));

        // A client in another currency shows its symbol; its eleven charges take two pages.
        lHtml = lSitio.Get("/CarteraCliente/ActionInicial?idcliente=3");
        // 11 × 10 = 110, followed by the client's currency symbol.
        Assert.Contains("$110.00</span> US$", lHtml);
        Assert.Equal("1 de 2", TmspSitio.Texto(lHtml, "pagerCargosPagina"));
        // The next-page link leaves only charge 101, the newest, for page two.
        lHtml = lSitio.Get(Regex.Match(lHtml, "href=\"([^\"]+)\" id=\"pagerCargosSiguiente\"").Groups[1].Value.Replace("&amp;", "&"));
        Assert.Equal(new[] { "cargo101" }, Regex.Matches(lHtml, "<tr id=\"(cargo\\d+)\"").Select(m => m.Groups[1].Value));
      }
      using (TmspSitio lSitio = Entrar(out lUsuario, "C10", "C30"))
      {
        lSitio.Get("/CarteraCliente/ActionInicial?idcliente=1");
        // UltimaRuta is the path reached after redirects, so "/" means the client page was
        // refused.
        Assert.Equal("/", lSitio.UltimaRuta);
      }
    }

    [Fact]
    public void UnPeriodoFueraDe1A365SeRechazaYElValidoSeGuarda()
    {
      string lUsuario;
      using (TmspSitio lSitio = Entrar(out lUsuario, "C32"))
      {
        lSitio.Get("/CarteraCliente/ActionInicial?idcliente=1");
        // 366 is one past the allowed 1–365.
        Assert.Equal("El valor de Días del Período Vencido debe estar entre 1 y 365.",
          TmspSitio.Texto(lSitio.Post("/CarteraCliente/ActionAplicarVencido", ("DiasPeriodoVencido", "366")), "mensajetxtbxPeriodoVencido"));
        Assert.Equal("El valor de Días del Período por Vencer debe ser un número entero.",
          TmspSitio.Texto(lSitio.Post("/CarteraCliente/ActionAplicarPorVencer", ("DiasPeriodoPorVencer", "diez")), "mensajetxtbxPeriodoPorVencer"));
        // With 10-day ranges: the 1000 due 10 days ago lands in 1–10, nothing lands in 11–20, and
        // charge 1's 1160 lands in the last range.
        string lHtml = lSitio.Post("/CarteraCliente/ActionAplicarVencido", ("DiasPeriodoVencido", "10"));
        Assert.Null(TmspSitio.Texto(lHtml, "mensajetxtbxPeriodoVencido"));
        Assert.Equal(new[] { "$1,000.00", "$0.00", "$1,160.00" }, Textos(lHtml, "vencido1", "vencido2", "vencido3"));
      }
      using (var lOtraSesion = new TmspSitio())
      {
        lOtraSesion.Entrar(lUsuario, "clave", FEmpresa.Id);
        // A fresh session of the same user shows that 10 was stored, while the rejected "diez"
        // left the upcoming period at 30.
        string lHtml = lOtraSesion.Get("/CarteraCliente/ActionInicial?idcliente=1");
        Assert.Matches("id=\"txtbxPeriodoVencido\"[^>]*value=\"10\"", lHtml);
        Assert.Matches("id=\"txtbxPeriodoPorVencer\"[^>]*value=\"30\"", lHtml);
      }
    }

    [Fact]
    public void LaCarteraSeEnviaAlUsuarioYALasDireccionesDelCliente()
    {
      string lUsuario;
      using (TmspSitio lSitio = Entrar(out lUsuario, "C32"))
      {
        lSitio.Get("/CarteraCliente/ActionInicial?idcliente=1");
        string lHtml = lSitio.Get("/CarteraCliente/ActionEnviarCorreo");
        // Mail to the user starts with an empty recipient and the default subject.
        Assert.Matches("id=\"txtbxPara\"[^>]*value=\"\"", lHtml);
        Assert.Matches("id=\"txtbxAsunto\"[^>]*value=\"Información de cliente\"", lHtml);
        // The subject carries the user name so the collected message is unique to this run. After
        // sending, the client page is shown again.
        Assert.Equal("Cliente Norte", TmspSitio.Texto(lSitio.Post("/CarteraCliente/ActionProcesarEnviarCorreo", ("CuentaCorreoId", "1"),
          ("Para", "yo@empresa.example"), ("Asunto", "Usuario " + lUsuario)), "nombreCliente"));

        lHtml = lSitio.Get("/CarteraCliente/ActionEnviarCorreoCliente");
        // Mail to the client prefills the recipient from the client's address row.
        string lPara = Regex.Match(lHtml, "id=\"txtbxPara\"[^>]*value=\"([^\"]*)\"").Groups[1].Value;
        Assert.Equal("pagos@norte.example, dueno@norte.example", lPara);
        lSitio.Post("/CarteraCliente/ActionProcesarEnviarCorreo", ("CuentaCorreoId", "1"), ("Para", lPara), ("Asunto", "Cliente " + lUsuario));
      }

      Assert.Contains("To: yo@empresa.example", TmspCorreoRecogido.Correo("Usuario " + lUsuario));
      Assert.Contains("To: pagos@norte.example, dueno@norte.example", TmspCorreoRecogido.Correo("Cliente " + lUsuario));
      // The attachment is named after the client followed by a number.
      string lPagina = TmspCorreoRecogido.Anexo("Cliente " + lUsuario, "Cliente Norte \\d+\\.html");
      Assert.Equal("$3,660.00", TmspSitio.Texto(lPagina, "saldoActual"));
      // The attached copy is a static page: the period box is disabled and the mail link is
      // removed.
      Assert.Matches("<input disabled=\"true\" id=\"txtbxPeriodoVencido\"", lPagina);
      Assert.DoesNotContain("ligaEnviarCorreo", lPagina);
    }
  }
}
