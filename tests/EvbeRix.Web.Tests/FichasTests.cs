/*
 * Builds a company with suppliers, clients, articles, stock movements, purchases and sales, then
 * checks the cards that show one of each: search by name or key, figures, links to other queries,
 * suspension reasons, the chosen valuation and the privileges each part asks for.
 * TmspEmpresaFichas is a class fixture shared by every test in FichasTests. Most dates are written
 * relative to CURRENT_DATE, so documents from today count in the year figures while those dated a
 * year back stay out of them. Each test logs in through its own TmspSitio with a user created for
 * the privileges it needs, and often follows links read from one page into the next.
 */
using System.Linq;
using System.Text.RegularExpressions;
using FirebirdSql.Data.FirebirdClient;
using Xunit;
using static EvbeRix.Web.Tests.TmspSitio;

namespace EvbeRix.Web.Tests
{
  /// <summary>
  /// A company for the cards. Suppliers: 1 "Aceros del Norte" (key ACE01, contact Juan Pérez) owes
  /// 1000 + 160 tax and 500 charged a year ago; purchases from it: 600 today, 300 a year ago.
  /// 2 "Papelería Central" in US$, suspended ("Entregas tardías"). Clients: 1 "Comercial Norte" (key
  /// CN-1, contact Ana Ruiz) owes 1160; sold 30 US$ at 20 today, returned 100, sold 999 a year ago;
  /// 2 "Distribuidora Sur" in US$, suspended ("Cheques devueltos"); "Comercial Norteña" and eleven
  /// "Tienda NN". Articles (company costing method: average cost): 1 "Tornillo" (key T-14), bought in
  /// two entries of 10 at 2 and 4, 5 out, 3 in at 5 in another warehouse (18 pieces, worth 60 at
  /// average cost, 75 at last cost), sold and bought in the sales and purchases above; 2 "Tuerca",
  /// suspended ("Descontinuada").
  /// </summary>
  public class TmspEmpresaFichas : TmspEmpresaPrueba
  {
    public TmspEmpresaFichas()
    {
      using (FbConnection lConexion = Admin.ConectarEmpresa(NombreCorto))
      {
        // Currency 2 is the one that suspended supplier 2 and client 2 use, which the cards show
        // as US$.
        Ejecutar(lConexion, "INSERT INTO MONEDAS (MONEDA_ID, NOMBRE, SIMBOLO) VALUES (2, 'Dólar', 'US$')");
        Ejecutar(lConexion, "INSERT INTO PROVEEDORES (PROVEEDOR_ID, NOMBRE, CONTACTO1, CALLE, TELEFONO1, EMAIL, MONEDA_ID) VALUES (1, 'Aceros del Norte', 'Juan Pérez', 'Hidalgo 10', '555-1234', 'ventas@aceros.example', 1)");
        Ejecutar(lConexion, "INSERT INTO PROVEEDORES (PROVEEDOR_ID, NOMBRE, MONEDA_ID, ESTATUS, CAUSA_SUSP) VALUES (2, 'Papelería Central', 2, 'S', 'Entregas tardías')");
        Ejecutar(lConexion, "INSERT INTO CLAVES_PROVEEDORES (CLAVE_PROV, PROVEEDOR_ID) VALUES ('ACE01', 1)");
        foreach (var (lId, lFecha, lImporte, lImpuesto) in new[] { (1, "CURRENT_DATE", 1000, 160), (2, "DATEADD(-1 YEAR TO CURRENT_DATE)", 500, 0) })
        {
          // The date is concatenated as SQL rather than bound, because it is a Firebird expression
          // such as CURRENT_DATE, not a value.
          Ejecutar(lConexion, "INSERT INTO DOCTOS_CP (DOCTO_CP_ID, CONCEPTO_CP_ID, FOLIO, NATURALEZA_CONCEPTO, FECHA, PROVEEDOR_ID) VALUES (@ID, 1, @ID, 'C', " + lFecha + ", 1)", ("ID", lId));
          // Supplier 1 owes 1000 + 160 + 500 = 1660, the balance its card must show.
          Ejecutar(lConexion, "INSERT INTO IMPORTES_DOCTOS_CP (IMPTE_DOCTO_CP_ID, DOCTO_CP_ID, TIPO_IMPTE, DOCTO_CP_ACR_ID, IMPORTE, IMPUESTO) VALUES (@ID, @ID, 'C', @ID, @IMPORTE, @IMPUESTO)",
            ("ID", lId), ("IMPORTE", lImporte), ("IMPUESTO", lImpuesto));
        }
        // UPDATE OR INSERT writes the option whether or not the company already has a row for it.
        Ejecutar(lConexion, "UPDATE OR INSERT INTO OPCIONES (LLAVE, NOMBRE, VALOR) VALUES ('\\PreferenciasEmpresa', 'METODO_COSTEO', 'C')");
        Ejecutar(lConexion, "INSERT INTO ALMACENES (ALMACEN_ID, NOMBRE) VALUES (1, 'General')");
        Ejecutar(lConexion, "INSERT INTO ALMACENES (ALMACEN_ID, NOMBRE) VALUES (2, 'Norte')");
        Ejecutar(lConexion, "INSERT INTO ARTICULOS (ARTICULO_ID, NOMBRE, UNIDAD_VENTA) VALUES (1, 'Tornillo', 'Pieza')");
        Ejecutar(lConexion, "INSERT INTO ARTICULOS (ARTICULO_ID, NOMBRE, UNIDAD_VENTA, ESTATUS, CAUSA_SUSP) VALUES (2, 'Tuerca', 'Pieza', 'S', 'Descontinuada')");
        Ejecutar(lConexion, "INSERT INTO ROLES_CLAVES_ARTICULOS (ROL_CLAVE_ART_ID, ES_PPAL) VALUES (1, 'S')");
        Ejecutar(lConexion, "INSERT INTO CLAVES_ARTICULOS (ARTICULO_ID, ROL_CLAVE_ART_ID, CLAVE_ARTICULO) VALUES (1, 1, 'T-14')");
        // Days are offsets from today. General ends with 10 + 10 - 5 = 15 pieces and Norte with 3,
        // 18 in all.
        foreach (var (lId, lAlmacen, lDias, lNaturaleza, lUnidades, lCosto) in new[] { (1, 1, -60, "E", 10, 2), (2, 1, -30, "E", 10, 4), (3, 1, -10, "S", 5, 0), (4, 2, 0, "E", 3, 5) })
          Ejecutar(lConexion, "INSERT INTO MOVTOS_IN (MOVTO_IN_ID, ARTICULO_ID, ALMACEN_ID, FECHA, NATURALEZA, UNIDADES, COSTO_UNITARIO) VALUES (@ID, 1, @ALMACEN, DATEADD(@DIAS DAY TO CURRENT_DATE), @NATURALEZA, @UNIDADES, @COSTO)",
            ("ID", lId), ("ALMACEN", lAlmacen), ("DIAS", lDias), ("NATURALEZA", lNaturaleza), ("UNIDADES", lUnidades), ("COSTO", lCosto));
        // Only the 600 purchase dated today falls in the current year; the 300 one is dated a year
        // back.
        foreach (var (lId, lFecha, lImporte) in new[] { (1, "CURRENT_DATE", 600), (2, "DATEADD(-1 YEAR TO CURRENT_DATE)", 300) })
        {
          Ejecutar(lConexion, "INSERT INTO DOCTOS_CM (DOCTO_CM_ID, FECHA, PROVEEDOR_ID, ALMACEN_ID) VALUES (@ID, " + lFecha + ", 1, 1)", ("ID", lId));
          Ejecutar(lConexion, "INSERT INTO DOCTOS_CM_DET (DOCTO_CM_DET_ID, DOCTO_CM_ID, ARTICULO_ID, UNIDADES, IMPORTE) VALUES (@ID, @ID, 1, 10, @IMPORTE)", ("ID", lId), ("IMPORTE", lImporte));
        }

        Ejecutar(lConexion, "INSERT INTO CLIENTES (CLIENTE_ID, NOMBRE, MONEDA_ID, CONTACTO1) VALUES (1, 'Comercial Norte', 1, 'Ana Ruiz')");
        Ejecutar(lConexion, "INSERT INTO CLIENTES (CLIENTE_ID, NOMBRE, MONEDA_ID, ESTATUS, CAUSA_SUSP) VALUES (2, 'Distribuidora Sur', 2, 'S', 'Cheques devueltos')");
        Ejecutar(lConexion, "INSERT INTO CLIENTES (CLIENTE_ID, NOMBRE, MONEDA_ID) VALUES (3, 'Comercial Norteña', 1)");
        // Ids 101 to 111, with names padded to two digits (Tienda 01 to Tienda 11).
        for (int i = 1; i <= 11; i++)
          Ejecutar(lConexion, "INSERT INTO CLIENTES (CLIENTE_ID, NOMBRE, MONEDA_ID) VALUES (@ID, @NOMBRE, 1)", ("ID", 100 + i), ("NOMBRE", "Tienda " + i.ToString("00")));
        Ejecutar(lConexion, "INSERT INTO CLAVES_CLIENTES (CLAVE_CLIENTE, CLIENTE_ID) VALUES ('CN-1', 1)");
        Ejecutar(lConexion, "INSERT INTO DIRS_CLIENTES (DIR_CLI_ID, CLIENTE_ID, CALLE, TELEFONO1, EMAIL, ES_DIR_PPAL) VALUES (1, 1, 'Juárez 5', '555-9876', 'compras@norte.example', 'S')");
        Ejecutar(lConexion, "INSERT INTO DOCTOS_CC (DOCTO_CC_ID, CONCEPTO_CC_ID, FOLIO, NATURALEZA_CONCEPTO, FECHA, CLIENTE_ID) VALUES (1, 1, 'V1', 'C', CURRENT_DATE, 1)");
        Ejecutar(lConexion, "INSERT INTO IMPORTES_DOCTOS_CC (IMPTE_DOCTO_CC_ID, DOCTO_CC_ID, TIPO_IMPTE, DOCTO_CC_ACR_ID, IMPORTE, IMPUESTO) VALUES (1, 1, 'C', 1, 1000, 160)");
        // Today's sale is 30 in currency 2 at exchange rate 20, so 600, less the return of 100,
        // gives the 500 of this year's sales. The 999 sale dated a year back stays out.
        foreach (var (lId, lTipo, lFecha, lMoneda, lCambio, lImporte) in new[] { (1, "F", "CURRENT_DATE", 2, 20, 30), (2, "D", "CURRENT_DATE", 1, 1, 100), (3, "F", "DATEADD(-1 YEAR TO CURRENT_DATE)", 1, 1, 999) })
        {
          Ejecutar(lConexion, "INSERT INTO DOCTOS_VE (DOCTO_VE_ID, TIPO_DOCTO, FOLIO, FECHA, CLIENTE_ID, ALMACEN_ID, MONEDA_ID, TIPO_CAMBIO) VALUES (@ID, @TIPO, @ID, " + lFecha + ", 1, 1, @MONEDA, @CAMBIO)",
            ("ID", lId), ("TIPO", lTipo), ("MONEDA", lMoneda), ("CAMBIO", lCambio));
          Ejecutar(lConexion, "INSERT INTO DOCTOS_VE_DET (DOCTO_VE_DET_ID, DOCTO_VE_ID, ARTICULO_ID, UNIDADES, PRECIO_TOTAL_NETO) VALUES (@ID, @ID, 1, 1, @IMPORTE)", ("ID", lId), ("IMPORTE", lImporte));
        }
      }
    }
  }

  public class FichasTests : IClassFixture<TmspEmpresaFichas>
  {
    /// <summary>
    /// Shared fixture, so tests must leave the data their neighbours assert on unchanged.
    /// </summary>
    private readonly TmspEmpresaFichas FEmpresa;

    public FichasTests(TmspEmpresaFichas AEmpresa)
    {
      FEmpresa = AEmpresa;
    }

    /// <summary>
    /// Each call creates a new user holding exactly the given privileges and logs it into the
    /// fixture company.
    /// </summary>
    private TmspSitio Entrar(params string[] APrivilegios)
    {
      var lSitio = new TmspSitio();
      lSitio.Entrar(FEmpresa.CrearUsuario("clave", APrivilegios), "clave", FEmpresa.Id);
      return lSitio;
    }

    /// <summary>
    /// Needs id immediately followed by href in the markup; returns an empty string when the link
    /// is absent.
    /// </summary>
    private static string Liga(string AHtml, string AId)
    {
      return Regex.Match(AHtml, "id=\"" + AId + "\" href=\"([^\"]*)\"").Groups[1].Value;
    }

    [Fact]
    public void LaFichaDeUnProveedorLoEncuentraYMuestraSusCifrasYLigas()
    {
      using (TmspSitio lSitio = Entrar("C40", "C41", "C42"))
      {
        Assert.Contains("id=\"autocompleteBusquedaProv\"", lSitio.Get("/CRUDProveedor/ActionBusquedaInicial"));
        // The name search ignores case: NORTE finds Aceros del Norte.
        Assert.Equal("[{\"value\":\"1\",\"label\":\"Aceros del Norte\"}]", lSitio.Get("/CRUDProveedor/GetProveedores?term=NORTE"));
        // Switches the search to keys; the labels then become the key, and the key radio button
        // stays checked on the next visit.
        lSitio.Get("/CRUDProveedor/ActualizarPrefBusqueda?APref=clave");
        Assert.Equal("[{\"value\":\"1\",\"label\":\"ACE01\"}]", lSitio.Get("/CRUDProveedor/GetProveedores?term=ace0"));
        Assert.Contains("id=\"rbBusquedaClave\" value=\"clave\" data-url-pref=\"/CRUDProveedor/ActualizarPrefBusqueda\" checked=\"checked\"", lSitio.Get("/CRUDProveedor/ActionBusquedaInicial"));

        string lHtml = lSitio.Post("/CRUDProveedor/ActionRefrescarDatosProveedor", ("IdProveedor", "1"));
        Assert.Equal(new[] { "Aceros del Norte", "Juan Pérez", "ventas@aceros.example", "$1,660.00", "$600.00" },
          Textos(lHtml, "nombreProveedor", "nombreContacto", "correoContacto", "saldoActual", "comprasAnio"));
        Assert.Equal("Aceros del Norte", TmspSitio.Texto(lSitio.Get(Liga(lHtml, "ligaCuentasPorPagar")), "nombreProveedor"));
        Assert.Equal("/ComprasAnio/ActionParametros?consulta=default&tipoconsulta=proveedor&id=1", Liga(lHtml, "ligaComprasAnio"));
        Assert.Equal("Aceros del Norte", TmspSitio.Texto(lSitio.Get(Liga(lHtml, "ligaComprasAnio")), "nombreElemento"));
        Assert.DoesNotContain("razonesSusp", lHtml);

        // Supplier 2 has no documents, so its balance shows as zero in its own currency, and the
        // reasons list gives the generic line followed by its stored cause.
        lHtml = lSitio.Get("/CRUDProveedor/ActionCargarItem?AId=2");
        Assert.Contains("$0.00 </span> US$", lHtml);
        Assert.Contains("<div id=\"razonesSusp\" class=\"Error\"><ul><li>Proveedor suspendido de compras.</li><li>Entregas tardías</li></ul></div>", lHtml);
      }
    }

    [Fact]
    public void LaFichaDeUnClienteLoEncuentraYMuestraSusCifras()
    {
      using (TmspSitio lSitio = Entrar("C30", "C31", "C32"))
      {
        Assert.Contains("id=\"autocompleteBusquedaCli\"", lSitio.Get("/CRUDCliente/ActionBusquedaInicial"));
        // NORTE matches both clients whose names contain it, ordered by name.
        Assert.Equal("[{\"value\":\"1\",\"label\":\"Comercial Norte\"},{\"value\":\"3\",\"label\":\"Comercial Norteña\"}]", lSitio.Get("/CRUDCliente/GetClientes?term=NORTE"));
        Assert.Equal("[{\"value\":\"1\",\"label\":\"Comercial Norte\"}]", lSitio.Get("/CRUDCliente/GetClientes?term=comercial%20norte"));
        string lTiendas = lSitio.Get("/CRUDCliente/GetClientes?term=tienda");
        // Eleven stores match, but the test expects only ten entries, starting with Tienda 01.
        Assert.Equal(10, Regex.Matches(lTiendas, "\"value\"").Count);
        Assert.StartsWith("[{\"value\":\"101\",\"label\":\"Tienda 01\"}", lTiendas);
        lSitio.Get("/CRUDCliente/ActualizarPrefBusqueda?APref=clave");
        Assert.Equal("[{\"value\":\"1\",\"label\":\"CN-1\"}]", lSitio.Get("/CRUDCliente/GetClientes?term=cn"));

        string lHtml = lSitio.Post("/CRUDCliente/ActionRefrescarDatosCliente", ("IdCliente", "1"));
        // The balance is 1000 + 160 = 1160; sales of the year are the 500 worked out in the
        // fixture.
        Assert.Equal(new[] { "Comercial Norte", "Ana Ruiz", "Juárez 5", "compras@norte.example", "555-9876", "$1,160.00", "$500.00" },
          Textos(lHtml, "nombreCliente", "nombreContacto", "direccionContacto", "correoContacto", "telefonoContacto", "saldoActual", "ventasAnio"));
        Assert.Equal("Comercial Norte", TmspSitio.Texto(lSitio.Get(Liga(lHtml, "ligaCartera")), "nombreCliente"));

        lHtml = lSitio.Get("/CRUDCliente/ActionCargarItem?AId=2");
        // Client 2 shows zero in both its own currency and in pesos.
        Assert.Contains("$0.00</span> US$", lHtml);
        Assert.Contains("$0.00</span> $", lHtml);
        Assert.Contains("<div id=\"razonesSusp\" class=\"Error\"><ul><li>Cliente suspendido de ventas.</li><li>Cheques devueltos</li></ul></div>", lHtml);
      }
    }

    [Fact]
    public void LasVentasDeUnPeriodoAbiertasDesdeLaFichaSonLasDelCliente()
    {
      using (TmspSitio lSitio = Entrar("C30", "C31"))
      {
        string lLiga = Liga(lSitio.Get("/CRUDCliente/ActionCargarItem?AId=1"), "ligaVentasPeriodo");
        Assert.Equal("/VentasPeriodo/ActionParametros?consulta=default&tipoconsulta=cliente&id=1", lLiga);
        // The linked query opens already filtered to client 1 and shows its 500 of sales.
        Assert.Equal(new[] { "Comercial Norte", "500" }, Textos(lSitio.Get(lLiga), "nombreElemento", "ventaActual"));
      }
    }

    [Fact]
    public void UnaFavoritaDeUnClienteSeAbreParaEseClienteDespuesDeOtraConsulta()
    {
      using (TmspSitio lSitio = Entrar("C10", "C30", "C31"))
      {
        Assert.Equal("Comercial Norte", TmspSitio.Texto(lSitio.Get("/VentasAnio/ActionParametros?consulta=default&tipoconsulta=cliente&id=1"), "nombreElemento"));
        lSitio.Post("/VentasAnio/ActionProcesarFavorita", ("NombreFavorita", "Norte del año"));
        // A query for all clients runs in between, so the favorite must bring client 1 back by
        // itself rather than from what the session last held.
        lSitio.Get("/VentasPeriodo/ActionParametros?consulta=default&tipoconsulta=todos");
        string lLiga = Regex.Match(lSitio.Get("/MenuConsultas/MenuBrowse"), "href=\"([^\"]+)\">Norte del año<").Groups[1].Value;
        Assert.Equal("Comercial Norte", TmspSitio.Texto(lSitio.Get(lLiga), "nombreElemento"));
      }
    }

    [Fact]
    public void LasMayoresComprasDeUnProveedorSeDesglosanPorLoQueSuFormaOfrece()
    {
      using (TmspSitio lSitio = Entrar("C10", "C41"))
      {
        lSitio.Get("/ComprasMayores/ActionParametros?consulta=default&tipoconsulta=todos");
        // This first run asks for detail by supplier, so the page opened for one supplier must
        // choose its own breakdown.
        lSitio.Post("/ComprasMayores/ActionProcesarParametros", ("PeriodoSeleccionado", "Del año"), ("FechaInicial", "01/01/2000"),
          ("FechaFinal", "01/01/2000"), ("DetallarPorSeleccionado", "Proveedor"), ("NumMaximoElementos", "10"));
        string lHtml = lSitio.Get("/ComprasMayores/ActionParametros?consulta=default&tipoconsulta=proveedor&id=1");
        // For one supplier the breakdown column is Almacén, and its first row is warehouse
        // General, where both purchases were received.
        Assert.Equal("Almacén", Regex.Match(lHtml, "<th>([^<]*)</th><th class=\"Numero\">Compras").Groups[1].Value);
        Assert.Equal(new[] { "Aceros del Norte", "General" }, Textos(lHtml, "nombreElemento", "nombre0"));
      }
    }

    [Fact]
    public void LaFichaDeUnArticuloMuestraExistenciaVentasComprasYSuValorEnElMetodoElegido()
    {
      string lUsuario = FEmpresa.CrearUsuario("clave", "C20", "C24", "C25", "C26", "C27");
      using (var lSitio = new TmspSitio())
      {
        lSitio.Entrar(lUsuario, "clave", FEmpresa.Id);
        Assert.Contains("id=\"autocompleteBusquedaArt\"", lSitio.Get("/CRUDArticulo/ActionBusquedaInicial"));
        Assert.Equal("[{\"value\":\"1\",\"label\":\"Tornillo\"}]", lSitio.Get("/CRUDArticulo/GetArticulos?term=TORN"));
        string lHtml = lSitio.Post("/CRUDArticulo/ActionRefrescarDatosArticulo", ("IdArticulo", "1"));
        // Value at average cost per warehouse: General has 15 pieces at (10 × 2 + 10 × 4) / 20 =
        // 3, so 45; Norte has 3 at 5, so 15; together 60.
        Assert.Equal(new[] { "Tornillo", "18", "$500.00", "$600.00", "$60.00" }, Textos(lHtml, "nombreArticulo", "existenciaArticulo", "ventasAnio", "comprasAnio", "valorTotal"));
        Assert.Equal(new[] { "Costo promedio", "Último costo" }, Regex.Matches(lHtml, "<option[^>]*>([^<]*)<").Select(m => m.Groups[1].Value));

        // The choice is stored as a preference of the user, which the second session below reads
        // back.
        lSitio.Get("/CRUDArticulo/ActualizarPreferenciaValuacion?AValuacion=" + System.Uri.EscapeDataString("Último costo"));
        // At last cost: General 15 × 4 = 60 plus Norte 3 × 5 = 15 gives 75.
        Assert.Equal("$75.00", TmspSitio.Texto(lSitio.Post("/CRUDArticulo/ActionRefrescarDatosArticulo", ("IdArticulo", "1"), ("ValuacionSeleccionada", "Último costo")), "valorTotal"));
        // These links come from the average-cost page fetched above, and each must open its query
        // filtered to this article.
        foreach (string lLiga in new[] { "ligaInvActual", "ligaInvAnio", "ligaVentasAnio", "ligaComprasPeriodo" })
          Assert.Equal("Tornillo", TmspSitio.Texto(lSitio.Get(Liga(lHtml, lLiga)), "nombreElemento"));
        Assert.Equal("Tornillo", TmspSitio.Texto(lSitio.Get(Liga(lHtml, "ligaExistenciasPrecios")), "nombreArticulo"));
        Assert.Contains("<div id=\"razonesSusp\" class=\"Error\"><ul><li>Artículo suspendido.</li><li>Descontinuada</li></ul></div>", lSitio.Get("/CRUDArticulo/ActionCargarItem?AId=2"));
      }
      // A new session for the same user must start from last cost, proving the preference outlived
      // the first session.
      using (var lOtraSesion = new TmspSitio())
      {
        lOtraSesion.Entrar(lUsuario, "clave", FEmpresa.Id);
        string lHtml = lOtraSesion.Get("/CRUDArticulo/ActionCargarItem?AId=1");
        Assert.Equal("$75.00", TmspSitio.Texto(lHtml, "valorTotal"));
        Assert.Contains("<option selected=\"selected\">Último costo</option>", lHtml);
      }
    }

    [Fact]
    public void SinLosPrivilegiosDeCadaPanelLaFichaLoOcultaYSinElDeLaFichaVuelveAlInicio()
    {
      // C40 alone opens the supplier card but shows no balance, no purchases and an empty list of
      // links.
      using (TmspSitio lSitio = Entrar("C40"))
      {
        string lHtml = lSitio.Get("/CRUDProveedor/ActionCargarItem?AId=1");
        Assert.Equal("Aceros del Norte", TmspSitio.Texto(lHtml, "nombreProveedor"));
        Assert.DoesNotContain("saldoActual", lHtml);
        Assert.DoesNotContain("comprasAnio", lHtml);
        Assert.Matches("id=\"ligas\">\\s*</ul>", lHtml);
      }
      using (TmspSitio lSitio = Entrar("C20"))
      {
        string lHtml = lSitio.Get("/CRUDArticulo/ActionCargarItem?AId=1");
        Assert.Equal("Tornillo", TmspSitio.Texto(lHtml, "nombreArticulo"));
        // C20 alone leaves the article's figures table empty.
        Assert.Matches("id=\"tblCifras\">\\s*</table>", lHtml);
        Assert.DoesNotContain("valorTotal", lHtml);
        Assert.Matches("id=\"ligas\">\\s*</ul>", lHtml);
      }
      using (TmspSitio lSitio = Entrar("C30"))
      {
        string lHtml = lSitio.Get("/CRUDCliente/ActionCargarItem?AId=1");
        Assert.Equal("Comercial Norte", TmspSitio.Texto(lHtml, "nombreCliente"));
        Assert.DoesNotContain("saldoActual", lHtml);
        Assert.DoesNotContain("ventasAnio", lHtml);
        Assert.Matches("id=\"ligas\">\\s*</ul>", lHtml);
        // With only C30 the supplier search sends the user back to the root.
        lSitio.Get("/CRUDProveedor/ActionBusquedaInicial");
        Assert.Equal("/", lSitio.UltimaRuta);
      }
      // Each card, opened or searched directly, asks for its privilege too.
      foreach (var (lPrivilegio, lFicha, lBusqueda) in new[] { ("C30", "Proveedor", "Proveedores"), ("C40", "Articulo", "Articulos"), ("C20", "Cliente", "Clientes") })
        using (TmspSitio lSitio = Entrar(lPrivilegio))
        {
          lSitio.Get("/CRUD" + lFicha + "/ActionCargarItem?AId=1");
          Assert.Equal("/", lSitio.UltimaRuta);
          lSitio.Post("/CRUD" + lFicha + "/ActionRefrescarDatos" + lFicha, ("Id" + lFicha, "1"));
          Assert.Equal("/", lSitio.UltimaRuta);
          // The search answers with an empty JSON array instead of redirecting.
          Assert.Equal("[]", lSitio.Get("/CRUD" + lFicha + "/Get" + lBusqueda + "?term=n"));
        }
    }
  }
}
