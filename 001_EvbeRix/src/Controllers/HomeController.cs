using System;
using System.Web;
using System.Web.Mvc;
using BrilalinComun;
using BrilalinComunWeb;
using BrilalinComunMVC.Controllers;
using EvbeRix.ViewModels;
using BrilalinComunMVC.ViewModels;

namespace EvbeRix.Controllers
{
    public class HomeController : TmspHomeControllerBase
    {
        /// <summary>
        /// Propiedad con el modelo de la página
        /// </summary>
        private TmspHomeModel Modelo { get; set; }

        /// <summary>
        /// Método que regresa la vista plantilla para la página de inicio de la aplicación
        /// </summary>
        public ActionResult Index()
        {
            this.Modelo = new TmspHomeModel();

            // RecuperarInfo fills the model it is given. It has to run before View so the page
            // gets the loaded data and not an empty model.
            this.RecuperarInfo(this.Modelo);

            return this.View(this.Modelo);
        }
    }
}
