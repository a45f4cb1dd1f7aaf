/*
 * Declares a controller with no members; its base class supplies all behaviour.
 */
using System.Web;
using System.Web.Mvc;
using BrilalinComun;
using BrilalinComunWeb;
using BrilalinComunMVC.Controllers;


namespace EvbeRix.Controllers
{
    public class ErrorController : TmspErrorControllerBase
    {
    }
}
