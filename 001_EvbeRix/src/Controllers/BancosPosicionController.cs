/*
 * Runs the bank position query, which can be filtered by bank or by account type and by currency,
 * and then shows totals and a paged list of accounts. The query object lives in
 * Session["Consulta"] and keeps its parameters and result tables between requests, while the view
 * model Modelo is rebuilt or taken from the post on every request. ActionProcesarParametros copies
 * the model into the query, fetches the data and renders the first page. ActionConsulta,
 * ActionRefrescarLista and ActionEnviarCorreo rebuild the model from the stored query and re-page
 * the tables already held there without fetching again. ConfigurarListas must fill the selection
 * lists before CargarParametrosEnModeloVista looks values up in them.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

using BrilalinComunMVC.Controllers;
using BrilalinComun;
using BrilalinBancos;

using System.Data;



using EvbeRix.ViewModels;

namespace EvbeRix.Controllers
{
  public class BancosPosicionController : TmspConsultaControllerBase
  {
    /// <summary>
    /// This is a plain property that is not kept in the session, so each action assigns it (a new
    /// model or the posted one) before calling helpers that read it.
    /// </summary>
    public TmspBancosPosicionModel Modelo { get; set; }

    /// <summary>
    /// Variable Override para acceder a una vista de la consulta especializada usada en el controlador
    /// NO olvidar poner get, set, y usar un as.
    /// </summary>
    public virtual TmspConsBancosPosicion Consulta
    {
      // Because the query is held in the session, TblTotales and TblDesglose from the last run are
      // still there on later requests; the `as` cast gives null if the entry is missing or holds
      // another type.
      get { return Session["Consulta"] as TmspConsBancosPosicion; }
      set { Session["Consulta"] = value; }
    }

    #region Metodos Protegidos


    /// <summary>
    /// ActionProcesarParametros calls this with false when it shows the parameters again after an
    /// empty result.
    /// </summary>
    protected void ConfigurarListas(bool ASeleccionarMonedaDefault)
    {
      Modelo.LlenarListas(ListasSeleccion, ASeleccionarMonedaDefault);
    }

    protected override void ConfigurarListas()
    {
      Modelo.LlenarListas(ListasSeleccion, true);
    }

    /// <summary>
    /// Maps the stored query back onto the model. It turns the filter enum into its display text,
    /// checks the filter id and currency against the current lists, and resets to 0 any value that
    /// is no longer offered, in both the query and the model.
    /// </summary>
    protected override void CargarParametrosEnModeloVista()
    {
      var LConsulta = Consulta;

      string LAnalizarPor = string.Empty;
      // Enum values other than these two leave LAnalizarPor empty before the lookup.
      switch(LConsulta.TipoFiltro)
      {
        case TmspConsBancosPosicion.TmspFiltroConsulta.Banco:
          LAnalizarPor = "Banco";
          break;
        case TmspConsBancosPosicion.TmspFiltroConsulta.TiposCuenta:
          LAnalizarPor = "Tipo de cuenta";
          break;
      }
      if(Modelo.FindAnalizarPor(LAnalizarPor))
        Modelo.AnalizarPorSeleccionado = LAnalizarPor;

      #region .Filtro Checks
      // The lists are refilled here so that FindFiltroPorId checks the id against the filter
      // options that are currently available.
      Modelo.LlenarListas(ListasSeleccion, true);
      if(Modelo.FindFiltroPorId(LConsulta.IdFiltro))
        Modelo.IdFiltroSeleccionado = LConsulta.IdFiltro;
      else
      {
        LConsulta.IdFiltro = 0;
        Modelo.IdFiltroSeleccionado = 0;
      }
      // For example, if the AnalizarPor list is empty, the checkbox stays cleared even when the
      // stored query has FiltrarConsulta set.
      Modelo.AnalizarPorChecked = Modelo.AnalizarPor.Count > 0 && LConsulta.FiltrarConsulta;
      #endregion

      #region .Moneda
      // MonedaId 0 means no currency is chosen, and the model's currency is then left as
      // ConfigurarListas set it.
      if(LConsulta.MonedaId != 0)
      {
        if(Modelo.FindMoneda(LConsulta.MonedaId))
          Modelo.IdMonedaSeleccionada = LConsulta.MonedaId;
        else
        {
          LConsulta.MonedaId = 0;
          Modelo.IdMonedaSeleccionada = 0;
        }
      }
      #endregion
    }

    /// <summary>
    /// This is the reverse of CargarParametrosEnObjetoConsulta's partner. It copies the user's
    /// choices from the model into the session query before the data is fetched.
    /// </summary>
    protected override void CargarParametrosEnObjetoConsulta()
    {
      var LConsulta = Consulta;

      LConsulta.FiltrarConsulta = Modelo.AnalizarPorChecked;

      #region .GUID
      if(EsConsultaPredefinida)
        LConsulta.Id = TmspPersConsulta.cIdConsultaPredefinida;
      else
        LConsulta.Id = new Guid(ConsultaFavoritaId);
      #endregion

      #region .Analizar Por/Filtro
      // When the box is cleared, TipoFiltro, IdFiltro and NombreFiltro keep their earlier values,
      // and only FiltrarConsulta turns false.
      if(Modelo.AnalizarPorChecked)
      {
        switch(Modelo.AnalizarPorSeleccionado)
        {
          case "Banco":
            LConsulta.TipoFiltro = TmspConsBancosPosicion.TmspFiltroConsulta.Banco;
            break;
          case "Tipo de cuenta":
            LConsulta.TipoFiltro = TmspConsBancosPosicion.TmspFiltroConsulta.TiposCuenta;
            break;
        }
        LConsulta.IdFiltro = Modelo.IdFiltroSeleccionado;
        LConsulta.NombreFiltro = ObtenerNombreFiltro(Modelo.AnalizarPorSeleccionado, Modelo.IdFiltroSeleccionado);
      }
      #endregion

      LConsulta.MonedaId = Modelo.IdMonedaSeleccionada;

      // The end date is set again on every run from TmspInfoServerBd, so each execution covers up
      // to the time of that call.
      LConsulta.FechaFinal = TmspInfoServerBd.GetFechaHoraServer();
    }

    protected override string GetNombrePredefinida()
    {
      return "Posición bancaria";
    }

    /// <summary>
    /// A predefined query gets its fixed name, and a favorite gets the name stored on the session
    /// query.
    /// </summary>
    protected override string ObtenerNombreConsulta()
    {
      string LNombreConsulta;
      if(EsConsultaPredefinida)   //Si es predefinida
        LNombreConsulta = GetNombrePredefinida();
      else                        //Si es favorita
        LNombreConsulta = Consulta.NombreConsultaFavorita;

      return LNombreConsulta;
    }

    /// <summary>
    /// Llena el encabezado de la consulta.
    /// </summary>
    protected void LlenarEncabezado()
    {
      var LConsulta = Consulta;

      // Only the first row of TblTotales is read; if the table is null or has no rows, the header
      // fields keep whatever the model already holds.
      if(LConsulta.TblTotales != null && LConsulta.TblTotales.Rows.Count > 0)
      {
        DataRow LFila = LConsulta.TblTotales.Rows[0];

        // For example, NUMERO_CUENTAS "1234" becomes "1,234 cuentas" in a culture that groups with
        // commas, and "1" becomes "1 cuenta".
        int LNumCuentas = TmspOpcion.OpcStrToInt(LFila["NUMERO_CUENTAS"].ToString());

        Modelo.NumElementos = LNumCuentas.ToString("#,##0");

        if(LNumCuentas == 1)
          Modelo.NumElementos += " cuenta";
        else
          Modelo.NumElementos += " cuentas";

        // The balances are copied as the DataRow's raw string form, with no extra formatting.
        Modelo.SaldoTotal = LFila["SALDO_TOTAL"].ToString();
        Modelo.SaldoDisponible = LFila["SALDO_DISP"].ToString();
        Modelo.Depositos = LFila["TOTAL_DEPOSITOS_TRAN"].ToString();
        Modelo.Retiros = LFila["TOTAL_RETIROS_TRAN"].ToString();
      }
    }

    public ActionResult EnviarCorreo()
    {
      return null;
    }

    protected override ImspPersConsulta GetPersistorConsulta()
    {
      return new TmspPersConsBancosPosicion();
    }

    protected override ImspConsulta GetConsulta()
    {
      return new TmspConsBancosPosicion();
    }

    protected override void ConfigurarConsultaRecuperada(ImspConsulta AConsulta)
    {
    }

    /// <summary>
    /// The same "C10" code drives TmspViewModelCEO.HabilitarConsultas; a user without it gets a
    /// TmspException.
    /// </summary>
    protected override void ValidarPermisos()
    {
      if(!TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C10"))
        throw new TmspException(0, "ValidarPermisos");
    }
    #endregion

    #region Acciones

    /// <summary>
    /// Takes the posted model, rebuilds its option lists with the default currency preselected, and
    /// returns only the parameters partial.
    /// </summary>
    public ActionResult ActionRefrescarFiltros(TmspBancosPosicionModel AModel)
    {
      Modelo = AModel;
      ConfigurarListas();

      return PartialView("Parametros", Modelo);
    }

    /// <summary>
    /// Recuperar la consulta favorita
    /// </summary>
    protected override void CargarConsultaFavorita()
    {
      // Any failure, such as a malformed id, a failed retrieval or a failed cast, falls back to a
      // fresh empty query, so the page still opens.
      try
      {
        Consulta = (TmspConsBancosPosicion)RecuperarOpciones(new Guid(ConsultaFavoritaId));
      }
      catch
      {
        Consulta = GetConsulta() as TmspConsBancosPosicion;
      }
    }

    /// <summary>
    /// Builds a blank model whose only job is to feed the add-favorite dialog, with focus on the
    /// name textbox.
    /// </summary>
    public ActionResult ActionAgregarFavorita()
    {
      Modelo = new TmspBancosPosicionModel() { TituloPagina = cTituloAddFav, FocoId = "txtbxNombreFav" };
      return PartialView("AgregarFavorita", Modelo);
    }

    public ActionResult ActionParametros()
    {
      // AccionesInicialesConsulta must leave Modelo set, because it is used right after; any
      // exception from it sends the user to the home page.
      try
      {
        AccionesInicialesConsulta();
      }
      catch
      {
        return RedirectToAction("Index", "Home");
      }

      Modelo.TituloPagina = ObtenerNombreConsulta();
      Modelo.FocoId = "chkbxAnalizarPor";
      return View("Index", Modelo);
    }

    /// <summary>
    /// Sends using ObjEnviarCorreo, which ActionEnviarCorreo prepared on an earlier request.
    /// ModelState.Clear makes the re-rendered form show the model's values instead of the posted
    /// ones.
    /// </summary>
    public ActionResult ActionProcesarEnviarCorreo(TmspBancosPosicionModel AModelo)
    {
      Modelo = AModelo;

      try
      {
        ObjEnviarCorreo.Vista = Modelo;
        ObjEnviarCorreo.EnviarSelected();
      }
      catch(TmspException E)
      {
        ModelState.Clear();
        FocoErrorEnviarCorreo(E, Modelo);
        Modelo.Error.Add(E.MessageBrilalin);
        return PartialView("EnviarCorreo", Modelo);
      }
      catch(Exception E)
      {
        ModelState.Clear();
        Modelo.Error.Add(E.Message);
        return PartialView("EnviarCorreo", Modelo);
      }

      return RedirectToAction("ActionConsulta");
    }

    /// <summary>
    /// Página que procesa la vista AgregarFavorita
    /// Recibe el Model con los datosde la nueva favorita.
    /// Agrega la favorita por medio del persistor de la consulta.
    /// </summary>
    /// <param name="AModel">Model de la consulta</param>
    /// <returns></returns>
    public ActionResult ActionProcesarFavorita(TmspBancosPosicionModel AModel)
    {
      // Names the session query with the posted name and saves it through AltaFavorita; any error
      // shows the dialog again with the message.
      AModel.TituloPagina = cTituloAddFav;
      try
      {
        Consulta.NombreConsultaFavorita = AModel.NombreFavorita;

        this.AltaFavorita(Consulta);
      }
      catch(TmspException E)
      {
        AModel.Error.Add(E.MessageBrilalin);
        return PartialView("AgregarFavorita", AModel);
      }
      catch(Exception E)
      {
        AModel.Error.Add(E.Message);
        return PartialView("AgregarFavorita", AModel);
      }
      AModel.TituloPagina = Consulta.NombreConsultaFavorita;

      return RedirectToAction("ActionConsulta");
    }

    /// <summary>
    /// Recuperar la consulta predefinida
    /// </summary>
    protected override void CargarConsultaPredefinida()
    {
      try
      {
        Consulta = (TmspConsBancosPosicion)RecuperarOpciones(TmspPersConsulta.cIdConsultaPredefinida);
      }
      catch
      {
        Consulta = GetConsulta() as TmspConsBancosPosicion;
      }
    }

    protected override EvbeRix.ViewModels.TmspViewModelCEO GetModelo()
    {
      return Modelo;
    }

    /// <summary>
    /// Always builds a new model and new lists. A new query replaces the session one only when
    /// ACrearConsulta is true; otherwise the stored query and its tables are kept.
    /// </summary>
    protected override void CrearObjetosConsulta(bool ACrearConsulta)
    {
      Modelo = new TmspBancosPosicionModel();

      ConfigurarListas();

      if(ACrearConsulta)
        Consulta = new TmspConsBancosPosicion();

      Modelo.CancelarVisible = CancelarVisible;
      Modelo.TituloPagina = ObtenerNombreConsulta();
    }

    /// <summary>
    /// Converts a favorite into the predefined query, loads the parameters into the query, fetches
    /// the data and shows page 1. If HayDatos is false, the parameters form comes back with an
    /// error and the cancel button hidden.
    /// </summary>
    public ActionResult ActionProcesarParametros(TmspBancosPosicionModel AModelo)
    {
      Modelo = AModelo;
      ConvertirFavoritaAPredefinida();
      GenerarConsulta(true, cNumRegistrosPorPagina, true, 1);

      if(HayDatos)
      {
        ModelState.Clear();
        return PartialView("Consulta", Modelo);
      }
      else
      {
        Modelo.Error.Add(cErrorNoHayDatos);
        ConfigurarListas(false);
        Modelo.CancelarVisible = false;
        ModelState.Clear();

        return PartialView("Parametros", Modelo);
      }
    }

    /// <summary>
    /// Any exception while returning to the parameters sends the user to the home page instead.
    /// </summary>
    public ActionResult ActionRegresarAParametros()
    {
      try
      {
        AccionesRegresarAParametros();
      }
      catch
      {
        return RedirectToAction("Index", "Home");
      }
      return View("Index", Modelo);
    }

    /// <summary>
    /// Muestra los resultados de la consulta que fueron ingresados en 
    /// la pestaña principal Parametros
    /// </summary>
    /// <returns>Regresa la página que muestra el reporte de la consulta</returns>
    public ActionResult ActionConsulta()
    {
      // Rebuilds everything from the session query without fetching data again (false), always on
      // page 1.
      Modelo = new TmspBancosPosicionModel();
      ConfigurarListas();
      CargarParametrosEnModeloVista();
      GenerarConsulta(false, cNumRegistrosPorPagina, false, 1);

      return PartialView("Consulta", Modelo);
    }

    /// <summary>
    /// Elimina una consulta favorita
    /// </summary>
    /// <returns></returns>
    public ActionResult ActionEliminarFavorita()
    {
      // The result goes through JSRedirect to the query menu.
      EliminarFavorita();

      return JSRedirect("MenuBrowse", "MenuConsultas");
    }

    /// <summary>
    /// The order matters: parameters go into the query before ObtenerDatos so the persistor sees
    /// them, and the detail and header are filled afterwards from the tables it produced, or from
    /// the tables of an earlier run when no fetch is requested. Predefined queries are saved again
    /// through GuardarConsulta on every run.
    /// </summary>
    protected void GenerarConsulta(bool AObtenerDatosConsulta, int ANumRegistrosPorPagina, bool ACargarParamsEnConsulta, int APaginaActual)
    {
      var LConsulta = Consulta;

      Modelo.TituloPagina = this.ObtenerNombreConsulta();
      // Removing the posted TituloPagina from ModelState makes the view render the new title
      // instead of the value that was posted.
      ModelState.Remove("TituloPagina");

      if(ACargarParamsEnConsulta)
        CargarParametrosEnObjetoConsulta();

      if(AObtenerDatosConsulta)
        GetPersistorConsulta().ObtenerDatos(LConsulta);

      LlenarListasModelo(ANumRegistrosPorPagina, APaginaActual);
      LlenarEncabezado();

      if(EsConsultaPredefinida)
        GuardarConsulta(false, "", LConsulta);

      Modelo.EsConsultaDefault = EsConsultaPredefinida;
    }
    private void LlenarListasModelo(int ANumRegistrosPorPagina, int APaginaActual)
    {
      LlenarListaDetalles(APaginaActual, ANumRegistrosPorPagina);
    }

    /// <summary>
    /// Se llena los elementos del reporte en la se muestra la informaciópn que ya fue consultada,
    /// sólo en la página actual y en los elementos relacionados con los detalles.
    /// </summary>
    /// <param name="APagina">Página a consultar</param>
    /// <param name="ARegistrosPorPagina">No. elementos por página a mostrar</param>
    private void LlenarListaDetalles(int APagina, int ARegistrosPorPagina)
    {
      int LTotalPaginas, LPaginaActual;
      // ObtenerPaginaDataTable returns only the rows of the requested page and reports the page it
      // actually used and the total number of pages, and the model takes those values instead of
      // APagina.
      DataTable LDataTable = ObtenerPaginaDataTable(APagina, Consulta.TblDesglose, ARegistrosPorPagina, out LTotalPaginas, out LPaginaActual);

      Modelo.PaginaActual = LPaginaActual;
      Modelo.TotalPaginas = LTotalPaginas;
      // Clearing the list first keeps the items from a posted model from being mixed with the new
      // page's rows.
      Modelo.ListaDet.Clear();
      foreach(DataRow LFila in LDataTable.Rows)
      {
        var LDetalleCuenta = new TmspBancosPosItemListaDet()
        {
          Nombre = LFila["CUENTA_BAN_NOMBRE"].ToString(),
          SaldoTotal = LFila["SALDO_TOTAL"].ToString(),
          SaldoDisponible = LFila["SALDO_DISP"].ToString(),
          Depositos = LFila["DEPOSITOS_TRAN"].ToString(),
          Retiros = LFila["RETIROS_TRAN"].ToString()
        };

        Modelo.ListaDet.Add(LDetalleCuenta);
      }
    }

    /// <summary>
    /// Cambiar de pagina en la consulta ya ejecutada.
    /// </summary>
    /// <param name="AModelo">Modelo de la vista con la página a mostrar.</param>
    /// <returns></returns>
    public ActionResult ActionRefrescarLista(TmspBancosPosicionModel AModelo)
    {
      // Re-pages the stored results on the page posted in AModelo.PaginaActual, without fetching
      // the data again.
      Modelo = AModelo;
      ConfigurarListas();
      CargarParametrosEnModeloVista();
      GenerarConsulta(false, cNumRegistrosPorPagina, false, AModelo.PaginaActual);

      return PartialView("Consulta", Modelo);
    }

    public ActionResult ActionEnviarCorreo()
    {
      Modelo = new TmspBancosPosicionModel();

      ConfigurarListas();
      CargarParametrosEnModeloVista();
      // A page size of int.MaxValue puts every row on page 1, so the attachment holds the whole
      // list.
      GenerarConsulta(false, int.MaxValue, false, 1);

      // Non-printable items are hidden only while the mobile view is rendered into the attachment
      // HTML, and then turned back on for the page.
      Modelo.OcultarItemsNoImprimibles = true;
      var LHtmlStr = RenderRazorViewToString("Consulta.mobile", Modelo);
      Modelo.OcultarItemsNoImprimibles = false;

      var LNombreArchivoAnexo = GetNombreArchivoAnexo(Consulta.NombreConsultaFavorita);
      EscribirHTMLPagina(LHtmlStr, LNombreArchivoAnexo, this.ObtenerNombreConsulta());
      PrepararEnviarCorreo("BancosPosicion", Consulta.NombreConsultaFavorita);
      var LController = new TmspCompControllerEnviarCorreo(Modelo);
      LController.PersDatosPageCorreo = this.PersDatosCorreo;

      try
      {
        LController.AccionesIniciales();
      }
      catch(TmspException E)
      {
        Modelo.Error.Add(E.MessageBrilalin);
        // Referencia "ExistenPreferencias" sets a flag that the mail form reads to tell this error
        // apart from others.
        Modelo.ErrorRecuperarPrefsCorreo = E.Referencia == "ExistenPreferencias";
        Modelo.TituloPagina = cTituloEnviarCorreo;
        ModelState.Remove("TituloPagina");
        return PartialView("EnviarCorreo", Modelo);
      }

      // The helper is stored only after AccionesIniciales succeeds, and ActionProcesarEnviarCorreo
      // uses it later.
      ObjEnviarCorreo = LController;

      Modelo.TituloPagina = cTituloEnviarCorreo;
      ModelState.Remove("TituloPagina");
      return PartialView("EnviarCorreo", Modelo);
    }

    /// <summary>
    /// Obtiene los datos de la consulta predefinida salvada en la session.
    /// Elimina datos que Ya no sirven de la consulta.
    /// Procesa la consulta.
    /// Carga los datos en el modelo-vista
    /// </summary>
    /// <returns>Regresa la vista Index  que muestra la consulta</returns>
    public ActionResult ActionMostrarConsultaFavorita()
    {
      try
      {
        AccionesInicialesConsulta();
      }
      catch
      {
        return RedirectToAction("Index", "Home");
      }

      Modelo.TituloPagina = ObtenerNombreConsulta();
      // Fetches the data (true) but does not copy model parameters into the query (false), so the
      // run uses the options the favorite was retrieved with.
      GenerarConsulta(true, cNumRegistrosPorPagina, false, 1);

      return View("IndexConsulta", Modelo);
    }
    #endregion
  }
}
