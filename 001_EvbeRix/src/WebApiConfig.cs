/*
 * Registers the Web API route "api/{controller}/{id}" with an optional id, so both "api/name" and
 * "api/name/5" reach a controller.
 */
using System.Web.Http;

namespace EvbeRix
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
