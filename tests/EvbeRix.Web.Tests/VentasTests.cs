/*
 * Checks the year, period and largest-sellers sales queries of the running site against a fixture
 * company whose sales are chosen so every figure can be worked out by hand. Each test opens a
 * query from the menu as a new logged-in user and posts the parameter form the page would. It then
 * reads figures by element id, so the expected strings carry the site's thousands separators and
 * two-decimal percentages. Favourites, client-level access and the mailed copy are checked through
 * more sessions and the pickup folder.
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
  /// A company with sales in 2023 and 2024, amounts in the local currency unless said: in March
  /// 2024 Acme (zone Norte, seller Ana, warehouse 01) buys 1000 + 500 and Beta (zone Sur, Luis,
  /// warehouse 02) 100 dollars at 17.5; Acme returns 100 in July; an invoice of 9999 in August is
  /// cancelled; in November Beta buys 30 to 110 in warehouses 03 to 11. In March 2023 Acme bought
  /// 400. Year 2024: 3780, against 400.
  /// </summary>
  public class TmspEmpresaVentas : TmspEmpresaPrueba
  {
    public TmspEmpresaVentas()
    {
      using (FbConnection lConexion = Admin.ConectarEmpresa(NombreCorto))
      {
        foreach (string lSql in new[]
        {
          "INSERT INTO MONEDAS (MONEDA_ID, NOMBRE) VALUES (2, 'Dólares')",
          "INSERT INTO ZONAS_CLIENTES (ZONA_CLIENTE_ID, NOMBRE) VALUES (1, 'Norte')",
          "INSERT INTO ZONAS_CLIENTES (ZONA_CLIENTE_ID, NOMBRE) VALUES (2, 'Sur')",
          "INSERT INTO VENDEDORES (VENDEDOR_ID, NOMBRE) VALUES (1, 'Ana')",
          "INSERT INTO VENDEDORES (VENDEDOR_ID, NOMBRE) VALUES (2, 'Luis')",
          "INSERT INTO CLIENTES (CLIENTE_ID, NOMBRE, ZONA_CLIENTE_ID) VALUES (1, 'Acme', 1)",
          "INSERT INTO CLIENTES (CLIENTE_ID, NOMBRE, ZONA_CLIENTE_ID) VALUES (2, 'Beta', 2)",
          "INSERT INTO ARTICULOS (ARTICULO_ID, NOMBRE) VALUES (1, 'Tornillo')",
          "INSERT INTO CUENTAS_CORREO (CUENTA_CORREO_ID, CORREO) VALUES (1, 'ventas@empresa.example')"
        })
          Ejecutar(lConexion, lSql);
        // Warehouses 01 and 02 plus the nine used in November make eleven rows by warehouse in the
        // period query, one more than its first page shows.
        for (int lAlmacen = 1; lAlmacen <= 11; lAlmacen++)
          Ejecutar(lConexion, "INSERT INTO ALMACENES (ALMACEN_ID, NOMBRE) VALUES (@ID, @NOMBRE)", ("ID", lAlmacen), ("NOMBRE", "Almacén " + lAlmacen.ToString("00")));
        // (document, type, date, client, warehouse, seller, currency, rate, cancelled, amount)
        var lDocumentos = new[]
        {
          (1, "F", "2024-03-10", 1, 1, 1, 1, 1m, "N", 1000m), (2, "F", "2024-03-20", 2, 2, 2, 2, 17.5m, "N", 100m),
          (3, "D", "2024-07-01", 1, 1, 1, 1, 1m, "N", 100m), (4, "F", "2024-08-05", 1, 1, 1, 1, 1m, "S", 9999m),
          (5, "F", "2023-03-15", 1, 1, 1, 1, 1m, "N", 400m)
        }.Concat(Enumerable.Range(3, 9).Select(a => (10 + a, "F", "2024-11-05", 2, a, 2, 1, 1m, "N", 10m * a)));
        // Range(3, 9) gives warehouses 3 to 11 and documents 13 to 21 worth 30 to 110, 630 in all.
        // The dollar invoice counts as 100 × 17.5 = 1750, the D document is subtracted, and the
        // cancelled one is left out.
        foreach (var (lId, lTipo, lFecha, lCliente, lAlmacen, lVendedor, lMoneda, lTipoCambio, lCancelado, lImporte) in lDocumentos)
        {
          // Each document gets one detail line whose id is the document's own, so ids 1 to 21 are
          // taken.
          Ejecutar(lConexion, "INSERT INTO DOCTOS_VE (DOCTO_VE_ID, TIPO_DOCTO, FOLIO, FECHA, CLIENTE_ID, ALMACEN_ID, VENDEDOR_ID, MONEDA_ID, TIPO_CAMBIO, CANCELADO) " +
            "VALUES (@ID, @TIPO, @ID, @FECHA, @CLIENTE, @ALMACEN, @VENDEDOR, @MONEDA, @TC, @CANCELADO)", ("ID", lId), ("TIPO", lTipo),
            ("FECHA", DateTime.Parse(lFecha)), ("CLIENTE", lCliente), ("ALMACEN", lAlmacen), ("VENDEDOR", lVendedor), ("MONEDA", lMoneda),
            ("TC", lTipoCambio), ("CANCELADO", lCancelado));
          Ejecutar(lConexion, "INSERT INTO DOCTOS_VE_DET (DOCTO_VE_DET_ID, DOCTO_VE_ID, ARTICULO_ID, UNIDADES, PRECIO_TOTAL_NETO) VALUES (@ID, @ID, 1, 1, @IMPORTE)",
            ("ID", lId), ("IMPORTE", lImporte));
        }
        Ejecutar(lConexion, "INSERT INTO DOCTOS_VE_DET (DOCTO_VE_DET_ID, DOCTO_VE_ID, ARTICULO_ID, UNIDADES, PRECIO_TOTAL_NETO) VALUES (100, 1, 1, 5, 500)");
      }
    }
  }

  public class VentasTests : IClassFixture<TmspEmpresaVentas>
  {
    private readonly TmspEmpresaVentas FEmpresa;

    public VentasTests(TmspEmpresaVentas AEmpresa)
    {
      FEmpresa = AEmpresa;
    }

    /// <summary>A new user with the privileges given (C10 by default), logged in, on the parameters of a query opened from the menu.</summary>
    private TmspSitio Abrir(string AControlador, out string AUsuario, params string[] APrivilegios)
    {
      AUsuario = FEmpresa.CrearUsuario("clave", APrivilegios.Length == 0 ? new[] { "C10" } : APrivilegios);
      var lSitio = new TmspSitio();
      lSitio.Entrar(AUsuario, "clave", FEmpresa.Id);
      // The query is found by its PRED id; the form check fails the test early if the link leads
      // anywhere else.
      string lLiga = Regex.Match(lSitio.Get("/MenuConsultas/MenuBrowse"), "id=\"PRED" + AControlador + "\"[^>]*href=\"([^\"]+)\"").Groups[1].Value;
      Assert.Contains("id=\"frmParametros\"", lSitio.Get(lLiga.Replace("&amp;", "&")));
      return lSitio;
    }

    private static string Anio(TmspSitio ASitio, string AAnio, string AAnalizarPor = "false")
    {
      // AAnalizarPor "true" narrows the figures to client zone 1.
      return ASitio.Post("/VentasAnio/ActionProcesarParametros", ("AnioConsulta", AAnio), ("CompararAnioAnterior", "true"),
        ("AnalizarPorChecked", AAnalizarPor), ("AnalizarPorSeleccionado", "Zona de clientes"), ("IdFiltroSeleccionado", "1"), ("VentasEnSeleccionado", "Importe"));
    }

    private static string Periodo(TmspSitio ASitio, string AFechaInicial, string AFechaFinal)
    {
      return ASitio.Post("/VentasPeriodo/ActionProcesarParametros", ("PeriodoSeleccionado", "Otro"), ("FechaInicial", AFechaInicial), ("FechaFinal", AFechaFinal),
        ("CompararAnioAnterior", "true"), ("DetallarPorChecked", "true"), ("DetallarPorSeleccionado", "Almacén"), ("VentasEnSeleccionado", "Importe"));
    }

    private static string Mayores(TmspSitio ASitio, string ADetallarPor, string ANumMaximo)
    {
      return ASitio.Post("/VentasMayores/ActionProcesarParametros", ("PeriodoSeleccionado", "Otro"), ("FechaInicial", "01/01/2024"), ("FechaFinal", "31/12/2024"),
        ("DetallarPorSeleccionado", ADetallarPor), ("NumMaximoElementos", ANumMaximo), ("VentasEnSeleccionado", "Importe"));
    }

    [Fact]
    public void LasVentasDelAnioSeTotalizanYComparanMesPorMesConSuGrafica()
    {
      string lUsuario;
      using (TmspSitio lSitio = Abrir("VentasAnio", out lUsuario))
      {
        string lHtml = Anio(lSitio, "2024");
        // 845.00 is (3780 - 400) / 400 × 100.
        Assert.Equal(new[] { "3,780", "400", "845.00" }, Textos(lHtml, "ventaActual", "ventaAnterior", "porcentajeTotal"));
        // Month ids count from 0: 2 is March with 1500 + 1750 = 3250 and (3250 - 400) / 400 × 100
        // = 712.50, 6 is July's -100 return, 10 is November's 630, and there is no id 12.
        Assert.Equal(new[] { "Marzo", "3,250", "400", "712.50", "-100", "630" }, Textos(lHtml, "nombre2", "actual2", "anterior2", "perc2", "actual6", "actual10"));
        Assert.Null(TmspSitio.Texto(lHtml, "nombre12"));
        Assert.Contains("/VentasAnio/Grafica", lHtml);
        lSitio.Get("/VentasAnio/Grafica");

        lHtml = Anio(lSitio, "2024", "true");
        // Zone 1 holds only client 1: 1500 - 100 = 1400, against 400.
        Assert.Equal(new[] { "Zona: Norte", "1,400", "400" }, Textos(lHtml, "filtrosEnc", "ventaActual", "ventaAnterior"));
      }
    }

    [Fact]
    public void LasVentasDeUnPeriodoSeDesglosanPorAlmacenYSePaginan()
    {
      string lUsuario;
      using (TmspSitio lSitio = Abrir("VentasPeriodo", out lUsuario))
      {
        string lHtml = Periodo(lSitio, "01/01/2024", "31/12/2024");
        Assert.Equal(new[] { "Del 1 de enero de 2024 al 31 de diciembre de 2024", "3,780", "400", "845.00" },
          Textos(lHtml, "periodoEnc", "ventaActual", "ventaAnterior", "porcentajeTotal"));
        // Rows run from the largest: warehouse 02 with the dollar invoice, then 01 with 1500 - 100
        // and the only prior-year sale.
        Assert.Equal(new[] { "Almacén 02", "1,750", "0", "Almacén 01", "1,400", "400", "Página 1 de 2" },
          Textos(lHtml, "nombre0", "actual0", "anterior0", "nombre1", "actual1", "anterior1", "paginaActual"));
        Assert.Contains("/VentasPeriodo/Grafica", lHtml);

        lHtml = lSitio.Post("/VentasPeriodo/ActionRefrescarLista?PaginaActual=2");
        // Page 2 holds just warehouse 03 at 30, the smallest of the eleven.
        Assert.Equal(new[] { "Página 2 de 2", "Almacén 03", "30", null }, Textos(lHtml, "paginaActual", "nombre0", "actual0", "nombre1"));

        // An end before the start becomes the end of the start's month.
        lHtml = Periodo(lSitio, "15/03/2024", "01/02/2024");
        // From the 15th only the dollar invoice counts; the other March invoice is dated the 10th.
        Assert.Equal(new[] { "Del 15 de marzo de 2024 al 31 de marzo de 2024", "1,750" }, Textos(lHtml, "periodoEnc", "ventaActual"));
      }
    }

    [Fact]
    public void LasMayoresVentasDanLosPrimerosConSuParteDelTotal()
    {
      string lUsuario;
      using (TmspSitio lSitio = Abrir("VentasMayores", out lUsuario))
      {
        string lHtml = Mayores(lSitio, "Cliente", "1");
        // Client 2 leads with 1750 + 630 = 2380, which is 2380 / 3780 = 62.96% of the total.
        Assert.Equal(new[] { "3,780", "1 cliente", "2,380", "62.96", "Beta", "2,380", "62.96", null },
          Textos(lHtml, "ventaTotal", "encabezadoTotales", "ventaNElementos", "porcentajeTotal", "nombre0", "venta0", "perc0", "nombre1"));

        lHtml = Mayores(lSitio, "Vendedor", "10");
        // Ten exceeds the two sellers, and the subtotal for the first N is then absent; seller 1
        // has 1400.
        Assert.Equal(new[] { "3,780", null, "Luis", "Ana", "1,400" }, Textos(lHtml, "ventaTotal", "ventaNElementos", "nombre0", "nombre1", "venta1"));
      }
    }

    [Theory]
    [InlineData("VentasAnio", "AnioConsulta", "1899", "El año no debe ser menor a 1900.")]
    [InlineData("VentasAnio", "AnioConsulta", "dos mil", "El año debe ser un valor numérico.")]
    [InlineData("VentasMayores", "NumMaximoElementos", "0", "El número máximo no debe ser menor a 1.")]
    public void UnParametroFueraDeRangoSeRechazaConSuMensaje(string AControlador, string ACampo, string AValor, string AMensaje)
    {
      string lUsuario;
      using (TmspSitio lSitio = Abrir(AControlador, out lUsuario))
      {
        // Period and detail values are sent so only the field under test can fail, and the form
        // must come back with the message.
        string lHtml = lSitio.Post("/" + AControlador + "/ActionProcesarParametros", (ACampo, AValor), ("PeriodoSeleccionado", "Del año"), ("DetallarPorSeleccionado", "Cliente"));
        Assert.Equal(AMensaje, TmspSitio.Texto(lHtml, "error"));
        Assert.Contains("id=\"frmParametros\"", lHtml);
      }
    }

    [Fact]
    public void LaConsultaDeUnClienteSeLimitaASusVentasYPideSuPermiso()
    {
      string lUsuario;
      using (TmspSitio lSitio = Abrir("VentasAnio", out lUsuario, "C10", "C31"))
      {
        // Straight to the results of the current year, where Beta bought nothing; then 2024.
        string lHtml = lSitio.Get("/VentasAnio/ActionParametros?consulta=default&tipoconsulta=cliente&id=2");
        Assert.Equal("No existe información con las características seleccionadas.", TmspSitio.Texto(lHtml, "error"));
        lHtml = Anio(lSitio, "2024");
        // Posting 2024 keeps the client: 1750 + 630 = 2380, and the year before shows 0.
        Assert.Equal(new[] { "Beta", "2,380", "0" }, Textos(lHtml, "nombreElemento", "ventaActual", "ventaAnterior"));
      }
      using (TmspSitio lSitio = Abrir("VentasAnio", out lUsuario))
      {
        // Without C31 the same address leads to the home page.
        lSitio.Get("/VentasAnio/ActionParametros?consulta=default&tipoconsulta=cliente&id=2");
        Assert.Equal("/", lSitio.UltimaRuta);
      }
    }

    [Fact]
    public void UnaFavoritaSeAgregaSeAbreDesdeElMenuYSeElimina()
    {
      string lUsuario;
      using (TmspSitio lSitio = Abrir("VentasPeriodo", out lUsuario))
      {
        // March gives 3250 against 400, which the favourite must reproduce in the other session.
        Periodo(lSitio, "01/03/2024", "31/03/2024");
        string lHtml = lSitio.Post("/VentasPeriodo/ActionProcesarFavorita", ("NombreFavorita", "Marzo de 2024"));
        Assert.NotNull(TmspSitio.Texto(lHtml, "ligaEliminarFavorita"));

        Match lLiga = Regex.Match(lSitio.Get("/MenuConsultas/MenuBrowse"), "href=\"(/VentasPeriodo/ActionMostrarConsultaFavorita\\?consulta=[^\"]+)\">Marzo de 2024<");
        Assert.True(lLiga.Success);
        using (var lOtraSesion = new TmspSitio())
        {
          lOtraSesion.Entrar(lUsuario, "clave", FEmpresa.Id);
          lHtml = lOtraSesion.Get(lLiga.Groups[1].Value);
          Assert.Equal(new[] { "Marzo de 2024", "3,250", "400" }, Textos(lHtml, "tituloConsulta", "ventaActual", "ventaAnterior"));
          Assert.Contains("/MenuConsultas/MenuBrowse", lOtraSesion.Post("/VentasPeriodo/ActionEliminarFavorita"));
          Assert.DoesNotContain("Marzo de 2024", lOtraSesion.Get("/MenuConsultas/MenuBrowse"));
        }
      }
    }

    [Fact]
    public void ElCorreoLlevaLaConsultaConSuGrafica()
    {
      string lUsuario, lAsunto;
      using (TmspSitio lSitio = Abrir("VentasAnio", out lUsuario))
      {
        Anio(lSitio, "2024");
        lSitio.Get("/VentasAnio/ActionEnviarCorreo");
        lAsunto = "Ventas " + lUsuario;
        // The user's name makes the subject unique, so exactly one mail in the pickup folder
        // matches.
        string lHtml = lSitio.Post("/VentasAnio/ActionProcesarEnviarCorreo", ("CuentaCorreoId", "1"), ("Para", "jefe@empresa.example"), ("Asunto", lAsunto), ("Cuerpo", "Ventas"));
        Assert.Equal("3,780", TmspSitio.Texto(lHtml, "ventaActual"));
      }

      string lPagina = TmspCorreoRecogido.Anexo(lAsunto);
      // Month id 11 is December; the attachment has no send-by-mail link and embeds the chart as
      // one inline PNG.
      Assert.Equal(new[] { "3,780", "Diciembre", null }, Textos(lPagina, "ventaActual", "nombre11", "ligaEnviarCorreo"));
      Assert.Single(Regex.Matches(lPagina, "<img src=\"data:image/png;base64,[A-Za-z0-9+/=]+\"/>"));
    }
  }
}
