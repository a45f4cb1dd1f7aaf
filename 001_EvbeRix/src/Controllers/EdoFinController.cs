/*
 * Runs an on-screen financial statement for one statement design: a parameters step collects
 * dates, an external generator turns them into an HTML file, and a query step shows that HTML,
 * with an optional step that emails it as an attachment. ActionParametros, when called with
 * `idestado`, checks the privilege, loads the design into Session and fills default dates.
 * ActionProcesarParametros parses the posted dates into Session, generates the file and loads it
 * into the model. ActionConsulta and the mail actions reuse the design, generation data, report
 * path and width kept in Session, so they need a prior initial load and generation in the same
 * session.
 */
using System;
using System.Web.Mvc;
using System.Configuration;
using System.Net.Mail;
using System.Collections.Generic;
using System.IO;
using BrilalinConsultas;
using BrilalinComun;
using BrilalinComunWeb;
using EvbeRix.ViewModels;
using BrilalinComunMVC.Controllers;
using BrilalinComunMVC.ViewModels;
using BrilalinContabilidad;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvbeRix.Controllers
{
	/// <summary>
	/// Keeps cross-request state in Session under keys prefixed with the controller name, while
	/// Modelo is rebuilt or bound on every request.
	/// </summary>
	public class EdoFinController : TmspController
	{
		protected const string cTituloEnviarCorreo = "Enviar correo";
		protected const string cTituloAddFav = "Agregar a favoritas";


		/// <summary>
		/// Used only when the generator reports error code -1.
		/// </summary>
		private const string cMensajeTimeout = "No fue posible generar el estado financiero. Verifique en el sistema de Contabilidad que el estado financiero esté correctamente diseñado.";
		/// <summary>
		/// Used when a date field arrives null (ArgumentNullException) or when the exception is
		/// code 1 from `TmspValidaTextBox`.
		/// </summary>
		private const string cMensajeTextoControlVacio = "Todos los datos para la generación del estado financiero deben ser indicados.";

		/// <summary>
		/// Holds the generated file name as returned by the generator; the getter calls ToString on
		/// the Session entry, so reading it before any report was generated in the session throws
		/// NullReferenceException.
		/// </summary>
		public string RutaReporte 
		{ 
			get 
			{ 
				return Session["EdoFinController.RutaReporte"].ToString(); 
			} 
			set 
			{
				Session["EdoFinController.RutaReporte"] = value;
			} 
		}
		/// <summary>
		/// Falls back to 500 pixels when the stored value is not an integer; like RutaReporte, the
		/// getter dereferences the Session entry, so a value must have been stored first.
		/// </summary>
		public int AnchoReporte 
		{ 
			get 
			{ 
				int result;
				if(int.TryParse(Session["EdoFinController.AnchoReporte"].ToString(), out result))
				{
					return result;
				}
				else
				{
					return 500;
				}
			} 
			set 
			{
				Session["EdoFinController.AnchoReporte"] = value;
			} 
		}
		/// <summary>
		/// The same `Temporal` folder is passed to the generator both as its output directory and
		/// as its working directory.
		/// </summary>
		public string OutputDir
		{
			get
			{
				return Path.Combine(Request.PhysicalApplicationPath, "Temporal");
			}
		}
		/// <summary>
		/// Stored by ActionEnviarCorreo only after AccionesIniciales succeeds, and read back by
		/// ActionProcesarEnviarCorreo.
		/// </summary>
		public virtual TmspCompControllerEnviarCorreo ObjEnviarCorreo
		{
			get { return (TmspCompControllerEnviarCorreo)Session["ObjEnviarCorreo"];  }
			set { Session["ObjEnviarCorreo"] = value; }
		}
		/// <summary>
		/// True whenever the query string carries `idestado` at all, even when its value is not
		/// numeric; it decides between reloading the design with default dates and restoring the
		/// user's dates from Session.
		/// </summary>
		public bool CargaInicialPagina { 
			get
			{
				return (Request.QueryString["idestado"] != null);
			} 
		}
		/// <summary>
		/// Yields 0 when `idestado` is missing or not numeric, for example `?idestado=abc`.
		/// </summary>
		public int IdEdoFin
		{
			get
			{
				int result;
				if(int.TryParse(Request.QueryString["idestado"], out result))
				{
					return result;
				}
				else
				{
					return 0;
				}
			}
		}
		public int TimeoutValue
		{
			get
			{
				return TmspSngltnTimeoutReportes.Instance.Timeout;
			}
		}
		/// <summary>
		/// Set only by Inicializar; every action reads its Nombre, so a session that never went
		/// through the initial load gets a NullReferenceException.
		/// </summary>
		public TmspEspecEdoFin EspecEdoFin 
		{
			get
			{
				return (TmspEspecEdoFin)Session["EdoFinController.EspecEdoFin"];
			}
			set
			{
				Session["EdoFinController.EspecEdoFin"] = value;
			}
		}
		/// <summary>
		/// Built by CargarParametrosEnObjeto and read by CargarValoresUsuarioEnControles,
		/// GenerarEstadoFin and ActionEnviarCorreo.
		/// </summary>
		public TmspDatosGeneracionEdoFin DatosGeneracionEdoFin 
		{
			get
			{
				return (TmspDatosGeneracionEdoFin)Session["EdoFinController.DatosGeneracionEdoFin"];
			}
			set
			{
				Session["EdoFinController.DatosGeneracionEdoFin"] = value;
			}
		}
		public TmspEdoFinModel Modelo { get; set; }

		/// <summary>
		/// Entry point of the parameters page; with `idestado` it reloads the design, otherwise it
		/// reuses the one already in Session.
		/// </summary>
		public ActionResult ActionParametros()
		{
			Modelo = new TmspEdoFinModel();
			try{
				this.ChecarPermiso();
			}catch{
				return RedirectToAction("Index", "Home");
			}
			if (this.CargaInicialPagina)
			{
				this.Inicializar();
				this.Modelo.TituloPagina = this.EspecEdoFin.Nombre;
			}
			this.ModoFiltros();
			return View("Index", Modelo);
		}

		public ActionResult ActionProcesarParametros(TmspEdoFinModel AModelo)
		{
			// Clearing ModelState makes the HTML helpers render values changed in Modelo, such as
			// a corrected final date, instead of the posted ones.
			ModelState.Clear(); 
			Modelo = AModelo;
			try
			{
				// Order matters: the dates must be in Session before ModoConsulta(true) hands them
				// to the generator.
				this.CargarParametrosEnObjeto();
				this.ModoConsulta(true);
			}
			catch(TmspException e){
				this.Modelo.TituloPagina = this.EspecEdoFin.Nombre;
				this.Modelo.Error.Add(e.MessageBrilalin);
				this.ModoFiltros();
				// On any error the parameters view is re-rendered without the Cancel option.
				this.Modelo.CancelarVisible = false;
				// Codes 105 and 107 move the focus to the first period's start field, and codes
				// 106 and 108 move it to the second period's start field.
				if(e.CodigoError == 105 || e.CodigoError == 107)
				{
					this.Modelo.FocoId = "dtbxPeriodo1Inicial";					
				}
				if (e.CodigoError == 106 || e.CodigoError == 108 )
				{
					this.Modelo.FocoId = "dtbxPeriodo2Inicial";
				}
				return PartialView("Parametros",this.Modelo);
			}
			catch(Exception e){
				this.Modelo.TituloPagina = this.EspecEdoFin.Nombre;				
				this.Modelo.Error.Add("Error desconocido: " + e.Message);
				this.ModoFiltros();
				this.Modelo.CancelarVisible = false;
				return PartialView("Parametros",this.Modelo);
			}
			this.Modelo.TituloPagina = this.EspecEdoFin.Nombre;
			return PartialView("Consulta",this.Modelo);
		}

		/// <summary>
		/// Builds a fresh model and takes only GenerarReporte from the posted one; when that flag
		/// is false, the report already referenced by RutaReporte in Session is shown again.
		/// </summary>
		public ActionResult ActionConsulta(TmspEdoFinModel AModelo)
		{
			Modelo = new TmspEdoFinModel() { TituloPagina = this.EspecEdoFin.Nombre, AnchoPersonalizadoReporte = false };
			
			try
			{
				ModelState.Clear(); 
				ModoConsulta(AModelo.GenerarReporte);
			}
	 		catch(TmspException e)
			{					
				this.Modelo.Error.Add(e.MessageBrilalin);	
			}
			catch(Exception e)
			{
				this.Modelo.Error.Add("Error desconocido: " + e.Message);
			}		
			return PartialView("Consulta",this.Modelo);
		}

		/// <summary>
		/// Depends on ObjEnviarCorreo having been stored by ActionEnviarCorreo; on success it
		/// redirects to ActionConsulta with the model as route values, and on failure it returns
		/// the mail view with the error.
		/// </summary>
		public ActionResult ActionProcesarEnviarCorreo(TmspEdoFinModel AModelo)
		{
			this.Modelo = AModelo;
			
			try
			{
				this.ObjEnviarCorreo.Vista = this.Modelo;
				this.ObjEnviarCorreo.EnviarSelected();
			}
			catch(TmspException e)
			{
				ModelState.Clear(); 
				this.Modelo.Error.Add(e.MessageBrilalin);
				return PartialView("EnviarCorreo", this.Modelo);
			}
			catch(Exception e)
			{
				ModelState.Clear(); 
				this.Modelo.Error.Add(e.Message);
				return PartialView("EnviarCorreo", this.Modelo);
			}

			return RedirectToAction("ActionConsulta", this.Modelo);			
		}
        
		public ActionResult ActionRegresarAParametros()
		{
			Modelo = new TmspEdoFinModel();
			this.ModoFiltros();
			this.Modelo.TituloPagina = this.EspecEdoFin.Nombre;
			return View("Index", Modelo);
		}

		private void ChecarPermiso()
		{
			// The check uses privilege "C50" for the current global user; a denial is raised as
			// error code 0.
			bool laPrivilegio = TmspVerificadorDePrivilegio.VerificarPrivilegio(TmspStrgyVarGlobales.GetInstancia().Usuario, "C50");
			if (!laPrivilegio)
			{
				throw new TmspException(0, "No tiene el permiso para ver esta página.");
			}
		}

		#region MODOS
		/// <summary>
		/// Creates the design with the Id from the query string (0 if invalid) and lets the
		/// persistor fill in the rest, including Nombre, Tipo and Contenido.
		/// </summary>
		private void Inicializar()
		{
			this.EspecEdoFin = new TmspEspecEdoFin() { Id = this.IdEdoFin };
			TmspPersistor persistor = new TmspPersEspecEdoFin(EspecEdoFin);
			persistor.Recuperar();
		}

		/// <summary>
		/// Shows cut-off dates for EdoSituacion and period ranges for EdoResultados, with a second
		/// set only for ComparativoPeriodos; any other type leaves every date group hidden. Cancel
		/// is offered only when this is not an initial load.
		/// </summary>
		private void ModoFiltros()
		{
			this.EstablecerAnchoEstandarDivReporte();
			this.Modelo.CancelarVisible = (!this.CargaInicialPagina);
			this.Modelo.Per1Visible = false;
			this.Modelo.Per2Visible = false;
			this.Modelo.CorteVisible = false;
			this.Modelo.SegundaFechaCorteVisible = false;
			if(EspecEdoFin.Tipo == TmspEspecEdoFin.TmspTipoEdoFin.EdoSituacion)
			{
				this.Modelo.CorteVisible = true;
				if(EspecEdoFin.Contenido == TmspEspecEdoFin.TmspContEdoFin.ComparativoPeriodos)
				{
					this.Modelo.SegundaFechaCorteVisible = true;
				}
			}
			if(EspecEdoFin.Tipo == TmspEspecEdoFin.TmspTipoEdoFin.EdoResultados)
			{
				this.Modelo.Per1Visible = true;
				if(EspecEdoFin.Contenido == TmspEspecEdoFin.TmspContEdoFin.ComparativoPeriodos)
				{
					this.Modelo.Per2Visible = true;
				}
			}
			if (this.CargaInicialPagina)
			{
				this.CargarValoresInicialesEnControles();
			}
			else
			{
				this.CargarValoresUsuarioEnControles();
			}
		}
		
		/// <summary>
		/// Defaults come from the accounting preferences: the first set uses the capture period
		/// itself, and the comparison set uses the previous month. For example, a capture period
		/// ending 15 March gives a second cut-off on the last day of February (29 in a leap year).
		/// The second period always starts on the 1st of the month before the capture start,
		/// whatever the start day is.
		/// </summary>
		private void CargarValoresInicialesEnControles()
		{
			TmspPreferenciasContabilidad preferencias = new TmspPreferenciasContabilidad();
			TmspPersistor persistor = new TmspPersPreferenciasContabilidad(preferencias);
			persistor.Recuperar();
			
			int anio, mes, diasEnPeriodo;
			DateTime fechaCorte2;
				
			anio = preferencias.FechaFinalPerCaptura.AddMonths(-1).Year;
			mes = preferencias.FechaFinalPerCaptura.AddMonths(-1).Month;
			diasEnPeriodo = DateTime.DaysInMonth(anio, mes);
			fechaCorte2 = new DateTime(anio, mes, diasEnPeriodo);
				
			int anio2, mes2; 
			DateTime fechaPeriodo2Inicial;
				
			anio2 = preferencias.FechaInicialPerCaptura.AddMonths(-1).Year;
			mes2 = preferencias.FechaInicialPerCaptura.AddMonths(-1).Month;
			fechaPeriodo2Inicial = new DateTime(anio2, mes2, 1);
				
			// Dates are written in day/month/year form and later read back with DateTime.Parse,
			// which follows the current culture.
			this.Modelo.FechaCorte1String = preferencias.FechaFinalPerCaptura.ToString("dd/MM/yyyy");
			this.Modelo.FechaCorte2String = fechaCorte2.ToString("dd/MM/yyyy");
				
			this.Modelo.FechaPeriodo1InicialString = preferencias.FechaInicialPerCaptura.ToString("dd/MM/yyyy");
			this.Modelo.FechaPeriodo1FinalString = preferencias.FechaFinalPerCaptura.ToString("dd/MM/yyyy");
				
			this.Modelo.FechaPeriodo2InicialString = fechaPeriodo2Inicial.ToString("dd/MM/yyyy");
			this.Modelo.FechaPeriodo2FinalString = fechaCorte2.ToString("dd/MM/yyyy");
		}

		/// <summary>
		/// Generates a new file only when asked, but always reloads the report from RutaReporte
		/// afterwards. Error -1 is replaced by the timeout message, and every other TmspException
		/// is rethrown unchanged.
		/// </summary>
		private void ModoConsulta(bool AGenerarReporte)
		{			
			try
			{
				if (AGenerarReporte)
				{
					this.RutaReporte = this.GenerarEstadoFin(this.OutputDir);
				}
			}
			catch(TmspException e)
			{
				if(e.CodigoError == -1)
				{
					throw new TmspException(EdoFinController.cMensajeTimeout, e.CodigoError, "EdoFinController.InicializarModoConsulta");
				}
				throw;
			}
			this.CargarReporteEnModeloVista();
		}
		
		/// <summary>
		/// Stores the width in Session as well as in the model, because EscribirHTMLPagina later
		/// sizes the emailed page from AnchoReporte.
		/// </summary>
		private void CargarReporteEnModeloVista()
		{
			TmspReporteNGHtmlReader reader = this.LeerEstadoFin(Path.Combine(this.OutputDir, this.RutaReporte));
			this.EstablecerAnchoPersonalizadoDivReporte(reader.AnchoReporte);
			this.AnchoReporte = reader.AnchoReporte;
		}

		/// <summary>
		/// Mirrors the branches of CargarParametrosEnObjeto, so exactly the fields that were parsed
		/// are written back; it requires DatosGeneracionEdoFin to be in Session.
		/// </summary>
		private void CargarValoresUsuarioEnControles()
		{
			if (this.DatosGeneracionEdoFin.SonDosPeriodos())
			{
                if (this.DatosGeneracionEdoFin.UsarFechasCorte())
                {
					this.Modelo.FechaCorte1String = this.DatosGeneracionEdoFin.FechaCorte1.ToString("dd/MM/yyyy");
					this.Modelo.FechaCorte2String = this.DatosGeneracionEdoFin.FechaCorte2.ToString("dd/MM/yyyy");
                }
                else
                {
					this.Modelo.FechaPeriodo1InicialString = this.DatosGeneracionEdoFin.FechaInicial1.ToString("dd/MM/yyyy");
					this.Modelo.FechaPeriodo1FinalString = this.DatosGeneracionEdoFin.FechaFinal1.ToString("dd/MM/yyyy");
					this.Modelo.FechaPeriodo2InicialString = this.DatosGeneracionEdoFin.FechaInicial2.ToString("dd/MM/yyyy");
					this.Modelo.FechaPeriodo2FinalString = this.DatosGeneracionEdoFin.FechaFinal2.ToString("dd/MM/yyyy");

                }
			}
			else
			{
                if (this.DatosGeneracionEdoFin.UsarFechasCorte())
                {
					this.Modelo.FechaCorte1String = this.DatosGeneracionEdoFin.FechaCorte1.ToString("dd/MM/yyyy");
                }
                else
                {
					this.Modelo.FechaPeriodo1InicialString = this.DatosGeneracionEdoFin.FechaInicial1.ToString("dd/MM/yyyy");
					this.Modelo.FechaPeriodo1FinalString = this.DatosGeneracionEdoFin.FechaFinal1.ToString("dd/MM/yyyy");
                }
			}
		}

		/// <summary>
		/// Copies the report's body and style into the model and returns the reader so the caller
		/// can take its width.
		/// </summary>
		private TmspReporteNGHtmlReader LeerEstadoFin(string AFile)
		{
			TmspReporteNGHtmlReader reader = new TmspReporteNGHtmlReader(AFile);
			reader.LeerHtmlReporte();
			this.Modelo.HtmlEdoFin = reader.BodyReporte;
			this.Modelo.EstiloEdoFin = reader.StyleReporte;
			return reader;
		}

		/// <summary>
		/// Takes the connection settings from the global "Empresa" session and runs the generator
		/// from the `exe` folder under the application. The returned RutaNombreArchivo is later
		/// combined with OutputDir; Path.Combine returns the second part unchanged if it is already
		/// absolute.
		/// </summary>
		private string GenerarEstadoFin(string AOutputDir)
		{
			string exePath = Path.Combine(Request.PhysicalApplicationPath, "exe");
			string workingDir = Path.Combine(Request.PhysicalApplicationPath, "Temporal");
			TmspProcEdoFin procEdoFin = new TmspProcEdoFin(System.Web.HttpContext.Current);
			procEdoFin.DBConName = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa").ParametrosDeSesion.Conexion;
			procEdoFin.DBPass = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa").ParametrosDeSesion.Password;
			procEdoFin.DBUser = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa").ParametrosDeSesion.Usuario;
			procEdoFin.DBPath = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa").ParametrosDeSesion.DatabasePath;
			procEdoFin.EmpresaId = TmspStrgyVarGlobales.GetInstancia().EmpresaId;
			procEdoFin.DBServer = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa").ParametrosDeSesion.Servidor;
			procEdoFin.DBConName = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa").ParametrosDeSesion.Conexion;
			procEdoFin.DatosGenEdoFin = this.DatosGeneracionEdoFin;
			procEdoFin.OutputDirName = AOutputDir;
			procEdoFin.TimeoutValue = this.TimeoutValue;
			procEdoFin.WorkingDir = workingDir;
			procEdoFin.ExePath = exePath;
			procEdoFin.GenerarReporte();
			return procEdoFin.RutaNombreArchivo;
		}

		private void EstablecerAnchoPersonalizadoDivReporte(int AAnchoReporte)
		{
			this.Modelo.AnchoPersonalizadoReporte = true;
			this.Modelo.AnchoPersonalizadoPixeles = AAnchoReporte;
		}

		private void EstablecerAnchoEstandarDivReporte()
		{
			this.Modelo.AnchoPersonalizadoReporte = false;
		}

		/// <summary>
		/// Always starts from new generation data built from the current design, so nothing from an
		/// earlier run carries over. Each corrected final date is written back into the model so
		/// the user sees the adjusted value.
		/// </summary>
		private void CargarParametrosEnObjeto()
		{
			this.DatosGeneracionEdoFin = new TmspDatosGeneracionEdoFin(this.EspecEdoFin);
			try{
				if(this.DatosGeneracionEdoFin.SonDosPeriodos())
				{
					if(this.DatosGeneracionEdoFin.UsarFechasCorte())
					{
						this.DatosGeneracionEdoFin.FechaCorte1 = DateTime.Parse(this.Modelo.FechaCorte1String);
						this.DatosGeneracionEdoFin.FechaCorte2 = DateTime.Parse(this.Modelo.FechaCorte2String);
					}
					else
					{
						this.DatosGeneracionEdoFin.FechaInicial1 = DateTime.Parse(this.Modelo.FechaPeriodo1InicialString);
						this.DatosGeneracionEdoFin.FechaFinal1 = DateTime.Parse(this.Modelo.FechaPeriodo1FinalString);
						this.DatosGeneracionEdoFin.FechaFinal1 = this.ValidarFechaFinal(this.DatosGeneracionEdoFin.FechaInicial1, this.DatosGeneracionEdoFin.FechaFinal1);
						this.Modelo.FechaPeriodo1FinalString = this.DatosGeneracionEdoFin.FechaFinal1.ToString("dd/MM/yyyy");

						this.DatosGeneracionEdoFin.FechaInicial2 = DateTime.Parse(this.Modelo.FechaPeriodo2InicialString);
						this.DatosGeneracionEdoFin.FechaFinal2 = DateTime.Parse(this.Modelo.FechaPeriodo2FinalString);
						this.DatosGeneracionEdoFin.FechaFinal2 = this.ValidarFechaFinal(this.DatosGeneracionEdoFin.FechaInicial2, this.DatosGeneracionEdoFin.FechaFinal2);
						this.Modelo.FechaPeriodo2FinalString = this.DatosGeneracionEdoFin.FechaFinal2.ToString("dd/MM/yyyy");
					}
				}
				else
				{
					if(this.DatosGeneracionEdoFin.UsarFechasCorte())
					{
						this.DatosGeneracionEdoFin.FechaCorte1 = DateTime.Parse(this.Modelo.FechaCorte1String);
					}
					else
					{
						this.DatosGeneracionEdoFin.FechaInicial1 = DateTime.Parse(this.Modelo.FechaPeriodo1InicialString);
						this.DatosGeneracionEdoFin.FechaFinal1 = DateTime.Parse(this.Modelo.FechaPeriodo1FinalString);
						this.DatosGeneracionEdoFin.FechaFinal1 = this.ValidarFechaFinal(this.DatosGeneracionEdoFin.FechaInicial1, this.DatosGeneracionEdoFin.FechaFinal1);
						this.Modelo.FechaPeriodo1FinalString = this.DatosGeneracionEdoFin.FechaFinal1.ToString("dd/MM/yyyy");
					}
				}
			}
			catch(TmspException e)
			{
				// An empty field reported by `TmspValidaTextBox` (code 1) becomes the empty-data
				// message, and any other TmspException becomes the date-format message, both with
				// code 0.
				if(e.CodigoError == 1 && e.Referencia == "TmspValidaTextBox")
				{
					throw new TmspException(EdoFinController.cMensajeTextoControlVacio, 
						0, "EdoFinController.VerReporteSelected");
				}
				throw new TmspException("Error en el formato de las fechas", 
					0, "EdoFinController.VerReporteSelected");
			}
			catch(Exception e) when (e is FormatException || e is ArgumentNullException)
			{
				throw new TmspException(e is ArgumentNullException ? EdoFinController.cMensajeTextoControlVacio : "Error en el formato de las fechas", 0, "EdoFinController.VerReporteSelected");
			}
		}

		/// <summary>
		/// A final date earlier than the start is replaced by 31 December of the start's year; for
		/// example, a start of 10 May and an end of 1 February in the same year gives 31 December.
		/// An equal date is kept.
		/// </summary>
		private DateTime ValidarFechaFinal(DateTime AFechaInicial, DateTime AFechaFinal)
		{
			if(AFechaFinal < AFechaInicial)
			{
				return new DateTime(AFechaInicial.Year, 12, 31);
			}
			return AFechaFinal;
		}
		#endregion

		#region CORREO
		/// <summary>
		/// Reloads the already generated report (it does not regenerate it) and renders the mobile
		/// query view to a string with non-printable items hidden and no doctype. It then prepares
		/// the mail defaults, and writes the attachment only if AccionesIniciales succeeds.
		/// </summary>
		public ActionResult ActionEnviarCorreo(TmspEdoFinModel AModelo)
		{
			this.Modelo = AModelo;
			this.EstablecerAnchoEstandarDivReporte();
			this.CargarReporteEnModeloVista();
			this.Modelo.OcultarItemsNoImprimibles = true;
			this.Modelo.MostrarDocType = false;
			string contenidoPaginaHTML = RenderRazorViewToString("Consulta.mobile", this.Modelo);
			// The flag is reset after capture, so only the captured HTML is rendered with those
			// items hidden.
			this.Modelo.OcultarItemsNoImprimibles = false;
			// The attachment name is the cleaned design name plus the user Id, so repeated sends
			// by the same user for the same design reuse one file name.
			string archivoHTML = TmspStrings.QuitarCaracteresEspeciales(this.DatosGeneracionEdoFin.EspecEdoFin.Nombre) + " " + TmspStrgyVarGlobales.GetInstancia().Usuario.Id + ".html";

			TmspCorreo correo = new TmspCorreo() { AsuntoCorreo = this.DatosGeneracionEdoFin.EspecEdoFin.Nombre };

			// Built the same way as in EscribirHTMLPagina, so the attachment path points at the
			// file that method writes.
			string tempPath = System.Configuration.ConfigurationManager.AppSettings["Temporal"];
			tempPath = Path.Combine(Request.PhysicalApplicationPath, tempPath);

			TmspCorreo correoOverride = new TmspCorreo() { ArchivosAnexos = new List<string>() };
			correoOverride.ArchivosAnexos.Add(Path.Combine(tempPath, archivoHTML));

			// Mail preferences are kept per system and user, under a value named after the design.
			TmspPersDatosPageCorreo persDatosPageCorreo = new TmspPersDatosPageCorreo(correo, correoOverride)
			{
				TipoRegistry = TmspCommon.TmspSessionType.UserApplication,
				LlaveRegistry = @"\" + TmspStrgyVarGlobales.GetInstancia().Sistema + @"\" + TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + @"\PreferenciasCorreo",
			};
			string nombrePreferencia = TmspStrings.QuitarCaracteresEspeciales(DatosGeneracionEdoFin.EspecEdoFin.Nombre);
			// The preference value name is cut to 50 characters; for example, a 63-character
			// cleaned name keeps its first 50.
			if(nombrePreferencia.Length > 50)
			{
				nombrePreferencia = nombrePreferencia.Substring(0, 50);
			}
			persDatosPageCorreo.NombreValorRegistry = nombrePreferencia;
			correo.Destinatarios = new System.Collections.ObjectModel.Collection<MailAddress>();
			persDatosPageCorreo.CorreoValoresIniciales = correo;
			persDatosPageCorreo.CorreoValoresOverride = correoOverride;

			TmspCompControllerEnviarCorreo objEnviarCorreo = new TmspCompControllerEnviarCorreo(this.Modelo) { PersDatosPageCorreo = persDatosPageCorreo };

			try
			{
				objEnviarCorreo.AccionesIniciales();
			}
			catch(TmspException e)
			{
				Modelo.Error.Add(e.MessageBrilalin);
				// Set only when the failure's Referencia is "ExistenPreferencias".
				Modelo.ErrorRecuperarPrefsCorreo = e.Referencia == "ExistenPreferencias";
				Modelo.TituloPagina = cTituloEnviarCorreo;
				// Removing the posted TituloPagina lets the view show the new title instead of the
				// bound value.
				ModelState.Remove("TituloPagina");
				return PartialView("EnviarCorreo", Modelo);
			}
			
			this.ObjEnviarCorreo = objEnviarCorreo;
			this.EscribirHTMLPagina(contenidoPaginaHTML, archivoHTML);
			Modelo.TituloPagina = cTituloEnviarCorreo;
			ModelState.Remove("TituloPagina");

			return PartialView("EnviarCorreo", Modelo);
		}

		/// <summary>
		/// Builds a standalone HTML page around the rendered report: comment placeholders in the
		/// head are replaced by the inlined contents of Common.css, Site.mobile.css and the style
		/// block below. The page width is AnchoReporte plus 15 pixels, so the 500 fallback gives
		/// 515px.
		/// </summary>
		protected void EscribirHTMLPagina(string APagina, string ANombreArchivo)
		{
			string strResult;
			string titulo = this.EspecEdoFin.Nombre;
			string tempPath = ConfigurationManager.AppSettings["Temporal"];
			tempPath = Path.Combine(Request.PhysicalApplicationPath, tempPath);

			string strStyle = "<style>"
								+ ".ui-bar-b { " 
								+ "border: 1px solid #6EABD4 /*{b-bar-border}*/; " 
								+ "background: #5e87b0 /*{b-bar-background-color}*/; " 
								+ "color: #ffffff /*{b-bar-color}*/; " 
								+ "font-weight: bold; " 
								+ "text-shadow: 0 /*{b-bar-shadow-x}*/ 1px /*{b-bar-shadow-y}*/ 0 /*{b-bar-shadow-radius}*/ #3e6790 /*{b-bar-shadow-color}*/; " 
								+ "background-image: -webkit-gradient(linear, left top, left bottom, from( #6facd5 /*{b-bar-background-start}*/), to( #497bae /*{b-bar-background-end}*/)); /* Saf4+, Chrome */ "
								+ "background-image: -webkit-linear-gradient( #6facd5 /*{b-bar-background-start}*/, #497bae /*{b-bar-background-end}*/); /* Chrome 10+, Saf5.1+ */ "
								+ "background-image:    -moz-linear-gradient( #6facd5 /*{b-bar-background-start}*/, #497bae /*{b-bar-background-end}*/); /* FF3.6 */ " 
								+ "background-image:     -ms-linear-gradient( #6facd5 /*{b-bar-background-start}*/, #497bae /*{b-bar-background-end}*/); /* IE10 */ "
								+ "background-image:      -o-linear-gradient( #6facd5 /*{b-bar-background-start}*/, #497bae /*{b-bar-background-end}*/); /* Opera 11.10+ */ "
								+ "background-image:         linear-gradient( #6facd5 /*{b-bar-background-start}*/, #497bae /*{b-bar-background-end}*/); } "
								+ "</style>";
			// The report's own style follows the bar style, so its rules come later in the
			// cascade.
			strStyle = strStyle + "<style>" + this.Modelo.EstiloEdoFin + "</style>";

			string strCssC = System.IO.File.ReadAllText(System.IO.Path.Combine(Request.PhysicalApplicationPath + @"\Content\Sharedcss", @"Common.css"));

			strResult = "<html><head><!--LINKCSS1--><!--LINKCSS2--><!--LINKCSS3--><title>" +  
				this.EspecEdoFin.Nombre + "</title></head><body style=\"overflow:scroll\">" + 
				"<a id=\"#TOP\"></a>" + 
				"  <div style=\"font-family:sans-serif; "; 
			strResult = strResult + "margin-left: auto; margin-right: auto; width:" + (this.AnchoReporte + 15).ToString() + "px; \" >"; 
			strResult = strResult + "<div class=\"PaddingDef ui-bar-b\" " + " style=\"font-weight:bold; font-size:large;\" >" + titulo + "</div>";
			strResult += APagina;
			strResult += "<div class=\"ui-bar-b PaddingDef MarginTop\"><a style=\"color:White;\" href=\"#TOP\">" + "Arriba" + "</a></div></div></body></html>";

			strResult = strResult.Replace("<!--LINKCSS1-->", "<style type=\"text/css\">" + strCssC + "</style>");

			strCssC = 
				System.IO.File.ReadAllText(System.IO.Path.Combine(Request.PhysicalApplicationPath + @"\Content\Sharedcss", @"Site.mobile.css"));
			strResult = 
				strResult.Replace("<!--LINKCSS2-->", "<style type=\"text/css\">" + strCssC + "</style>");
			strResult = 
				strResult.Replace("<!--LINKCSS3-->", strStyle);

			// Each image with class AnchoImagen becomes an empty div; this only pairs up with the
			// next replacement when the tag ends exactly in `alt="image"/>`.
			strResult = strResult.Replace("<img class=\"AnchoImagen\"", "<div");
			strResult = strResult.Replace("alt=\"image\"/>", "></div>");

			// File.WriteAllText overwrites any existing file of that name, writing UTF-8.
			System.IO.File.WriteAllText(Path.Combine(tempPath, ANombreArchivo), strResult, System.Text.Encoding.UTF8);
		}
		#endregion
	}
}
