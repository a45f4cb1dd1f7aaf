/*
 * Runs the application's one-time setup of areas, routes, filters and bundles. When a session
 * ends, it calls the native Logout for the session's user, then calls DesconectarSesiones on the
 * session's TmspListaSesionesBD.
 */
#region

using BrilalinComun;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

#endregion

namespace EvbeRix
{
	public class MvcApplication : HttpApplication
	{
		[DllImport("ApiBrilalinLicWeb.dll", EntryPoint = "Logout", SetLastError = true)]
		public static extern int Logout(String AUsuario, StringBuilder AError);

		protected void Application_Start()
		{
			AreaRegistration.RegisterAllAreas();
			// Web API routes are added before the MVC default route, and routes match in the order
			// they were added, so "api/..." URLs reach Web API first.
			WebApiConfig.Register(GlobalConfiguration.Configuration);
			FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
			RouteConfig.RegisterRoutes(RouteTable.Routes);
			BundleConfig.RegisterBundles(System.Web.Optimization.BundleTable.Bundles);
			AuthConfig.RegisterAuth();
		}


		protected void Session_End(Object sender, EventArgs e)
		{
			var lsMensaje = new StringBuilder(250);
			if (Session["Usuario"] != null && Session["Usuario"].GetType() == typeof(TmspBoUsuario))
				Logout((Session["Usuario"] as TmspBoUsuario).Nombre, lsMensaje);

			if (Session["ListaBDs"] == null)
				return;
			(Session["ListaBDs"] as TmspListaSesionesBD).DesconectarSesiones();
		}
	}
}
