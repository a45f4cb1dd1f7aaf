/*
 * Drives the login page of the running site through TmspSitio sessions against one shared fixture
 * company. Each test makes its own user, then checks where the attempt lands, what the page shows,
 * and which menu links the user's privileges allow.
 */
using Xunit;

namespace EvbeRix.Web.Tests
{
  public class LoginTests : IClassFixture<TmspEmpresaPrueba>
  {
    private readonly TmspEmpresaPrueba FEmpresa;

    public LoginTests(TmspEmpresaPrueba AEmpresa)
    {
      FEmpresa = AEmpresa;
    }

    [Fact]
    public void UnUsuarioEntraALaEmpresaYSaleALaEntrada()
    {
      string lUsuario = FEmpresa.CrearUsuario("clave1", "C10");
      using (var lSitio = new TmspSitio())
      {
        // The name is sent lowercased, yet the page must show it as created, so the login has to
        // match user names without regard to case.
        string lHtml = lSitio.Entrar(lUsuario.ToLowerInvariant(), "clave1", FEmpresa.Id);
        Assert.Equal("/", lSitio.UltimaRuta);
        Assert.Equal(lUsuario, TmspSitio.Texto(lHtml, "usuario"));
        Assert.Equal("Empresa " + FEmpresa.NombreCorto, TmspSitio.Texto(lHtml, "empresa"));
        Assert.False(string.IsNullOrEmpty(TmspSitio.Texto(lHtml, "version")));

        // After logging off, asking for the home page must also land on the login page, so the
        // session cookie no longer grants access.
        lSitio.Get("/Account/LogOff");
        Assert.Equal("/Login/IndexM", lSitio.UltimaRuta);
        lSitio.Get("/");
        Assert.Equal("/Login/IndexM", lSitio.UltimaRuta);
      }
    }

    [Fact]
    public void UnaContrasenaEquivocadaSeRechazaEnLaEntrada()
    {
      string lUsuario = FEmpresa.CrearUsuario("clave2");
      using (var lSitio = new TmspSitio())
      {
        string lHtml = lSitio.Entrar(lUsuario, "otra", FEmpresa.Id);
        Assert.Equal("/Login/IndexM", lSitio.UltimaRuta);
        Assert.Equal("El usuario o la contraseña no son correctos.", TmspSitio.Texto(lHtml, "errorLogin"));
        Assert.Null(TmspSitio.Texto(lHtml, "menu"));
      }
    }

    [Fact]
    public void UnUsuarioNoRegistradoEnLaEmpresaNoEntra()
    {
      // The user exists and the password is right, but the account belongs to another company, so
      // the access message is expected rather than the bad-credentials one.
      var lOtraEmpresa = new TmspEmpresaPrueba();
      string lUsuario = lOtraEmpresa.CrearUsuario("clave3", "C10");
      using (var lSitio = new TmspSitio())
      {
        string lHtml = lSitio.Entrar(lUsuario, "clave3", FEmpresa.Id);
        Assert.Equal("/Login/IndexM", lSitio.UltimaRuta);
        Assert.Equal("El usuario " + lUsuario + " no tiene acceso a esta empresa.", TmspSitio.Texto(lHtml, "errorLogin"));
      }
    }

    [Fact]
    public void ElMenuMuestraSoloLoQuePermitenLosPrivilegios()
    {
      // Adding C50 to C10 must bring the financial statements link, while articles, clients and
      // suppliers stay hidden.
      string lUsuario = FEmpresa.CrearUsuario("clave4", "C10", "C50");
      using (var lSitio = new TmspSitio())
      {
        string lHtml = lSitio.Entrar(lUsuario, "clave4", FEmpresa.Id);
        Assert.Contains("id=\"ligaConsultas\"", lHtml);
        Assert.Contains("id=\"ligaEstadosFinancieros\"", lHtml);
        Assert.DoesNotContain("id=\"ligaArticulos\"", lHtml);
        Assert.DoesNotContain("id=\"ligaClientes\"", lHtml);
        Assert.DoesNotContain("id=\"ligaProveedores\"", lHtml);
      }
    }
  }
}
