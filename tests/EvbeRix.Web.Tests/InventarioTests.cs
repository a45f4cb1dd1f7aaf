using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

namespace EvbeRix.Web.Tests
{
  /// <summary>
  /// A company whose costing method is the average cost, with stock movements of last year (Y):
  /// "Tornillo" (line "Tornillería") enters 10 at 2 on 10/01/Y and 10 at 4 on 10/02/Y into "General"
  /// and 5 leave on 10/03/Y (15 left: 45 at average cost, 50 PEPS, 40 UEPS, 60 last cost), and 7 at 1
  /// entered "Sucursal" on 01/06/Y-1; "Martillo" (line "Herramientas") enters 3 at 100 into
  /// "Sucursal" on 01/02/Y.
  /// </summary>
  public class TmspEmpresaInventario : TmspEmpresaPrueba
  {
    public static readonly int Anio = DateTime.Today.Year - 1;

    public TmspEmpresaInventario()
    {
      using (FbConnection lConexion = Admin.ConectarEmpresa(NombreCorto))
      {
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
      }
    }
  }

  /// <summary>Mail the site left in its pickup folder (appSetting CorreoCarpetaRecogida).</summary>
  public static class TmspCorreoRecogido
  {
    /// <summary>The HTML page attached to the mail with this (plain ASCII) subject.</summary>
    public static string Anexo(string AAsunto)
    {
      string lWebConfig = TmspEmpresaPrueba.BuscarWebConfig();
      string lCarpeta = XDocument.Load(lWebConfig).Descendants("add").Single(e => (string)e.Attribute("key") == "CorreoCarpetaRecogida").Attribute("value").Value;
      string lCorreo = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(lWebConfig), lCarpeta), "*.eml")
        .Select(File.ReadAllText).Single(c => c.Contains("Subject: " + AAsunto));
      Match lAnexo = Regex.Match(lCorreo, "filename=[^\\r\\n]+\\r?\\n(?:[^\\r\\n]+\\r?\\n)*\\r?\\n([A-Za-z0-9+/=\\r\\n]+)");
      return Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Replace(lAnexo.Groups[1].Value, "\\s", "")));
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

    private static string[] Textos(string AHtml, params string[] AIds)
    {
      return AIds.Select(i => TmspSitio.Texto(AHtml, i)).ToArray();
    }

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
        lHtml = lSitio.Post("/InventarioActual/ActionProcesarParametros", ("TipoValuacionSeleccionado", AValuacion), ("InventarioEnSeleccionado", "Valor"),
          ("DetallarPorChecked", "true"), ("DetallarPorSeleccionado", "Almacén"));
        Assert.Equal(new[] { "Valuación: " + AValuacion, ATotal, "General", AGeneral, "Sucursal", "307" },
          Textos(lHtml, "encabezado0", "totalInventario", "detNombre0", "detCantidad0", "detNombre1", "detCantidad1"));
      }
    }
    private static (string, string)[] ParametrosAnio(int AAnio, string AAnalizarPor, string AIdFiltro)
    {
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
        Assert.Equal(DateTime.Today.Year.ToString(), Regex.Match(lSitio.Get("/InventarioAnio/ActionParametros?consulta=default&tipoconsulta=todos"), "id=\"spnbxAnio\"[^>]*value=\"(\\d+)\"").Groups[1].Value);
        string lHtml = lSitio.Post("/InventarioAnio/ActionRefrescarFiltros", ParametrosAnio(lAnio, "Almacén", "5"));
        Assert.Matches("<option value=\"1\">General</option>\\s*<option value=\"2\">Sucursal</option>", lHtml);

        // "Línea de artículos" filters by the line: only Tornillo, in both warehouses.
        lHtml = lSitio.Post("/InventarioAnio/ActionProcesarParametros", ParametrosAnio(lAnio, "Línea de artículos", "5"));
        Assert.Equal(new[] { "Línea: Tornillería", "31/12/" + lAnio, "52", "7", "643" }, Textos(lHtml, "encabezado1", "fechaFinal", "totalActual", "totalAnterior", "percTotal"));
        Assert.Equal(new[] { "Enero", "27", "0", "100.00", "67", "52", "Diciembre", "52", "7", "642.86" },
          Textos(lHtml, "mes0", "actual0", "anterior0", "perc0", "actual1", "actual2", "mes11", "actual11", "anterior11", "perc11"));

        lHtml = lSitio.Post("/InventarioAnio/ActionProcesarFavorita", ("NombreFavorita", "Tornillería del año"));
        Assert.NotNull(TmspSitio.Texto(lHtml, "ligaEliminarFavorita"));
        lHtml = lSitio.Get("/InventarioAnio/ActionEnviarCorreo");
        lHtml = lSitio.Post("/InventarioAnio/ActionProcesarEnviarCorreo", ("CuentaCorreoId", "1"), ("Para", "jefe@empresa.example"), ("Asunto", "Anual " + lUsuario));
        Assert.Equal("52", TmspSitio.Texto(lHtml, "totalActual"));
        string lPagina = TmspCorreoRecogido.Anexo("Anual " + lUsuario);
        Assert.Equal("52", TmspSitio.Texto(lPagina, "actual11"));
        Assert.Single(Regex.Matches(lPagina, "<img src=\"data:image/gif;base64,[A-Za-z0-9+/=]+\"/>"));

        // The running year ends today: its months after this one are left out.
        lHtml = lSitio.Post("/InventarioAnio/ActionProcesarParametros", ParametrosAnio(DateTime.Today.Year, "Línea de artículos", "5"));
        Assert.Equal(DateTime.Today.Month, Regex.Matches(lHtml, "id=\"mes\\d+\"").Count);
      }

      using (var lOtraSesion = new TmspSitio())
      {
        lOtraSesion.Entrar(lUsuario, "clave", FEmpresa.Id);
        Match lLiga = Regex.Match(lOtraSesion.Get("/MenuConsultas/MenuBrowse"), "href=\"(/InventarioAnio/ActionMostrarConsultaFavorita\\?consulta=[0-9a-f-]+)\">Tornillería del año<");
        Assert.Equal(new[] { "Tornillería del año", "52", "7" }, Textos(lOtraSesion.Get(lLiga.Groups[1].Value), "tituloConsulta", "totalActual", "totalAnterior"));
      }
    }
  }
}

