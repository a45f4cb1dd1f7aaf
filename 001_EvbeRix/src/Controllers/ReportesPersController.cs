/*
 * Serves personalised reports: it shows a parameter form, generates the report, displays it, saves
 * parameter sets as favourites and emails an HTML copy of the result. The report object lives in
 * session, so it survives across requests. Modelo is rebuilt or bound fresh in each action. A page
 * load that carries a "consulta" query string creates a new report and reads its definition and
 * any saved preferences. Later posts such as processing parameters, adding list items, saving
 * favourites and sending mail all work on that same session report. ActionEnviarCorreo must run
 * before ActionProcesarEnviarCorreo, because the first stores in session the mail component that
 * the second uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using BrilalinConsultas;
using BrilalinComun;
using BrilalinComunWeb;
using System.Globalization;
using BrilalinComunMVC.Controllers;
using System.IO;
using System.Text;
using EvbeRix.ViewModels;
using BrilalinComunMVC.ViewModels;
using System.Configuration;
using System.Net.Mail;
using System.Web;


namespace EvbeRix.Controllers
{
    /// <summary>
    /// Most private helpers read and write Modelo directly, so each action assigns Modelo before
    /// calling any of them.
    /// </summary>
    public class ReportesPersController : TmspController
    {
        #region constants
        protected const string cTituloEnviarCorreo = "Enviar correo";
        protected const string cTituloAddFav = "Agregar a favoritas";
        private const string cMensajeNombreConsultaExcedeLong = "No es posible definir esta consulta como favorita debido a que su nombre es mayor a 50 caracteres. Modifique el nombre de la consulta en el Reporteador.";
        private const string cMensajePreferenciasGuardadasInvalidas = "No fue posible generar la consulta favorita debido a que sus parámetros han sido modificados en el Reporteador. La consulta favorita será eliminada.";
        private const string cMensajeReporteYaNoExiste = "No fue posible generar la consulta favorita debido a que su definición ya no existe en el Reporteador. La consulta favorita será eliminada.";
        private const string cMensajeNombreFavNoIndicado = "El nombre de la consulta favorita no ha sido indicado.";
        private const string cMensajeFavYaRegistrada = "Esta consulta favorita ya se encuentra registrada.";
        /// <summary>
        /// RecuperarParametrosConsulta uses this as the highest parameter count it accepts.
        /// EscribirHTMLPagina also adds it as extra pixels to the report width, so an 800px report
        /// gets an 815px wrapper.
        /// </summary>
        private const int cNumMaxParametros = 15;
        public enum TmspModosPagina
        {
            mdpgnConsulta = 0,
            mdpgnAltaFav = 1,
            mdpgnFiltros = 2
        }
        #endregion

        #region properties

        /// <summary>
        /// A query-string "idfav" that parses as a Guid wins and is cached in session in normalised
        /// form. An absent or unparsable idfav makes the Guid constructor throw, which is
        /// swallowed, and the literal "null" skips parsing. In those cases the cached session value
        /// is used, and a missing entry yields an empty string rather than null.
        /// </summary>
        public virtual String ConsultaFavoritaId
        {
            get
            {
                if (Request.QueryString["idfav"] != "null")
                {
                    try { Guid g = new Guid(Request.QueryString["idfav"]); Session["ConsultaFavoritaId"] = g.ToString(); return g.ToString(); }
                    catch { };
                }
                try
                {
                    return Session["ConsultaFavoritaId"].ToString();
                }
                catch
                {
                    return String.Empty;
                }
                
            }
            set
            {
                Session["ConsultaFavoritaId"] = value;
            }
        }

        /// <summary>
        /// consulta=default yields true, and any other non-null consulta yields false; both results
        /// are cached in session. Without the query string the cached value is used, and true is
        /// returned when nothing has been stored yet.
        /// </summary>
        public virtual Boolean EsConsultaPredefinida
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
                    return true;
                return (Boolean)Session["EsConsultaPredefinida"];
            }
            set
            {
                Session["EsConsultaPredefinida"] = value;
            }
        }

        /// <summary>
        /// Written by ActionEnviarCorreo only after the mail component initialises successfully,
        /// and read by ActionProcesarEnviarCorreo on the following post.
        /// </summary>
        public virtual TmspCompControllerEnviarCorreo ObjEnviarCorreo { get { return (TmspCompControllerEnviarCorreo)Session["ObjEnviarCorreo"]; } set { Session["ObjEnviarCorreo"] = value; } }


        /// <summary>
        /// Not kept in session: it exists only for the current request and must be set by the
        /// action before any helper touches it.
        /// </summary>
        public TmspReportesPersModel Modelo
        {
            get;
            set;
        }

        /// <summary>
        /// Replaced on a page load carrying "consulta" and in ActionMostrarConsultaFavorita. Every
        /// other action reuses whatever report the previous request left here.
        /// </summary>
        public TmspReporteNG Reporte
        {
            get
            {
                return (TmspReporteNG)Session["ReportesPers.Reporte"];
            }
            set
            {
                Session["ReportesPers.Reporte"] = value;
            }

        }

        /// <summary>
        /// True for any request that has a "consulta" query string, whatever its value. It gates
        /// re-creating the report and reading its definition and saved preferences, so posts
        /// without it work only on the session copy.
        /// </summary>
        public Boolean CargaInicialPagina
        {
            get
            {
                return (Request.QueryString["consulta"] != null);
            }
        }
        #endregion

        #region Actions
        /// <summary>
        /// Entry point for a report. After the permission check, an initial load builds a fresh
        /// report. If the report has no parameters, the form is skipped and the generated result is
        /// rendered straight away; otherwise the parameter form is shown.
        /// </summary>
        public ActionResult ActionParametros()
        {
            Modelo = new TmspReportesPersModel();

            try
            {
                // Any exception from the permission check, not only TmspException, sends the user
                // to the home page.
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }

            if (CargaInicialPagina)
            {
                Reporte = new TmspReporteNG();
                InicializarReporte();
                
            }

            try
            {
                InicializarModoParametros();
            }
            catch (TmspException e)
            {
                Modelo.Error.Add(e.MessageBrilalin);
                Modelo.TituloPagina = ObtenerNombreConsulta();
                return View("Index", Modelo);
            }
            catch (Exception e)
            {
                Modelo.Error.Add("Error desconocido: " + e.Message);
                Modelo.TituloPagina = ObtenerNombreConsulta();
                return View("Index", Modelo);
            }

            // For a non-favourite report with no parameters, RecuperarParametrosConsulta has
            // already stored its default preferences, so here the only step left is to generate
            // the report.
            if(Reporte.Parametros.Count == 0)
            {
                try
                {
                    Modelo.TituloPagina = ObtenerNombreConsulta();
                    InicializarModoConsulta(true);
                    return View("IndexConsulta", Modelo);
                }
                catch (TmspException e)
                {
                    Modelo.Error.Add(e.MessageBrilalin);
                    return View("IndexConsulta", Modelo);
                }
                catch (Exception e)
                {
                    Modelo.Error.Add("Error desconocido: " + e.Message);
                    return View("IndexConsulta", Modelo);
                }
            }
            else
            {
                Modelo.DvParamsVisible = true;
                Modelo.TituloPagina = ObtenerNombreConsulta();
                return View("Index", Modelo);
            }

        }

        /// <summary>
        /// Resolves the "Temporal" app setting against the application's physical folder; this is
        /// the same folder GenerarYCargarReporte hands to GeneraReporte. The HTML is passed by
        /// reference, so the parser's rewritten markup replaces the caller's string.
        /// </summary>
        public void ConvertirImagenesABase64(ref string AHTML)
        {
            string lPathTemporal = ConfigurationManager.AppSettings["Temporal"];
            lPathTemporal = Path.Combine(Request.PhysicalApplicationPath, lPathTemporal);

            TmspHtmlParser objHtmlParser = new TmspHtmlParser();

            objHtmlParser.ConvertirImagenesABase64(ref AHTML, lPathTemporal);
        }

        /// <summary>
        /// Redisplays the report already held in session without generating it again, because
        /// InicializarModoConsulta receives false. The title is read before initialisation, so it
        /// reflects the report as it stood when the request arrived.
        /// </summary>
        public ActionResult ActionConsulta()
        {
            Modelo = new TmspReportesPersModel();
            Modelo.TituloPagina = ObtenerNombreConsulta();

            Modelo.AnchoPersonalizadoReporte = false;

            try
            {
                InicializarModoConsulta(false);
            }
            catch(TmspException t)
            {
                Modelo.Error.Add(t.MessageBrilalin);
            }
            catch (Exception e)
            {
                Modelo.Error.Add("Error desconocido: " + e.Message);
            }
            return PartialView("Consulta", Modelo);
        }

        /// <summary>
        /// Deletes the stored preferences of the session report and clears the favourites menu
        /// value, then sends the browser back to the query menu through a script redirect.
        /// </summary>
        public ActionResult ActionEliminarFavorita(TmspReportesPersModel AModel)
        {
            TmspPersPreferenciasReporteNG lPers = new TmspPersPreferenciasReporteNG(Reporte);
            lPers.Eliminar();
            RecargarMenuFavoritas();
            
            return JSRedirect("MenuBrowse", "MenuConsultas");
        }

        /// <summary>
        /// Nulling the shared value keeps the previous favourites list from being reused after one
        /// is added or removed.
        /// </summary>
        private void RecargarMenuFavoritas()
        {
            TmspMenusConsultas.MenuFavoritas = null;
        }

        /// <summary>
        /// Renders the result as a standalone HTML file and prepares the mail form with that file
        /// as an attachment. The view is rendered first, while the model still holds the report.
        /// The file is written only after the mail component has initialised without error.
        /// </summary>
        public ActionResult ActionEnviarCorreo(TmspReportesPersModel AModelo)
        {
            this.Modelo = AModelo;

            EstablecerAnchoEstandarDivReporte();
            CargarReporteEnModeloVista();
            // These flags apply only to the string render: items that should not be printed are
            // hidden and no doctype is emitted for the embedded fragment. The first flag is
            // switched back immediately afterwards.
            Modelo.OcultarItemsNoImprimibles = true;
            Modelo.MostrarDocType = false;
            String lHTML = RenderRazorViewToString("Consulta.mobile", Modelo);
            Modelo.OcultarItemsNoImprimibles = false;
            String lNombrePagina;
            String lAsuntoCorreo;
            if (!Reporte.EsConsultaFavorita)
            {
                lNombrePagina = Reporte.NombreSinCaracteresEspeciales;
                lAsuntoCorreo = Reporte.NombreReporte;
            }
            else
            {
                // A favourite is named after its own name with special characters stripped. If
                // nothing is left, for example a name made only of symbols, it falls back to the
                // report's cleaned name.
                lNombrePagina = TmspStrings.QuitarCaracteresEspeciales(Reporte.NombreReporteFavorito);

                if (String.IsNullOrEmpty(lNombrePagina))
                {
                    lNombrePagina = Reporte.NombreSinCaracteresEspeciales;
                }

                lAsuntoCorreo = Reporte.NombreReporteFavorito;
            }
            // The file name combines the page name and the user's id, for example "Ventas
            // 42.html", so each user gets one file per report and a new send overwrites it.
            String lNombreArchivo = lNombrePagina + " " + TmspStrgyVarGlobales.GetInstancia().Usuario.Id.ToString() + ".html";
            TmspCorreo lCorreoValoresIniciales = new TmspCorreo()
            {
                AsuntoCorreo = lAsuntoCorreo
        
            };


            String lPathTemporal = ConfigurationManager.AppSettings["Temporal"];
            lPathTemporal = Path.Combine(Request.PhysicalApplicationPath, lPathTemporal);
            TmspCorreo lCorreoOverride = new TmspCorreo()
            {

                ArchivosAnexos = new List<String>()

               
            };
            // This is the same folder and file name that EscribirHTMLPagina writes at the end of
            // the action, so the attachment path is valid once the action succeeds.
            lCorreoOverride.ArchivosAnexos.Add(Path.Combine(lPathTemporal, lNombreArchivo));

            // Mail preferences are kept under a registry-type key per system and user. The value
            // name is the report's cleaned name for a predefined query, or its Guid for a
            // favourite, so each favourite keeps its own mail settings.
            TmspPersDatosPageCorreo lPersDatos = new TmspPersDatosPageCorreo(lCorreoValoresIniciales, lCorreoOverride)
            {
                TipoRegistry = TmspCommon.TmspSessionType.Registry,
                LlaveRegistry = @"\" + TmspStrgyVarGlobales.GetInstancia().Sistema + @"\" + TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + @"\PreferenciasCorreo",
            };


            if (!Reporte.EsConsultaFavorita)
            {
                lPersDatos.NombreValorRegistry = Reporte.NombreSinCaracteresEspeciales;
            }
            else
            {
                lPersDatos.NombreValorRegistry = Reporte.Id.ToString();
            }


            lCorreoValoresIniciales.Destinatarios = new System.Collections.ObjectModel.Collection<MailAddress>();

            lPersDatos.CorreoValoresIniciales = lCorreoValoresIniciales ;
            lPersDatos.CorreoValoresOverride = lCorreoOverride ;

            TmspCompControllerEnviarCorreo objEnviarCorreo = new TmspCompControllerEnviarCorreo(Modelo)
            {
                PersDatosPageCorreo = lPersDatos
            };

            try
            {
                objEnviarCorreo.AccionesIniciales();
            }
            catch (TmspException te)
            {
                Modelo.Error.Add(te.MessageBrilalin);
                // The flag lets the view tell a failure to read stored mail preferences
                // (Referencia "ExistenPreferencias") apart from other errors.
                Modelo.ErrorRecuperarPrefsCorreo = te.Referencia == "ExistenPreferencias";
                Modelo.TituloPagina = cTituloEnviarCorreo;
                // Removing the posted TituloPagina entry from ModelState makes the HTML helpers
                // render the title set here instead of the value that came in with the post.
                ModelState.Remove("TituloPagina");
                return PartialView("EnviarCorreo", Modelo);
            }

            this.ObjEnviarCorreo = objEnviarCorreo;

            EscribirHTMLPagina(lHTML, lNombreArchivo);

            Modelo.TituloPagina = cTituloEnviarCorreo;
            ModelState.Remove("TituloPagina");
            return PartialView("EnviarCorreo", Modelo);
        }

        /// <summary>
        /// Builds a self-contained HTML document. Three comment placeholders in the head are later
        /// replaced with the inlined contents of Common.css, Site.mobile.css, the bar style and the
        /// report's own style, so the attachment renders without the site. The page is wrapped in a
        /// centred div with a header bar showing the report name and a footer link back to the top
        /// anchor. The result is saved as UTF-8 in the temporary folder.
        /// </summary>
        protected void EscribirHTMLPagina(String APagina, String ANombreArchivo)
        {
            String lHTMLPagina;
            String lNombreReporte = ObtenerNombreConsulta();
            String path = ConfigurationManager.AppSettings["Temporal"];
            path = Path.Combine(Request.PhysicalApplicationPath, path);

            String lStyles = @"<style>.ui-bar-b { border: 1px solid #6EABD4 /*{b-bar-border}*/; background: #5e87b0 /*{b-bar-background-color}*/; color: #ffffff /*{b-bar-color}*/; font-weight: bold; text-shadow: 0 /*{b-bar-shadow-x}*/ 1px /*{b-bar-shadow-y}*/ 0 /*{b-bar-shadow-radius}*/ #3e6790 /*{b-bar-shadow-color}*/; background-image: -webkit-gradient(linear, left top, left bottom, from( #6facd5 /*{b-bar-background-start}*/), to( #497bae /*{b-bar-background-end}*/)); /* Saf4+, Chrome */ background-image: -webkit-linear-gradient( #6facd5 /*{b-bar-background-start}*/, #497bae /*{b-bar-background-end}*/); /* Chrome 10+, Saf5.1+ */ background-image:    -moz-linear-gradient( #6facd5 /*{b-bar-background-start}*/, #497bae /*{b-bar-background-end}*/); /* FF3.6 */ background-image:     -ms-linear-gradient( #6facd5 /*{b-bar-background-start}*/, #497bae /*{b-bar-background-end}*/); /* IE10 */ background-image:      -o-linear-gradient( #6facd5 /*{b-bar-background-start}*/, #497bae /*{b-bar-background-end}*/); /* Opera 11.10+ */ background-image:         linear-gradient( #6facd5 /*{b-bar-background-start}*/, #497bae /*{b-bar-background-end}*/); } </style>";
            lStyles = lStyles + @"<style>" + Modelo.StyleReporte + @"</style>";

            String lCSSCommon = System.IO.File.ReadAllText(Path.Combine(Request.PhysicalApplicationPath + @"\" + "Content" + @"\" + "Sharedcss", "Common.css"));
    
            lHTMLPagina = "<html><head><!--LINKCSS1--><!--LINKCSS2--><!--LINKCSS3--><title>" + ObtenerNombreConsulta() + @"</title></head><body style=""overflow:scroll""><a id=""#TOP""></a>" +
                @"  <div style=""font-family:sans-serif;";
                // The width is the report width plus cNumMaxParametros, so a report width of 600
                // gives "width:615px;".
                lHTMLPagina = lHTMLPagina + @"margin-left: auto; margin-right: auto; width:" + (Reporte.AnchoReporte + cNumMaxParametros).ToString() + "px; \" >";

            lHTMLPagina = lHTMLPagina + @"<div class=""PaddingDef ui-bar-b""  style=""font-weight:bold; font-size:large;"" >" + lNombreReporte + "</div>";
                

            lHTMLPagina += APagina; //aquí se inserta la página
            lHTMLPagina += @"<div class=""ui-bar-b PaddingDef MarginTop""><a style=""color:White;"" href=""#TOP"">Arriba</a></div></div></body></html>";

            

            lHTMLPagina = lHTMLPagina.Replace("<!--LINKCSS1-->", "<style type=\"text/css\">"+ lCSSCommon + "</style>");


            String lCSS = System.IO.File.ReadAllText(Path.Combine(Request.PhysicalApplicationPath + @"\" + "Content" + @"\" + "Sharedcss", "Site.mobile.css"));
            
            lHTMLPagina = lHTMLPagina.Replace("<!--LINKCSS2-->", "<style type=\"text/css\">" + lCSS +"</style>");
            lHTMLPagina = lHTMLPagina.Replace("<!--LINKCSS3-->", lStyles);
            // Image tags that start with class "AnchoImagen" and end with alt="image"/> become
            // empty divs. Both replacements must match for well-formed output, and tags written
            // any other way are left untouched.
            lHTMLPagina = lHTMLPagina.Replace("<img class=\"AnchoImagen\"", "<div");
            lHTMLPagina = lHTMLPagina.Replace("alt=\"image\"/>", "></div>");
            System.IO.File.WriteAllText(Path.Combine(path, ANombreArchivo), lHTMLPagina, Encoding.UTF8);
        }

        /// <summary>
        /// Opens a saved favourite directly with a freshly created report. InicializarReporte
        /// clears the cached favourite id, but the ConsultaFavoritaId getter still picks up a valid
        /// "idfav" from the query string. This lets VerificarYCargarFavorita load the favourite's
        /// parameters before the report is generated.
        /// </summary>
        public ActionResult ActionMostrarConsultaFavorita()
        {
            try
            {
                ValidarPermisos();
            }
            catch
            {
                return RedirectToAction("Index", "Home");
            }

            try
            {
                Modelo = new TmspReportesPersModel();
                Reporte = new TmspReporteNG();

                InicializarReporte();
                InicializarModoConsulta(true);
            }
            catch(TmspException t)
            {
                Modelo.Error.Add(t.MessageBrilalin);
            }
            catch(Exception e)
            {
                Modelo.Error.Add("Error desconocido: " + e.Message);
            }

            Modelo.TituloPagina = ObtenerNombreConsulta();
            return View("IndexConsulta", Modelo);
        }

        /// <summary>
        /// Returns the favourite's name for a favourite, otherwise the report's name, and
        /// "Personalizada" when no report is in session.
        /// </summary>
        protected String ObtenerNombreConsulta()
        {
            if (Reporte != null)
            {
                if (Reporte.EsConsultaFavorita)
                {
                    return Reporte.NombreReporteFavorito;
                }
                return Reporte.NombreReporte;

            }
            return "Personalizada";
    
        }

        /// <summary>
        /// On failure the "add favourite" form is shown again with the error. On success the
        /// browser is redirected to ActionConsulta, with the model passed as route values, so the
        /// saved report is redisplayed.
        /// </summary>
        public ActionResult ActionProcesarFavorita(TmspReportesPersModel AModel)
        {
            AModel.TituloPagina = cTituloAddFav;

            try
            {
                AltaFavorito(AModel.NombreFavorita);
            }
            catch (TmspException t)
            {
                AModel.Error.Add(t.MessageBrilalin);
                return PartialView("AgregarFavorita", AModel);
            }
            catch (Exception e)
            {
                AModel.Error.Add(e.Message);
                return PartialView("AgregarFavorita", AModel);
            }
            AModel.TituloPagina = Reporte.NombreReporteFavorito;
            return RedirectToAction("ActionConsulta", AModel);
            
        }

        /// <summary>
        /// Rejects null, empty or whitespace-only names such as "   " with code 0. Error code 1
        /// from saving is reported as an already registered favourite, and any other TmspException
        /// is re-raised with code 2 and the same message. Other exception types pass through
        /// unchanged. The favourites menu is reset only after a successful save.
        /// </summary>
        private void AltaFavorito(String ANombreFav)
        {
            if (String.IsNullOrEmpty(ANombreFav) || String.IsNullOrEmpty(ANombreFav.Trim()))
            {
                throw new TmspException(cMensajeNombreFavNoIndicado, 0, "");
            }

            try
            {
                GuardarRegistryParametrosConsulta(true, ANombreFav);
            }
            catch (TmspException t)
            {
                if (t.CodigoError == 1)
                {
                    throw new TmspException(cMensajeFavYaRegistrada, 1, "");
                }
                else
                {
                    throw new TmspException(t.MessageBrilalin, 2, "");
                }
            }

            RecargarMenuFavoritas();
        }

        /// <summary>
        /// The Id and favourite name are changed on the session report before Guardar runs. A
        /// favourite therefore gets a new Guid on every call, and from then on the session report
        /// represents that favourite. A plain save reverts to the predefined Id with an empty
        /// favourite name.
        /// </summary>
        private void GuardarRegistryParametrosConsulta(Boolean AEsFavorita, String ANombreFav)
        {
            TmspPersPreferenciasReporteNG lTmspPersPreferenciasReporteNG = new TmspPersPreferenciasReporteNG(Reporte);
            if (AEsFavorita)
            {
                Reporte.Id = Guid.NewGuid();
                Reporte.NombreReporteFavorito = ANombreFav;
            }
            else
            {
                Reporte.Id = TmspPersConsulta.cIdConsultaPredefinida;
                Reporte.NombreReporteFavorito = String.Empty;
            }
            lTmspPersPreferenciasReporteNG.Guardar();
        }

        /// <summary>
        /// ModelState is cleared so the rendered views use the values this action computes rather
        /// than the posted ones. The posted controls are copied into the report and saved, and the
        /// report is then generated; any error returns the parameter form.
        /// </summary>
        public ActionResult ActionProcesarParametros(TmspReportesPersModel AModelo)
        {
            ModelState.Clear();
            this.Modelo = AModelo;

            try
            {
                ProcesarParamsReporte();
                InicializarModoConsulta(true);
            }
            catch(TmspException e)
            {
                Modelo.TituloPagina = ObtenerNombreConsulta();
                Modelo.Error.Add(e.MessageBrilalin);
                return PartialView("Parametros", Modelo);
            }
            catch(Exception e)
            {
                Modelo.TituloPagina = ObtenerNombreConsulta();
                Modelo.Error.Add("Error desconocido: " + e.Message);
                return PartialView("Parametros", Modelo);
            }

            Modelo.TituloPagina = ObtenerNombreConsulta();
            
            return PartialView("Consulta", Modelo);

        }
        #endregion

        /// <summary>
        /// NumParamEvento is the index of the list parameter whose button was pressed. Only a
        /// TmspException from AnadirItem is turned into a model error. Focus is then moved to that
        /// parameter's control.
        /// </summary>
        public ActionResult ActionAnadirItemLista(TmspReportesPersModel AModelo)
        {
            int lIndex = int.Parse(AModelo.NumParamEvento);

            try
            {
                AModelo.ListaParams[lIndex].LstParam.AnadirItem(); //anadimos el ítem al parámetro de tipo lista
               
            }
            catch (TmspException t)
            {
                AModelo.Error.Add(t.MessageBrilalin);
            }
            ModelState.Clear();
            AModelo.FocoId = AModelo.ListaParams[lIndex].GetIdFocus();
            return PartialView("Parametros", AModelo);
            
        }

        /// <summary>
        /// Returns from the result to the form. This request has no "consulta" parameter, so
        /// neither the definition nor the saved preferences are read again. The controls are
        /// rebuilt from the parameter values already in the session report, and the cancel option
        /// becomes visible.
        /// </summary>
        public ActionResult ActionRegresarAParametros()
        {
            Modelo = new TmspReportesPersModel();

            try
            {
                InicializarModoParametros();
            }
            catch (TmspException e)
            {
                Modelo.Error.Add(e.MessageBrilalin);
                Modelo.TituloPagina = ObtenerNombreConsulta();
                return View("Index", Modelo);
            }
            catch (Exception e)
            {
                Modelo.Error.Add(e.Message);
                Modelo.TituloPagina = ObtenerNombreConsulta();
                return View("Index", Modelo);
            }

            Modelo.DvParamsVisible = true;
            Modelo.TituloPagina = ObtenerNombreConsulta();
            return View("Index", Modelo);
        }

        public ActionResult ActionProcesarEnviarCorreo(TmspReportesPersModel AModelo)
        {
            this.Modelo = AModelo;

            try
            {
                // The mail component from the session is given the posted model before sending, so
                // the fields the user entered on the form are the ones sent.
                ObjEnviarCorreo.Vista = Modelo;
                ObjEnviarCorreo.EnviarSelected();
            }
            catch (TmspException te)
            {
                ModelState.Clear();
                Modelo.Error.Add(te.MessageBrilalin);
                return PartialView("EnviarCorreo", Modelo);
            }
            catch (Exception e)
            {
                ModelState.Clear();
                Modelo.Error.Add(e.Message);
                return PartialView("EnviarCorreo", Modelo);
            }

            return RedirectToAction("ActionConsulta", Modelo);
        }

        /// <summary>
        /// Shows an empty form for naming a favourite; the title is reset in ModelState so the
        /// constant is displayed.
        /// </summary>
        public ActionResult ActionAgregarFavorita()
        {
            Modelo = new TmspReportesPersModel();
            Modelo.TituloPagina = cTituloAddFav;
            Modelo.AnchoPersonalizadoReporte = false;

            ModelState.Remove("TituloPagina");
            return PartialView("AgregarFavorita", Modelo);
        }

        #region Methods
        /// <summary>
        /// The order is: read the definition, fill the controls, overlay any saved preferences, and
        /// refill the controls only if preferences were actually restored. Whatever the outcome,
        /// the report takes the standard width. The cancel option appears only when this is not an
        /// initial load.
        /// </summary>
        private void InicializarModoParametros()
        {
            BorrarError();

            try
            {
                RecuperarParametrosConsulta();
                CargarParametrosEnControles();

                RecuperarDeRegistryParametrosConsulta();
                if (Reporte.ParametrosRecuperadosDeRegistry)
                {
                    CargarParametrosEnControles();
                }
            }
            catch (TmspException e)
            {
                // Validation errors with codes 1 to 3 on a non-favourite report are ignored, so
                // the form appears with the definition's values. Any other error hides the
                // parameters and is re-thrown.
                if (!((e.CodigoError == 1 || e.CodigoError == 2 || e.CodigoError == 3) && e.Referencia == TmspPersPreferenciasReporteNG.cReferenciaValidacion && !Reporte.EsConsultaFavorita))
                {
                    EstablecerAnchoEstandarDivReporte();
                    Modelo.DvParamsVisible = false;
                    throw;
                }
                else
                {
                    //no hacemos nada
                }

            }
            catch (Exception)
            {
                EstablecerAnchoEstandarDivReporte();
                Modelo.DvParamsVisible = false;
                throw;
            }


            EstablecerAnchoEstandarDivReporte();
            Modelo.LnkbtnToggleFiltrosVisible = false;
            Modelo.CancelarVisible = !CargaInicialPagina;
        }

        /// <summary>
        /// Options are hidden for reports without parameters. Validation errors with codes 1 to 3
        /// on a favourite delete that favourite and raise a message saying its parameters changed.
        /// Code 10 from TmspReporteNG reads the favourite's name, deletes its preferences and
        /// raises a message saying the definition no longer exists. Everything else is re-thrown
        /// unchanged.
        /// </summary>
        private void InicializarModoConsulta(Boolean AGenerarReporte)
        {
            Modelo.MostrarOpciones = true;
            if (Reporte.Parametros.Count == 0)
            {
                Modelo.MostrarOpciones = false;
            }

            try
            {
                VerificarYCargarFavorita();
                GenerarYCargarReporte(AGenerarReporte);
                EstablecerAnchoPersonalizadoDivReporte();
                Modelo.EsConsultaDefault = !Reporte.EsConsultaFavorita;
            }
            catch (TmspException e)
            {
                if (e.CodigoError == 1 || e.CodigoError == 2 || e.CodigoError == 3)
                {
                    if (e.Referencia == TmspPersPreferenciasReporteNG.cReferenciaValidacion && Reporte.EsConsultaFavorita)
                    {
                        TmspPersPreferenciasReporteNG lObjPrefs = new TmspPersPreferenciasReporteNG(Reporte);
                        lObjPrefs.Eliminar();
                        throw new TmspException(cMensajePreferenciasGuardadasInvalidas, e.CodigoError, "ReportesPersController.InicializarModoConsulta");
                    }
                }

                if (e.CodigoError == 10 && e.Referencia == "BrilalinConsultas.TmspReporteNG")
                {
                    TmspPersPreferenciasReporteNG lObjPrefs = new TmspPersPreferenciasReporteNG(Reporte);
                    lObjPrefs.RecuperarNombreFavorita();
                    lObjPrefs.Eliminar();
                    throw new TmspException(cMensajeReporteYaNoExiste, e.CodigoError, "ReportesPersController.InicializarModoConsulta");
                }

                throw;
            }
        }

        private void EstablecerAnchoEstandarDivReporte()
        {
            Modelo.AnchoPersonalizadoReporte = false;
        }

        /// <summary>
        /// Switches the result div to the width the generated report reports for itself.
        /// </summary>
        private void EstablecerAnchoPersonalizadoDivReporte()
        {
            Modelo.AnchoPersonalizadoReporte = true;
            Modelo.AnchoPersonalizadoPixeles = Reporte.AnchoReporte;

        }

        private void BorrarError()
        {
            Modelo.Error.Clear();
        }

        /// <summary>
        /// Marks the report as the predefined query, copies the control values into it, and saves
        /// them. Saving is skipped when the cleaned name exceeds 50 characters. For a report
        /// without parameters, ListaParams is empty, so only the defaults are saved.
        /// </summary>
        private void ProcesarParamsReporte()
        {
            Reporte.Id = TmspPersConsulta.cIdConsultaPredefinida;

            CargarParamsEnReporte();

            

            Boolean lSeGuardaraComoFavorita = true;

            try
            {
                ValidarExtensionNombreConsulta();
            }
            catch
            {
                lSeGuardaraComoFavorita = false;
            }

            if (lSeGuardaraComoFavorita)
            {
                GuardarRegistryParametrosConsulta(false, String.Empty);
            }
            
                
        }

        /// <summary>
        /// Only a request that asks for generation rebuilds the report output in the temporary
        /// folder; otherwise the body already stored in the report is reused.
        /// </summary>
        private void GenerarYCargarReporte(Boolean AGenerarReporte)
        {
            String path = Path.Combine(Request.PhysicalApplicationPath, ConfigurationManager.AppSettings["Temporal"]);
            if (AGenerarReporte)
            {

                Reporte.GeneraReporte(path);
            }
            

            CargarReporteEnModeloVista();
        }

        /// <summary>
        /// Runs the report body through the image conversion before placing it and its style block
        /// in the model.
        /// </summary>
        private void CargarReporteEnModeloVista()
        {

            string strBodyReporte = Reporte.BodyReporte;

            ConvertirImagenesABase64(ref strBodyReporte);


            Modelo.HtmlReporte = strBodyReporte;

            Modelo.StyleReporte = Reporte.StyleReporte;
        }

        /// <summary>
        /// The loop visits indexes 0 through Parametros.Count inclusive, and any index without a
        /// matching ListaParams entry throws on lookup and is skipped. With three parameters, index
        /// 3 is skipped this way. A control that fails to load moves focus to itself and re-throws.
        /// </summary>
        private void CargarParamsEnReporte()
        {
            //los parametros mostrados que se digitaron
            for (Int32 lNumParam = 0; lNumParam <= Reporte.Parametros.Count; lNumParam++)
            {
                TmspReportePersParam PersParam;
                try
                {
                    PersParam = Modelo.ListaParams[lNumParam]; //instancia de controles asociadas

                }
                catch { continue; }
                try
                {
                   PersParam.CargarControlEnParametro();
                }
                catch
                {
                    Modelo.FocoId = PersParam.GetIdFocus();
                    throw;
                }
            }
        }

        /// <summary>
        /// Connection details come from the "Empresa" session of the global variables, and the
        /// report name is URL-decoded from the query string, so "Ventas%20Mes" becomes "Ventas
        /// Mes". The cached favourite id is cleared so a stale session value is not reused.
        /// </summary>
        private void InicializarReporte()
        {
            Reporte.Inicializar();
            Reporte.Usuario = TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre;
            Reporte.Password = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa").ParametrosDeSesion.Password;
            Reporte.DBPath = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa").ParametrosDeSesion.DatabasePath;
            Reporte.Server = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa").ParametrosDeSesion.Servidor;
            Reporte.RolBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa").ParametrosDeSesion.RoleName;
            Reporte.EmpresaId = TmspStrgyVarGlobales.GetInstancia().EmpresaId;
            Reporte.NombreSis = ConfigurationManager.AppSettings["NombreApp"];
            Reporte.NombreReporte = HttpUtility.UrlDecode(Request.QueryString["consulta"]);
            Reporte.Id = TmspPersConsulta.cIdConsultaPredefinida;
            ConsultaFavoritaId = String.Empty;


        }

        /// <summary>
        /// An id that parses as a Guid switches the report to that favourite and reloads its
        /// definition and stored parameters. Both reloads do nothing unless this is an initial
        /// load. An empty or malformed id falls back to the predefined query.
        /// </summary>
        private void VerificarYCargarFavorita()
        {
            if (ConsultaFavoritaId != null)
            {
                try
                {
                    Reporte.Id = new Guid(ConsultaFavoritaId);
                }
                catch
                {
                    Reporte.Id = TmspPersConsulta.cIdConsultaPredefinida; //consulta predefinida
                    return;
                }


            }
            else
            {
                Reporte.Id = TmspPersConsulta.cIdConsultaPredefinida; //consulta predefinida
                return;
            }

            RecuperarParametrosConsulta();
            RecuperarDeRegistryParametrosConsulta();

        }

        /// <summary>
        /// Runs only on an initial load. A non-favourite with no parameters has its defaults saved
        /// straight away and skips the limit check. More than 15 parameters raises code 0, which
        /// InicializarModoParametros does not swallow.
        /// </summary>
        private void RecuperarParametrosConsulta()
        {
            if (!CargaInicialPagina)
                return;
                

            Reporte.GetParamsReporte(); //se cargan los parametros para Reporte

            if (Reporte.Parametros.Count == 0 && !Reporte.EsConsultaFavorita)
            {
                //cargamos parámetros por default para reportes del sistema
                ProcesarParamsReporte();
                return;
            }

            if (Reporte.Parametros.Count > cNumMaxParametros)
            {
                throw new TmspException("No es posible mostrar consultas con más de 15 parámetros.", 0, "TmspPageReportesPers.MostrarParams");
            }
        }

        /// <summary>
        /// Rebuilds the control list with one entry per report parameter, in the report's order.
        /// The last entry hides its bottom line, and focus goes to the first control.
        /// </summary>
        private void CargarParametrosEnControles()
        {
            int lIndice = 0;
            Modelo.ListaParams.Clear();

            foreach (TmspReporteNGParam lParam in Reporte.Parametros)
            {
                Modelo.ListaParams.Add(new TmspReportePersParam());
                TmspReportePersParam lPersParam = Modelo.ListaParams[lIndice];

                                
                lPersParam.HiddenNumeroParam = lIndice.ToString(CultureInfo.CurrentCulture);
                if (lIndice == Reporte.Parametros.Count - 1)
                {
                    lPersParam.MostrarLineaInferior =  (false);
                }

                lPersParam.Inicializar();



                // A control is filled from its parameter unless this is an initial load and the
                // parameter has no default. Restored preferences always fill it, so on a first
                // visit a parameter without a default stays blank only when nothing was saved.
                if (!(CargaInicialPagina && !lParam.TieneValorDefault) || Reporte.ParametrosRecuperadosDeRegistry)
                {
                    lPersParam.CargarParametroEnControl();
                }

                //Foco en el primer parámetro
                if (lIndice == 0)
                {
                    Modelo.FocoId = lPersParam.GetIdFocus();
                }

                lIndice++;
            }
        }

        /// <summary>
        /// Runs only on an initial load. Reports whose cleaned name is longer than 50 characters
        /// never read preferences, the same rule that stops them from being saved. Validation
        /// errors from Recuperar simply leave the definition's values in place, and any other error
        /// is re-thrown.
        /// </summary>
        private void RecuperarDeRegistryParametrosConsulta()
        {
            if (!CargaInicialPagina)
            {
                return;
            }


            try
            {
                ValidarExtensionNombreConsulta(); /*extensión Id menor a 50 caracteres*/
            }
            catch
            {
                return;
            }


            TmspPersPreferenciasReporteNG lPersPrefs = new TmspPersPreferenciasReporteNG(Reporte);

            try
            {
                lPersPrefs.Recuperar(); //recuperar parámetros de Registry
            }
            catch (TmspException e)
            {
                if (e.Referencia == TmspPersPreferenciasReporteNG.cReferenciaValidacion && e.CodigoError == 4)
                {
                    //No hacemos nada si es una consulta default
                    Reporte.ParametrosRecuperadosDeRegistry = false;
                }
                else if (e.Referencia == TmspPersPreferenciasReporteNG.cReferenciaValidacion)
                {
                    //Sólo dejamos los parámetros recuperados de la definición del reporte
                    Reporte.ParametrosRecuperadosDeRegistry = false;
                }
                else
                {
                    throw;
                }

            }
        }

        /// <summary>
        /// The limit is inclusive: a cleaned name of exactly 50 characters passes, and 51 throws
        /// code 0.
        /// </summary>
        private void ValidarExtensionNombreConsulta()
        {
            if (Reporte.NombreSinCaracteresEspeciales.Length > 50)
            {
                throw new TmspException(cMensajeNombreConsultaExcedeLong, 0, GetType().Name);
            }
        }

        /// <summary>
        /// Checks privilege "C10" for the current user and throws code 0 when it is missing.
        /// Callers turn any exception from this check into a redirect to the home page.
        /// </summary>
        protected void ValidarPermisos()
        {
            if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C10"))
            {
                throw new TmspException(0, "No tiene el permiso para ver esta página.");
            }
        }
        #endregion
    }
}
