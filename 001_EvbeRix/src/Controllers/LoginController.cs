/*
 * Fits the login flow of its base controller to this application by overriding hooks. These supply
 * the current user name, flags for showing connections and choosing a database, the partial view
 * name, and the objects that list databases, run extra login checks and finish the login. Index
 * never renders a page of its own and always redirects to IndexM.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Data.SqlClient;
using BrilalinComun;
using BrilalinComunMVC;
using BrilalinComunMVC.Controllers;
using BrilalinComunWeb;
using System.Configuration;


namespace EvbeRix.Controllers
{
    public class LoginController : TmspLoginControllerBase
    {
        public LoginController()
        {
            // The title comes from the NombreApp app setting; a missing key yields null and so an
            // empty title.
            this.ViewBag.Title = ConfigurationManager.AppSettings["NombreApp"];
        }

        public override ActionResult Index()
        {
            return this.RedirectToAction("IndexM");
        }

        protected override string GetUsuario()
        {
            return TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre;
        }
        
        protected override bool ValidacionesUsuarioPassEnErrorGeneral
        {
            get 
            {
                return false;
            }
        }

        protected override string NombreVistaParcialLogin
        {
            get
            {
                return "LoginAppBrilalinPartial";
            }
        }

        protected override bool GetMostrarConexiones()
        {
            return true;
        }

        protected override bool GetSeleccionarBaseDatos()
        {
            return true;
        }

        protected override ImspLectorBasesDatos GetLectorBasesDatos()
        {
            return new TmspLectorBasesDatosAppBrilalin();
        }

        protected override ImspLogin GetValidacionesParticularesLogin()
        {
            return new TmspLoginModuloBrilalin();
        }

        protected override ImspTerminarLogin GetObjetoTerminarLogin()
        {
            // Each call builds new objects, so no finishing object is shared between logins.
            return new TmspTerminarLoginAppBrilalin(new BrilalinConsultas.TmspValLoginConsultas());
        }

    }
}
