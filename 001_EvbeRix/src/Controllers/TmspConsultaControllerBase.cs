/*
 * Abstract base for query pages that keeps query state in the ASP.NET session. When a query-string
 * parameter is present it wins and is written back to the session, so later requests without it
 * reuse the last value. Subclasses supply the query object, its persister, permission checks and
 * view model through the abstract methods. AccionesInicialesConsulta fixes the order: create
 * objects, validate permissions, load the predefined or favourite query, then fill the view model.
 * Saving or deleting a favourite clears the cached favourites menu in TmspMenusConsultas so it is
 * rebuilt. Email helpers derive attachment names, and chart helpers embed chart PNGs into HTML as
 * base64.
 */
using System.Data;
using BrilalinComunWeb;
using BrilalinComunMVC.Controllers;
using System.Web.Mvc;
using System.Collections;
using BrilalinComun;
using System;
using EvbeRix.ViewModels;
using System.Web.UI.DataVisualization.Charting;
using BrilalinComunMVC.ViewModels;
using System.IO;
using System.Net.Mail;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Web;
using BrilalinComunMVC;

namespace EvbeRix.Controllers
{
  public abstract class TmspConsultaControllerBase : TmspController
  {
    protected bool FRedirigirAConsulta;
    protected const int cNumRegistrosPorPagina = 10;
    protected const string cTituloAddFav = "Agregar a favoritas";
    protected const string cTituloEnviarCorreo = "Enviar correo";
    protected const string cErrorNoHayDatos = "No existe información con las características seleccionadas.";

    /// <summary>
    /// Returns null when the session entry is missing or is not an ArrayList.
    /// </summary>
    public virtual ArrayList ListasSeleccion
    {
      get
      {
        return Session["ListasSeleccion"] as ArrayList;
      }
    }

    public bool ExistenPreferenciasGuardadas { get; set; }

    public virtual TmspPersDatosPageCorreo PersDatosCorreo { get; set; }

    /// <summary>
    /// Uses a direct cast, so a session value of another type throws InvalidCastException; a
    /// missing entry gives null.
    /// </summary>
    public virtual TmspCompControllerEnviarCorreo ObjEnviarCorreo
    {
      get
      {
        return (TmspCompControllerEnviarCorreo)Session["ObjEnviarCorreo"];
      }

      set
      {
        Session["ObjEnviarCorreo"] = value; ;
      }
    }

    /// <summary>
    /// True whenever the cancelarvis parameter is present, whatever its value, even when empty.
    /// </summary>
    public virtual bool CancelarVisible
    {
      get
      {
        if (Request.QueryString["cancelarvis"] != null)
        {
          return true;
        }

        return false;
      }
    }

    /// <summary>
    /// The getter also writes the session. consulta=default stores true, and any other consulta
    /// value stores false. With no parameter it returns the stored flag, or true when nothing has
    /// been stored yet.
    /// </summary>
    public virtual bool EsConsultaPredefinida
    {
      get
      {
        if (Request.QueryString["consulta"] == "default")
        {
          Session["EsConsultaPredefinida"] = true;
          return true;
        }

        if (Request.QueryString["consulta"] != null && Request.QueryString["consulta"] != "default")
        {
          Session["EsConsultaPredefinida"] = false;
          return false;
        }

        if (Session["EsConsultaPredefinida"] == null)
        {
          return true;
        }

        return (bool)(Session["EsConsultaPredefinida"]);
      }

      set
      {
        Session["EsConsultaPredefinida"] = value;
      }
    }

    /// <summary>
    /// ArticuloId, ClienteId and ProveedorId read the same "id" parameter and share one session
    /// key, so setting any of them changes all three. Example: ?id=42 returns 42 and stores it; a
    /// later request without id still returns 42; a non-numeric id falls back to the session; with
    /// nothing stored the result is 0.
    /// </summary>
    public virtual int ArticuloId
    {
      get
      {
        int valor;
        if (int.TryParse(Request.QueryString["id"], out valor))
        {
          Session["TmspConsultaControllerBase.Id"] = valor;
          return valor;
        }

        if (int.TryParse(Convert.ToString(Session["TmspConsultaControllerBase.Id"]), out valor))
        {
          return valor;
        }

        return 0;
      }

      set
      {
        Session["TmspConsultaControllerBase.Id"] = value;
      }
    }

    public virtual int ClienteId
    {
      get
      {
        int valor;
        if (int.TryParse(Request.QueryString["id"], out valor))
        {
          Session["TmspConsultaControllerBase.Id"] = valor;
          return valor;
        }

        if (int.TryParse(Convert.ToString(Session["TmspConsultaControllerBase.Id"]), out valor))
        {
          return valor;
        }

        return 0;
      }

      set
      {
        Session["TmspConsultaControllerBase.Id"] = value;
      }
    }

    public virtual int ProveedorId
    {
      get
      {
        int valor;
        if (int.TryParse(Request.QueryString["id"], out valor))
        {
          Session["TmspConsultaControllerBase.Id"] = valor;
          return valor;
        }

        if (int.TryParse(Convert.ToString(Session["TmspConsultaControllerBase.Id"]), out valor))
        {
          return valor;
        }

        return 0;
      }

      set
      {
        Session["TmspConsultaControllerBase.Id"] = value;
      }
    }

    /// <summary>
    /// Compares against the literal text "null". When the parameter is absent or is not a Guid, the
    /// Guid constructor throws, the exception is caught, and the session value is used instead. A
    /// valid Guid is stored in its default hyphenated form. A missing session entry throws on
    /// ToString and yields an empty string.
    /// </summary>
    public virtual string ConsultaFavoritaId
    {
      get
      {
        if (Request.QueryString["consulta"] != "null")
        {
          try
          {
            var guidFavorita = new Guid(Request.QueryString["consulta"]);
            Session["ConsultaFavoritaId"] = guidFavorita.ToString();
            return guidFavorita.ToString();
          }
          catch
          {
          }
        }

        try
        {
          return Session["ConsultaFavoritaId"].ToString();
        }
        catch
        {
          return string.Empty;
        }
      }

      set
      {
        Session["ConsultaFavoritaId"] = value;
      }
    }

    public virtual TmspConsultaControllerBase.TmspTipoConsulta TipoConsulta
    {
      get
      {
        if (Request.QueryString["tipoconsulta"] != null)
        {
          switch (Request.QueryString["tipoconsulta"])
          {
            case "articulo":
              Session["TmspConsultaControllerBase.TipoConsulta"] = TmspConsultaControllerBase.TmspTipoConsulta.tpArticulos;
              return TmspConsultaControllerBase.TmspTipoConsulta.tpArticulos;

            case "cliente":
              Session["TmspConsultaControllerBase.TipoConsulta"] = TmspConsultaControllerBase.TmspTipoConsulta.tpClientes;
              return TmspConsultaControllerBase.TmspTipoConsulta.tpClientes;

            case "proveedor":
              Session["TmspConsultaControllerBase.TipoConsulta"] = TmspConsultaControllerBase.TmspTipoConsulta.tpProveedores;
              return TmspConsultaControllerBase.TmspTipoConsulta.tpProveedores;

            case "todos":
              Session["TmspConsultaControllerBase.TipoConsulta"] = TmspConsultaControllerBase.TmspTipoConsulta.tpTodos;
              return TmspConsultaControllerBase.TmspTipoConsulta.tpTodos;
          }
        }

        try
        {
          return (TmspConsultaControllerBase.TmspTipoConsulta)Session["TmspConsultaControllerBase.TipoConsulta"];
        }
        catch
        {
          return TmspConsultaControllerBase.TmspTipoConsulta.tpTodos;
        }
      }

      set
      {
        Session["TmspConsultaControllerBase.TipoConsulta"] = value;
      }
    }

    /// <summary>
    /// Reads TipoConsulta, so checking this flag can also update the session's query kind from the
    /// query string.
    /// </summary>
    public bool EsConsultaCliente
    {
      get
      {
        if (TipoConsulta == TmspConsultaControllerBase.TmspTipoConsulta.tpClientes)
        {
          return true;
        }

        return false;
      }
    }

    public bool EsConsultaArticulo
    {
      get
      {
        if (TipoConsulta == TmspConsultaControllerBase.TmspTipoConsulta.tpArticulos)
        {
          return true;
        }

        return false;
      }
    }

    public bool EsConsultaProveedor
    {
      get
      {
        if (TipoConsulta == TmspConsultaControllerBase.TmspTipoConsulta.tpProveedores)
        {
          return true;
        }

        return false;
      }
    }

    public virtual ImspConsulta ConsultaContBase
    {
      get
      {
        return Session["Consulta"] as ImspConsulta;
      }

      set
      {
        Session["Consulta"] = value;
      }
    }

    /// <summary>
    /// Requires ConsultaContBase to be set. Returns false both when the totals table is missing and
    /// when it has no rows.
    /// </summary>
    protected bool HayDatos
    {
      get
      {
        if (ConsultaContBase.TblTotales == null)
        {
          return false;
        }

        if (ConsultaContBase.TblTotales.Rows.Count <= 0)
        {
          return false;
        }

        return true;
      }
    }

    protected string ObtenerNombreFiltro(string ATipoFiltro, int AIdFiltro)
    {
      var helperListasSeleccion = new TmspHelperListasSeleccion();
      return helperListasSeleccion.ObtenerNombreFiltro(ATipoFiltro, AIdFiltro);
    }

    protected void AccionesInicialesConsulta()
    {
      CrearObjetosConsulta(true);
      ValidarPermisos();

      if (EsConsultaPredefinida)
      {
        CargarConsultaPredefinida();
      }
      else
      {
        CargarConsultaFavorita();
      }

      CargarParametrosEnModeloVista();
    }

    protected void AccionesRegresarAParametros()
    {
      CrearObjetosConsulta(false);
      ValidarPermisos();
      CargarParametrosEnModeloVista();
    }

    protected DataTable ObtenerPaginaDataTable(int APagina, DataTable ADatos, int ANumRegistrosPorPag, out int ATotalPaginas, out int APaginaActual)
    {
      var paginador = new TmspPaginadorDataTable();
      return paginador.ObtenerPaginaDataTable(APagina, ADatos, ANumRegistrosPorPag, out ATotalPaginas, out APaginaActual);
    }

    /// <summary>
    /// Hook that RecuperarOpciones calls only for a query found in storage. The base version does
    /// nothing.
    /// </summary>
    protected virtual void ConfigurarConsultaRecuperada(ImspConsulta AConsulta)
    {
    }

    protected virtual bool ValidarFiltros()
    {
      return true;
    }

    /// <summary>
    /// Builds a range period only to reuse TextoPeriodoSel's wording, so the "Dummy" arguments do
    /// not affect the result. Requires a non-empty text because the first character is upper-cased.
    /// Any text containing "al", even inside a word, is prefixed with "Del", so "x al y" becomes
    /// "Del X al y".
    /// </summary>
    protected string MostrarPeriodo(DateTime AFechaInicial, DateTime AFechaFinal)
    {
      var periodo = new TmspOpcionPeriodo("Dummy", "Dummy");
      periodo.TipoPeriodo = TmspOpcionPeriodo.cTipoRango;
      periodo.FechaIni = AFechaInicial;
      periodo.FechaFin = AFechaFinal;

      var periodoStr = periodo.TextoPeriodoSel();
      var periodoStrMasFormato = char.ToUpper(periodoStr[0]) + ((periodoStr).Substring(1));

      if (periodoStrMasFormato.IndexOf("al", StringComparison.CurrentCulture) >= 0)
      {
        periodoStrMasFormato = "Del " + periodoStrMasFormato;
      }

      return periodoStrMasFormato;
    }

    private void RecargarMenuFavoritas()
    {
      // The MenuFavoritas getter rebuilds its menu whenever the session entry is null, so this
      // forces a fresh list on the next read.
      TmspMenusConsultas.MenuFavoritas = null;
    }

    /// <summary>
    /// When the persister finds nothing for the Guid, a new query from GetConsulta is returned and
    /// ExistenPreferenciasGuardadas stays false. Otherwise the recovered query goes through
    /// ConfigurarConsultaRecuperada and the flag becomes true.
    /// </summary>
    protected ImspConsulta RecuperarOpciones(Guid AGuid)
    {
      ImspConsulta consulta = GetPersistorConsulta().Recuperar(AGuid);
      ExistenPreferenciasGuardadas = false;

      if (consulta == null)
      {
        consulta = GetConsulta();
        ExistenPreferenciasGuardadas = false;
      }
      else
      {
        ConfigurarConsultaRecuperada(consulta);
        ExistenPreferenciasGuardadas = true;
      }

      return consulta;
    }

    /// <summary>
    /// Mutates the query passed in. A favourite gets a new Guid on every call and becomes the
    /// session's current favourite. A non-favourite always uses the single predefined id with an
    /// empty name, so each save replaces the previous predefined one.
    /// </summary>
    protected void GuardarConsulta(bool AFavorita, string ANombreConsFavorita, ImspConsulta AConsulta)
    {
      var consulta = AConsulta;
      var persConsulta = GetPersistorConsulta();

      if (AFavorita)
      {
        consulta.Id = Guid.NewGuid();
        consulta.NombreConsultaFavorita = ANombreConsFavorita;
        ConsultaFavoritaId = consulta.Id.ToString();
        RecargarMenuFavoritas();
      }
      else
      {
        consulta.Id = TmspPersConsulta.cIdConsultaPredefinida;
        consulta.NombreConsultaFavorita = string.Empty;
      }

      persConsulta.Guardar(consulta);
    }

    /// <summary>
    /// Returns the chart rendered as PNG bytes, sent as a file named grafica.png.
    /// </summary>
    public virtual ActionResult GraficaToMemStream(Chart AChart)
    {
      using (MemoryStream memStream = new MemoryStream())
      {
        AChart.SaveImage(memStream, ChartImageFormat.Png);
        memStream.Seek(0, SeekOrigin.Begin);
        return File(memStream.ToArray(), "image/png", "grafica.png");
      }
    }

    protected void EliminarFavorita()
    {
      // ConsultaFavoritaId must hold a Guid string; an empty value makes the Guid constructor
      // throw before anything is deleted.
      GetPersistorConsulta().Eliminar(new Guid(ConsultaFavoritaId));
      RecargarMenuFavoritas();
    }

    /// <summary>
    /// Only changes the session's query and flags; nothing is persisted here. The favourite id in
    /// the session becomes the predefined id's text.
    /// </summary>
    protected void ConvertirFavoritaAPredefinida()
    {
      ImspConsulta consulta = ConsultaContBase;
      consulta.Id = TmspPersConsulta.cIdConsultaPredefinida;
      EsConsultaPredefinida = true;
      ConsultaFavoritaId = consulta.Id.ToString();
    }

    /// <summary>
    /// Rejects a null, empty or whitespace-only name. A TmspException with code 1 from saving is
    /// reported as a duplicate favourite; other TmspException codes are rethrown as they are.
    /// </summary>
    protected void AltaFavorita(ImspConsulta AConsulta)
    {
      if (string.IsNullOrEmpty(AConsulta.NombreConsultaFavorita))
      {
        throw new TmspException("El nombre de la consulta favorita no ha sido indicado.", 0, string.Empty);
      }

      // The first check catches null or empty; this one catches names made only of whitespace.
      if (string.IsNullOrEmpty(AConsulta.NombreConsultaFavorita.Trim()))
      {
        throw new TmspException("El nombre de la consulta favorita no ha sido indicado.", 0, string.Empty);
      }

      try
      {
        GuardarConsulta(true, AConsulta.NombreConsultaFavorita, AConsulta);
      }
      catch (TmspException exc)
      {
        if (exc.CodigoError == 1)
        {
          throw new TmspException("Esta consulta favorita ya se encuentra registrada.", 1, string.Empty);
        }
        throw;
      }

      // Reached only after a successful save, so a failed save leaves the predefined flag as it
      // was.
      EsConsultaPredefinida = false;
    }

    /// <summary>
    /// Prepares the email defaults and attachment for the current query. The file name is the
    /// favourite name with special characters removed, or the predefined name when that leaves
    /// nothing, followed by a space, the user id and ".html" (for example "Ventas 7" plus the
    /// extension). The subject keeps the raw favourite name. This naming must stay the same as
    /// GetNombreArchivoAnexo's so the attachment points to the file that is written.
    /// </summary>
    protected void PrepararEnviarCorreo(string ANombreValorRegistry, string ANombreConsultaFavorita)
    {
      string nombreArchivoStr;
      string asuntoCorreoStr;

      if (EsConsultaPredefinida)
      {
        nombreArchivoStr = GetNombrePredefinida();
        asuntoCorreoStr = GetNombrePredefinida();
      }
      else
      {
        nombreArchivoStr = TmspStrings.QuitarCaracteresEspeciales(ANombreConsultaFavorita).Trim();

        if (string.IsNullOrEmpty(nombreArchivoStr))
        {
          nombreArchivoStr = GetNombrePredefinida();
        }

        asuntoCorreoStr = ANombreConsultaFavorita;
      }

      var nombreArchivo = nombreArchivoStr + " " + TmspStrgyVarGlobales.GetInstancia().Usuario.Id.ToString() + ".html";
      var correoValoresIniciales = new TmspCorreo();
      correoValoresIniciales.AsuntoCorreo = asuntoCorreoStr;

      var tempPath = ConfigurationManager.AppSettings["Temporal"];
      // Path.Combine ignores the application path if the Temporal setting is an absolute path.
      tempPath = Path.Combine(Request.PhysicalApplicationPath, tempPath);

      var correoValoresOverride = new TmspCorreo();
      correoValoresOverride.ArchivosAnexos = new List<string>();
      correoValoresOverride.ArchivosAnexos.Add(Path.Combine(tempPath, nombreArchivo));

      var personalizacionDatosPage = new TmspPersDatosPageCorreo(correoValoresIniciales, correoValoresOverride);
      personalizacionDatosPage.TipoRegistry = TmspCommon.TmspSessionType.stGenerica;
      // Email preferences are stored per system and user name. A predefined query uses the
      // caller's value name, while a favourite uses its own Guid, so each favourite keeps separate
      // preferences.
      personalizacionDatosPage.LlaveRegistry = @"\" + TmspStrgyVarGlobales.GetInstancia().Sistema + @"\" + TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + @"\PreferenciasCorreo";

      if (EsConsultaPredefinida)
      {
        personalizacionDatosPage.NombreValorRegistry = ANombreValorRegistry;
      }
      else
      {
        personalizacionDatosPage.NombreValorRegistry = ConsultaFavoritaId;
      }

      correoValoresIniciales.Destinatarios = new Collection<MailAddress>();

      personalizacionDatosPage.CorreoValoresIniciales = correoValoresIniciales;
      personalizacionDatosPage.CorreoValoresOverride = correoValoresOverride;

      PersDatosCorreo = personalizacionDatosPage;
    }

    protected string GetNombreArchivoAnexo(string ANombreConsFav)
    {
      string nombreArchivoStr;

      if (EsConsultaPredefinida)
      {
        nombreArchivoStr = GetNombrePredefinida();
      }
      else
      {
        nombreArchivoStr = TmspStrings.QuitarCaracteresEspeciales(ANombreConsFav).Trim();

        if (string.IsNullOrEmpty(nombreArchivoStr))
        {
          nombreArchivoStr = GetNombrePredefinida();
        }
      }

      var nombreArchivo = nombreArchivoStr + " " + TmspStrgyVarGlobales.GetInstancia().Usuario.Id.ToString() + ".html";

      return nombreArchivo;
    }

    /// <summary>
    /// Placeholders are numbered from 1 in list order: the first chart replaces
    /// &lt;!--IMAGEN1--&gt;, the second &lt;!--IMAGEN2--&gt;, and so on. A chart whose placeholder
    /// is absent leaves the HTML unchanged. One temporary file name is reused for every chart and
    /// each file is deleted after encoding.
    /// </summary>
    protected void InsertarGraficasBase64(ref string AHTML, List<Chart> AGraficas)
    {
      var tempPath = ConfigurationManager.AppSettings["Temporal"];
      tempPath = Path.Combine(Request.PhysicalApplicationPath, tempPath);

      var nomArchivo = Guid.NewGuid().ToString() + ".png";
      var i = 1;

      foreach (Chart grafica in AGraficas)
      {
        var path = Path.Combine(tempPath, nomArchivo);
        grafica.SaveImage(path);
        var graficaEnBase64 = TmspImgFuncs.PngABase64(path);

        AHTML = AHTML.Replace("<!--IMAGEN" + i.ToString() + "-->", "<img src=\"data:image/png;base64," + graficaEnBase64 + "\"/>");

        System.IO.File.Delete(path);

        i++;
      }
    }

    /// <summary>
    /// Accepts dd/MM/yyyy strings. When the final date is before the initial one, the final date
    /// becomes TmspPeriodoDeFechas.FinMes of the initial date, written back as dd/MM/yyyy.
    /// </summary>
    protected void CorregirFechasPeriodo(string AFechaInicial, ref string AFechaFinal)
    {
      if (TmspStrings.StrToDateTimeddMMyyyy(AFechaFinal) < TmspStrings.StrToDateTimeddMMyyyy(AFechaInicial))
      {
        AFechaFinal = TmspPeriodoDeFechas.FinMes(TmspStrings.StrToDateTimeddMMyyyy(AFechaInicial)).ToString("dd/MM/yyyy");
      }
    }

    /// <summary>
    /// Acts only on validation errors from TmspCompControllerEnviarCorreo.ValidarDatos. Codes 1 and
    /// 3 focus the recipient box, codes 2 and 4 focus the sender box, and any other code leaves
    /// FocoId unchanged.
    /// </summary>
    protected void FocoErrorEnviarCorreo(TmspException AException, TmspViewModel AModelo)
    {
      if (AException.Referencia == "TmspCompControllerEnviarCorreo.ValidarDatos")
      {
        if (AException.CodigoError == 1 || AException.CodigoError == 3)
        {
          AModelo.FocoId = "txtbxPara";
        }

        if (AException.CodigoError == 2 || AException.CodigoError == 4)
        {
          AModelo.FocoId = "txtbxDirRemitente";
        }
      }
    }

    /// <summary>
    /// Called with true on the first load and with false when returning to the parameters page.
    /// </summary>
    protected abstract void CrearObjetosConsulta(bool ACrearConsulta);

    protected abstract TmspViewModelCEO GetModelo();

    protected abstract void CargarConsultaFavorita();

    protected abstract void CargarConsultaPredefinida();

    protected abstract void ValidarPermisos();

    protected abstract void ConfigurarListas();

    protected abstract void CargarParametrosEnModeloVista();

    protected abstract string ObtenerNombreConsulta();

    protected abstract ImspConsulta GetConsulta();

    protected abstract ImspPersConsulta GetPersistorConsulta();

    protected abstract void CargarParametrosEnObjetoConsulta();

    protected abstract string GetNombrePredefinida();

    /// <summary>
    /// tpNoAsignado is reached only through the setter or the session, never from the tipoconsulta
    /// parameter.
    /// </summary>
    public enum TmspTipoConsulta
    {
      tpTodos,
      tpClientes,
      tpArticulos,
      tpProveedores,
      tpNoAsignado
    }
  }
}
