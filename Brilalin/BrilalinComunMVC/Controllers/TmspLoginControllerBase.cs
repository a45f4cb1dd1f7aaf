/*
 * Runs a two-step login across web-session requests. The IndexM post checks that user and password
 * are filled in, picks the configured connection by name or falls back to the first one, and reads
 * the company databases with those credentials; the server validates them while connecting. The
 * connection, credentials and company list are then kept in the session, so a later post carrying
 * only the chosen id can reach EntrarAEmpresa. EntrarAEmpresa opens the company session, runs the
 * module check, disconnects earlier database sessions, clears the first-step keys and calls the
 * finishing object. Every TmspException is added to the model's error list and redraws the login
 * view.
 */
using System.Linq;
using System.Web.Mvc;
using BrilalinComun;
using BrilalinComunMVC.Models;

namespace BrilalinComunMVC.Controllers
{
  /// <summary>
  /// Entrada al sistema. Primer paso: conexión, usuario y contraseña, que valida el servidor de base
  /// de datos al leer las empresas. Segundo paso (si la aplicación pide elegirla): la empresa. Al
  /// entrar corren las validaciones del módulo y el objeto que termina la entrada.
  /// </summary>
  public abstract class TmspLoginControllerBase : Controller
  {
    /// <summary>
    /// Session key for the first step's data; EntrarAEmpresa fails with code 3 when it is missing,
    /// as happens on a second-step post that no first step in this session preceded.
    /// </summary>
    private const string cDatosPrimerPaso = "Login.PrimerPaso";

    /// <summary>
    /// Connection and credentials kept between the two posts, because the second-step form sends
    /// only the database id.
    /// </summary>
    private class TmspDatosPrimerPaso
    {
      public TmspConexionBD Conexion;
      public string Usuario;
      public string Password;
    }

    public virtual ActionResult Index()
    {
      return RedirectToAction("IndexM");
    }

    /// <summary>Usuario que ya entró en esta sesión web.</summary>
    protected abstract string GetUsuario();

    /// <summary>Si los errores de usuario y contraseña se muestran con los errores generales o junto a cada campo.</summary>
    protected virtual bool ValidacionesUsuarioPassEnErrorGeneral
    {
      get { return true; }
    }

    protected virtual string NombreVistaParcialLogin
    {
      get { return "LoginPartial"; }
    }

    protected virtual bool GetMostrarConexiones()
    {
      return false;
    }

    protected virtual bool GetSeleccionarBaseDatos()
    {
      return false;
    }

    protected abstract ImspLectorBasesDatos GetLectorBasesDatos();

    protected abstract ImspLogin GetValidacionesParticularesLogin();

    protected abstract ImspTerminarLogin GetObjetoTerminarLogin();

    [HttpGet]
    public ActionResult IndexM()
    {
      var lModelo = NuevoModelo();
      if (Session["Usuario"] != null)
        lModelo.Usuario = GetUsuario();
      return VistaLogin(lModelo);
    }

    [HttpPost]
    public ActionResult IndexM(TmspLoginModel AModelo)
    {
      var lModelo = NuevoModelo();
      lModelo.Usuario = AModelo.Usuario;
      lModelo.Conexion = AModelo.Conexion;
      try
      {
        // A second-step post skips the user and password checks; the credentials used come from
        // the session, not from the form.
        if (AModelo.SeleccionarBaseDatos)
          return EntrarAEmpresa(lModelo, AModelo.BaseDatosId);

        // Blank fields stop here without contacting the server; ValidarUsuarioPassword has already
        // placed the messages in the model.
        if (!ValidarUsuarioPassword(lModelo, AModelo.Password))
          return VistaLogin(lModelo);

        // An unknown or empty connection name falls back to the first configured connection; the
        // result is null only when none is configured, which gives code 1.
        var lConexion = TmspConexionBD.LeerConfiguracion().FirstOrDefault(c => c.Nombre == AModelo.Conexion)
          ?? TmspConexionBD.LeerConfiguracion().FirstOrDefault();
        if (lConexion == null)
          throw new TmspException("No hay conexiones configuradas.", 1, "TmspLoginControllerBase.IndexM");

        var lBases = GetLectorBasesDatos().LeerBasesDatos(lConexion, AModelo.Usuario.Trim(), AModelo.Password);
        if (lBases.Count == 0)
          throw new TmspException("No hay empresas registradas en la conexión " + lConexion.Nombre + ".", 2, "TmspLoginControllerBase.IndexM");

        Session[cDatosPrimerPaso] = new TmspDatosPrimerPaso { Conexion = lConexion, Usuario = AModelo.Usuario.Trim(), Password = AModelo.Password };
        Session["Login.BasesDatos"] = lBases;
        // With no choice step, the first company in the reader's order is entered directly.
        if (!GetSeleccionarBaseDatos())
          return EntrarAEmpresa(lModelo, lBases[0].Id);

        lModelo.SeleccionarBaseDatos = true;
        lModelo.BasesDatos = lBases.ToDictionary(b => b.Id, b => b.Nombre);
        lModelo.BaseDatosId = lBases[0].Id;
        return VistaLogin(lModelo);
      }
      catch (TmspException ex)
      {
        // Any error, including one from the company choice, sends the view back to the user and
        // password step.
        lModelo.SeleccionarBaseDatos = false;
        lModelo.Error.Add(ex.MessageBrilalin);
        return VistaLogin(lModelo);
      }
    }

    private ActionResult EntrarAEmpresa(TmspLoginModel AModelo, int ABaseDatosId)
    {
      var lPrimerPaso = Session[cDatosPrimerPaso] as TmspDatosPrimerPaso;
      var lBases = Session["Login.BasesDatos"] as System.Collections.Generic.List<TmspBaseDatosEmpresa>;
      // The id must be one of the companies stored in the first step; a missing list or an unknown
      // id gives code 3.
      var lEmpresa = lBases == null ? null : lBases.FirstOrDefault(b => b.Id == ABaseDatosId);
      if (lPrimerPaso == null || lEmpresa == null)
        throw new TmspException("Indique de nuevo su usuario y contraseña.", 3, "TmspLoginControllerBase.EntrarAEmpresa");

      var lSesion = new TmspSesionBDFirebird(lPrimerPaso.Conexion.Parametros(lEmpresa.Archivo, lPrimerPaso.Usuario, lPrimerPaso.Password));
      try
      {
        lSesion.Conectar();
        var lUsuario = GetValidacionesParticularesLogin().ValidarLogin(lSesion, lPrimerPaso.Usuario);
        // Older sessions are disconnected only after the new connection and the module check
        // succeed, so a failed re-login leaves them untouched.
        var lSesionesAnteriores = Session["ListaBDs"] as TmspListaSesionesBD;
        if (lSesionesAnteriores != null)
          lSesionesAnteriores.DesconectarSesiones();
        Session.Remove(cDatosPrimerPaso);
        Session.Remove("Login.BasesDatos");
        GetObjetoTerminarLogin().TerminarLogin(lUsuario, lSesion, lEmpresa, Session);
      }
      catch (TmspException)
      {
        // Closes the new connection before the error reaches the catch in IndexM.
        lSesion.Desconectar();
        throw;
      }
      return RedirectToAction("Index", "Home");
    }

    private bool ValidarUsuarioPassword(TmspLoginModel AModelo, string APassword)
    {
      // A whitespace-only user is rejected, but the password is rejected only when empty, so a
      // password of spaces passes this check.
      string lErrorUsuario = string.IsNullOrWhiteSpace(AModelo.Usuario) ? "Indique el usuario." : null;
      string lErrorPassword = string.IsNullOrEmpty(APassword) ? "Indique la contraseña." : null;
      if (ValidacionesUsuarioPassEnErrorGeneral)
      {
        if (lErrorUsuario != null) AModelo.Error.Add(lErrorUsuario);
        if (lErrorPassword != null) AModelo.Error.Add(lErrorPassword);
      }
      else
      {
        AModelo.ErrorUsuario = lErrorUsuario;
        AModelo.ErrorPassword = lErrorPassword;
      }
      // Both messages are produced before returning, so the user sees both problems at once.
      return lErrorUsuario == null && lErrorPassword == null;
    }

    private TmspLoginModel NuevoModelo()
    {
      var lModelo = new TmspLoginModel
      {
        Titulo = ViewBag.Title as string,
        MostrarConexiones = GetMostrarConexiones(),
        Conexiones = TmspConexionBD.LeerConfiguracion().Select(c => c.Nombre).ToList()
      };
      lModelo.Conexion = lModelo.Conexiones.FirstOrDefault();
      return lModelo;
    }

    private ActionResult VistaLogin(TmspLoginModel AModelo)
    {
      ViewBag.VistaParcialLogin = NombreVistaParcialLogin;
      // Without clearing, the view would show the posted values instead of this model's values,
      // such as SeleccionarBaseDatos reset to false.
      ModelState.Clear();
      return View("IndexM", AModelo);
    }
  }
}
