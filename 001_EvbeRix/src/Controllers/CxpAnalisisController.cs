/*
 * Runs an accounts-payable aging analysis behind an MVC controller. It moves parameters between a
 * per-request view model (Modelo) and a query object kept in Session under "Consulta", runs the
 * query through a persistor, copies the first row of its totals and breakdown tables into the
 * model, and renders partial views, chart images and an HTML email attachment. A typical path is
 * ActionParametros showing the form, then ActionProcesarParametros validating, loading the
 * parameters into Consulta and fetching data. After that, ActionConsulta, the three chart actions
 * and ActionEnviarCorreo reread the stored query without fetching again. Because the helpers read
 * Modelo and Consulta without null checks, each action must set those up before calling them.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.DataVisualization.Charting;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Routing;
using System.IO.Compression;
using System.Globalization;
using EvbeRix.ViewModels;

using BrilalinComun;
using BrilalinComunMVC;
using BrilalinComunMVC.Controllers;
using BrilalinComunMVC.ViewModels;
using AllaVo;
using BrilalinConsultas;

namespace EvbeRix.Controllers
{
  public class CxpAnalisisController : TmspConsultaControllerBase
  {
    #region Constantes
    /// <summary>
    /// Filter-type key passed to ObtenerNombreFiltro, both when a filter name is stored in the
    /// query and when it is shown in the model.
    /// </summary>
    private const string cTipoFiltro = "Tipo de proveedores";
    #endregion

    #region Propiedades
    /// <summary>
    /// Per-request view model; the helpers below dereference it directly, so an action must assign
    /// it before calling them.
    /// </summary>
    public TmspCxpAnalisisModel Modelo { get; set; }
    /// <summary>
    /// Kept in Session so the query and its result tables outlive the request; the chart actions
    /// rely on this because each image is requested separately. The "as" cast yields null when the
    /// key is missing or holds another type.
    /// </summary>
    public virtual TmspConsCxPAnalisis Consulta
    {
      get { return Session["Consulta"] as TmspConsCxPAnalisis; }
      set { Session["Consulta"] = value; }
    }
    /// <summary>
    /// The three range labels split the day period into equal bands. With DiasPeriodoVencido = 30
    /// they read "1 a 30 días", "31 a 60 días" and "61 o más". They throw if Consulta is null.
    /// </summary>
    public string TextoRangoVencido1 { get { return "1 a " + Consulta.DiasPeriodoVencido.ToString(CultureInfo.CurrentCulture) + " días"; } }
    public string TextoRangoVencido2 { get { return (Consulta.DiasPeriodoVencido + 1).ToString(CultureInfo.CurrentCulture) + " a " + (Consulta.DiasPeriodoVencido * 2).ToString(CultureInfo.CurrentCulture) + " días"; } }
    public string TextoRangoVencido3 { get { return (Consulta.DiasPeriodoVencido * 2 + 1).ToString(CultureInfo.CurrentCulture) + " o más"; } }
    public string TextoRangoPorVencer1 { get { return "1 a " + Consulta.DiasPeriodoPorVencer.ToString(CultureInfo.CurrentCulture) + " días"; } }
    public string TextoRangoPorVencer2 { get { return (Consulta.DiasPeriodoPorVencer + 1).ToString(CultureInfo.CurrentCulture) + " a " + (Consulta.DiasPeriodoPorVencer * 2).ToString(CultureInfo.CurrentCulture) + " días"; } }
    public string TextoRangoPorVencer3 { get { return (Consulta.DiasPeriodoPorVencer * 2 + 1).ToString(CultureInfo.CurrentCulture) + " o más"; } }
    #endregion 

    #region Métodos
    /// <summary>
    /// Lets callers choose whether the default currency gets selected; the error paths pass false
    /// so the user's chosen currency is not replaced.
    /// </summary>
    protected void ConfigurarListas(bool ASeleccionarMonedaDef)
    {
      Modelo.LlenarListas(ListasSeleccion, ASeleccionarMonedaDef);
    }

    /// <summary>
    /// The parameterless override always asks for the default currency to be selected.
    /// </summary>
    protected override void ConfigurarListas()
    {
      Modelo.LlenarListas(ListasSeleccion, true);
    }

    /// <summary>
    /// Copies the stored query into the model; callers fill the selection lists first, since the
    /// Find checks look up ids against the model. An id that no longer appears is reset to 0 in
    /// both the model and the session query, so a stale saved value never stays selected.
    /// </summary>
    protected override void CargarParametrosEnModeloVista()
    {
      TmspConsCxPAnalisis lConsulta = Consulta;

      Modelo.FiltrarPorChecked = lConsulta.FiltrarConsulta;

      if (Modelo.FindFiltro(lConsulta.IdFiltro))
        Modelo.IdFiltroSeleccionado = lConsulta.IdFiltro;
      else
      {
        lConsulta.IdFiltro                 = 0;
        Modelo.IdFiltroSeleccionado = 0;
      }
      
      // A currency id of 0 is skipped, leaving whatever selection the list setup made.
      if (lConsulta.MonedaId != 0)
      {
        if (Modelo.FindMoneda(lConsulta.MonedaId))
          Modelo.IdMonedaSeleccionada = lConsulta.MonedaId;
        else
        {
          lConsulta.MonedaId = 0;
          Modelo.IdMonedaSeleccionada = 0;
        }       
      }

      // Day counts are ints in the query but strings in the model, formatted with the current
      // culture.
      Modelo.DiasPorVencer           = lConsulta.DiasPeriodoPorVencer.ToString(CultureInfo.CurrentCulture);
      Modelo.DiasVencidos            = lConsulta.DiasPeriodoVencido.ToString(CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Reverse of CargarParametrosEnModeloVista. For a favorite, new Guid throws a FormatException
    /// if ConsultaFavoritaId is not a GUID string.
    /// </summary>
    protected override void CargarParametrosEnObjetoConsulta()
    {
      TmspConsCxPAnalisis lConsulta = Consulta;

      lConsulta.FiltrarConsulta      = Modelo.FiltrarPorChecked;

      if (EsConsultaPredefinida)
        lConsulta.Id = TmspPersConsulta.cIdConsultaPredefinida;
      else
        lConsulta.Id = new Guid(ConsultaFavoritaId);

      // With filtering unchecked, IdFiltro and NombreFiltro keep their earlier values; only
      // FiltrarConsulta = false records that no filter applies.
      if (Modelo.FiltrarPorChecked)
      {
        lConsulta.IdFiltro    = Modelo.IdFiltroSeleccionado;
        lConsulta.NombreFiltro = ObtenerNombreFiltro(cTipoFiltro, Modelo.IdFiltroSeleccionado);
      }

      lConsulta.MonedaId             = Modelo.IdMonedaSeleccionada;
      // The end date comes from the database server's clock, not the web server's.
      lConsulta.FechaFinal           = TmspInfoServerBd.GetFechaHoraServer();
      // int.Parse throws on non-numeric text; its only caller here, ActionProcesarParametros, runs
      // Modelo.ValidarParametros first.
      lConsulta.DiasPeriodoPorVencer = int.Parse(Modelo.DiasPorVencer);
      lConsulta.DiasPeriodoVencido   = int.Parse(Modelo.DiasVencidos);
    }

    /// <summary>
    /// Leaves the chart untouched when there are no totals rows, so the image action renders an
    /// empty chart. Series and areas are added only if absent: two series for totals, one for each
    /// breakdown chart.
    /// </summary>
    protected void ConfigurarGraficaTotales(Chart AGrafica)
    {
      TmspConsCxPAnalisis lConsulta = Consulta;

      Object[] lParametros          = new Object[1];
      TmspGraficaConsCxPAnalisis    lGrafica;

      lGrafica = new TmspGraficaConsCxPAnalisis();

      if (lConsulta.TblTotales != null && lConsulta.TblTotales.Rows.Count > 0)
      {
        if (AGrafica.Series.Count == 0)
        {
          AGrafica.Series.Add("Series1");
          AGrafica.Series.Add("Series2");
        }

        if (AGrafica.ChartAreas.Count == 0)
          AGrafica.ChartAreas.Add("ChartArea1");

        // Thousands separators and no decimals, e.g. 1234567.8 shows as 1,234,568 under an English
        // culture.
        AGrafica.ChartAreas["ChartArea1"].AxisY.LabelStyle.Format = "#,##0";
        // The receiving method gets its inputs positionally; for totals only the table is needed.
        lParametros[0]                                            = lConsulta.TblTotales;

        lGrafica.ConfigurarGraficaTotales(AGrafica, lParametros);
      }
    }

    protected void ConfigurarGraficaVencido(Chart AGrafica)
    {
      TmspConsCxPAnalisis lConsulta = Consulta;

      // Four positional slots: the breakdown table followed by the three overdue range labels in
      // ascending order.
      Object[] lParametros          = new Object[4];
      TmspGraficaConsCxPAnalisis    lGrafica;

      lGrafica = new TmspGraficaConsCxPAnalisis();

      if (lConsulta.TblDesglose != null && lConsulta.TblDesglose.Rows.Count > 0)
      {
        if (AGrafica.Series.Count == 0)
          AGrafica.Series.Add("Series1");

        if (AGrafica.ChartAreas.Count == 0)
          AGrafica.ChartAreas.Add("ChartArea1");

        AGrafica.ChartAreas["ChartArea1"].AxisY.LabelStyle.Format = "#,##0";
        lParametros[0]                                            = lConsulta.TblDesglose;
        lParametros[1]                                            = TextoRangoVencido1;
        lParametros[2]                                            = TextoRangoVencido2;
        lParametros[3]                                            = TextoRangoVencido3;

        lGrafica.ConfigurarGraficaVencido(AGrafica, lParametros);
      }
    }

    protected void ConfigurarGraficaPorVencer(Chart AGrafica)
    {
      TmspConsCxPAnalisis lConsulta = Consulta;

      // Same layout as the overdue chart but with the due-soon labels, both reading the same
      // breakdown table.
      Object[] lParametros          = new Object[4];  
      TmspGraficaConsCxPAnalisis    lGrafica;

      lGrafica = new TmspGraficaConsCxPAnalisis();

      if (lConsulta.TblDesglose != null && lConsulta.TblDesglose.Rows.Count > 0)
      {
        if (AGrafica.Series.Count == 0)
          AGrafica.Series.Add("Series1");

        if (AGrafica.ChartAreas.Count == 0)
          AGrafica.ChartAreas.Add("ChartArea1");

        AGrafica.ChartAreas["ChartArea1"].AxisY.LabelStyle.Format = "#,##0";
        lParametros[0]                                            = lConsulta.TblDesglose;
        lParametros[1]                                            = TextoRangoPorVencer1;
        lParametros[2]                                            = TextoRangoPorVencer2;
        lParametros[3]                                            = TextoRangoPorVencer3;

        lGrafica.ConfigurarGraficaPorVencer(AGrafica, lParametros);
      }
    }

    /// <summary>
    /// Title used whenever the predefined query, not a favorite, is shown.
    /// </summary>
    protected override string GetNombrePredefinida()
    {
      return "Cuentas por pagar";
    }

    protected override string ObtenerNombreConsulta()
    {
      String lNombreConsulta;

      if (EsConsultaPredefinida)
        lNombreConsulta = GetNombrePredefinida();
      else
        lNombreConsulta = Consulta.NombreConsultaFavorita;

      return lNombreConsulta;
    }

    /// <summary>
    /// Factory for the persistor that fetches the data in GenerarConsulta.
    /// </summary>
    protected override ImspPersConsulta GetPersistorConsulta()
    {
      return new TmspPersConsCxPAnalisis();
    }

    /// <summary>
    /// Factory for an empty query, also the fallback when a stored one cannot be loaded.
    /// </summary>
    protected override ImspConsulta GetConsulta()
    {
      return new TmspConsCxPAnalisis();
    }

    /// <summary>
    /// Throws a TmspException when the current user lacks the "C10" privilege.
    /// </summary>
    protected override void ValidarPermisos()
    {
      if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C10"))
        throw new TmspException(0, "No tiene el permiso para ver esta página.");
    }
    #endregion

    #region ActionResults
    /// <summary>
    /// Rebuilds the selection lists for the posted model and returns the parameter partial with the
    /// default currency reselected.
    /// </summary>
    public ActionResult ActionRefrescarFiltros(TmspCxpAnalisisModel AModel)
    {
      Modelo = AModel;
      ConfigurarListas();
      return PartialView("Parametros", Modelo);
    }

    /// <summary>
    /// The bare catch also covers a malformed favorite id and retrieval errors; any failure
    /// silently yields a new, empty query.
    /// </summary>
    protected override void CargarConsultaFavorita()
    {
      try
      {
        // A stored object of another type fails the cast, and a blank query takes its place.
        Consulta = (TmspConsCxPAnalisis)RecuperarOpciones(new Guid(ConsultaFavoritaId));
      }
      catch
      {
        Consulta = (TmspConsCxPAnalisis)GetConsulta();
      }
    }

    public ActionResult ActionAgregarFavorita()
    {
      Modelo = new TmspCxpAnalisisModel();
      Modelo.TituloPagina = cTituloAddFav;
      Modelo.FocoId = "txtbxNombreFav";
      return PartialView("AgregarFavorita", Modelo);
    }

    /// <summary>
    /// Any failure during initial setup sends the user to Home with no error shown.
    /// </summary>
    public ActionResult ActionParametros()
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
      Modelo.FocoId       = "txtbxMaxVencidos";

      return View("Index", Modelo);
    }

    /// <summary>
    /// Sends the email with the component that ActionEnviarCorreo stored. ModelState.Clear makes
    /// the re-rendered partial use the model's values rather than the posted ones. TmspException
    /// also moves focus and uses its own message text, while other exceptions show the plain
    /// message. On success it redirects to the result view.
    /// </summary>
    public ActionResult ActionProcesarEnviarCorreo(TmspCxpAnalisisModel AModelo)
    {
      Modelo = AModelo;
      try
      {
        ObjEnviarCorreo.Vista = Modelo;
        ObjEnviarCorreo.EnviarSelected();
      }
      catch (TmspException AEx)
      {
        ModelState.Clear();
        FocoErrorEnviarCorreo(AEx, Modelo);
        Modelo.Error.Add(AEx.MessageBrilalin);
        return PartialView("EnviarCorreo", Modelo);
      }
      catch (Exception AEx)
      {
        ModelState.Clear();
        Modelo.Error.Add(AEx.Message);
        return PartialView("EnviarCorreo", Modelo);
      }
      return RedirectToAction("ActionConsulta");
    }

    /// <summary>
    /// Names the session query and saves it as a favorite; errors return the form with the message
    /// instead of redirecting.
    /// </summary>
    public ActionResult ActionProcesarFavorita(TmspCxpAnalisisModel AModel)
    {
      AModel.TituloPagina = cTituloAddFav;
      try
      {
        Consulta.NombreConsultaFavorita = AModel.NombreFavorita;
        AltaFavorita(Consulta);
      }
      catch (TmspException AEx)
      {
        AModel.Error.Add(AEx.MessageBrilalin);
        return PartialView("AgregarFavorita", AModel);
      }
      catch (Exception AEx)
      {
        AModel.Error.Add(AEx.Message);
        return PartialView("AgregarFavorita", AModel);
      }
      AModel.TituloPagina = Consulta.NombreConsultaFavorita;
      return RedirectToAction("ActionConsulta");
    }

    /// <summary>
    /// Any load failure falls back to an empty query, as with favorites.
    /// </summary>
    protected override void CargarConsultaPredefinida()
    {
      try
      {
        Consulta = (TmspConsCxPAnalisis)RecuperarOpciones(TmspPersConsulta.cIdConsultaPredefinida);
      }
      catch (Exception)
      {
        Consulta = (TmspConsCxPAnalisis)GetConsulta();
      }
    }

    protected override TmspViewModelCEO GetModelo()
    {
      return Modelo;
    }

    /// <summary>
    /// With ACrearConsulta false the existing session query is kept, so only the model is rebuilt.
    /// </summary>
    protected override void CrearObjetosConsulta(bool ACrearConsulta)
    {
      Modelo = new TmspCxpAnalisisModel();
      ConfigurarListas();

      if (ACrearConsulta)
        Consulta = new TmspConsCxPAnalisis();
      
      Modelo.CancelarVisible = CancelarVisible;
      Modelo.TituloPagina = ObtenerNombreConsulta();
    }

    /// <summary>
    /// Validation errors return the form before any data is fetched. Otherwise it converts the
    /// favorite to the predefined query, loads the parameters and fetches. An empty result returns
    /// to the form with an error and the cancel button hidden, keeping the chosen currency.
    /// </summary>
    public ActionResult ActionProcesarParametros(TmspCxpAnalisisModel AModelo)
    {
      Modelo = AModelo;
      try
      {
        Modelo.ValidarParametros();
      }
      catch (TmspException AEx)
      {
        ConfigurarListas(false);
        Modelo.Error.Add(AEx.MessageBrilalin);
        ModelState.Clear();
        return PartialView("Parametros", Modelo);
      }

      ConvertirFavoritaAPredefinida();
      GenerarConsulta(true, cNumRegistrosPorPagina, true);

      if (HayDatos)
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
    /// Each chart action builds a fresh Chart from the session query alone and needs no Modelo.
    /// </summary>
    public ActionResult GraficaTotales()
    {
      Chart lGrafica;
      lGrafica = new Chart();

      ConfigurarGraficaTotales(lGrafica);
      return GraficaToMemStream(lGrafica);
    }

    public ActionResult GraficaVencido()
    {
      Chart lGrafica;
      lGrafica = new Chart();

      ConfigurarGraficaVencido(lGrafica);
      return GraficaToMemStream(lGrafica);
    }

    public ActionResult GraficaPorVencer()
    {
      Chart lGrafica;
      lGrafica = new Chart();

      ConfigurarGraficaPorVencer(lGrafica);
      return GraficaToMemStream(lGrafica);
    }

    /// <summary>
    /// Redisplays results already held in the session query: no parameters are reloaded and no data
    /// is fetched.
    /// </summary>
    public ActionResult ActionConsulta()
    {
      Modelo = new TmspCxpAnalisisModel();
      ConfigurarListas();
      CargarParametrosEnModeloVista();
      GenerarConsulta(false, cNumRegistrosPorPagina, false);
      return PartialView("Consulta", Modelo);
    }

    /// <summary>
    /// Returns a script redirect to the query menu after the favorite is removed.
    /// </summary>
    public ActionResult ActionEliminarFavorita()
    {
      EliminarFavorita();
      return JSRedirect("MenuBrowse", "MenuConsultas");
    }

    /// <summary>
    /// Order matters: parameters go into the query before the persistor fetches, so the fetch uses
    /// them, and data is fetched before LlenarDatosConsulta reads the tables. Removing
    /// "TituloPagina" from ModelState lets the new title render instead of a posted one. The
    /// predefined query is saved after each run so its last parameters persist.
    /// </summary>
    protected void GenerarConsulta(bool AObtenerDatosConsulta, int ANumRegistrosPorPagina, bool ACargarParamsEnConsulta)
    {
      Modelo.TituloPagina = ObtenerNombreConsulta();
      ModelState.Remove("TituloPagina");

      if(ACargarParamsEnConsulta)
        CargarParametrosEnObjetoConsulta();

      if (AObtenerDatosConsulta)
        GetPersistorConsulta().ObtenerDatos(Consulta);
      
      LlenarDatosConsulta();
        
      if (EsConsultaPredefinida)
        GuardarConsulta(false, "", Consulta);

      Modelo.EsConsultaDefault = EsConsultaPredefinida;
    }

    /// <summary>
    /// Reads only row 0 of each result table. ToString turns a DBNull cell into an empty string.
    /// </summary>
    private void LlenarDatosConsulta()
    {
      //Llenar datos generales
      Modelo.NombreFiltro                 = ObtenerNombreFiltro(cTipoFiltro, Modelo.IdFiltroSeleccionado);

      TmspConsCxPAnalisis lConsulta = Consulta;
      TmspBoMoneda lBoMoneda = new TmspBoMoneda { Id = lConsulta.MonedaId };

      lBoMoneda.Recuperar(false);
      // The currency symbol is shown only for a non-local currency; the local one gets no symbol.
      if (!lBoMoneda.EsMonedaLocal)
      {
        Modelo.MonedaSaldoActual          = lBoMoneda.Simbolo;
        Modelo.MonedaAnticipos            = lBoMoneda.Simbolo;
      }
      else
      {
        Modelo.MonedaSaldoActual          = string.Empty;
        Modelo.MonedaAnticipos            = string.Empty;
      }
      // Cleared first so an unfiltered run shows no header; a filtered one shows "Tipo: " followed
      // by the stored filter name.
      Modelo.EncabezadoTotales          = string.Empty;

      if (lConsulta.FiltrarConsulta)
      {
        Modelo.EncabezadoTotales        = "Tipo: ";
        Modelo.EncabezadoTotales       += lConsulta.NombreFiltro;
      }

      //Llenar tabla totales
      if (lConsulta.TblTotales != null && lConsulta.TblTotales.Rows.Count > 0)
      {
        Modelo.SaldoActual              = lConsulta.TblTotales.Rows[0]["SALDO_CXP"                     ].ToString();
        Modelo.Anticipos                = lConsulta.TblTotales.Rows[0]["SALDO_ANTICIPOS"               ].ToString();
        Modelo.SaldoVencido             = lConsulta.TblTotales.Rows[0]["SALDO_VENCIDO"                 ].ToString();
        Modelo.PercSaldoVencido         = lConsulta.TblTotales.Rows[0]["PERC_SALDO_VENCIDO"            ].ToString();
        Modelo.SaldoPorVencer           = lConsulta.TblTotales.Rows[0]["SALDO_X_VENCER"                ].ToString();
        Modelo.PercSaldoPorVencer       = lConsulta.TblTotales.Rows[0]["PERC_SALDO_POR_VENCER"         ].ToString();
      }

      //Llenar tabla vencido
      //Llenar tabla por vencer
      if (lConsulta.TblDesglose != null && lConsulta.TblDesglose.Rows.Count > 0)
      {
        Modelo.Periodo1Vencido          = lConsulta.TblDesglose.Rows[0]["SALDO_VENCIDO_PER1"           ].ToString();
        Modelo.PercPeriodo1Vencido      = lConsulta.TblDesglose.Rows[0]["PERC_SALDO_VENCIDO_PER1"      ].ToString();
        Modelo.Periodo2Vencido          = lConsulta.TblDesglose.Rows[0]["SALDO_VENCIDO_PER2"           ].ToString();
        Modelo.PercPeriodo2Vencido      = lConsulta.TblDesglose.Rows[0]["PERC_SALDO_VENCIDO_PER2"      ].ToString();
        Modelo.Periodo3Vencido          = lConsulta.TblDesglose.Rows[0]["SALDO_VENCIDO_PER3"           ].ToString();
        Modelo.PercPeriodo3Vencido      = lConsulta.TblDesglose.Rows[0]["PERC_SALDO_VENCIDO_PER3"      ].ToString();
        Modelo.Periodo1PorVencer        = lConsulta.TblDesglose.Rows[0]["SALDO_X_VENCER_PER1"          ].ToString();
        Modelo.PercPeriodo1PorVencer    = lConsulta.TblDesglose.Rows[0]["PERC_SALDO_X_VENCER_PER1"     ].ToString();
        Modelo.Periodo2PorVencer        = lConsulta.TblDesglose.Rows[0]["SALDO_X_VENCER_PER2"          ].ToString();
        Modelo.PercPeriodo2PorVencer    = lConsulta.TblDesglose.Rows[0]["PERC_SALDO_X_VENCER_PER2"     ].ToString();
        Modelo.Periodo3PorVencer        = lConsulta.TblDesglose.Rows[0]["SALDO_X_VENCER_PER3"          ].ToString();
        Modelo.PercPeriodo3PorVencer    = lConsulta.TblDesglose.Rows[0]["PERC_SALDO_X_VENCER_PER3"     ].ToString();      
      }
    }

    /// <summary>
    /// Builds the email attachment. The results view is rendered with int.MaxValue rows and
    /// non-printable items hidden only during rendering, then the flag is restored. The three
    /// charts are built in a fixed order (totals, overdue, due soon) and inlined as base64 before
    /// the HTML file is written.
    /// </summary>
    public ActionResult ActionEnviarCorreo()
    {
      Modelo = new TmspCxpAnalisisModel();
      ConfigurarListas();
      CargarParametrosEnModeloVista();
      GenerarConsulta(false, int.MaxValue, false);
      Modelo.OcultarItemsNoImprimibles                = true;
      String lContenidoHtml                           = RenderRazorViewToString("Consulta.mobile", Modelo);
      Modelo.OcultarItemsNoImprimibles                = false;

      List<Chart> lGraficas = new List<Chart>();
      Chart lGrafica        = new Chart();
      ConfigurarGraficaTotales(lGrafica);
      lGraficas.Add(lGrafica);
      
      lGrafica              = new Chart();
      ConfigurarGraficaVencido(lGrafica);
      lGraficas.Add(lGrafica);

      lGrafica              = new Chart();
      ConfigurarGraficaPorVencer(lGrafica);
      lGraficas.Add(lGrafica);

      InsertarGraficasBase64(ref lContenidoHtml, lGraficas);
      String lNombreArchivoAnexo = GetNombreArchivoAnexo(Consulta.NombreConsultaFavorita);
      EscribirHTMLPagina(lContenidoHtml, lNombreArchivoAnexo, ObtenerNombreConsulta());

      PrepararEnviarCorreo("CxPAnalisis", Consulta.NombreConsultaFavorita);
      TmspCompControllerEnviarCorreo lObjEnviarCorreo = new TmspCompControllerEnviarCorreo(Modelo);
      lObjEnviarCorreo.PersDatosPageCorreo = PersDatosCorreo;

      // On a TmspException the error flags whether the Referencia is "ExistenPreferencias". The
      // component is kept in ObjEnviarCorreo only when setup succeeds, for
      // ActionProcesarEnviarCorreo to use.
      try
      {
        lObjEnviarCorreo.AccionesIniciales();
      }
      catch (TmspException AEx)
      {
        Modelo.Error.Add(AEx.MessageBrilalin);
        Modelo.ErrorRecuperarPrefsCorreo = AEx.Referencia == "ExistenPreferencias";
        Modelo.TituloPagina = cTituloEnviarCorreo;
        ModelState.Remove("TituloPagina");
        return PartialView("EnviarCorreo", Modelo);
      }

      ObjEnviarCorreo                   = lObjEnviarCorreo;
      Modelo.TituloPagina               = cTituloEnviarCorreo;
      ModelState.Remove("TituloPagina");
      return PartialView("EnviarCorreo", Modelo);
    }

    /// <summary>
    /// Fetches fresh data with the favorite's saved parameters; nothing is loaded from the model,
    /// since ACargarParamsEnConsulta is false.
    /// </summary>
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
      GenerarConsulta(true, cNumRegistrosPorPagina, false);
      return View("IndexConsulta", Modelo);
    }
    #endregion
  }
}
