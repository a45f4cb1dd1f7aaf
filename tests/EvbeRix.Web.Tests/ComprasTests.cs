/*
 * Drives the purchase queries of the web site end to end. TmspEmpresaCompras seeds a company with
 * known purchases, and each test logs a fresh user into it through TmspSitio. The test then posts
 * parameters as the forms would and reads values out of the returned HTML by element id. Every
 * expected figure is worked out from the seeded rows, so changing a seeded row means recomputing
 * them. Covered are period, year and largest-purchase queries, privileges, rejected parameters,
 * and a favourite query saved, reopened, mailed and deleted.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using FirebirdSql.Data.FirebirdClient;
using Xunit;
using static EvbeRix.Web.Tests.TmspSitio;

namespace EvbeRix.Web.Tests
{
  /// <summary>
  /// A company with purchases, all into warehouse "General". Today: from supplier A (type
  /// "Nacionales") 100 Tornillo for 1000 and 10 Pintura for 500; from supplier B, in a currency at
  /// 20, 5 Tornillo for 10 (200 local) and one each of "Art 11" to "Art 22" (line "Varios") for 1;
  /// a cancelled one from A of 1000 Tornillo for 9999. A year ago today: from A 50 Tornillo for 400.
  /// So today 1712 (Tornillos 1200, Pinturas 500, Varios 12) against 400 a year ago.
  /// </summary>
  public class TmspEmpresaCompras : TmspEmpresaPrueba
  {
    /// <summary>
    /// The base constructor runs before this body, so NombreCorto and whatever it prepares are in
    /// place before these rows are inserted on a connection of their own.
    /// </summary>
    public TmspEmpresaCompras()
    {
      using (FbConnection lConexion = Admin.ConectarEmpresa(NombreCorto))
      {
        Ejecutar(lConexion, "INSERT INTO TIPOS_PROV (TIPO_PROV_ID, NOMBRE) VALUES (1, 'Nacionales')");
        Ejecutar(lConexion, "INSERT INTO PROVEEDORES (PROVEEDOR_ID, NOMBRE, TIPO_PROV_ID) VALUES (1, 'Proveedor A', 1)");
        Ejecutar(lConexion, "INSERT INTO PROVEEDORES (PROVEEDOR_ID, NOMBRE) VALUES (2, 'Proveedor B')");
        Ejecutar(lConexion, "INSERT INTO GRUPOS_LINEAS (GRUPO_LINEA_ID, NOMBRE) VALUES (1, 'Ferretería')");
        Ejecutar(lConexion, "INSERT INTO ALMACENES (ALMACEN_ID, NOMBRE) VALUES (1, 'General')");
        Ejecutar(lConexion, "INSERT INTO CUENTAS_CORREO (CUENTA_CORREO_ID, CORREO) VALUES (1, 'compras@empresa.example')");
        foreach (var (lLinea, lGrupo, lNombre) in new[] { (1, (int?)1, "Tornillos"), (2, 1, "Pinturas"), (3, null, "Varios") })
          Ejecutar(lConexion, "INSERT INTO LINEAS_ARTICULOS (LINEA_ARTICULO_ID, GRUPO_LINEA_ID, NOMBRE) VALUES (@ID, @GRUPO, @NOMBRE)",
            ("ID", lLinea), ("GRUPO", lGrupo), ("NOMBRE", lNombre));
        foreach (var (lArticulo, lNombre, lLinea) in new[] { (1, "Tornillo", 1), (2, "Pintura", 2) }.Concat(Enumerable.Range(11, 12).Select(a => (a, "Art " + a, 3))))
          Ejecutar(lConexion, "INSERT INTO ARTICULOS (ARTICULO_ID, NOMBRE, LINEA_ARTICULO_ID) VALUES (@ID, @NOMBRE, @LINEA)", ("ID", lArticulo), ("NOMBRE", lNombre), ("LINEA", lLinea));
        // (purchase, years from today, supplier, exchange rate, cancelled)
        foreach (var (lCompra, lAnios, lProveedor, lCambio, lCancelado) in new[] { (1, 0, 1, 1, "N"), (2, 0, 2, 20, "N"), (3, 0, 1, 1, "S"), (4, -1, 1, 1, "N"), (5, 0, 2, 1, "N") })
          Ejecutar(lConexion, "INSERT INTO DOCTOS_CM (DOCTO_CM_ID, FECHA, PROVEEDOR_ID, ALMACEN_ID, TIPO_CAMBIO, CANCELADO) VALUES (@ID, DATEADD(@ANIOS YEAR TO CURRENT_DATE), @PROV, 1, @CAMBIO, @CANCELADO)",
            ("ID", lCompra), ("ANIOS", lAnios), ("PROV", lProveedor), ("CAMBIO", lCambio), ("CANCELADO", lCancelado));
        // (line, purchase, article, units, amount)
        foreach (var (lLinea, lCompra, lArticulo, lUnidades, lImporte) in new[] { (1, 1, 1, 100, 1000), (2, 1, 2, 10, 500), (3, 2, 1, 5, 10), (4, 3, 1, 1000, 9999), (5, 4, 1, 50, 400) }
          .Concat(Enumerable.Range(11, 12).Select(a => (a, 5, a, 1, 1))))
          Ejecutar(lConexion, "INSERT INTO DOCTOS_CM_DET (DOCTO_CM_DET_ID, DOCTO_CM_ID, ARTICULO_ID, UNIDADES, IMPORTE) VALUES (@ID, @COMPRA, @ART, @UNIDADES, @IMPORTE)",
            ("ID", lLinea), ("COMPRA", lCompra), ("ART", lArticulo), ("UNIDADES", lUnidades), ("IMPORTE", lImporte));
      }
    }
  }

  /// <summary>
  /// One TmspEmpresaCompras serves the whole class. Its tests add users and a favourite but leave
  /// the seeded purchases as they are.
  /// </summary>
  public class ComprasTests : IClassFixture<TmspEmpresaCompras>
  {
    private readonly TmspEmpresaCompras FEmpresa;

    public ComprasTests(TmspEmpresaCompras AEmpresa)
    {
      FEmpresa = AEmpresa;
    }

    /// <summary>A new user with the privileges given, logged in and on the query opened as the menu opens it.</summary>
    private TmspSitio Abrir(string AConsulta, out string AHtml, out string AUsuario, params string[] APrivilegios)
    {
      // With no privileges given the user gets "C10". Each call creates a new user, so tests never
      // share a login.
      AUsuario = FEmpresa.CrearUsuario("clave", APrivilegios.Length > 0 ? APrivilegios : new[] { "C10" });
      var lSitio = new TmspSitio();
      lSitio.Entrar(AUsuario, "clave", FEmpresa.Id);
      AHtml = lSitio.Get("/" + AConsulta + "/ActionParametros?consulta=default&tipoconsulta=todos");
      return lSitio;
    }

    [Fact]
    public void ComprasDeUnPeriodoTotalizaYDesglosaContraElAnioAnterior()
    {
      string lHtml, lUsuario;
      using (TmspSitio lSitio = Abrir("ComprasPeriodo", out lHtml, out lUsuario))
      {
        Assert.Equal("Compras de un período", TmspSitio.Texto(lHtml, "tituloConsulta"));
        // "Del día" takes today as the period whatever dates are posted, so the 2000 dates here
        // still give today's figures.
        lHtml = lSitio.Post("/ComprasPeriodo/ActionProcesarParametros", ("PeriodoSeleccionado", "Del día"), ("FechaInicial", "01/01/2000"),
          ("FechaFinal", "01/01/2000"), ("CompararAnioAnterior", "true"), ("DetallarPorChecked", "true"), ("DetallarPorSeleccionado", "Línea de artículos"));
        // The cancelled purchase counts for nothing and the one in another currency counts at its rate.
        Assert.Equal(new[] { "Del día", "1,712", "400", "328.00" }, Textos(lHtml, "nombreTotal", "actualTotal", "anteriorTotal", "percTotal"));
        // Lines come in name order, not by amount, so Pinturas (500) comes first. Tornillos grows
        // (1200 − 400) / 400 = 200.00, and for Pinturas, with nothing a year ago, no percentage is
        // checked.
        Assert.Equal(new[] { "Pinturas", "500", "0", "Tornillos", "1,200", "400", "200.00", "Varios", "12" },
          Textos(lHtml, "nombre0", "actual0", "anterior0", "nombre1", "actual1", "anterior1", "perc1", "nombre2", "actual2"));
        // The heading shows the period as a long date in Mexican Spanish, so it is compared with
        // today formatted in that culture.
        Assert.Equal(DateTime.Today.ToString("d 'de' MMMM 'de' yyyy", new System.Globalization.CultureInfo("es-MX")), TmspSitio.Texto(lHtml, "periodoEnc"));
        Assert.Contains("/ComprasPeriodo/Grafica", lHtml);
        // The image is read as text. A PNG begins with one non-ASCII byte and then "PNG", hence
        // Substring(1).
        Assert.StartsWith("PNG", lSitio.Get("/ComprasPeriodo/Grafica").Substring(1));

        lHtml = lSitio.Post("/ComprasPeriodo/ActionProcesarParametros", ("PeriodoSeleccionado", "Otro"), ("FechaInicial", "01/01/2000"), ("FechaFinal", "31/12/2000"));
        // "Otro" does use the posted dates, and nothing was bought in 2000.
        Assert.Equal("No existe información con las características seleccionadas.", TmspSitio.Texto(lHtml, "error"));
        var lError = Assert.Throws<HttpRequestException>(() => lSitio.Post("/ComprasPeriodo/ActionProcesarParametros", ("PeriodoSeleccionado", "Otro"),
          ("FechaInicial", "32/01/2000"), ("FechaFinal", "31/12/2000")));
        // An impossible date fails the request itself. Its message is decoded because the test
        // reads it HTML-encoded.
        Assert.Contains("La fecha 32/01/2000 no es válida; escríbala como dd/mm/aaaa.", WebUtility.HtmlDecode(lError.Message));
      }
    }

    [Fact]
    public void ComprasDelAnioDaCadaMesHastaElActualYFiltraPorLinea()
    {
      string lHtml, lUsuario;
      // Month rows are numbered from 0 for January, so the current month's row is Month − 1.
      string lMes = (DateTime.Today.Month - 1).ToString();
      using (TmspSitio lSitio = Abrir("ComprasAnio", out lHtml, out lUsuario))
      {
        Assert.Equal(DateTime.Today.Year.ToString(), Regex.Match(lHtml, "id=\"spnbxAnio\"[^>]*value=\"(\\d+)\"").Groups[1].Value);
        lHtml = lSitio.Post("/ComprasAnio/ActionProcesarParametros", ("AnioConsulta", DateTime.Today.Year.ToString()), ("CompararAnioAnterior", "true"));
        // There is one row per month, from January to the current one.
        Assert.Equal(DateTime.Today.Month, Regex.Matches(lHtml, "id=\"nombre\\d+\"").Count);
        // Today's purchases fall in the current month, and the year-ago one falls in the same
        // month last year, so that row carries the whole 1,712 against 400.
        Assert.Equal(new[] { "1,712", "400", "328.00" }, Textos(lHtml, "actual" + lMes, "anterior" + lMes, "perc" + lMes));
        Assert.Equal(new[] { "1,712", "400" }, Textos(lHtml, "actualTotal", "anteriorTotal"));

        lHtml = lSitio.Post("/ComprasAnio/ActionProcesarParametros", ("AnioConsulta", DateTime.Today.Year.ToString()), ("CompararAnioAnterior", "true"),
          ("AnalizarPorChecked", "true"), ("AnalizarPorSeleccionado", "Línea de artículos"), ("IdFiltroSeleccionado", "1"));
        Assert.Equal("Línea: Tornillos", TmspSitio.Texto(lHtml, "filtrosEnc"));
        Assert.Equal(new[] { "1,200", "400", "200.00" }, Textos(lHtml, "actualTotal", "anteriorTotal", "percTotal"));
        Assert.StartsWith("PNG", lSitio.Get("/ComprasAnio/Grafica").Substring(1));
      }
    }

    [Fact]
    public void MayoresComprasOrdenaLimitaYPagina()
    {
      string lHtml, lUsuario;
      using (TmspSitio lSitio = Abrir("ComprasMayores", out lHtml, out lUsuario))
      {
        lHtml = lSitio.Post("/ComprasMayores/ActionProcesarParametros", ("PeriodoSeleccionado", "Del día"), ("FechaInicial", "01/01/2000"),
          ("FechaFinal", "01/01/2000"), ("DetallarPorSeleccionado", "Artículo"), ("NumMaximoElementos", "2"));
        // With at most 2 articles the list holds Tornillo (1,200) and Pintura (500): 1,700 of
        // 1,712, or 99.30%. Tornillo alone is 1200 / 1712 = 70.09%.
        Assert.Equal(new[] { "1,712", "2 artículos", "1,700", "99.30" }, Textos(lHtml, "compraTotal", "encabezadoTotales", "compraNElementos", "percTotal"));
        // No third row is listed, so nombre2 reads null.
        Assert.Equal(new[] { "Tornillo", "1,200", "70.09", "Pintura", "500", null }, Textos(lHtml, "nombre0", "compra0", "perc0", "nombre1", "compra1", "nombre2"));
        // With no breakdown chosen, the count of elements is shown without a name.
        lHtml = lSitio.Post("/ComprasMayores/ActionProcesarParametros", ("PeriodoSeleccionado", "Del día"), ("FechaInicial", "01/01/2000"),
          ("FechaFinal", "01/01/2000"), ("DetallarPorSeleccionado", ""), ("NumMaximoElementos", "1"));
        Assert.Equal(new[] { "1", "Tornillo" }, Textos(lHtml, "encabezadoTotales", "nombre0"));

        lHtml = lSitio.Post("/ComprasMayores/ActionProcesarParametros", ("PeriodoSeleccionado", "Del día"), ("FechaInicial", "01/01/2000"),
          ("FechaFinal", "01/01/2000"), ("DetallarPorSeleccionado", "Artículo"), ("NumMaximoElementos", "20"));
        // All 14 articles bought today fit within 20, and the partial-total heading is then not
        // shown.
        Assert.Null(TmspSitio.Texto(lHtml, "encabezadoTotales"));
        // Pages hold ten rows. Tornillo, Pintura and Art 11 to Art 18 fill page 1, so nombre9 is
        // Art 18.
        Assert.Equal(new[] { "Página 1 de 2", "Art 18" }, Textos(lHtml, "paginaActual", "nombre9"));
        lHtml = lSitio.Get("/ComprasMayores/ActionRefrescarLista?PaginaActual=2");
        // Page 2 holds the remaining four, Art 19 to Art 22, so nombre4 reads null.
        Assert.Equal(new[] { "Página 2 de 2", "Art 19", "Art 22", null }, Textos(lHtml, "paginaActual", "nombre0", "nombre3", "nombre4"));
      }
    }

    [Fact]
    public void LasComprasDeUnProveedorODeUnArticuloPidenSuPrivilegio()
    {
      string lHtml, lUsuario;
      // C41 and C27 are added here to C10. The second site below, with C10 alone, is sent to the
      // root for both queries.
      using (TmspSitio lSitio = Abrir("ComprasPeriodo", out lHtml, out lUsuario, "C10", "C41", "C27"))
      {
        // A supplier's predefined query goes straight to its results.
        lHtml = lSitio.Get("/ComprasPeriodo/ActionParametros?consulta=default&tipoconsulta=proveedor&id=2");
        // Supplier B's total is 200 (5 Tornillo for 10 at rate 20) plus the twelve one-unit lines,
        // 212.
        Assert.Equal(new[] { "Proveedor B", "212" }, Textos(lHtml, "nombreElemento", "actualTotal"));

        // Only an article's purchases can be counted in units.
        lHtml = lSitio.Get("/ComprasAnio/ActionParametros?consulta=default&tipoconsulta=articulo&id=1");
        Assert.Equal(new[] { "Tornillo", "1,200" }, Textos(lHtml, "nombreElemento", "actualTotal"));
        lHtml = lSitio.Post("/ComprasAnio/ActionProcesarParametros", ("AnioConsulta", DateTime.Today.Year.ToString()), ("CompararAnioAnterior", "true"), ("ComprasEnSeleccionado", "Unidades"));
        // In units: 100 + 5 Tornillo today, with the cancelled 1,000 left out, against 50 a year
        // ago, gives (105 − 50) / 50 = 110.00.
        Assert.Equal(new[] { "Compras en unidades", "105", "50", "110.00" }, Textos(lHtml, "unidadesEnc", "actualTotal", "anteriorTotal", "percTotal"));
      }
      using (TmspSitio lSitio = Abrir("ComprasMayores", out lHtml, out lUsuario, "C10"))
      {
        lSitio.Get("/ComprasMayores/ActionParametros?consulta=default&tipoconsulta=proveedor&id=2");
        Assert.Equal("/", lSitio.UltimaRuta);
        lSitio.Get("/ComprasMayores/ActionParametros?consulta=default&tipoconsulta=articulo&id=1");
        Assert.Equal("/", lSitio.UltimaRuta);
      }
    }

    [Theory]
    [InlineData("ComprasAnio", "AnioConsulta", "dos mil", "El año debe ser un valor numérico.")]
    [InlineData("ComprasAnio", "AnioConsulta", "1899", "El año no debe ser menor a 1900.")]
    [InlineData("ComprasAnio", "AnioConsulta", "3000", "El año no debe ser mayor a  ")]
    [InlineData("ComprasMayores", "NumMaximoElementos", "diez", "El número máximo debe ser un valor numérico entero.")]
    [InlineData("ComprasMayores", "NumMaximoElementos", "0", "El número máximo no debe ser menor a 1.")]
    public void UnParametroInvalidoSeRechazaConSuMensaje(string AConsulta, string ACampo, string AValor, string AMensaje)
    {
      string lHtml, lUsuario;
      using (TmspSitio lSitio = Abrir(AConsulta, out lHtml, out lUsuario))
      {
        // Only the field under test is posted; the other parameters are left out.
        lHtml = lSitio.Post("/" + AConsulta + "/ActionProcesarParametros", (ACampo, AValor));
        // StartsWith is used because the message may go on past the text given.
        Assert.StartsWith(AMensaje, TmspSitio.Texto(lHtml, "error"));
        // The parameters form comes back with the error, so the value can be corrected there.
        Assert.Contains("id=\"frmParametros\"", lHtml);
      }
    }

    [Fact]
    public void UnaFavoritaSeAbreDesdeElMenuYSeEnviaPorCorreoConSuGrafica()
    {
      string lHtml, lUsuario;
      // A unique subject lets TmspCorreoRecogido find this very message among those collected.
      string lAsunto = "Compras " + Guid.NewGuid().ToString("N");
      using (TmspSitio lSitio = Abrir("ComprasAnio", out lHtml, out lUsuario))
      {
        lSitio.Post("/ComprasAnio/ActionProcesarParametros", ("AnioConsulta", DateTime.Today.Year.ToString()),
          ("AnalizarPorChecked", "true"), ("AnalizarPorSeleccionado", "Línea de artículos"), ("IdFiltroSeleccionado", "1"));
        lHtml = lSitio.Post("/ComprasAnio/ActionProcesarFavorita", ("NombreFavorita", "Tornillos del año"));
        Assert.NotNull(TmspSitio.Texto(lHtml, "ligaEliminarFavorita"));
        Match lLiga = Regex.Match(lSitio.Get("/MenuConsultas/MenuBrowse"), "href=\"(/ComprasAnio/ActionMostrarConsultaFavorita\\?consulta=[^\"]+)\">Tornillos del año<");
        Assert.True(lLiga.Success);
      }
      // A new login for the same user shows the favourite is kept with the user, not only in the
      // session.
      using (var lSitio = new TmspSitio())
      {
        lSitio.Entrar(lUsuario, "clave", FEmpresa.Id);
        lHtml = lSitio.Get(Regex.Match(lSitio.Get("/MenuConsultas/MenuBrowse"), "href=\"(/ComprasAnio/ActionMostrarConsultaFavorita[^\"]+)\"").Groups[1].Value);
        Assert.Equal(new[] { "Tornillos del año", "Línea: Tornillos", "1,200" }, Textos(lHtml, "tituloConsulta", "filtrosEnc", "actualTotal"));
        // The mail form is opened before it is posted, as a user would.
        lSitio.Get("/ComprasAnio/ActionEnviarCorreo");
        lHtml = lSitio.Post("/ComprasAnio/ActionProcesarEnviarCorreo", ("CuentaCorreoId", "1"), ("Para", "jefe@empresa.example"), ("Asunto", lAsunto));
        Assert.Equal("1,200", TmspSitio.Texto(lHtml, "actualTotal"));
        // Deleting the favourite leads back to the menu, which then no longer lists it.
        Assert.Contains("/MenuConsultas/MenuBrowse", lSitio.Post("/ComprasAnio/ActionEliminarFavorita"));
        Assert.DoesNotContain("Tornillos del año", lSitio.Get("/MenuConsultas/MenuBrowse"));
      }

      // The mailed attachment is the result page itself, with the same total and the chart
      // embedded once as a base64 PNG.
      string lPagina = TmspCorreoRecogido.Anexo(lAsunto);
      Assert.Equal("1,200", TmspSitio.Texto(lPagina, "actualTotal"));
      Assert.Single(Regex.Matches(lPagina, "<img src=\"data:image/png;base64,[A-Za-z0-9+/=]+\"/>"));
    }
  }
}
