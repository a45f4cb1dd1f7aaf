using System.Linq;
using System.Text.RegularExpressions;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

namespace EvbeRix.Web.Tests
{
  /// <summary>
  /// A company for the cards. Suppliers: 1 "Aceros del Norte" (key ACE01, contact Juan Pérez), owes
  /// 1000 + 160 tax bought today and 500 bought a year ago; 2 "Papelería Central" in US$, suspended
  /// ("Entregas tardías"). Clients: 1 "Comercial Norte" (key CN-1, contact Ana Ruiz), owes 1160;
  /// 2 "Distribuidora Sur" in US$, suspended ("Cheques devueltos"); 3 "Comercial Norteña".
  /// </summary>
  public class TmspEmpresaFichas : TmspEmpresaPrueba
  {
    public TmspEmpresaFichas()
    {
      using (FbConnection lConexion = Admin.ConectarEmpresa(NombreCorto))
      {
        Ejecutar(lConexion, "INSERT INTO MONEDAS (MONEDA_ID, NOMBRE, SIMBOLO) VALUES (2, 'Dólar', 'US$')");
        Ejecutar(lConexion, "INSERT INTO PROVEEDORES (PROVEEDOR_ID, NOMBRE, CONTACTO1, CALLE, TELEFONO1, EMAIL, MONEDA_ID) VALUES (1, 'Aceros del Norte', 'Juan Pérez', 'Hidalgo 10', '555-1234', 'ventas@aceros.example', 1)");
        Ejecutar(lConexion, "INSERT INTO PROVEEDORES (PROVEEDOR_ID, NOMBRE, MONEDA_ID, ESTATUS, CAUSA_SUSP) VALUES (2, 'Papelería Central', 2, 'S', 'Entregas tardías')");
        Ejecutar(lConexion, "INSERT INTO CLAVES_PROVEEDORES (CLAVE_PROV, PROVEEDOR_ID) VALUES ('ACE01', 1)");
        foreach (var (lId, lFecha, lImporte, lImpuesto) in new[] { (1, "CURRENT_DATE", 1000, 160), (2, "DATEADD(-1 YEAR TO CURRENT_DATE)", 500, 0) })
        {
          Ejecutar(lConexion, "INSERT INTO DOCTOS_CP (DOCTO_CP_ID, CONCEPTO_CP_ID, FOLIO, NATURALEZA_CONCEPTO, FECHA, PROVEEDOR_ID) VALUES (@ID, 1, @ID, 'C', " + lFecha + ", 1)", ("ID", lId));
          Ejecutar(lConexion, "INSERT INTO IMPORTES_DOCTOS_CP (IMPTE_DOCTO_CP_ID, DOCTO_CP_ID, TIPO_IMPTE, DOCTO_CP_ACR_ID, IMPORTE, IMPUESTO) VALUES (@ID, @ID, 'C', @ID, @IMPORTE, @IMPUESTO)",
            ("ID", lId), ("IMPORTE", lImporte), ("IMPUESTO", lImpuesto));
        }

        Ejecutar(lConexion, "INSERT INTO CLIENTES (CLIENTE_ID, NOMBRE, MONEDA_ID, CONTACTO1) VALUES (1, 'Comercial Norte', 1, 'Ana Ruiz')");
        Ejecutar(lConexion, "INSERT INTO CLIENTES (CLIENTE_ID, NOMBRE, MONEDA_ID, ESTATUS, CAUSA_SUSP) VALUES (2, 'Distribuidora Sur', 2, 'S', 'Cheques devueltos')");
        Ejecutar(lConexion, "INSERT INTO CLIENTES (CLIENTE_ID, NOMBRE, MONEDA_ID) VALUES (3, 'Comercial Norteña', 1)");
        Ejecutar(lConexion, "INSERT INTO CLAVES_CLIENTES (CLAVE_CLIENTE, CLIENTE_ID) VALUES ('CN-1', 1)");
        Ejecutar(lConexion, "INSERT INTO DIRS_CLIENTES (DIR_CLI_ID, CLIENTE_ID, CALLE, TELEFONO1, EMAIL, ES_DIR_PPAL) VALUES (1, 1, 'Juárez 5', '555-9876', 'compras@norte.example', 'S')");
        Ejecutar(lConexion, "INSERT INTO DOCTOS_CC (DOCTO_CC_ID, CONCEPTO_CC_ID, FOLIO, NATURALEZA_CONCEPTO, FECHA, CLIENTE_ID) VALUES (1, 1, 'V1', 'C', CURRENT_DATE, 1)");
        Ejecutar(lConexion, "INSERT INTO IMPORTES_DOCTOS_CC (IMPTE_DOCTO_CC_ID, DOCTO_CC_ID, TIPO_IMPTE, DOCTO_CC_ACR_ID, IMPORTE, IMPUESTO) VALUES (1, 1, 'C', 1, 1000, 160)");
      }
    }
  }

  public class FichasTests : IClassFixture<TmspEmpresaFichas>
  {
    private readonly TmspEmpresaFichas FEmpresa;

    public FichasTests(TmspEmpresaFichas AEmpresa)
    {
      FEmpresa = AEmpresa;
    }

    private TmspSitio Entrar(params string[] APrivilegios)
    {
      var lSitio = new TmspSitio();
      lSitio.Entrar(FEmpresa.CrearUsuario("clave", APrivilegios), "clave", FEmpresa.Id);
      return lSitio;
    }

    private static string[] Textos(string AHtml, params string[] AIds)
    {
      return AIds.Select(i => TmspSitio.Texto(AHtml, i)).ToArray();
    }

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
        Assert.Equal("[{\"value\":\"1\",\"label\":\"Aceros del Norte\"}]", lSitio.Get("/CRUDProveedor/GetProveedores?term=NORTE"));
        lSitio.Get("/CRUDProveedor/ActualizarPrefBusqueda?APref=clave");
        Assert.Equal("[{\"value\":\"1\",\"label\":\"ACE01\"}]", lSitio.Get("/CRUDProveedor/GetProveedores?term=ace0"));
        Assert.Contains("id=\"rbBusquedaClave\" value=\"clave\" data-url-pref=\"/CRUDProveedor/ActualizarPrefBusqueda\" checked=\"checked\"", lSitio.Get("/CRUDProveedor/ActionBusquedaInicial"));

        string lHtml = lSitio.Post("/CRUDProveedor/ActionRefrescarDatosProveedor", ("IdProveedor", "1"));
        Assert.Equal(new[] { "Aceros del Norte", "Juan Pérez", "ventas@aceros.example", "$1,660.00", "$1,000.00" },
          Textos(lHtml, "nombreProveedor", "nombreContacto", "correoContacto", "saldoActual", "comprasAnio"));
        Assert.Equal("Aceros del Norte", TmspSitio.Texto(lSitio.Get(Liga(lHtml, "ligaCuentasPorPagar")), "nombreProveedor"));
        Assert.Equal("/ComprasAnio/ActionParametros?consulta=default&tipoconsulta=proveedor&id=1", Liga(lHtml, "ligaComprasAnio"));
        Assert.DoesNotContain("razonesSusp", lHtml);

        lHtml = lSitio.Get("/CRUDProveedor/ActionCargarItem?AId=2");
        Assert.Contains("$0.00 </span> US$", lHtml);
        Assert.Contains("<div id=\"razonesSusp\" class=\"Error\"><ul><li>Proveedor suspendido de compras.</li><li>Entregas tardías</li></ul></div>", lHtml);
      }
    }

    [Fact]
    public void SinLosPrivilegiosDeCadaPanelLaFichaLoOcultaYSinElDeLaFichaVuelveAlInicio()
    {
      using (TmspSitio lSitio = Entrar("C40"))
      {
        string lHtml = lSitio.Get("/CRUDProveedor/ActionCargarItem?AId=1");
        Assert.Equal("Aceros del Norte", TmspSitio.Texto(lHtml, "nombreProveedor"));
        Assert.DoesNotContain("saldoActual", lHtml);
        Assert.DoesNotContain("comprasAnio", lHtml);
        Assert.Matches("id=\"ligas\">\\s*</ul>", lHtml);
      }
      using (TmspSitio lSitio = Entrar("C30"))
      {
        lSitio.Get("/CRUDProveedor/ActionBusquedaInicial");
        Assert.Equal("/", lSitio.UltimaRuta);
      }
    }
  }
}
