/*
 * Builds a small accounting company and checks, through the web site, the financial statements
 * menu, the parameter screens, the generated amounts and the mailing of a statement.
 * TmspEmpresaContabilidad is an xUnit class fixture, so its rows are inserted once and shared by
 * every test in EdoFinTests. Each test logs in with its own TmspSitio session and a freshly
 * created user. The parameter posts carry no statement id, so a test always opens ActionParametros
 * for a statement before posting ActionProcesarParametros for it.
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
  /// A company with accounts and entries: capital 10000 into cash (05/01/2024), a sale of 3000
  /// (20/01), its cost 1200 (25/01), a sale of 500 and an expense of 200 owed to suppliers (10/02).
  /// Statements: 1 "Balance general" (cut-offs, comparative), 2 "Estado de resultados" (one period),
  /// 3 "Comparativo de resultados" (two periods). Capture period: February 2024.
  /// </summary>
  public class TmspEmpresaContabilidad : TmspEmpresaPrueba
  {
    public TmspEmpresaContabilidad()
    {
      using (FbConnection lConexion = Admin.ConectarEmpresa(NombreCorto))
      {
        // Mail account 1 is the CuentaCorreoId posted by the mailing test.
        Ejecutar(lConexion, "INSERT INTO CUENTAS_CORREO (CUENTA_CORREO_ID, CORREO) VALUES (1, 'conta@empresa.example')");
        // This capture period is where the parameter screens take their default dates, such as the
        // 29/02/2024 and 01/02/2024 the tests expect.
        Ejecutar(lConexion, "INSERT INTO PREFERENCIAS_CONTABILIDAD (FECHA_INI_PER_CAPTURA, FECHA_FIN_PER_CAPTURA) VALUES ('2024-02-01', '2024-02-29')");
        foreach (var (lId, lCuenta, lNombre, lNaturaleza) in new[] { (1, "1101", "Caja", "D"), (2, "2101", "Proveedores", "A"),
          (3, "3101", "Capital", "A"), (4, "4101", "Ventas", "A"), (5, "5101", "Costo de ventas", "D"), (6, "6101", "Gastos", "D") })
          Ejecutar(lConexion, "INSERT INTO CUENTAS_CO VALUES (@ID, @CUENTA, @NOMBRE, @NATURALEZA)", ("ID", lId), ("CUENTA", lCuenta), ("NOMBRE", lNombre), ("NATURALEZA", lNaturaleza));
        // (entry, date, account debited, account credited, amount)
        foreach (var (lPoliza, lFecha, lCargo, lAbono, lImporte) in new[] { (1, "2024-01-05", 1, 3, 10000), (2, "2024-01-20", 1, 4, 3000),
          (3, "2024-01-25", 5, 1, 1200), (4, "2024-02-10", 1, 4, 500), (5, "2024-02-10", 6, 2, 200) })
        {
          Ejecutar(lConexion, "INSERT INTO POLIZAS (POLIZA_ID, FECHA) VALUES (@ID, @FECHA)", ("ID", lPoliza), ("FECHA", DateTime.Parse(lFecha)));
          // Each entry gets two detail rows with distinct ids from the entry id: entry 3 uses 6
          // for the debit and 7 for the credit. The debit row carries the amount in the fourth
          // column and the credit row in the fifth.
          Ejecutar(lConexion, "INSERT INTO POLIZAS_DET VALUES (@ID * 2, @ID, @CUENTA, @IMPORTE, 0)", ("ID", lPoliza), ("CUENTA", lCargo), ("IMPORTE", lImporte));
          Ejecutar(lConexion, "INSERT INTO POLIZAS_DET VALUES (@ID * 2 + 1, @ID, @CUENTA, 0, @IMPORTE)", ("ID", lPoliza), ("CUENTA", lAbono), ("IMPORTE", lImporte));
        }
        foreach (var (lId, lNombre, lTipo, lContenido) in new[] { (1, "Balance general", "S", "C"), (2, "Estado de resultados", "R", "P"), (3, "Comparativo de resultados", "R", "C") })
          Ejecutar(lConexion, "INSERT INTO ESTADOS_FIN VALUES (@ID, @NOMBRE, @TIPO, @CONTENIDO)", ("ID", lId), ("NOMBRE", lNombre), ("TIPO", lTipo), ("CONTENIDO", lContenido));
        // (statement, line, type, text, account)
        foreach (var (lEstado, lRenglon, lTipo, lTexto, lCuenta) in new (int, int, string, string, int?)[] {
          (1, 1, "E", "Activo", null), (1, 2, "C", "Caja", 1), (1, 3, "S", "Total activo", null), (1, 4, "C", "Proveedores", 2), (1, 5, "C", "Capital", 3), (1, 6, "S", "Total pasivo y capital", null),
          (2, 1, "C", "Ventas", 4), (2, 2, "C", "Costo de ventas", 5), (2, 3, "C", "Gastos", 6), (2, 4, "R", "Utilidad", null),
          (3, 1, "C", "Ventas", 4), (3, 2, "R", "Utilidad", null) })
          Ejecutar(lConexion, "INSERT INTO ESTADOS_FIN_RENGLONES VALUES (@ESTADO, @RENGLON, @TIPO, @TEXTO, @CUENTA)",
            ("ESTADO", lEstado), ("RENGLON", lRenglon), ("TIPO", lTipo), ("TEXTO", lTexto), ("CUENTA", lCuenta));
      }
    }
  }

  public class EdoFinTests : IClassFixture<TmspEmpresaContabilidad>
  {
    /// <summary>
    /// Shared fixture, so the tests here must not change data that others assert on.
    /// </summary>
    private readonly TmspEmpresaContabilidad FEmpresa;

    public EdoFinTests(TmspEmpresaContabilidad AEmpresa)
    {
      FEmpresa = AEmpresa;
    }

    /// <summary>
    /// Each call creates a new user with privilege C50 in the given company and logs it in, so
    /// sessions never share state.
    /// </summary>
    private TmspSitio Entrar(TmspEmpresaPrueba AEmpresa)
    {
      var lSitio = new TmspSitio();
      lSitio.Entrar(AEmpresa.CrearUsuario("clave", "C50"), "clave", AEmpresa.Id);
      return lSitio;
    }

    /// <summary>
    /// Captures the link text of every menu entry carrying both data attributes, in page order, so
    /// Assert.Equal on the result also checks the ordering.
    /// </summary>
    private static string[] Estados(string AHtml)
    {
      return Regex.Matches(AHtml, "data-url-consulta=\"[^\"]*\" data-anchor-retorno=\"[^\"]*\" >([^<]*)<").Select(m => m.Groups[1].Value).ToArray();
    }

    [Fact]
    public void ElMenuListaLosEstadosPorNombreRecuerdaLaUltimaLigaYOcultaLosApagados()
    {
      using (TmspSitio lSitio = Entrar(FEmpresa))
      {
        string lHtml = lSitio.Get("/MenuEdoFin/ActionMenuBrowse");
        // Ids are 1, 3 and 2 in this order, so the list is sorted by name, not by id.
        Assert.Equal(new[] { "Balance general", "Comparativo de resultados", "Estado de resultados" }, Estados(lHtml));
        // Statement id 2 goes with anchor EDOF3, so the anchor does not follow the statement id.
        Assert.Contains("data-url-consulta=\"../EdoFin/ActionParametros?idestado=2\" data-anchor-retorno=\"EDOF3\" >Estado de resultados<", lHtml);
        // Stores EDOF3 as the current link; the next rendering of the menu must mark it.
        lSitio.Get("/MenuEdoFin/ActualizarLigaActual?AId=EDOF3");
        Assert.Contains("data-liga-actual=\"EDOF3\"", lSitio.Get("/MenuEdoFin/ActionMenuBrowse"));

        lHtml = lSitio.Get("/MenuEdoFin/ActionMenuEdicion");
        // Hidden field index 2 of the edition form holds the same name-ordered entry, which is why
        // the post below switches off index 2.
        Assert.Equal("Estado de resultados", Regex.Match(lHtml, "name=\"EstadosFinancierosCad\\[2\\]\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value);
        lHtml = lSitio.Post("/MenuEdoFin/ActionGuardar", ("EstadosFinancierosCad[0]", "Balance general"), ("EstadosFinancierosBool[0]", "true"),
          ("EstadosFinancierosCad[1]", "Comparativo de resultados"), ("EstadosFinancierosBool[1]", "true"),
          ("EstadosFinancierosCad[2]", "Estado de resultados"), ("EstadosFinancierosBool[2]", "false"));
        // A successful save ends on the browse menu.
        Assert.Equal("/MenuEdoFin/ActionMenuBrowse", lSitio.UltimaRuta);
        Assert.Equal(new[] { "Balance general", "Comparativo de resultados" }, Estados(lHtml));
        Assert.DoesNotMatch("<input checked=\"checked\"[^>]*id=\"EstadosFinancierosBool_2_\"", lSitio.Get("/MenuEdoFin/ActionMenuEdicion"));
      }
      var lOtraEmpresa = new TmspEmpresaPrueba();
      using (TmspSitio lSitio = Entrar(lOtraEmpresa))
      {
        // A company with no statements gets an error instead of a menu.
        Assert.Equal("No hay estados financieros definidos en Contabilidad.", TmspSitio.Texto(lSitio.Get("/MenuEdoFin/ActionMenuBrowse"), "error"));
        // Inserted after login; the next Get must show it with the ampersand HTML-encoded.
        lOtraEmpresa.Ejecutar("INSERT INTO ESTADOS_FIN VALUES (1, 'Ingresos & egresos', 'R', 'P')");
        Assert.Contains(" >Ingresos &amp; egresos</a>", lSitio.Get("/MenuEdoFin/ActionMenuBrowse", false));
      }
      // Without C50 the edition is not saved.
      using (var lSitio = new TmspSitio())
      {
        lSitio.Entrar(FEmpresa.CrearUsuario("clave", "C10"), "clave", FEmpresa.Id);
        lSitio.Post("/MenuEdoFin/ActionGuardar", ("EstadosFinancierosCad[0]", "Balance general"), ("EstadosFinancierosBool[0]", "false"));
        // The request is sent back to the site root.
        Assert.Equal("/", lSitio.UltimaRuta);
      }
    }

    [Fact]
    public void ElBalanceAbreConSusFechasDeCorteGeneraLosSaldosYRegresaASusParametros()
    {
      using (TmspSitio lSitio = Entrar(FEmpresa))
      {
        string lHtml = lSitio.Get("/EdoFin/ActionParametros?idestado=1");
        Assert.Equal("Balance general", TmspSitio.Texto(lHtml, "tituloConsulta"));
        Assert.Contains("id=\"dtbxCorte1\" name=\"FechaCorte1String\" placeholder=\"dd/mm/aaaa\" type=\"text\" value=\"29/02/2024\"", lHtml);
        Assert.Contains("id=\"dtbxCorte2\" name=\"FechaCorte2String\" placeholder=\"dd/mm/aaaa\" type=\"text\" value=\"31/01/2024\"", lHtml);

        // Cut-off 1 at 29/02: Caja 10000 + 3000 - 1200 + 500 = 12300, Proveedores 200, Capital
        // 10000, so total liabilities and capital 10200. Cut-off 2 at 15/01 sees only the capital
        // entry: Caja 10000, Proveedores 0.
        lHtml = lSitio.Post("/EdoFin/ActionProcesarParametros", ("FechaCorte1String", "29/02/2024"), ("FechaCorte2String", "15/01/2024"));
        Assert.Equal(new[] { "Al 29/02/2024", "12,300.00", "12,300.00", "200.00", "10,000.00", "10,200.00" },
          Textos(lHtml, "EdoFinC1", "EdoFinR2C1", "EdoFinR3C1", "EdoFinR4C1", "EdoFinR5C1", "EdoFinR6C1"));
        Assert.Equal(new[] { "Al 15/01/2024", "10,000.00", "0.00" }, Textos(lHtml, "EdoFinC2", "EdoFinR2C2", "EdoFinR4C2"));
        Assert.Contains("style=\"width:700px\"", lHtml);

        lHtml = lSitio.Get("/EdoFin/ActionRegresarAParametros");
        // Going back to the parameters keeps the cut-off posted above, not the default.
        Assert.Contains("value=\"15/01/2024\"", lHtml);
        // ActionConsulta regenerates from the stored parameters without a new post.
        Assert.Equal("12,300.00", TmspSitio.Texto(lSitio.Get("/EdoFin/ActionConsulta?GenerarReporte=false"), "EdoFinR2C1"));
      }
    }

    [Fact]
    public void LosResultadosSonDeCadaPeriodoYUnFinalAnteriorAlInicioSeLlevaAFinDeAnio()
    {
      using (TmspSitio lSitio = Entrar(FEmpresa))
      {
        string lHtml = lSitio.Get("/EdoFin/ActionParametros?idestado=2");
        Assert.Contains("value=\"01/02/2024\"", lHtml);
        // A one-period statement shows no second period.
        Assert.DoesNotContain("dtbxPeriodo2Inicial", lHtml);
        lHtml = lSitio.Post("/EdoFin/ActionProcesarParametros", ("FechaPeriodo1InicialString", "01/01/2024"), ("FechaPeriodo1FinalString", "31/01/2024"));
        // January only: Ventas 3000, Costo 1200, Gastos 0, Utilidad 3000 - 1200 - 0 = 1800.
        Assert.Equal(new[] { "3,000.00", "1,200.00", "0.00", "1,800.00" }, Textos(lHtml, "EdoFinR1C1", "EdoFinR2C1", "EdoFinR3C1", "EdoFinR4C1"));

        lSitio.Get("/EdoFin/ActionParametros?idestado=3");
        // Period 1 ends before it starts, so its end moves to 31/12/2024 and it catches only the
        // February sale of 500; period 2 is January with 3000.
        lHtml = lSitio.Post("/EdoFin/ActionProcesarParametros", ("FechaPeriodo1InicialString", "01/02/2024"), ("FechaPeriodo1FinalString", "01/01/2024"),
          ("FechaPeriodo2InicialString", "01/01/2024"), ("FechaPeriodo2FinalString", "31/01/2024"));
        Assert.Equal(new[] { "Del 01/02/2024 al 31/12/2024", "500.00", "Del 01/01/2024 al 31/01/2024", "3,000.00" },
          Textos(lHtml, "EdoFinC1", "EdoFinR1C1", "EdoFinC2", "EdoFinR1C2"));
      }
    }

    /// <summary>
    /// The first two cases give no focus target; the year-span case (December 2023 to January 2024)
    /// focuses the first date box.
    /// </summary>
    [Theory]
    [InlineData("32/01/2024", "31/01/2024", "Error en el formato de las fechas", "")]
    [InlineData("", "31/01/2024", "Todos los datos para la generación del estado financiero deben ser indicados.", "")]
    [InlineData("01/12/2023", "31/01/2024", "El período 1 debe quedar dentro de un mismo año.", "dtbxPeriodo1Inicial")]
    public void UnaFechaMalaSeRechazaConSuMensaje(string AInicial, string AFinal, string AMensaje, string AFoco)
    {
      using (TmspSitio lSitio = Entrar(FEmpresa))
      {
        lSitio.Get("/EdoFin/ActionParametros?idestado=2");
        string lHtml = lSitio.Post("/EdoFin/ActionProcesarParametros", ("FechaPeriodo1InicialString", AInicial), ("FechaPeriodo1FinalString", AFinal));
        Assert.Equal(AMensaje, TmspSitio.Texto(lHtml, "error"));
        Assert.Contains("data-foco=\"" + AFoco + "\" id=\"frmParametros\"", lHtml);
        // A rejected post renders no statement cells, so Texto finds no cell.
        Assert.Null(TmspSitio.Texto(lHtml, "EdoFinR1C1"));
      }
    }

    [Fact]
    public void ElEstadoSeEnviaPorCorreoConSusImportes()
    {
      // The unique subject lets the collected mail for this run be told apart from others.
      string lAsunto = "Balance " + Guid.NewGuid().ToString("N");
      using (TmspSitio lSitio = Entrar(FEmpresa))
      {
        lSitio.Get("/EdoFin/ActionParametros?idestado=1");
        // Cut-off 1 at 31/01 gives Caja 10000 + 3000 - 1200 = 11800; cut-off 2 at 29/02 gives
        // 12300.
        lSitio.Post("/EdoFin/ActionProcesarParametros", ("FechaCorte1String", "31/01/2024"), ("FechaCorte2String", "29/02/2024"));
        Assert.Equal("Balance general", Regex.Match(lSitio.Get("/EdoFin/ActionEnviarCorreo"), "id=\"txtbxAsunto\"[^>]*value=\"([^\"]*)\"").Groups[1].Value);
        string lHtml = lSitio.Post("/EdoFin/ActionProcesarEnviarCorreo", ("CuentaCorreoId", "1"), ("Para", "director@empresa.example"), ("Asunto", lAsunto));
        Assert.Equal("11,800.00", TmspSitio.Texto(lHtml, "EdoFinR2C1"));
      }
      // The attachment is an HTML copy of the statement whose name must match the pattern; its
      // cells must match the screen.
      string lPagina = TmspCorreoRecogido.Anexo(lAsunto, "Balance general \\d+\\.html");
      Assert.Equal(new[] { "11,800.00", "12,300.00" }, Textos(lPagina, "EdoFinR2C1", "EdoFinR2C2"));
    }
  }
}
