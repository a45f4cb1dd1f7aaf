/*
 * Exercises the custom report pages of the running site against a fixture company seeded with
 * inventory movements and two report definitions. Each test logs in a fresh user, opens a report
 * through the query menu and posts the same form fields the page would. Helpers build those forms
 * and turn result rows into plain strings for comparison. Favourites and the mailed attachment are
 * checked across separate sessions and the site's mail pickup folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace EvbeRix.Web.Tests
{
  /// <summary>
  /// A company with inventory movements (10/01/2024 Tornillo 100, 15/01/2024 Tuerca 50, 01/02/2024 Tornillo
  /// 30, 20/02/2024 Arandela 500; one more, cancelled) and two custom reports: "Movimientos de inventario"
  /// (a date range, default January 2024, and a list of articles) and "Artículos A+Z" (no parameters, an image; its
  /// name goes in the menu's link as it is).
  /// </summary>
  public class TmspEmpresaReportes : TmspEmpresaPrueba
  {
    /// <summary>
    /// Base64 of the image stored with the second report; the test that opens it expects exactly
    /// this text back inside a data URI, so the bytes must come back unchanged.
    /// </summary>
    public const string cPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==";

    public TmspEmpresaReportes()
    {
      Ejecutar("INSERT INTO CUENTAS_CORREO (CUENTA_CORREO_ID, CORREO) VALUES (1, 'reportes@empresa.example')");
      foreach (var (lId, lNombre) in new[] { (1, "Tornillo"), (2, "Tuerca"), (3, "Arandela") })
        Ejecutar("INSERT INTO ARTICULOS (ARTICULO_ID, NOMBRE) VALUES (@ID, @NOMBRE)", ("ID", lId), ("NOMBRE", lNombre));
      // Movement 5 is cancelled and falls inside the default January range; only the query's
      // CANCELADO = 'N' filter keeps it out, which is why January yields two rows rather than
      // three.
      foreach (var (lId, lArticulo, lFecha, lUnidades, lCancelado) in new[] {
        (1, 1, "2024-01-10", 100, "N"), (2, 2, "2024-01-15", 50, "N"), (3, 1, "2024-02-01", 30, "N"), (4, 3, "2024-02-20", 500, "N"), (5, 2, "2024-01-20", 7, "S") })
        Ejecutar("INSERT INTO MOVTOS_IN (MOVTO_IN_ID, ARTICULO_ID, ALMACEN_ID, FECHA, NATURALEZA, UNIDADES, CANCELADO) VALUES (@ID, @ART, 1, @FECHA, 'E', @UNIDADES, @CANCELADO)",
          ("ID", lId), ("ART", lArticulo), ("FECHA", DateTime.Parse(lFecha)), ("UNIDADES", lUnidades), ("CANCELADO", lCancelado));
      // The query returns every uncancelled movement; the date range and article list take effect
      // through the parameter rows below, matched on FECHA and on the ARTICULO alias.
      Ejecutar("INSERT INTO REPORTES_PERS (REPORTE_ID, NOMBRE, CONSULTA, ESTILO, ANCHO) VALUES (1, 'Movimientos de inventario', @CONSULTA, '.TablaReporte td { padding: 2px; }', 400)",
        ("CONSULTA", "SELECT M.FECHA, A.NOMBRE AS ARTICULO, M.UNIDADES FROM MOVTOS_IN M JOIN ARTICULOS A ON A.ARTICULO_ID = M.ARTICULO_ID WHERE M.CANCELADO = 'N' ORDER BY M.FECHA"));
      // VALOR and VALOR2 are the start and end offered when the report is opened before any values
      // have been used.
      Ejecutar("INSERT INTO REPORTES_PERS_PARAMS (REPORTE_ID, POSICION, NOMBRE, NOMBRE_IMP, TIPO, OPERADOR, CAMPO, VALOR, VALOR2) VALUES (1, 1, 'FECHAS', 'Fecha', 'FECHA', 'ENTRE', 'FECHA', '01/01/2024', '31/01/2024')");
      Ejecutar("INSERT INTO REPORTES_PERS_PARAMS (REPORTE_ID, POSICION, NOMBRE, NOMBRE_IMP, TIPO, OPERADOR, CAMPO) VALUES (1, 2, 'ARTICULOS', 'Artículo', 'TEXTO', 'EN', 'ARTICULO')");
      // Report 2 has no parameter rows, so opening it runs the query at once; the '+' in its name
      // is why Liga escapes the text it searches for.
      Ejecutar("INSERT INTO REPORTES_PERS (REPORTE_ID, NOMBRE, CONSULTA, IMAGEN) VALUES (2, 'Artículos A+Z', 'SELECT NOMBRE FROM ARTICULOS ORDER BY NOMBRE', @IMAGEN)",
        ("IMAGEN", Convert.FromBase64String(cPng)));
    }
  }

  public class ReportesPersTests : IClassFixture<TmspEmpresaReportes>
  {
    private const string cMovimientos = "Movimientos de inventario";
    private readonly TmspEmpresaReportes FEmpresa;

    public ReportesPersTests(TmspEmpresaReportes AEmpresa)
    {
      FEmpresa = AEmpresa;
    }

    /// <summary>A new user with C10, logged in.</summary>
    private TmspSitio Entrar(out string AUsuario)
    {
      // A new user per test keeps favourites and remembered values of one test out of another.
      AUsuario = FEmpresa.CrearUsuario("clave", "C10");
      var lSitio = new TmspSitio();
      lSitio.Entrar(AUsuario, "clave", FEmpresa.Id);
      return lSitio;
    }

    /// <summary>The address of the query menu's link with that text.</summary>
    private static string Liga(TmspSitio ASitio, string ATexto)
    {
      // The menu is fetched afresh on each call, so it reflects favourites just added or removed;
      // a missing link gives null, which the tests use to assert absence.
      Match lLiga = Regex.Match(ASitio.Get("/MenuConsultas/MenuBrowse"), "href=\"([^\"]*)\">" + Regex.Escape(ATexto) + "<");
      return lLiga.Success ? lLiga.Groups[1].Value : null;
    }

    /// <summary>The rows of the report shown: the texts of each row's cells, joined by a space.</summary>
    private static string[] Renglones(string AHtml)
    {
      // Only rows whose first child is a td match, so header rows are skipped; since . stops at
      // line breaks, a row must sit on one line. Cells Tornillo and 100.00 give "Tornillo 100.00".
      return Regex.Matches(AHtml, "<tr>(<td.*?)</tr>").Select(r => string.Join(" ", Regex.Matches(r.Groups[1].Value, "<td[^>]*>(.*?)</td>").Select(c => c.Groups[1].Value))).ToArray();
    }

    /// <summary>The parameter form of "Movimientos de inventario" as the page posts it.</summary>
    private static (string, string)[] Parametros(string ADesde, string AHasta, bool ATodas, params string[] AArticulos)
    {
      var lCampos = new List<(string, string)> {
        ("ListaParams[0].HiddenNumeroParam", "0"), ("ListaParams[0].TrTodosParamVisible", "True"), ("ListaParams[0].Clndr1ParamFechaString", ADesde),
        ("ListaParams[0].Clndr2ParamFechaString", AHasta), ("ListaParams[0].ChckbxTodosParamChecked", ATodas ? "true" : "false"),
        ("ListaParams[1].HiddenNumeroParam", "1"), ("ListaParams[1].TrTodosParamVisible", "True"), ("ListaParams[1].ChckbxTodosParamChecked", "false") };
      for (int i = 0; i < AArticulos.Length; i++)
        lCampos.Add(("ListaParams[1].LstParam.Elementos[" + i + "]", AArticulos[i]));
      return lCampos.ToArray();
    }

    /// <summary>"Agregar" of the list of articles, with AElemento typed and AElementos already in the list.</summary>
    private static (string, string)[] Agregar(string AElemento, params string[] AElementos)
    {
      // The dates stay fixed because adding to the list only needs the form to round-trip.
      // NumParamEvento 1 aims the event at the article list, and the invalid-character list and
      // its message are posted here, matching the error expected for "A&B".
      return Parametros("01/01/2024", "31/01/2024", false, AElementos).Concat(new[] {
        ("NumParamEvento", "1"), ("DvParamsVisible", "True"), ("ListaParams[1].DivUnParamVisible", "True"), ("ListaParams[1].LstParamVisible", "True"),
        ("ListaParams[1].LstParam.Elemento", AElemento), ("ListaParams[1].LstParam.HiddenTipoElemento", "lmntypString"), ("ListaParams[1].LstParam.TamanoMaxCadena", "50"),
        ("ListaParams[1].LstParam.HiddenCaracteresNoValidos", "&,#,\""), ("ListaParams[1].LstParam.MensajeErrorCaracteresNoValidos", "Caracter no permitido") }).ToArray();
    }

    [Fact]
    public void UnReporteConRangoDeFechasYListaGeneraLosRenglonesDeEsosDatos()
    {
      string lUsuario;
      using (TmspSitio lSitio = Entrar(out lUsuario))
      {
        string lLiga = Liga(lSitio, cMovimientos);
        string lHtml = lSitio.Get(lLiga);
        Assert.Equal(cMovimientos, TmspSitio.Texto(lHtml, "tituloConsulta"));
        Assert.Matches("id=\"ListaParams_0__Clndr2ParamFechaString\"[^>]*value=\"31/01/2024\"", lHtml);
        Assert.Contains("Artículo está en la lista:", lHtml);

        // Tornillo is already listed and Tuerca is typed, so Tuerca must come back as the second
        // element.
        lHtml = lSitio.Post("/ReportesPers/ActionAnadirItemLista", Agregar("Tuerca", "Tornillo"));
        Assert.Matches("name=\"ListaParams\\[1\\]\\.LstParam\\.Elementos\\[1\\]\"[^>]*value=\"Tuerca\"", lHtml);
        // Through February with both articles: Arandela's movement is dropped by the list and the
        // cancelled one by the query, leaving three rows in date order.
        lHtml = lSitio.Post("/ReportesPers/ActionProcesarParametros", Parametros("01/01/2024", "29/02/2024", false, "Tornillo", "Tuerca"));
        Assert.Equal(new[] { "10/01/2024 Tornillo 100.00", "15/01/2024 Tuerca 50.00", "01/02/2024 Tornillo 30.00" }, Renglones(lHtml));

        // Opened again, the report offers the values last used.
        lHtml = lSitio.Get(lLiga);
        Assert.Matches("id=\"ListaParams_0__Clndr2ParamFechaString\"[^>]*value=\"29/02/2024\"", lHtml);
        Assert.Matches("name=\"ListaParams\\[1\\]\\.LstParam\\.Elementos\\[1\\]\"[^>]*value=\"Tuerca\"", lHtml);
      }
    }

    [Fact]
    public void UnReporteSinParametrosSeGeneraAlAbrirloConSuImagen()
    {
      string lUsuario;
      using (TmspSitio lSitio = Entrar(out lUsuario))
      {
        string lHtml = lSitio.Get(Liga(lSitio, "Artículos A+Z"));
        Assert.Equal(new[] { "Arandela", "Tornillo", "Tuerca" }, Renglones(lHtml));
        Assert.Contains("<img src=\"data:image/png;base64," + TmspEmpresaReportes.cPng + "\"", lHtml);
        Assert.Null(TmspSitio.Texto(lHtml, "ligaParametros"));
      }
    }

    [Fact]
    public void UnParametroInvalidoSeRechazaSalvoQueSePidanTodos()
    {
      string lUsuario;
      using (TmspSitio lSitio = Entrar(out lUsuario))
      {
        lSitio.Get(Liga(lSitio, cMovimientos));
        // 31/02 is not a real day, so the range is refused and no rows are produced.
        string lHtml = lSitio.Post("/ReportesPers/ActionProcesarParametros", Parametros("01/01/2024", "31/02/2024", false));
        Assert.StartsWith("El parámetro Fecha no es una fecha válida.", TmspSitio.Texto(lHtml, "error"));
        Assert.Empty(Renglones(lHtml));
        Assert.Equal("Caracter no permitido", TmspSitio.Texto(lSitio.Post("/ReportesPers/ActionAnadirItemLista", Agregar("A&B")), "error"));

        // "Todos" takes every date, whatever is typed.
        lHtml = lSitio.Post("/ReportesPers/ActionProcesarParametros", Parametros("", "31/02/2024", true));
        Assert.Equal(4, Renglones(lHtml).Length);
      }
    }

    [Fact]
    public void UnaFavoritaSeGuardaSeAbreDesdeElMenuYSeElimina()
    {
      string lUsuario;
      using (TmspSitio lSitio = Entrar(out lUsuario))
      {
        lSitio.Get(Liga(lSitio, cMovimientos));
        foreach (var (lNombre, lHasta) in new[] { ("Enero", "31/01/2024"), ("Enero y febrero", "29/02/2024") })
        {
          lSitio.Post("/ReportesPers/ActionProcesarParametros", Parametros("01/01/2024", lHasta, false));
          Assert.Null(TmspSitio.Texto(lSitio.Post("/ReportesPers/ActionProcesarFavorita", ("NombreFavorita", lNombre)), "error"));
        }
        // Enero is saved again while the current parameters are the second favourite's, so the
        // refusal rests at least on the name.
        Assert.Equal("Esta consulta favorita ya se encuentra registrada.",
          TmspSitio.Texto(lSitio.Post("/ReportesPers/ActionProcesarFavorita", ("NombreFavorita", "Enero")), "error"));
        Assert.NotNull(Liga(lSitio, "Enero y febrero"));
      }

      using (var lSitio = new TmspSitio())
      {
        // A new session of the same user still finds both favourites, so they are kept with the
        // user, not with the session that saved them.
        lSitio.Entrar(lUsuario, "clave", FEmpresa.Id);
        string lHtml = lSitio.Get(Liga(lSitio, "Enero"));
        Assert.Equal("Enero", TmspSitio.Texto(lHtml, "tituloConsulta"));
        // The favourite brings back its January range, so only two rows appear, titled with the
        // favourite's name.
        Assert.Equal(new[] { "10/01/2024 Tornillo 100.00", "15/01/2024 Tuerca 50.00" }, Renglones(lHtml));
        // Shown again (Cancelar, after the e-mail) it is still the favourite.
        Assert.NotNull(TmspSitio.Texto(lSitio.Get("/ReportesPers/ActionConsulta"), "ligaEliminarFavorita"));

        // Deleting returns to the menu, where only this one of the two favourites is gone.
        Assert.Contains("/MenuConsultas/MenuBrowse", lSitio.Post("/ReportesPers/ActionEliminarFavorita"));
        Assert.Null(Liga(lSitio, "Enero"));
        Assert.NotNull(Liga(lSitio, "Enero y febrero"));
      }
    }

    [Fact]
    public void LaFavoritaDeUnReporteQueYaNoExisteSeEliminaAlAbrirla()
    {
      // A random suffix keeps the name unique in the shared fixture, since the name is what finds
      // it for its parameter row and its deletion.
      string lReporte = "Temporal " + Guid.NewGuid().ToString("N").Substring(0, 8);
      FEmpresa.Ejecutar("INSERT INTO REPORTES_PERS (REPORTE_ID, NOMBRE, CONSULTA) VALUES ((SELECT MAX(REPORTE_ID) + 1 FROM REPORTES_PERS), @NOMBRE, 'SELECT NOMBRE FROM ARTICULOS ORDER BY NOMBRE')",
        ("NOMBRE", lReporte));
      FEmpresa.Ejecutar("INSERT INTO REPORTES_PERS_PARAMS (REPORTE_ID, POSICION, NOMBRE, NOMBRE_IMP, TIPO, OPERADOR, CAMPO) SELECT REPORTE_ID, 1, 'INICIO', 'Nombre', 'TEXTO', 'COMIENZA', 'NOMBRE' FROM REPORTES_PERS WHERE NOMBRE = @NOMBRE",
        ("NOMBRE", lReporte));
      string lUsuario;
      using (TmspSitio lSitio = Entrar(out lUsuario))
      {
        lSitio.Get(Liga(lSitio, lReporte));
        // Only the text field is posted; COMIENZA on NOMBRE with "T" keeps Tornillo and Tuerca and
        // drops Arandela.
        string lHtml = lSitio.Post("/ReportesPers/ActionProcesarParametros", ("ListaParams[0].HiddenNumeroParam", "0"), ("ListaParams[0].TxtbxParamText", "T"));
        Assert.Equal(new[] { "Tornillo", "Tuerca" }, Renglones(lHtml));
        lSitio.Post("/ReportesPers/ActionProcesarFavorita", ("NombreFavorita", "Con T"));
        string lFavorita = Liga(lSitio, "Con T");

        // The definition is removed directly in the database, leaving the favourite saved above
        // pointing at nothing.
        FEmpresa.Ejecutar("DELETE FROM REPORTES_PERS WHERE NOMBRE = @NOMBRE", ("NOMBRE", lReporte));
        Assert.Equal("No fue posible generar la consulta favorita debido a que su definición ya no existe en el Reporteador. La consulta favorita será eliminada.",
          TmspSitio.Texto(lSitio.Get(lFavorita), "error"));
      }
      using (var lSitio = new TmspSitio())
      {
        lSitio.Entrar(lUsuario, "clave", FEmpresa.Id);
        Assert.Null(Liga(lSitio, "Con T"));
      }
    }

    [Fact]
    public void ElCorreoLlevaElReporteComoAnexo()
    {
      string lUsuario, lAsunto;
      using (TmspSitio lSitio = Entrar(out lUsuario))
      {
        lSitio.Get(Liga(lSitio, cMovimientos));
        lSitio.Post("/ReportesPers/ActionProcesarParametros", Parametros("01/01/2024", "31/01/2024", false, "Tornillo"));
        string lHtml = lSitio.Get("/ReportesPers/ActionEnviarCorreo");
        Assert.Equal(cMovimientos, Regex.Match(lHtml, "id=\"txtbxAsunto\"[^>]*value=\"([^\"]*)\"").Groups[1].Value);
        // The user's name makes the subject unique, which TmspCorreoRecogido.Correo needs because
        // it expects exactly one matching mail in the pickup folder.
        lAsunto = "Reporte " + lUsuario;
        lHtml = lSitio.Post("/ReportesPers/ActionProcesarEnviarCorreo", ("CuentaCorreoId", "1"), ("Para", "jefe@empresa.example"), ("Asunto", lAsunto), ("Cuerpo", "Movimientos"));
        Assert.Equal(new[] { "10/01/2024 Tornillo 100.00" }, Renglones(lHtml));
      }

      // The attachment's name is the report name plus digits, matched as a pattern; the page
      // carries the same row but no send-by-mail link.
      string lPagina = TmspCorreoRecogido.Anexo(lAsunto, "Movimientos de inventario \\d+\\.html");
      Assert.Equal(new[] { "10/01/2024 Tornillo 100.00" }, Renglones(lPagina));
      Assert.DoesNotContain("ligaEnviarCorreo", lPagina);
    }
  }
}
