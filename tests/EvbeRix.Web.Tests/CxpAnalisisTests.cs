/*
 * Seeds a payables company with four charges from two suppliers and checks the payables analysis
 * through the site. It covers totals and day ranges, period validation, favorites, mail with
 * inline charts, and hiding the query in the consultation menu. TmspEmpresaCxp is shared by the
 * tests of CxpAnalisisTests and is also the base of TmspEmpresaBancos, so its rows exist in that
 * company too. Consultar creates a fresh user, opens the default query and posts the periods. It
 * returns the logged-in session and the result page for the test to inspect and dispose.
 */
using System;
using System.Text.RegularExpressions;
using FirebirdSql.Data.FirebirdClient;
using Xunit;
using static EvbeRix.Web.Tests.TmspSitio;

namespace EvbeRix.Web.Tests
{
  /// <summary>
  /// A company with payables in the local currency (MONEDA_ID 1): supplier A (type "Nacionales")
  /// owes 1000 due 100 days ago and 500 due in 20 days; supplier B owes 300 due 45 days ago and
  /// 200 due in 45 days. Totals 2000: 1300 overdue, 700 upcoming.
  /// </summary>
  public class TmspEmpresaCxp : TmspEmpresaPrueba
  {
    /// <summary>
    /// Each charge gets one amount line that credits itself and one due date at 100%, so its whole
    /// amount falls into a single range.
    /// </summary>
    public TmspEmpresaCxp()
    {
      using (FbConnection lConexion = Admin.ConectarEmpresa(NombreCorto))
      {
        // Type 1 is the filter used when FiltrarPorChecked is "true". Supplier B has no type, so
        // that filter keeps only supplier A.
        Ejecutar(lConexion, "INSERT INTO TIPOS_PROV (TIPO_PROV_ID, NOMBRE) VALUES (1, 'Nacionales')");
        // The mail test checks that this account is the sender.
        Ejecutar(lConexion, "INSERT INTO CUENTAS_CORREO (CUENTA_CORREO_ID, CORREO) VALUES (1, 'cxp@empresa.example')");
        Ejecutar(lConexion, "INSERT INTO PROVEEDORES (PROVEEDOR_ID, NOMBRE, MONEDA_ID, TIPO_PROV_ID) VALUES (@ID, @NOMBRE, 1, @TIPO)",
          ("ID", 1), ("NOMBRE", "Proveedor A"), ("TIPO", 1));
        Ejecutar(lConexion, "INSERT INTO PROVEEDORES (PROVEEDOR_ID, NOMBRE, MONEDA_ID, TIPO_PROV_ID) VALUES (@ID, @NOMBRE, 1, @TIPO)",
          ("ID", 2), ("NOMBRE", "Proveedor B"), ("TIPO", null));
        // (charge, supplier, days from today of the charge, days from today it falls due, amount)
        foreach (var (lCargo, lProveedor, lFecha, lVence, lImporte) in new[] { (1, 1, -100, -100, 1000), (2, 1, -10, 20, 500), (3, 2, -45, -45, 300), (4, 2, -5, 45, 200) })
        {
          // The folio is "F" plus the id, for example "F2". Charge 2 is dated 10 days back but
          // falls due in 20 days, so it counts as upcoming.
          Ejecutar(lConexion, "INSERT INTO DOCTOS_CP (DOCTO_CP_ID, CONCEPTO_CP_ID, FOLIO, NATURALEZA_CONCEPTO, FECHA, PROVEEDOR_ID) VALUES (@ID, 1, @FOLIO, 'C', DATEADD(@DIAS DAY TO CURRENT_DATE), @PROV)",
            ("ID", lCargo), ("FOLIO", "F" + lCargo), ("DIAS", lFecha), ("PROV", lProveedor));
          Ejecutar(lConexion, "INSERT INTO IMPORTES_DOCTOS_CP (IMPTE_DOCTO_CP_ID, DOCTO_CP_ID, TIPO_IMPTE, DOCTO_CP_ACR_ID, IMPORTE) VALUES (@ID, @ID, 'C', @ID, @IMPORTE)",
            ("ID", lCargo), ("IMPORTE", lImporte));
          Ejecutar(lConexion, "INSERT INTO VENCIMIENTOS_CARGOS_CP (DOCTO_CP_ID, FECHA_VENCIMIENTO, PCTJE_VEN) VALUES (@ID, DATEADD(@DIAS DAY TO CURRENT_DATE), 100)",
            ("ID", lCargo), ("DIAS", lVence));
        }
      }
    }
  }

  public class CxpAnalisisTests : IClassFixture<TmspEmpresaCxp>
  {
    private readonly TmspEmpresaCxp FEmpresa;

    public CxpAnalisisTests(TmspEmpresaCxp AEmpresa)
    {
      FEmpresa = AEmpresa;
    }

    /// <summary>A user with C10 logged in, on the payables analysis run with the periods given.</summary>
    private TmspSitio Consultar(string ADiasVencidos, string ADiasPorVencer, out string AHtml, out string AUsuario)
    {
      // Each call makes a new user, so favorites and menu settings saved by one test are not seen
      // by another.
      AUsuario = FEmpresa.CrearUsuario("clave", "C10");
      var lSitio = new TmspSitio();
      lSitio.Entrar(AUsuario, "clave", FEmpresa.Id);
      Assert.Equal("Cuentas por pagar", TmspSitio.Texto(lSitio.Get("/CxpAnalisis/ActionParametros?consulta=default&tipoconsulta=todos"), "tituloConsulta"));
      // With FiltrarPorChecked "false" the posted filter id 1 is ignored and both suppliers count.
      AHtml = lSitio.Post("/CxpAnalisis/ActionProcesarParametros", ("DiasVencidos", ADiasVencidos), ("DiasPorVencer", ADiasPorVencer),
        ("FiltrarPorChecked", "false"), ("IdFiltroSeleccionado", "1"), ("IdMonedaSeleccionada", "1"));
      return lSitio;
    }

    [Fact]
    public void ElAnalisisTotalizaYRepartePorRangosDeDias()
    {
      string lHtml, lUsuario;
      using (TmspSitio lSitio = Consultar("30", "30", out lHtml, out lUsuario))
      {
        // 2000 = 1000 + 500 + 300 + 200. Overdue 1300 = 1000 + 300, which is 65%. Upcoming 700 =
        // 500 + 200, which is 35%.
        Assert.Equal(new[] { "2,000", "1,300", "65.00%", "700", "35.00%" }, Textos(lHtml, "saldoActual", "saldoVencido", "percsaldoVencido", "saldoPorVencer", "percsaldoPorVencer"));
        // 300 at 45 days lands in 31–60. 1000 at 100 days lands beyond 60. Nothing is within 30
        // days.
        Assert.Equal(new[] { "0", "300", "1,000" }, Textos(lHtml, "vencido1", "vencido2", "vencido3"));
        // 500 due in 20 days lands in 1–30 and 200 due in 45 days lands in 31–60.
        Assert.Equal(new[] { "500", "200", "0" }, Textos(lHtml, "porVencer1", "porVencer2", "porVencer3"));
        Assert.Contains("/CxpAnalisis/GraficaVencido", lHtml);

        // Upcoming periods of another length are computed apart: 15 days moves both charges one range up.
        lHtml = lSitio.Post("/CxpAnalisis/ActionProcesarParametros", ("DiasVencidos", "30"), ("DiasPorVencer", "15"),
          ("FiltrarPorChecked", "true"), ("IdFiltroSeleccionado", "1"), ("IdMonedaSeleccionada", "1"));
        // With the type filter on, the header names the type.
        Assert.Equal("Tipo: Nacionales", TmspSitio.Texto(lHtml, "encabezadoTotales"));
        // Supplier A alone: 1500 = 1000 + 500. Its 1000 is in the last overdue range.
        Assert.Equal(new[] { "1,500", "1,000", "500" }, Textos(lHtml, "saldoActual", "vencido3", "porVencer2"));
      }
    }

    [Theory]
    [InlineData("0", "30", "El período de días vencidos no debe ser menor a 1.")]
    [InlineData("30", "366", "El período de días por vencer no debe ser mayor a 365.")]
    [InlineData("treinta", "30", "El período de días vencidos debe ser un valor numérico entero.")]
    public void UnPeriodoFueraDe1A365SeRechaza(string ADiasVencidos, string ADiasPorVencer, string AMensaje)
    {
      string lHtml, lUsuario;
      // Only the first result page matters; the returned session is just disposed.
      using (Consultar(ADiasVencidos, ADiasPorVencer, out lHtml, out lUsuario))
      {
        Assert.Equal(AMensaje, TmspSitio.Texto(lHtml, "error"));
        // A rejected period yields an error and no totals at all.
        Assert.Null(TmspSitio.Texto(lHtml, "saldoActual"));
      }
    }

    [Fact]
    public void UnaFavoritaSeAgregaApareceEnElMenuSeAbreYSeElimina()
    {
      string lHtml, lUsuario;
      using (TmspSitio lSitio = Consultar("30", "15", out lHtml, out lUsuario))
      {
        lHtml = lSitio.Post("/CxpAnalisis/ActionProcesarFavorita", ("NombreFavorita", "Proveedores a 15 días"));
        // A delete link on the result page marks the query as a saved favorite.
        Assert.NotNull(TmspSitio.Texto(lHtml, "ligaEliminarFavorita"));
        // Saving a second favorite under the same name is refused.
        Assert.Equal("Esta consulta favorita ya se encuentra registrada.",
          TmspSitio.Texto(lSitio.Post("/CxpAnalisis/ActionProcesarFavorita", ("NombreFavorita", "Proveedores a 15 días")), "error"));

        Match lLiga = Regex.Match(lSitio.Get("/MenuConsultas/MenuBrowse"), "href=\"(/CxpAnalisis/ActionMostrarConsultaFavorita\\?consulta=[^\"]+)\">Proveedores a 15 días<");
        Assert.True(lLiga.Success);
        using (var lOtraSesion = new TmspSitio())
        {
          lOtraSesion.Entrar(lUsuario, "clave", FEmpresa.Id);
          lHtml = lOtraSesion.Get(lLiga.Groups[1].Value);
          // The favorite kept the 30/15 periods without a filter. The total is 2000, and the 500
          // due in 20 days lands in the second 15-day range.
          Assert.Equal(new[] { "Proveedores a 15 días", "2,000", "500" }, Textos(lHtml, "tituloConsulta", "saldoActual", "porVencer2"));

          // The favorite is the current query in this session, so deleting it works here and leads
          // back to the menu.
          Assert.Contains("/MenuConsultas/MenuBrowse", lOtraSesion.Post("/CxpAnalisis/ActionEliminarFavorita"));
          Assert.DoesNotContain("Proveedores a 15 días", lOtraSesion.Get("/MenuConsultas/MenuBrowse"));
        }
      }
    }

    [Fact]
    public void ElCorreoDejaLaPaginaConSusGraficasEnLaCarpeta()
    {
      string lHtml, lUsuario, lAsunto;
      using (TmspSitio lSitio = Consultar("30", "30", out lHtml, out lUsuario))
      {
        lHtml = lSitio.Get("/CxpAnalisis/ActionEnviarCorreo");
        Assert.Equal("Cuentas por pagar", Regex.Match(lHtml, "id=\"txtbxAsunto\"[^>]*value=\"([^\"]*)\"").Groups[1].Value);
        // An empty recipient is rejected before anything is sent.
        Assert.Equal("Indique a quién se envía el correo.",
          TmspSitio.Texto(lSitio.Post("/CxpAnalisis/ActionProcesarEnviarCorreo", ("CuentaCorreoId", "1"), ("Para", ""), ("Asunto", "x")), "error"));
        lAsunto = "Analisis " + lUsuario;
        lHtml = lSitio.Post("/CxpAnalisis/ActionProcesarEnviarCorreo", ("CuentaCorreoId", "1"), ("Para", "jefe@empresa.example"), ("Asunto", lAsunto), ("Cuerpo", "Saldos"));
        // After sending, the analysis result page is shown again.
        Assert.Equal("2,000", TmspSitio.Texto(lHtml, "saldoActual"));
      }

      Assert.Contains("From: cxp@empresa.example", TmspCorreoRecogido.Correo(lAsunto));
      string lPagina = TmspCorreoRecogido.Anexo(lAsunto, "Cuentas por pagar \\d+\\.html");
      Assert.Equal("2,000", TmspSitio.Texto(lPagina, "saldoActual"));
      // The attached page embeds its three charts as base64 PNG data URIs instead of links.
      Assert.Equal(3, Regex.Matches(lPagina, "<img src=\"data:image/png;base64,[A-Za-z0-9+/=]+\"/>").Count);
    }

    [Fact]
    public void ApagarLaConsultaEnLaEdicionDelMenuLaOculta()
    {
      string lUsuario = FEmpresa.CrearUsuario("clave", "C10");
      using (var lSitio = new TmspSitio())
      {
        lSitio.Entrar(lUsuario, "clave", FEmpresa.Id);
        Assert.Contains("id=\"PREDCxpAnalisis\"", lSitio.Get("/MenuConsultas/MenuBrowse"));
        // Saving the edition with the payables preference off hides its entry, and the browse menu
        // comes back.
        string lHtml = lSitio.Post("/MenuConsultas/ActionGuardar", ("PrefVentasPeriodo", "true"), ("PrefCuentasPorPagar", "false"));
        Assert.Equal("/MenuConsultas/MenuBrowse", lSitio.UltimaRuta);
        Assert.DoesNotContain("id=\"PREDCxpAnalisis\"", lHtml);
        Assert.Contains("id=\"PREDVentasPeriodo\"", lHtml);
        // The edition page reflects the saved checkboxes.
        lHtml = lSitio.Get("/MenuConsultas/MenuEdicion");
        Assert.Matches("<input checked=\"checked\"[^>]*id=\"PrefVentasPeriodo\"", lHtml);
        Assert.DoesNotMatch("<input checked=\"checked\"[^>]*id=\"PrefCuentasPorPagar\"", lHtml);
      }
      // Without C10 the edition is not saved.
      string lSinMenu = FEmpresa.CrearUsuario("clave", "C20");
      using (var lSitio = new TmspSitio())
      {
        lSitio.Entrar(lSinMenu, "clave", FEmpresa.Id);
        lSitio.Post("/MenuConsultas/ActionGuardar", ("PrefVentasPeriodo", "true"), ("PrefCuentasPorPagar", "false"));
      }
      // Menu preferences live in OPCIONES under the key \EvbeRix\ followed by the user name. Zero
      // rows means the post by the user without C10 stored nothing.
      Assert.Equal(0, Convert.ToInt32(FEmpresa.Ejecutar("SELECT COUNT(*) FROM OPCIONES WHERE LLAVE = @LLAVE AND NOMBRE = 'MenuConsultasOcultas'", ("LLAVE", "\\EvbeRix\\" + lSinMenu))));
    }
  }
}
