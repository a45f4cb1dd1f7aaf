/*
 * Serves as the shared base view model for the query pages. It provides permission flags for the
 * menu, read once per session and cached in it, and fields for the send-mail form. Its list of
 * mail accounts is loaded from the company's and the current user's accounts the first time it is
 * read.
 */
using System.Collections.Generic;

using BrilalinComun;

namespace EvbeRix.ViewModels
{
  public class TmspViewModelCEO : BrilalinComunMVC.ViewModels.TmspViewModel, BrilalinComunMVC.ViewModels.ImspEnviarCorreoModel
  {
    #region Propiedades
    /*Datos mostrados en la página cuando se carga el Layout de las consultas*/
    public virtual bool HabilitarConsultas
    {
      // Each flag checks one privilege code, and "C10" is the same code
      // BancosPosicionController.ValidarPermisos requires.
      get { return ObtenerValorPermiso("C10"); }
    }
    public virtual bool HabilitarEstadosFinancieros
    {
      get { return ObtenerValorPermiso("C50"); }
    }
    public virtual bool HabilitarArticulos
    {
      get { return ObtenerValorPermiso("C20"); }
    }
    public virtual bool HabilitarClientes
    {
      get { return ObtenerValorPermiso("C30"); }
    }
    public virtual bool HabilitarProveedores
    {
      get { return ObtenerValorPermiso("C40"); }
    }

    public string TituloPagina { get; set; }

    public bool ObtenerValorPermiso(string ACodPermiso)
    {
      // A new session or a missing user gives false without caching anything, so the check runs
      // again on the next request.
      if(System.Web.HttpContext.Current.Session.IsNewSession)
        return false;

      var LUsr = BrilalinComun.TmspStrgyVarGlobales.GetInstancia().Usuario;

      if(LUsr == null)
        return false;

      // The first check stores its result under "Permisos." plus the code, for example
      // "Permisos.C10". Later reads use the cached value, so a change in privileges is seen only
      // in a new session.
      if(System.Web.HttpContext.Current.Session["Permisos." + ACodPermiso] == null)
      {
        System.Web.HttpContext.Current.Session["Permisos." + ACodPermiso] = TmspVerificadorDePrivilegio.VerificarPrivilegio(LUsr, ACodPermiso);
        return (bool)System.Web.HttpContext.Current.Session["Permisos." + ACodPermiso];
      }
      else
        return (bool)System.Web.HttpContext.Current.Session["Permisos." + ACodPermiso];
    }
    #endregion

    #region MiembrosEnviarCorreo

    /// <summary>
    /// Company accounts are added first and then the current user's accounts, each keyed by its
    /// account id.
    /// </summary>
    private void LlenarListaCuentasCorreo()
    {
      var LPersCuentaCorreo = new TmspPersCuentaCorreo();
      var LCuentasEmpresa = LPersCuentaCorreo.RecuperarListaCorreosEmpresa();
      var LCuentasUsuario = LPersCuentaCorreo.RecuperarListaCorreosUsuario(TmspStrgyVarGlobales.GetInstancia().Usuario.Id);

      if(FListaCuentasCorreo == null)
        FListaCuentasCorreo = new Dictionary<int, string>();

      FListaCuentasCorreo.Clear();

      //Llenado de las cuentas correo de la lista.
      foreach(TmspCuentaCorreo LCuentaCorreo in LCuentasEmpresa)
        FListaCuentasCorreo.Add(LCuentaCorreo.Id, LCuentaCorreo.Correo);

      foreach(TmspCuentaCorreo LCuentaCorreo in LCuentasUsuario)
        FListaCuentasCorreo.Add(LCuentaCorreo.Id, LCuentaCorreo.Correo);
    }

    public string Para { get; set; }
    public string Asunto { get; set; }
    public string EtiquetaAdjunto { get; set; }
    public string Cuerpo { get; set; }

    public bool ErrorRecuperarPrefsCorreo { get; set; }

    private Dictionary<int, string> FListaCuentasCorreo;
    public Dictionary<int, string> ListaCuentasCorreo
    {
      get
      {
        // The list is loaded on the first read; assigning null makes the next read load it again.
        if(FListaCuentasCorreo == null)
          LlenarListaCuentasCorreo();

        return FListaCuentasCorreo;
      }
      set { FListaCuentasCorreo = value; }
    }
    public List<string> DescCuentaCorreo { get; set; }
    public int CuentaCorreoId { get; set; }

    /// <summary>
    /// The explicit interface members hand back the inherited ErrorVisible and ErrorHtml values.
    /// </summary>
    bool BrilalinComunMVC.ViewModels.ImspEnviarCorreoModel.ErrorVisible
    {
      get { return this.ErrorVisible; }
    }

    string BrilalinComunMVC.ViewModels.ImspEnviarCorreoModel.ErrorHtml
    {
      get { return this.ErrorHtml; }
    }
    #endregion
  }                   
}
