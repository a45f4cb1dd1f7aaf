/*
 * Exposes an account controller that adds nothing to its shared internal base class.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using BrilalinComunMVC.Models;

namespace EvbeRix.Controllers
{
  public class AccountController : BrilalinComunMVC.Controllers.TmspInternalAccountControllerBase
  {
    public AccountController()
      : base()
    {
    }
  }
}
