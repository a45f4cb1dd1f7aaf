/*
 * Builds the menus of predefined queries, custom reports and favourite queries the first time each
 * is read in a session and caches the resulting strings in the ASP.NET session. Each getter
 * rebuilds only while its entry is null. Assigning null, as TmspConsultaControllerBase does after
 * favourites change, therefore forces a rebuild on the next read, while assigning a string
 * replaces the cached menu directly.
 */
using BrilalinComun;
using BrilalinComunMVC;
using BrilalinConsultas;
using BrilalinConsultas.Mobile;
using System.Web;
using System.Collections.Generic;

namespace EvbeRix.Controllers
{
  public static class TmspMenusConsultas
  {
    public static string MenuPredefinidas
    {
      get
      {
        if (HttpContext.Current.Session["MenuPredefinidas"] == null)
        {
          // When no saved menu configuration is recovered, every query is loaded instead, so the
          // menu is never built from null.
          var menuConsultas = new TmspPersMenuConsultas().Recuperar();

          if (menuConsultas == null)
          {
            menuConsultas = new TmspMenuConsultas();
            menuConsultas.CargarTodasConsultas();
          }

          ImspBuilderMenuConsPredis builderMenuPredefinidas = new TmspBuilderMenuConsPredisMobile();

          HttpContext.Current.Session["MenuPredefinidas"] = builderMenuPredefinidas.GetMenu(menuConsultas);
        }

        return HttpContext.Current.Session["MenuPredefinidas"].ToString();
      }

      set
      {
        HttpContext.Current.Session["MenuPredefinidas"] = value;
      }
    }

    public static string MenuPersonalizadas
    {
      get
      {
        if (HttpContext.Current.Session["MenuPersonalizadas"] == null)
        {
          // Lists the available reports using the company database connection set up by
          // InicializarReporte before building the menu.
          TmspReporteNG reporte = new TmspReporteNG();
          InicializarReporte(reporte);

          string menuPersonalizadas;
          List<string> nombresReportes = reporte.GetReportes();

          ImspBuilderMenuReportesPers builderMenuPersonalizadas = new TmspBuilderMenuReportesPersMobile();

          menuPersonalizadas = builderMenuPersonalizadas.GetMenuReportesPers(nombresReportes);

          HttpContext.Current.Session["MenuPersonalizadas"] = menuPersonalizadas;
        }

        return HttpContext.Current.Session["MenuPersonalizadas"].ToString();
      }

      set
      {
        HttpContext.Current.Session["MenuPersonalizadas"] = value;
      }
    }

    public static string MenuFavoritas
    {
      get
      {
        if (HttpContext.Current.Session["MenuFavoritas"] == null)
        {
          // The persister fills the same TmspConsultasFavoritas instance that is then handed to
          // the menu builder.
          var consultasFavoritas = new TmspConsultasFavoritas();
          var persConsultasFavoritas = new TmspPersConsultasFavoritas(consultasFavoritas);
          persConsultasFavoritas.Recuperar();

          ImspBuilderMenuFavoritas builderMenuFavoritas = new TmspBuilderMenuFavoritasMobile();

          var menuFavoritas = builderMenuFavoritas.GetMenu(consultasFavoritas);
          HttpContext.Current.Session["MenuFavoritas"] = menuFavoritas;
        }

        return HttpContext.Current.Session["MenuFavoritas"].ToString();
      }

      set
      {
        HttpContext.Current.Session["MenuFavoritas"] = value;
      }
    }

    /// <summary>
    /// Calls Inicializar first and then sets the login, password, database path, server and role
    /// from the "Empresa" session parameters, plus the current company id.
    /// </summary>
    private static void InicializarReporte(TmspReporteNG AReporte)
    {
      AReporte.Inicializar();

      AReporte.Usuario = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa").ParametrosDeSesion.Usuario;
      AReporte.Password = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa").ParametrosDeSesion.Password;
      AReporte.DBPath = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa").ParametrosDeSesion.DatabasePath;
      AReporte.Server = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa").ParametrosDeSesion.Servidor;
      AReporte.RolBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa").ParametrosDeSesion.RoleName;
      AReporte.EmpresaId = TmspStrgyVarGlobales.GetInstancia().EmpresaId;
    }
  }
}
