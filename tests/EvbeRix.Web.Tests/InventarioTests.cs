using System;
using System.Linq;
using System.Text.RegularExpressions;
using FirebirdSql.Data.FirebirdClient;
using Xunit;
using static EvbeRix.Web.Tests.TmspSitio;

namespace EvbeRix.Web.Tests
{
  /// <summary>
  /// A company whose costing method is the average cost, with stock movements of last year (Y):
  /// "Tornillo" (line "Tornillería") enters 10 at 2 on 10/01/Y and 10 at 4 on 10/02/Y into "General"
  /// and 5 leave on 10/03/Y (15 left: 45 at average cost, 50 PEPS, 40 UEPS, 60 last cost), and 7 at 1
  /// entered "Sucursal" on 01/06/Y-1; "Martillo" (line "Herramientas") enters 3 at 100 into
  /// "Sucursal" on 01/02/Y. Tornillo has two price lists; 6 of it are still to be received in
  /// "General"; it was last bought from "Aceros del Norte" 20 days ago (2 boxes of 12 at 4 each, 5 %
  /// off; a volume-discount policy 3 % from 50, 7.5 % from 100 was valid), and from "Tornillos SA"
  /// 300 days ago at 1.50.
  /// </summary>
  public class TmspEmpresaInventario : TmspEmpresaPrueba
  {
    /// <summary>
    /// Last year, so the monthly test has twelve closed months. Read once, when the class loads.
    /// </summary>
    public static readonly int Anio = DateTime.Today.Year - 1;

    public TmspEmpresaInventario()
    {
      using (FbConnection lConexion = Admin.ConectarEmpresa(NombreCorto))
      {
        // Average cost is the company method: the valuation list defaults to it and offers it
        // beside last cost.
        Ejecutar(lConexion, "UPDATE OR INSERT INTO OPCIONES (LLAVE, NOMBRE, VALOR) VALUES ('\\PreferenciasEmpresa', 'METODO_COSTEO', 'C')");
        Ejecutar(lConexion, "INSERT INTO CUENTAS_CORREO (CUENTA_CORREO_ID, CORREO) VALUES (1, 'inventarios@empresa.example')");
        Ejecutar(lConexion, "INSERT INTO ALMACENES (ALMACEN_ID, NOMBRE) VALUES (1, 'General')");
        Ejecutar(lConexion, "INSERT INTO ALMACENES (ALMACEN_ID, NOMBRE) VALUES (2, 'Sucursal')");
        Ejecutar(lConexion, "INSERT INTO GRUPOS_LINEAS (GRUPO_LINEA_ID, NOMBRE) VALUES (1, 'Ferretería')");
        foreach (var (lId, lLinea, lArticulo) in new[] { (5, "Tornillería", "Tornillo"), (6, "Herramientas", "Martillo") })
        {
          Ejecutar(lConexion, "INSERT INTO LINEAS_ARTICULOS (LINEA_ARTICULO_ID, GRUPO_LINEA_ID, NOMBRE) VALUES (@ID, 1, @NOMBRE)", ("ID", lId), ("NOMBRE", lLinea));
          Ejecutar(lConexion, "INSERT INTO ARTICULOS (ARTICULO_ID, NOMBRE, UNIDAD_VENTA, LINEA_ARTICULO_ID) VALUES (@ID, @NOMBRE, 'PZA', @ID)", ("ID", lId), ("NOMBRE", lArticulo));
        }
        // (movement, article, warehouse, date, nature, units, unit cost)
        foreach (var (lId, lArticulo, lAlmacen, lFecha, lNaturaleza, lUnidades, lCosto) in new[] {
          (1, 5, 1, new DateTime(Anio, 1, 10), "E", 10, 2), (2, 5, 1, new DateTime(Anio, 2, 10), "E", 10, 4),
          (3, 5, 1, new DateTime(Anio, 3, 10), "S", 5, 0), (4, 5, 2, new DateTime(Anio - 1, 6, 1), "E", 7, 1),
          (5, 6, 2, new DateTime(Anio, 2, 1), "E", 3, 100) })
          Ejecutar(lConexion, "INSERT INTO MOVTOS_IN (MOVTO_IN_ID, ARTICULO_ID, ALMACEN_ID, FECHA, NATURALEZA, UNIDADES, COSTO_UNITARIO) VALUES (@ID, @ART, @ALM, @FECHA, @NAT, @UNID, @COSTO)",
            ("ID", lId), ("ART", lArticulo), ("ALM", lAlmacen), ("FECHA", lFecha), ("NAT", lNaturaleza), ("UNID", lUnidades), ("COSTO", lCosto));

        Ejecutar(lConexion, "INSERT INTO PRECIOS_EMPRESA (PRECIO_EMPRESA_ID, NOMBRE) VALUES (2, 'Mayoreo')");
        Ejecutar(lConexion, "INSERT INTO PRECIOS_ARTICULOS (ARTICULO_ID, PRECIO_EMPRESA_ID, MONEDA_ID, PRECIO) VALUES (5, 1, 1, 5.5)");
        Ejecutar(lConexion, "INSERT INTO PRECIOS_ARTICULOS (ARTICULO_ID, PRECIO_EMPRESA_ID, MONEDA_ID, PRECIO) VALUES (5, 2, 1, 4.25)");
        // 8 ordered and 2 received, so 6 are still to come into General.
        Ejecutar(lConexion, "INSERT INTO PEDIDOS_DET (PEDIDO_DET_ID, PEDIDO_ID, TIPO, ARTICULO_ID, ALMACEN_ID, FECHA, UNIDADES, UNIDADES_ATENDIDAS) VALUES (1, 1, 'C', 5, 1, CURRENT_DATE, 8, 2)");
        Ejecutar(lConexion, "INSERT INTO PROVEEDORES (PROVEEDOR_ID, NOMBRE) VALUES (1, 'Aceros del Norte')");
        Ejecutar(lConexion, "INSERT INTO PROVEEDORES (PROVEEDOR_ID, NOMBRE) VALUES (2, 'Tornillos SA')");
        // (purchase, supplier, days ago, unit price, discount, purchase unit, its content); the first is superseded by the second
        foreach (var (lId, lProveedor, lDias, lPrecio, lDscto, lUnidad, lContenido) in new[] {
          (1, 1, 400, 3m, 0m, (string)null, 1), (2, 1, 20, 4m, 5m, "CAJA", 12), (3, 2, 300, 1.5m, 0m, null, 1) })
        {
          // Dates count back from today, so a six-month filter keeps only the purchase from 20
          // days ago.
          Ejecutar(lConexion, "INSERT INTO DOCTOS_CM (DOCTO_CM_ID, FECHA, PROVEEDOR_ID, ALMACEN_ID, MONEDA_ID) VALUES (@ID, DATEADD(@DIAS DAY TO CURRENT_DATE), @PROV, 1, 1)",
            ("ID", lId), ("DIAS", -lDias), ("PROV", lProveedor));
          // 24 units each. The second purchase is in boxes of 12, so its price per box is 4 × 12 =
          // 48.
          Ejecutar(lConexion, "INSERT INTO DOCTOS_CM_DET (DOCTO_CM_DET_ID, DOCTO_CM_ID, ARTICULO_ID, UNIDADES, PRECIO_UNITARIO, PCTJE_DSCTO, UNIDAD_COMPRA, CONTENIDO_UMED) VALUES (@ID, @ID, 5, 24, @PRECIO, @DSCTO, @UNIDAD, @CONTENIDO)",
            ("ID", lId), ("PRECIO", lPrecio), ("DSCTO", lDscto), ("UNIDAD", lUnidad), ("CONTENIDO", lContenido));
        }
        // Valid from 100 days ago, so it covers the purchase from 20 days ago; Tornillos SA has no
        // policy.
        Ejecutar(lConexion, "INSERT INTO POLITICAS_DSCTOS_CM (POLITICA_DSCTO_CM_ID, PROVEEDOR_ID, NOMBRE, FECHA_INI) VALUES (1, 1, 'Volumen', DATEADD(-100 DAY TO CURRENT_DATE))");
        Ejecutar(lConexion, "INSERT INTO POLITICAS_DSCTOS_CM_ARTS (POLITICA_DSCTO_CM_ID, ARTICULO_ID) VALUES (1, 5)");
        Ejecutar(lConexion, "INSERT INTO POLITICAS_DSCTOS_CM_DET (POLITICA_DSCTO_CM_ID, UNIDADES, PCTJE_DSCTO) VALUES (1, 50, 3)");
        Ejecutar(lConexion, "INSERT INTO POLITICAS_DSCTOS_CM_DET (POLITICA_DSCTO_CM_ID, UNIDADES, PCTJE_DSCTO) VALUES (1, 100, 7.5)");
      }
    }
  }

  public class InventarioTests : IClassFixture<TmspEmpresaInventario>
  {
    private readonly TmspEmpresaInventario FEmpresa;

    public InventarioTests(TmspEmpresaInventario AEmpresa)
    {
      FEmpresa = AEmpresa;
    }

    private TmspSitio Entrar(params string[] APrivilegios)
    {
      string lUsuario = FEmpresa.CrearUsuario("clave", APrivilegios);
      var lSitio = new TmspSitio();
      lSitio.Entrar(lUsuario, "clave", FEmpresa.Id);
      return lSitio;
    }

    /// <summary>
    /// General holds 15 Tornillos. Average cost: 15 × 60 / 20 = 45. PEPS takes the 5 out of the 2s,
    /// leaving 5 × 2 + 10 × 4 = 50. UEPS takes them out of the 4s, leaving 10 × 2 + 5 × 4 = 40.
    /// Last cost: 15 × 4 = 60. Sucursal is 7 × 1 + 3 × 100 = 307 under every method and is added
    /// into the total.
    /// </summary>
    [Theory]
    [InlineData("Costo promedio", "45", "352")]
    [InlineData("PEPS", "50", "357")]
    [InlineData("UEPS", "40", "347")]
    [InlineData("Último costo", "60", "367")]
    public void ElInventarioActualValuaLasExistenciasDeCadaAlmacen(string AValuacion, string AGeneral, string ATotal)
    {
      using (TmspSitio lSitio = Entrar("C10"))
      {
        string lHtml = lSitio.Get("/MenuConsultas/MenuBrowse");
        lHtml = lSitio.Get(Regex.Match(lHtml, "href=\"([^\"]*)\">Inventario actual<").Groups[1].Value);
        string lValuaciones = Regex.Match(lHtml, "id=\"drpdnValuacion\"[^>]*>(.*?)</select>", RegexOptions.Singleline).Groups[1].Value;
        Assert.Equal(new[] { "Costo promedio", "Último costo" }, Regex.Matches(lValuaciones, "<option[^>]*>([^<]+)<").Select(m => m.Groups[1].Value));
        Assert.Contains("<option selected=\"selected\">Costo promedio</option>", lValuaciones);
        lHtml = lSitio.Post("/InventarioActual/ActionProcesarParametros", ("TipoValuacionSeleccionado", AValuacion), ("InventarioEnSeleccionado", "Valor"),
          ("DetallarPorChecked", "true"), ("DetallarPorSeleccionado", "Almacén"));
        Assert.Equal(new[] { "Valuación: " + AValuacion, ATotal, "General", AGeneral, "Sucursal", "307" },
          Textos(lHtml, "encabezado0", "totalInventario", "detNombre0", "detCantidad0", "detNombre1", "detCantidad1"));
      }
    }
    private static (string, string)[] ParametrosAnio(int AAnio, string AAnalizarPor, string AIdFiltro)
    {
      // Comparing with the previous year fills the "anterior" columns.
      return new[] { ("AnioConsulta", AAnio.ToString()), ("CompararAnioAnterior", "true"), ("AnalizarPorChecked", "true"), ("AnalizarPorSeleccionado", AAnalizarPor),
        ("IdFiltroSeleccionado", AIdFiltro), ("TipoValuacionSeleccionado", "Costo promedio"), ("InventarioEnSeleccionado", "Valor") };
    }

    [Fact]
    public void ElInventarioEnElAnioDaElCierreDeCadaMesFiltradoSeGuardaComoFavoritaYSeEnviaConSuGrafica()
    {
      int lAnio = TmspEmpresaInventario.Anio;
      string lUsuario = FEmpresa.CrearUsuario("clave", "C10");
      using (var lSitio = new TmspSitio())
      {
        lSitio.Entrar(lUsuario, "clave", FEmpresa.Id);
        // The year offered by default is the current one, while the data belong to last year.
        Assert.Equal(DateTime.Today.Year.ToString(), Regex.Match(lSitio.Get("/InventarioAnio/ActionParametros?consulta=default&tipoconsulta=todos"), "id=\"spnbxAnio\"[^>]*value=\"(\\d+)\"").Groups[1].Value);
        // Refreshing with Almacén lists the warehouses as the filter choices.
        string lHtml = lSitio.Post("/InventarioAnio/ActionRefrescarFiltros", ParametrosAnio(lAnio, "Almacén", "5"));
        Assert.Matches("<option value=\"1\">General</option>\\s*<option value=\"2\">Sucursal</option>", lHtml);

        // "Línea de artículos" filters by the line: only Tornillo, in both warehouses.
        lHtml = lSitio.Post("/InventarioAnio/ActionProcesarParametros", ParametrosAnio(lAnio, "Línea de artículos", "5"));
        // At average cost, January is 10 × 2 + 7 = 27, February 20 × 3 + 7 = 67, and March on 15 ×
        // 3 + 7 = 52. The year before, only the 7 in Sucursal existed, from June on. The totals
        // are the December closings, and 643 is (52 - 7) / 7 = 642.86 % rounded.
        Assert.Equal(new[] { "Línea: Tornillería", "31/12/" + lAnio, "52", "7", "643" }, Textos(lHtml, "encabezado1", "fechaFinal", "totalActual", "totalAnterior", "percTotal"));
        // A month with nothing the year before shows 100.00.
        Assert.Equal(new[] { "Enero", "27", "0", "100.00", "67", "52", "Diciembre", "52", "7", "642.86" },
          Textos(lHtml, "mes0", "actual0", "anterior0", "perc0", "actual1", "actual2", "mes11", "actual11", "anterior11", "perc11"));

        lHtml = lSitio.Post("/InventarioAnio/ActionProcesarFavorita", ("NombreFavorita", "Tornillería del año"));
        Assert.NotNull(TmspSitio.Texto(lHtml, "ligaEliminarFavorita"));
        lHtml = lSitio.Get("/InventarioAnio/ActionEnviarCorreo");
        // The subject carries the user name, so the collected mail is found among others.
        lHtml = lSitio.Post("/InventarioAnio/ActionProcesarEnviarCorreo", ("CuentaCorreoId", "1"), ("Para", "jefe@empresa.example"), ("Asunto", "Anual " + lUsuario));
        Assert.Equal("52", TmspSitio.Texto(lHtml, "totalActual"));
        string lPagina = TmspCorreoRecogido.Anexo("Anual " + lUsuario);
        Assert.Equal("52", TmspSitio.Texto(lPagina, "actual11"));
        // The single image is the chart.
        Assert.Single(Regex.Matches(lPagina, "<img src=\"data:image/png;base64,[A-Za-z0-9+/=]+\"/>"));

        // The running year ends today: its months after this one are left out.
        lHtml = lSitio.Post("/InventarioAnio/ActionProcesarParametros", ParametrosAnio(DateTime.Today.Year, "Línea de artículos", "5"));
        // There is one row per month, up to the current one.
        Assert.Equal(DateTime.Today.Month, Regex.Matches(lHtml, "id=\"mes\\d+\"").Count);
      }

      using (var lOtraSesion = new TmspSitio())
      {
        lOtraSesion.Entrar(lUsuario, "clave", FEmpresa.Id);
        Match lLiga = Regex.Match(lOtraSesion.Get("/MenuConsultas/MenuBrowse"), "href=\"(/InventarioAnio/ActionMostrarConsultaFavorita\\?consulta=[^\"]+)\">Tornillería del año<");
        // The favorite belongs to the user and opens in a new session.
        Assert.Equal(new[] { "Tornillería del año", "52", "7" }, Textos(lOtraSesion.Get(lLiga.Groups[1].Value), "tituloConsulta", "totalActual", "totalAnterior"));
      }
    }
    [Fact]
    public void LaExistenciaYPreciosDeUnArticuloMuestranSusAlmacenesListasYUltimasComprasConElFiltroDeMesesYSeEnvian()
    {
      using (TmspSitio lSitio = Entrar("C20", "C21", "C22", "C23", "C24"))
      {
        string lHtml = lSitio.Get("/ExistenciasPrecios/ActionInicial?idarticulo=5");
        // 22 is 15 in General plus 7 in Sucursal; $4.00 is the unit price of the latest purchase.
        Assert.Equal(new[] { "Tornillo", "22", "$5.50", "$4.00" }, Textos(lHtml, "nombreArticulo", "existenciaGral", "precioLista", "precioUltimaCompra"));
        Assert.Equal(new[] { "General", "15", "6", "Sucursal", "7" }, Textos(lHtml, "almacen0", "existencia0", "porRecibir0", "almacen1", "existencia1"));
        Assert.Equal(new[] { "Precio de lista", "5.50", "Mayoreo", "4.25" }, Textos(lHtml, "lista0", "precio0", "lista1", "precio1"));
        // One row per supplier, with its latest purchase, so the 3.00 from 400 days ago is not
        // shown.
        Assert.Equal(new[] { "2 proveedores", "Aceros del Norte", "$4.00", "5.00", "$48.00 /CAJA/ 12 PZA", "Tornillos SA", "$1.50" },
          Textos(lHtml, "totalProveedores", "proveedor0", "precioCompra0", "descuento0", "desglose0", "proveedor1", "precioCompra1"));
        // Tornillos SA has no policy, hence no link.
        Assert.Null(TmspSitio.Texto(lHtml, "ligaPoliticas1"));

        string lPoliticas = lSitio.Post(Regex.Match(lHtml, "href=\"([^\"]*)\" id=\"ligaPoliticas0\"").Groups[1].Value);
        Assert.Equal(new[] { "Aceros del Norte", "50", "3.00", "100", "7.50" },
          Textos(lPoliticas, "nombreProveedorSeleccionado", "unidades0", "percDescuento0", "unidades1", "percDescuento1"));
        Assert.Contains("<option selected=\"selected\" value=\"1\">Volumen</option>", lPoliticas);
        // The same link pointed at supplier 2 lists no discounts.
        lPoliticas = lSitio.Post(Regex.Match(lHtml, "href=\"([^\"]*)\" id=\"ligaPoliticas0\"").Groups[1].Value.Replace("IdProveedorSeleccionado=1", "IdProveedorSeleccionado=2"));
        Assert.Equal(new[] { "Tornillos SA", null }, Textos(lPoliticas, "nombreProveedorSeleccionado", "unidades0"));

        // Months must be a whole number from 1 to 99. A rejected value leaves both suppliers
        // listed and puts focus on the field.
        foreach (var (lMeses, lError) in new[] { ("0", "El valor de meses debe estar entre 1 y 99."), ("100", "El valor de meses debe estar entre 1 y 99."), ("seis", "El valor de meses debe ser un número entero.") })
        {
          lHtml = lSitio.Post("/ExistenciasPrecios/ActionAplicarFiltro", ("IdArticulo", "5"), ("UltimosMesesSeleccionado", "true"), ("UltimosMeses", lMeses));
          Assert.Equal(new[] { lError, "2 proveedores" }, Textos(lHtml, "errorPreciosCompra", "totalProveedores"));
          Assert.Contains("data-foco=\"UltimosMeses\"", lHtml);
        }
        lHtml = lSitio.Post("/ExistenciasPrecios/ActionAplicarFiltro", ("IdArticulo", "5"), ("UltimosMesesSeleccionado", "true"), ("UltimosMeses", "6"));
        // 300 days falls outside six months, while the 20-day purchase stays.
        Assert.Equal(new[] { "1 proveedor", "Aceros del Norte", "$4.00" }, Textos(lHtml, "totalProveedores", "proveedor0", "precioUltimaCompra"));

        // The months are a preference: the page opens again with them.
        lHtml = lSitio.Get("/ExistenciasPrecios/ActionInicial?idarticulo=5");
        Assert.Equal("1 proveedor", TmspSitio.Texto(lHtml, "totalProveedores"));
        lHtml = lSitio.Post(Regex.Match(lHtml, "href=\"([^\"]*)\" id=\"ligaEnviarCorreo\"").Groups[1].Value);
        Assert.Equal("Información de artículo", Regex.Match(lHtml, "id=\"txtbxAsunto\"[^>]*value=\"([^\"]*)\"").Groups[1].Value);
        // A new subject each run lets Anexo find this mail alone.
        string lAsunto = "Articulo " + Guid.NewGuid().ToString("N");
        lHtml = lSitio.Post("/ExistenciasPrecios/ActionProcesarEnviarCorreo", ("CuentaCorreoId", "1"), ("Para", "compras@empresa.example"), ("Asunto", lAsunto));
        Assert.Equal("Tornillo", TmspSitio.Texto(lHtml, "nombreArticulo"));
        string lPagina = TmspCorreoRecogido.Anexo(lAsunto);
        Assert.Equal(new[] { "22", "1 proveedor" }, Textos(lPagina, "existenciaGral", "totalProveedores"));
        // The mailed copy shows the filter disabled and has no send link.
        Assert.Matches("<input disabled=\"true\" id=\"UltimosMeses\"", lPagina);
        Assert.DoesNotContain("ligaEnviarCorreo", lPagina);
      }
    }

    [Fact]
    public void CadaPanelDelArticuloPideSuPrivilegio()
    {
      using (TmspSitio lSitio = Entrar("C20", "C24", "C21"))
      {
        string lHtml = lSitio.Get("/ExistenciasPrecios/ActionInicial?idarticulo=5");
        // With C20, C24 and C21, only the existence and warehouses show; prices and purchases are
        // left out.
        Assert.Equal(new[] { "22", "General", null, null, null }, Textos(lHtml, "existenciaGral", "almacen0", "precioLista", "lista0", "totalProveedores"));
      }
      using (TmspSitio lSitio = Entrar("C20", "C22", "C23"))
      {
        // Without C24 the page itself is refused, whatever panel privileges are held.
        lSitio.Get("/ExistenciasPrecios/ActionInicial?idarticulo=5");
        Assert.Equal("/", lSitio.UltimaRuta);
      }
    }
  }
}
