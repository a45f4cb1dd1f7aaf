/*
 * Ignores .axd handler requests and maps other URLs to {controller}/{action}/{id}; for example,
 * "/" resolves to Home's Index action with no id.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace EvbeRix
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
