/*
 * Edits one report parameter on a web form. Inicializar takes the parameter selected by
 * HiddenNumeroParam from the report held in the ASP.NET session. It then sets flags that choose a
 * single control (checkbox, text box, calendar or list), a two-control range, or a bare "is blank"
 * / "is not blank" row. CargarParametroEnControl formats the parameter's stored values into the
 * form's string properties, and CargarControlEnParametro validates the posted strings and writes
 * them back into the parameter. The operator decides the layout first and the value type then
 * picks the control. When the "all" checkbox is ticked, date, time and number inputs are
 * overwritten with the server's current date/time or zero before validation.
 */
using BrilalinConsultas;
using BrilalinComun;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.Configuration;
using System.Web.Routing;

namespace EvbeRix.ViewModels
{
    public class TmspReportePersParam
    {
        /// <summary>
        /// Longest text value accepted, in characters. ValidaString enforces it and ConfigurarLista
        /// passes it on to the list editor, so a 51-character value is rejected in both places.
        /// </summary>
        private const int cTamanoMaxCadena = 50;
        /// <summary>
        /// Shared by ValidaString and the list editor, so both report a forbidden character with
        /// the same wording.
        /// </summary>
        private const string cMensErrorCaractInvalidos = "No se permiten los caracteres '&', \" ni '#' en los parámetros de la consulta";

        /// <summary>
        /// List editor used when the operator is tmpopIn or tmpopNotIn. The constructor creates it,
        /// so ConfigurarLista and ConfigurarEtiqueta can write to it without a null check.
        /// </summary>
        public TmspReportePersLista LstParam { get; set; }
        /// <summary>
        /// Comma-joined text behind CaracteresNoValidos. It lets the forbidden characters travel
        /// through a form post as a single string.
        /// </summary>
        public string HiddenCaracteresNoValidos { get; set; }
        /// <summary>
        /// Each get splits the hidden string into a new list, so changes made to a returned list
        /// are lost unless the list is assigned back. A comma can never be one of the entries,
        /// since it is the separator.
        /// </summary>
        public List<string> CaracteresNoValidos 
        {
            get
            {
                try
                {
                    // With RemoveEmptyEntries, "&,,#" yields two items. A null hidden string makes
                    // Split throw, and the catch below turns that into an empty list, so
                    // ValidaString then rejects no characters.
                    return HiddenCaracteresNoValidos.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                catch (Exception)
                {
                    return new List<string>();
                }
            }
            set
            {
                // String.Join throws ArgumentNullException on a null list, so the setter expects a
                // list even when it is empty.
                HiddenCaracteresNoValidos = String.Join(",",value);
            }
        }
        /// <summary>
        /// Zero-based index as text into Reporte.Parametros. GetIdFocus also puts it into the
        /// element ids it builds.
        /// </summary>
        public string HiddenNumeroParam { get; set; }

        /// <summary>
        /// Stored under one fixed session key, so every instance of this class in the same session
        /// reads and replaces the same report.
        /// </summary>
        public TmspReporteNG Reporte 
        { 
            get
            {
                return (TmspReporteNG)HttpContext.Current.Session["ReportesPers.Reporte"];
            }
            set
            {
                HttpContext.Current.Session["ReportesPers.Reporte"] = value;
            }
        }

        /// <summary>
        /// Reads the session afresh on every access instead of caching the parameter.
        /// </summary>
        public TmspReporteNGParam Parametro
        { 
            get
            {
                try
                {
                    // Any failure returns null: no report in the session, HiddenNumeroParam
                    // missing or not an integer, or an index out of range. Inicializar and the
                    // load methods read members of the result straight away, so HiddenNumeroParam
                    // and the session report must be in place before they are called.
                    return ((TmspReporteNG)HttpContext.Current.Session["ReportesPers.Reporte"]).Parametros[int.Parse(HiddenNumeroParam)];
                }
                catch (Exception)
                {
                    return null;
                }
            }
        } //Toma el parámetro del Reporte.

        public string HiddenMostrarLineaInferior { get; set; }
        /// <summary>
        /// Typed view over HiddenMostrarLineaInferior.
        /// </summary>
        public bool MostrarLineaInferior 
        { 
            get
            {
                try
                {
                    // bool.Parse ignores case and surrounding spaces, so "true" and " False " both
                    // parse. Null or any other text falls into the catch, which makes the line
                    // visible by default.
                    return bool.Parse(HiddenMostrarLineaInferior);
                }
                catch(Exception)
                {
                    return true;
                }
            }
            set
            {
                // Stores "True" or "False", which the getter parses back unchanged.
                HiddenMostrarLineaInferior = value.ToString();
            } 
        }

        /// <summary>
        /// Indica que en la vista se debe mostrar un parámetro del reporte.
        /// </summary>
        public bool DivUnParamVisible { get; set; }
        /// <summary>
        /// Indica que en la vista se deben mostrar dos parámetros del reporte.
        /// </summary>
        public bool DivDosParamsVisible { get; set; }
        /// <summary>
        /// Indica si en la vista se muestra como control un CheckBox.
        /// </summary>
        public bool ChckbxParamVisible { get; set; }
        /// <summary>
        /// Indica si en la vista se va a mostrar la fila que contiene el control para indicar si tomar la opción 'Todos'.
        /// </summary>
        public bool EnBlancoVisible { get; set; }
        /// <summary>
        /// Counterpart of EnBlancoVisible for the tmpopIsNotEmpty operator. MostrarSoloNoEnBlanco
        /// is the only place that sets it true.
        /// </summary>
        public bool NoEnBlancoVisible { get; set; }

        /// <summary>
        /// ConfigurarCalendarios fills all three descriptions with the same text. The numbered pair
        /// serves the range layout and the third serves the single calendar.
        /// </summary>
        public string Clndr1ParamDescripcionFecha { get; set; }
        public string Clndr2ParamDescripcionFecha { get; set; }
        public string ClndrParamDescripcionFecha { get; set; }

        /// <summary>
        /// These flags choose between the two range layouts. Only tmppaFecha uses the calendar
        /// pair; every other range-capable type uses two text boxes.
        /// </summary>
        public bool DvDosParamsCalendarioVisible { get; set; }
        public bool DvDosParamsTxtbxVisible { get; set; }

        /// <summary>
        /// Texto de la etiqueta del parámetro del reporte.
        /// </summary>
        public string LblParamText { get; set; }

        #region UnParametro
        /// <summary>
        /// Indica si en la vista se muestra como control un cuadro de texto.
        /// </summary>
        public bool TxtbxParamVisible { get; set; }
        /// <summary>
        /// Indica si en la vista se muestra como control un calendario.
        /// </summary>
        public bool ClndrParamVisible { get; set; }
        /// <summary>
        /// Indica si en la vista se muestra como control un cuadro de texto con la lista de elementos de la lista de un parámetro.
        /// </summary>
        public bool LstParamVisible { get; set; }
        /// <summary>
        /// Indica si en la vista se va a mostrar la fila que contiene el control para mostrar todos los registros.
        /// </summary>
        public bool TrTodosParamVisible { get; set; }
        /// <summary>
        /// Indica si desde la vista el control para mostrar todos los registros está tildado como verdadero.
        /// </summary>
        public bool ChckbxTodosParamChecked { get; set; }

        /// <summary>
        /// Posted values for the lower and upper ends of a range. Calendar strings use dd/MM/yyyy.
        /// The text boxes hold dd/MM/yyyy HH:mm:ss, HH:mm:ss, numbers or plain text depending on
        /// TipoParam.
        /// </summary>
        public string Clndr1ParamFechaString { get; set; }
        public string Clndr2ParamFechaString { get; set; }
        public string Txtbx1ParamText { get; set; }
        public string Txtbx2ParamText { get; set; }

        /// <summary>
        /// Posted values for the single-control layout, in the same formats as the range pair.
        /// </summary>
        public string ClndrParamFechaString { get; set; }
        public string TxtbxParamText { get; set; }
        public bool ChckbxParamChecked { get; set; }
        #endregion

        /// <summary>
        /// Sets every visibility flag for the current Parametro and prepares the list editor, label
        /// and "all" row. It must run after HiddenNumeroParam is set and the report is in the
        /// session.
        /// </summary>
        public void Inicializar()
        {
            //Asigna los caracteres no válidos por los cuales no se deben ingresar valores en los parámetros.
            CaracteresNoValidos = new List<string>() { "&", "#", "\"" };

            // ConfigurarLista copies CaracteresNoValidos, so the assignment above has to come
            // first. Both calls run before the operator test, so the list editor and calendar
            // texts are set up whichever layout is chosen.
            ConfigurarCalendarios();
            ConfigurarLista();

            //Este if tiene que estar antes que el de baba y ca, pues antes que mostrar entre, debe preguntar si el operador es enblanco o no enblanco
            if (Parametro.TipoOperador == TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIsEmpty)
            {//El operador es enblanco. No dependiendo de si DosValores(). Solo se muestra esta fila por parámetro.
                // Blank tests ignore the value type and show only their own row.
                // MostrarSoloEnBlanco sets DivUnParamVisible but leaves DivDosParamsVisible
                // untouched, so it stays false only on a fresh instance.
                MostrarSoloEnBlanco();
                ConfigurarEtiqueta();
                ConfigurarControlMostrarTodos();
                return;
            }
            else if (Parametro.TipoOperador == TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIsNotEmpty)
            {//El operador es no enblanco.
                MostrarSoloNoEnBlanco();
                ConfigurarEtiqueta();
                ConfigurarControlMostrarTodos();
                return;
            }
            else if (DosValores())
            {//El operador es entre o no entre que solo puede tener valores.
                // Range operators always use the two-control div, whatever the value type.
                DivUnParamVisible = false;
                DivDosParamsVisible = true;

                // A TipoParam not listed here leaves both range flags at their current values.
                // tmppaSiNo throws because a yes/no value cannot form a range.
                switch (Parametro.TipoParam)
                {
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaFecha:
                        DvDosParamsCalendarioVisible = true;
                        DvDosParamsTxtbxVisible = false;
                        break;
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaFechaHora:
                        DvDosParamsCalendarioVisible = false;
                        DvDosParamsTxtbxVisible = true;
                        break;
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaNumero:
                        DvDosParamsCalendarioVisible = false;
                        DvDosParamsTxtbxVisible = true;
                        break;
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaNumeroEntero:
                        DvDosParamsCalendarioVisible = false;
                        DvDosParamsTxtbxVisible = true;
                        break;
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaSiNo:
                        throw new ApplicationException("El reporte está configurado incorrectamente.");
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaTexto:
                        DvDosParamsCalendarioVisible = false;
                        DvDosParamsTxtbxVisible = true;
                        break;
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaTiempo:
                        DvDosParamsCalendarioVisible = false;
                        DvDosParamsTxtbxVisible = true;
                        break;
                }
            }
            else
            {//El operador es igual o puede tener lista de valores.
                // Every operator that reaches this branch that is not a blank test, a range or a
                // list shows a single control chosen by type.
                DivUnParamVisible = true;//Que se muestre el div con un solo control.
                DivDosParamsVisible = false;//Que no se muestre el div con dos controles.

                // For every type except tmppaSiNo, tmpopIn and tmpopNotIn win and show the list
                // editor. Otherwise tmppaFecha gets a calendar and the remaining types get a text
                // box. tmppaSiNo always gets the checkbox, even under a list operator.
                switch (Parametro.TipoParam)
                {
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaFecha:
                        if (EsLista())
                        {
                            MostrarSoloLista();
                        }
                        else
                        {
                            MostrarSoloCalendario();
                        }
                        break;
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaFechaHora:
                        if (EsLista())
                        {
                            MostrarSoloLista();
                        }
                        else
                        {
                            MostrarSoloCuadroTexto();
                        }
                        break;
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaNumero:
                        if (EsLista())
                        {
                            MostrarSoloLista();
                        }
                        else
                        {
                            MostrarSoloCuadroTexto();
                        }
                        break;
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaNumeroEntero:
                        if (EsLista())
                        {
                            MostrarSoloLista();
                        }
                        else
                        {
                            MostrarSoloCuadroTexto();
                        }
                        break;
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaSiNo:
                        // Yes/no values always use a checkbox, so EsLista is not consulted here.
                        MostrarSoloCasilla();
                        break;
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaTexto:
                        if (EsLista())
                        {
                            MostrarSoloLista();
                        }
                        else
                        {
                            MostrarSoloCuadroTexto();
                        }
                        break;
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaTiempo:
                        if (EsLista())
                        {
                            MostrarSoloLista();
                        }
                        else
                        {
                            MostrarSoloCuadroTexto();
                        }
                        break;
                }
            }

            // Runs for both layouts after the controls are chosen. For tmpopIn and tmpopNotIn,
            // ConfigurarEtiqueta also copies the label into the list editor.
            ConfigurarEtiqueta();
            ConfigurarControlMostrarTodos();
        }
        /// <summary>
        /// Each MostrarSolo* helper sets exactly one of the six control flags to true and clears
        /// the other five, so exactly one control row is visible.
        /// </summary>
        private void MostrarSoloCasilla()
        {
            TxtbxParamVisible = false;
            ChckbxParamVisible = true;
            ClndrParamVisible = false;
            LstParamVisible = false;
            EnBlancoVisible = false;
            NoEnBlancoVisible = false;
        }
        private void MostrarSoloCuadroTexto()
        {
            TxtbxParamVisible = true;
            ChckbxParamVisible = false;
            ClndrParamVisible = false;
            LstParamVisible = false;
            EnBlancoVisible = false;
            NoEnBlancoVisible = false;
        }
        private void MostrarSoloCalendario()
        {
            TxtbxParamVisible = false;
            ChckbxParamVisible = false;
            ClndrParamVisible = true;
            LstParamVisible = false;
            EnBlancoVisible = false;
            NoEnBlancoVisible = false;
        }
        private void MostrarSoloLista()
        {
            TxtbxParamVisible = false;
            ChckbxParamVisible = false;
            ClndrParamVisible = false;
            LstParamVisible = true;
            EnBlancoVisible = false;
            NoEnBlancoVisible = false;
        }
        /// <summary>
        /// Unlike the value helpers, the two blank helpers also show the single-parameter div,
        /// because Inicializar returns before setting the div flags itself.
        /// </summary>
        private void MostrarSoloEnBlanco()
        {
            TxtbxParamVisible = false;
            ChckbxParamVisible = false;
            ClndrParamVisible = false;
            LstParamVisible = false;
            EnBlancoVisible = true;
            NoEnBlancoVisible = false;
            DivUnParamVisible = true;
        }
        private void MostrarSoloNoEnBlanco()
        {
            TxtbxParamVisible = false;
            ChckbxParamVisible = false;
            ClndrParamVisible = false;
            LstParamVisible = false;
            EnBlancoVisible = false;
            NoEnBlancoVisible = true;
            DivUnParamVisible = true;
        }
        /// <summary>
        /// Gives all three calendars the same description text, whichever of them the layout shows.
        /// </summary>
        private void ConfigurarCalendarios()
        {
            Clndr1ParamDescripcionFecha = "parámetro " + Parametro.NombreParamImp;
            Clndr2ParamDescripcionFecha = "parámetro " + Parametro.NombreParamImp;
            ClndrParamDescripcionFecha = "parámetro " + Parametro.NombreParamImp;
        }
        /// <summary>
        /// Prepares the list editor with the same forbidden characters, message and length limit
        /// that ValidaString applies to single text values.
        /// </summary>
        private void ConfigurarLista()
        {
            LstParam.MensajeErrorCaracteresNoValidos = cMensErrorCaractInvalidos;
            LstParam.CaracteresNoValidos = CaracteresNoValidos;
            LstParam.NombreElemento = "parámetro " + Parametro.NombreParamImp;
            LstParam.TamanoMaxCadena = TmspReportePersParam.cTamanoMaxCadena;

            // Maps the parameter type to the list's element type. tmppaSiNo has no case, so
            // TipoElemento keeps whatever value it already had.
            switch (Parametro.TipoParam)
            {
                case TmspReporteNGParam.TmspReporteNGParamType.tmppaFecha:
                    LstParam.TipoElemento = TmspReportePersLista.TmspUCListaElementType.lmnttypDate;
                    break;
                case TmspReporteNGParam.TmspReporteNGParamType.tmppaFechaHora:
                    LstParam.TipoElemento = TmspReportePersLista.TmspUCListaElementType.lmntypDateTime;
                    break;
                case TmspReporteNGParam.TmspReporteNGParamType.tmppaNumero:
                    LstParam.TipoElemento = TmspReportePersLista.TmspUCListaElementType.lmnttypDouble;
                    break;
                case TmspReporteNGParam.TmspReporteNGParamType.tmppaNumeroEntero:
                    LstParam.TipoElemento = TmspReportePersLista.TmspUCListaElementType.lmnttypInteger;
                    break;
                case TmspReporteNGParam.TmspReporteNGParamType.tmppaTexto:
                    LstParam.TipoElemento = TmspReportePersLista.TmspUCListaElementType.lmntypString;
                    break;
                case TmspReporteNGParam.TmspReporteNGParamType.tmppaTiempo:
                    LstParam.TipoElemento = TmspReportePersLista.TmspUCListaElementType.lmntypTime;
                    break;
            }
        }
        /// <summary>
        /// Builds the label text. A parameter that is not auto-search shows only its name, with a
        /// colon unless it sits beside a checkbox (tmppaSiNo).
        /// </summary>
        private void ConfigurarEtiqueta()
        {
            if (Parametro.EsParamAutoSearch == false)
            {
                if (Parametro.TipoParam == TmspReporteNGParam.TmspReporteNGParamType.tmppaSiNo)
                {
                    LblParamText = Parametro.NombreParamImp;
                }
                else
                {
                    LblParamText = Parametro.NombreParamImp + ":";
                }
            }
            else
            {
                // For an auto-search parameter the label spells out the operator; a parameter
                // named "Total" with tmpopIsGreaterEqual reads "Total >=". An operator not listed
                // leaves LblParamText unchanged.
                switch (Parametro.TipoOperador)
                {
                    case TmspReporteNGParam.TmspReporteNGOperatorType.tmpopBeginsWith:
                        LblParamText = Parametro.NombreParamImp + " comienza con:";
                        break;
                    case TmspReporteNGParam.TmspReporteNGOperatorType.tmpopDistinct:
                        LblParamText = Parametro.NombreParamImp + " diferente a:";
                        break;
                    case TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIn:
                        LblParamText = Parametro.NombreParamImp + " está en la lista:";
                        // The list editor shows the same caption as the row label.
                        LstParam.EtiquetaElemento = LblParamText;
                        break;
                    case TmspReporteNGParam.TmspReporteNGOperatorType.tmpopInside:
                        LblParamText = Parametro.NombreParamImp + " está entre:";
                        break;
                    case TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIs:
                        LblParamText = Parametro.NombreParamImp + " =";
                        break;
                    case TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIsGreater:
                        LblParamText = Parametro.NombreParamImp + " >";
                        break;
                    case TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIsGreaterEqual:
                        LblParamText = Parametro.NombreParamImp + " >=";
                        break;
                    case TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIsLower:
                        LblParamText = Parametro.NombreParamImp + " <";
                        break;
                    case TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIsLowerEqual:
                        LblParamText = Parametro.NombreParamImp + " <=";
                        break;
                    case TmspReporteNGParam.TmspReporteNGOperatorType.tmpopNotBeginsWith:
                        LblParamText = Parametro.NombreParamImp + " no comienza con:";
                        break;
                    case TmspReporteNGParam.TmspReporteNGOperatorType.tmpopNotIn:
                        LblParamText = Parametro.NombreParamImp + " no está en la lista:";
                        LstParam.EtiquetaElemento = LblParamText;
                        break;
                    case TmspReporteNGParam.TmspReporteNGOperatorType.tmpopNotInside:
                        LblParamText = Parametro.NombreParamImp + " no está entre:";
                        break;
                    case TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIsEmpty:
                        LblParamText = Parametro.NombreParamImp + " está en blanco.";
                        break;
                    case TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIsNotEmpty:
                        LblParamText = Parametro.NombreParamImp + " no está en blanco.";
                        break;
                }
            }
        }
        /// <summary>
        /// True only for tmpopInside and tmpopNotInside, the two operators that take a lower and an
        /// upper value.
        /// </summary>
        private bool DosValores()
        {
            if (Parametro.TipoOperador == TmspReporteNGParam.TmspReporteNGOperatorType.tmpopInside ||
               Parametro.TipoOperador == TmspReporteNGParam.TmspReporteNGOperatorType.tmpopNotInside)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Copies the posted form values into Parametro. It sets the modifier first, then skips
        /// blank tests, then validates and parses one or two values, or takes the list. Invalid
        /// input throws TmspException with a message naming the parameter.
        /// </summary>
        public void CargarControlEnParametro()
        {
            //Como si se quiere mostrar todo, no importa lo que se ingrese en los cuadros de texto y en el calendario, guarda "false" en "ValidaVacio()".
            if (TrTodosParamVisible)
            {
                // Reached only when the "all" row was shown. The modifier is set before any
                // validation because ValidaVacio skips its emptiness check under tmppmAll. When
                // the row is hidden, the stored modifier is kept.
                if (ChckbxTodosParamChecked)
                {
                    Parametro.TipoModificador = TmspReporteNGParam.TmspReporteNGParamModifier.tmppmAll;
                }
                else
                {
                    Parametro.TipoModificador = TmspReporteNGParam.TmspReporteNGParamModifier.tmppmCare;
                }
            }
            //Al controlador no le llegan valores para el cuadro de texto ni para el calendario y en el Control no hay que cargar nada de lo ingresado en cuadros de texto ni calendario.
            if (Parametro.TipoOperador == TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIsEmpty ||
                Parametro.TipoOperador == TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIsNotEmpty)
            {//El operador es enblanco o no.
                // Blank tests carry no value, so nothing typed is read or validated.
                return;
            }

            // Fetched only when the checkbox is ticked. Every later use is under the same check,
            // so MinValue is never written into the parameter.
            DateTime lFechaHoraServer = DateTime.MinValue;
            if(ChckbxTodosParamChecked)
            {
                lFechaHoraServer = TmspInfoServerBd.GetFechaHoraServer();
            }
            if (DosValores())
            {//Dependiendo del tipo de parámetro le carga un determinado valor a Parametro.
                switch (Parametro.TipoParam)
                {
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaFecha:
                        // With "all" ticked, both ends become the server's current date. Any typed
                        // text is then ignored, and parsing cannot fail on it.
                        string lClndr1ParamFechaString = Clndr1ParamFechaString;
                        if (ChckbxTodosParamChecked)
                        {
                            lClndr1ParamFechaString = lFechaHoraServer.ToString("dd/MM/yyyy");
                        }
                        // ValidaDate may replace the string through ref. The result is written
                        // back to the property, so the form shows the value that was used.
                        ValidaDate(ref lClndr1ParamFechaString);
                        Clndr1ParamFechaString = lClndr1ParamFechaString;

                        string lClndr2ParamFechaString = Clndr2ParamFechaString;
                        if (ChckbxTodosParamChecked)
                        {
                            lClndr2ParamFechaString = lFechaHoraServer.ToString("dd/MM/yyyy");
                        }
                        ValidaDate(ref lClndr2ParamFechaString);
                        Clndr2ParamFechaString = lClndr2ParamFechaString;

                        // DateTime.Parse reads the text with the thread's current culture, unlike
                        // the exact dd/MM/yyyy HH:mm:ss parsing used for date-times.
                        Parametro.DateValue = DateTime.Parse(Clndr1ParamFechaString);
                        Parametro.DateValue2 = DateTime.Parse(Clndr2ParamFechaString);

                        break;
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaFechaHora:
                        string ltxtbx1ParamText = Txtbx1ParamText;
                        if(ChckbxTodosParamChecked)
                        {
                            ltxtbx1ParamText = lFechaHoraServer.ToString("dd/MM/yyyy HH:mm:ss");
                        }
                        ValidaDateTime(ref ltxtbx1ParamText);
                        Txtbx1ParamText = ltxtbx1ParamText;

                        string ltxtbx2ParamText = Txtbx2ParamText;
                        if (ChckbxTodosParamChecked)
                        {
                            ltxtbx2ParamText = lFechaHoraServer.ToString("dd/MM/yyyy HH:mm:ss");
                        }
                        ValidaDateTime(ref ltxtbx2ParamText);
                        Txtbx2ParamText = ltxtbx2ParamText;

                        // The format here must match the one ValidaDateTime checks and the one
                        // CargarParametroEnControl writes, so values round-trip through the form.
                        Parametro.DateTimeValue = DateTime.ParseExact(Txtbx1ParamText, "dd/MM/yyyy HH:mm:ss", null);
                        Parametro.DateTimeValue2 = DateTime.ParseExact(Txtbx2ParamText, "dd/MM/yyyy HH:mm:ss", null);

                        break;
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaNumero:
                        if(ChckbxTodosParamChecked)
                        {
                            // With "all" ticked, the numeric ends are overwritten with zero so
                            // validation and parsing succeed. The modifier set above already marks
                            // the filter as unused.
                            Txtbx1ParamText = "0.0";
                            Txtbx2ParamText = "0.0";
                        }
                        // The checks only validate. The property text is what gets parsed on the
                        // following lines.
                        ValidaDouble(Txtbx1ParamText);
                        ValidaDouble(Txtbx2ParamText);

                        Parametro.DoubleValue = double.Parse(Txtbx1ParamText);
                        Parametro.DoubleValue2 = double.Parse(Txtbx2ParamText);

                        break;
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaNumeroEntero:
                        if (ChckbxTodosParamChecked)
                        {
                            Txtbx1ParamText = "0";
                            Txtbx2ParamText = "0";
                        }
                        ValidaInt(Txtbx1ParamText);
                        ValidaInt(Txtbx2ParamText);

                        Parametro.IntValue = int.Parse(Txtbx1ParamText);
                        Parametro.IntValue2 = int.Parse(Txtbx2ParamText);

                        break;
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaSiNo:
                        // Mirrors the check in Inicializar, but raises TmspException here instead
                        // of ApplicationException.
                        throw new TmspException("El operador 'entre' no admite un parámetro tipo Si/No.", 0, "TmspReportePersParam.CargarControlEnParametro");

                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaTexto:
                        // Text has no server-side substitute, so it is validated as typed even
                        // when "all" is ticked.
                        ValidaString(Txtbx1ParamText);
                        ValidaString(Txtbx2ParamText);

                        Parametro.StringValue = Txtbx1ParamText;
                        Parametro.StringValue2 = Txtbx2ParamText;

                        break;
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaTiempo:
                        string ltxt1ParamText = Txtbx1ParamText;
                        if (ChckbxTodosParamChecked)
                        {
                            ltxt1ParamText = lFechaHoraServer.ToString("HH:mm:ss");
                        }
                        ValidaTime(ref ltxt1ParamText);
                        Txtbx1ParamText = ltxt1ParamText;

                        string ltxt2ParamText = Txtbx2ParamText;
                        if (ChckbxTodosParamChecked)
                        {
                            ltxt2ParamText = lFechaHoraServer.ToString("HH:mm:ss");
                        }
                        ValidaTime(ref ltxt2ParamText);
                        Txtbx2ParamText = ltxt2ParamText;

                        // Times are stored on the fixed date 01/01/1900, so only the time of day
                        // carries meaning. "08:30:00" becomes 1900-01-01 08:30:00.
                        Parametro.TimeValue = DateTime.ParseExact("01/01/1900 " + Txtbx1ParamText, "dd/MM/yyyy HH:mm:ss", null);
                        Parametro.TimeValue2 = DateTime.ParseExact("01/01/1900 " + Txtbx2ParamText, "dd/MM/yyyy HH:mm:ss", null);

                        break;
                }
            }
            else
            {
                if (EsLista())
                {//Si es lista no valida la propiedad, carga la lista y chau.
                    // List items are stored without the checks applied to single values here. An
                    // empty list turns into tmppmAll, so no filter is applied on that parameter.
                    Parametro.ListValues = LstParam.Elementos;

                    if (LstParam.Elementos.Count == 0)
                    {
                        Parametro.TipoModificador = TmspReporteNGParam.TmspReporteNGParamModifier.tmppmAll;
                    }
                }
                else
                {//Dependiendo del tipo de parámetro le carga un determinado valor a Parametro.
                    switch (Parametro.TipoParam)
                    {
                        case TmspReporteNGParam.TmspReporteNGParamType.tmppaFecha:
                            string lClndrParamFechaString = ClndrParamFechaString;
                            // Same substitution as the range case: a ticked "all" box replaces the
                            // typed date with the server's current date.
                            if (ChckbxTodosParamChecked)
                            {
                                lClndrParamFechaString = lFechaHoraServer.ToString("dd/MM/yyyy");
                            }

                            ValidaDate(ref lClndrParamFechaString);
                            ClndrParamFechaString = lClndrParamFechaString;
                            Parametro.DateValue = System.DateTime.Parse(ClndrParamFechaString);

                            break;
                        case TmspReporteNGParam.TmspReporteNGParamType.tmppaFechaHora:
                            string lTxtbxParamText = TxtbxParamText;
                            if(ChckbxTodosParamChecked)
                            {
                                lTxtbxParamText = lFechaHoraServer.ToString("dd/MM/yyyy HH:mm:ss");
                            }
                            ValidaDateTime(ref lTxtbxParamText);
                            TxtbxParamText = lTxtbxParamText;
                            Parametro.DateTimeValue = DateTime.ParseExact(TxtbxParamText, "dd/MM/yyyy HH:mm:ss", null);

                            break;
                        case TmspReporteNGParam.TmspReporteNGParamType.tmppaNumero:
                            if(ChckbxTodosParamChecked)
                            {
                                TxtbxParamText = "0.0";
                            }
                            ValidaDouble(TxtbxParamText);
                            Parametro.DoubleValue = double.Parse(TxtbxParamText);

                            break;
                        case TmspReporteNGParam.TmspReporteNGParamType.tmppaNumeroEntero:
                            if (ChckbxTodosParamChecked)
                            {
                                TxtbxParamText = "0";
                            }
                            ValidaInt(TxtbxParamText);
                            Parametro.IntValue = int.Parse(TxtbxParamText);

                            break;
                        case TmspReporteNGParam.TmspReporteNGParamType.tmppaSiNo:
                            // Only the checkbox state is read. Text and calendar values do not
                            // apply to yes/no parameters.
                            if (ChckbxParamChecked)
                            {
                                Parametro.SiNoValue = true;
                            }
                            else
                            {
                                Parametro.SiNoValue = false;
                            }

                            break;
                        case TmspReporteNGParam.TmspReporteNGParamType.tmppaTexto:
                            ValidaString(TxtbxParamText);
                            Parametro.StringValue = TxtbxParamText;

                            break;
                        case TmspReporteNGParam.TmspReporteNGParamType.tmppaTiempo:
                            string lTxtbxTiempoParamText = TxtbxParamText;
                            if (ChckbxTodosParamChecked)
                            {
                                lTxtbxTiempoParamText = lFechaHoraServer.ToString("HH:mm:ss");
                            }
                            ValidaTime(ref lTxtbxTiempoParamText);
                            TxtbxParamText = lTxtbxTiempoParamText;
                            // Same 01/01/1900 anchor as the range case, so single and range times
                            // compare alike.
                            Parametro.TimeValue = DateTime.ParseExact("01/01/1900 " + TxtbxParamText, "dd/MM/yyyy HH:mm:ss", null);

                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Throws TmspException when the text is empty under an active filter or is not a double.
        /// Whitespace counts as "0" only for this local check. Under tmppmAll a null value passes
        /// ValidaVacio, fails on Trim, and ends in the numeric message.
        /// </summary>
        private void ValidaDouble(string AValor)
        {
            ValidaVacio(AValor);

            try
            {
                if (AValor.Trim() == string.Empty)
                {
                    AValor = "0";
                }
                // The parsed value is discarded; this call only proves the text can be parsed.
                double.Parse(AValor);
            }
            catch (Exception)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("El parámetro " + Parametro.NombreParamImp + " debe ser un valor numérico.");
                throw new TmspException(sb.ToString(), 0, "TmspReportePersParam.ValidaDouble");
            }
        }
        /// <summary>
        /// Same steps as ValidaDouble with int.Parse, so "12.5" and values beyond the int range are
        /// rejected with the integer message.
        /// </summary>
        private void ValidaInt(string AValor)
        {
            ValidaVacio(AValor);

            try
            {
                if (AValor.Trim() == string.Empty)
                {
                    AValor = "0";
                }
                int.Parse(AValor);
            }
            catch (Exception)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("El parámetro " + Parametro.NombreParamImp + " debe ser un valor numérico entero.");
                throw new TmspException(sb.ToString(), 0, "TmspReportePersParam.ValidaInt");
            }
        }
        /// <summary>
        /// Checks run in a fixed order: emptiness, then an early return for empty text, then
        /// forbidden characters, then length. "A&amp;B" fails on '&amp;' before its length is
        /// looked at.
        /// </summary>
        private void ValidaString(string AValor)
        {
            ValidaVacio(AValor);

            if (string.IsNullOrEmpty(AValor))
            {
                return;
            }

            if (CaracteresNoValidos == null)
            {
                return;
            }

            foreach (string item in CaracteresNoValidos)
            {
                if (AValor.Contains(item))
                {
                    throw new TmspException(cMensErrorCaractInvalidos, 0, "TmspReportePersParam.ValidaString");
                }

            }

            // Length is counted in UTF-16 characters after the character check. A 50-character
            // value passes and 51 fails.
            if (AValor.Length > cTamanoMaxCadena)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("El parámetro " + Parametro.NombreParamImp + " no es una cadena válida. ");
                sb.Append("No se permiten más de " + cTamanoMaxCadena.ToString() + " caracteres.");
                throw new TmspException(sb.ToString(), 0, "TmspReportePersParam.ValidaString");
            }
        }
        /// <summary>
        /// ValidaVacio runs inside the try, so its TmspException is caught as well. With "all"
        /// ticked, an empty or malformed value becomes the server's current date-time. Otherwise
        /// the emptiness error is replaced by the format message. Other exception types propagate.
        /// </summary>
        private void ValidaDateTime(ref string AValor)
        {
            try
            {
                ValidaVacio(AValor);
                TmspStrings.StrToDateTimeddMMyyyyHHmmss(AValor);
            }
            catch (TmspException)
            {
                if(ChckbxTodosParamChecked)
                {
                    AValor = TmspInfoServerBd.GetFechaHoraServer().ToString("dd/MM/yyyy HH:mm:ss");
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("El parámetro " + Parametro.NombreParamImp + " no es una fecha-hora válida. ");
                    sb.Append("El formato debe ser dd/mm/aaaa HH:mm:ss.");
                    throw new TmspException(sb.ToString(), 0, "TmspReportePersParam.ValidaDateTime");
                }
            }
        }
        /// <summary>
        /// Unlike the date-time and time checks, no ValidaVacio call is made. An empty date goes
        /// straight to the converter, and its failure is handled the same way as any malformed
        /// date.
        /// </summary>
        private void ValidaDate(ref string AFecha)
        {
            try
            {
                TmspStrings.StrToDateTimeddMMyyyy(AFecha);
            }
            catch (TmspException)
            {
                if(ChckbxTodosParamChecked)
                {
                    AFecha = TmspInfoServerBd.GetFechaHoraServer().ToString("dd/MM/yyyy");
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("El parámetro " + Parametro.NombreParamImp + " no es una fecha válida. ");
                    sb.Append("El formato debe ser dd/MM/aaaa.");
                    throw new TmspException(sb.ToString(), 0, "TmspReportePersParam.ValidaDate");
                }
            }
        }
        /// <summary>
        /// Same pattern as ValidaDateTime: emptiness and format failures are both caught, then
        /// replaced by the server time when "all" is ticked, or rethrown with the HH:mm:ss message.
        /// </summary>
        private void ValidaTime(ref string ACadena)
        {
            try
            {
                ValidaVacio(ACadena);
                TmspStrings.StrToTimeHHmmss(ACadena);
            }
            catch (TmspException)
            {
                if(ChckbxTodosParamChecked)
                {
                    ACadena = TmspInfoServerBd.GetFechaHoraServer().ToString("HH:mm:ss");
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("El parámetro " + Parametro.NombreParamImp + " no es una hora válida. ");
                    sb.Append("El formato debe ser HH:mm:ss.");
                    throw new TmspException(sb.ToString(), 0, "TmspReportePersParam.ValidaTime");
                }
            }
        }

        /// <summary>
        /// Throws only when the filter is active and the value is null or "". Whitespace-only text
        /// passes this check.
        /// </summary>
        private void ValidaVacio(string AValor)
        {
            if (Parametro.TipoModificador == TmspReporteNGParam.TmspReporteNGParamModifier.tmppmAll)
            {//Si es "Ver todos", no importa si está en blanco
                return;
            }

            if (string.IsNullOrEmpty(AValor))
            {
                throw new TmspException("Todos los datos para la generación de la consulta deben ser indicados.", 0, "TmspReportePersParam.ValidaVacio");
            }
        }

        /// <summary>
        /// Fills the form strings from Parametro, using the formats that CargarControlEnParametro
        /// parses back. It leaves the "all" checkbox and the modifier alone;
        /// ConfigurarControlMostrarTodos handles those.
        /// </summary>
        public void CargarParametroEnControl()
        {
            if (DosValores())
            {
                switch (Parametro.TipoParam)
                {
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaFecha:
                        Clndr1ParamFechaString = Parametro.DateValue.ToString("dd/MM/yyyy");
                        Clndr2ParamFechaString = Parametro.DateValue2.ToString("dd/MM/yyyy");
                        break;
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaFechaHora:
                        Txtbx1ParamText = Parametro.DateTimeValue.ToString("dd/MM/yyyy HH:mm:ss");
                        Txtbx2ParamText = Parametro.DateTimeValue2.ToString("dd/MM/yyyy HH:mm:ss");
                        break;
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaNumero:
                        Txtbx1ParamText = Parametro.DoubleValue.ToString(CultureInfo.CurrentCulture);
                        Txtbx2ParamText = Parametro.DoubleValue2.ToString(CultureInfo.CurrentCulture);
                        break;
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaNumeroEntero:
                        Txtbx1ParamText = Parametro.IntValue.ToString(CultureInfo.CurrentCulture);
                        Txtbx2ParamText = Parametro.IntValue2.ToString(CultureInfo.CurrentCulture);
                        break;
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaSiNo:
                        // Same misconfiguration check as in Inicializar and
                        // CargarControlEnParametro. Here the error code is 1 instead of 0.
                        throw new TmspException("El operador 'entre' no admite un parámetro tipo Si/No.", 1, "TmspReportePersParam.CargarParametroEnControl");
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaTexto:
                        Txtbx1ParamText = Parametro.StringValue;
                        Txtbx2ParamText = Parametro.StringValue2;
                        break;
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaTiempo:
                        Txtbx1ParamText = Parametro.TimeValue.ToString("HH:mm:ss");
                        Txtbx2ParamText = Parametro.TimeValue2.ToString("HH:mm:ss");
                        break;
                }
            }
            else
            {
                // Blank-test operators also reach this branch and get their single-value strings
                // filled by type, although their view shows none of those controls.
                if (EsLista())
                {
                    CargarListaEnControl();
                }
                else
                {
                    switch (Parametro.TipoParam)
                    {
                        case TmspReporteNGParam.TmspReporteNGParamType.tmppaFecha:
                            ClndrParamFechaString = Parametro.DateValue.ToString("dd/MM/yyyy");
                            break;
                        case TmspReporteNGParam.TmspReporteNGParamType.tmppaFechaHora:
                            TxtbxParamText = Parametro.DateTimeValue.ToString("dd/MM/yyyy HH:mm:ss");
                            break;
                        case TmspReporteNGParam.TmspReporteNGParamType.tmppaNumero:
                            // Numbers are written with the current culture, so the decimal
                            // separator matches what double.Parse expects on the way back.
                            TxtbxParamText = Parametro.DoubleValue.ToString(CultureInfo.CurrentCulture);
                            break;
                        case TmspReporteNGParam.TmspReporteNGParamType.tmppaNumeroEntero:
                            TxtbxParamText = Parametro.IntValue.ToString(CultureInfo.CurrentCulture);
                            break;
                        case TmspReporteNGParam.TmspReporteNGParamType.tmppaSiNo:
                            if (Parametro.SiNoValue)
                            {
                                ChckbxParamChecked = true;
                            }
                            else
                            {
                                ChckbxParamChecked = false;
                            }
                            break;
                        case TmspReporteNGParam.TmspReporteNGParamType.tmppaTexto:
                            TxtbxParamText = Parametro.StringValue;
                            break;
                        case TmspReporteNGParam.TmspReporteNGParamType.tmppaTiempo:
                            TxtbxParamText = Parametro.TimeValue.ToString("HH:mm:ss");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies ListValues into a new list for the editor. A null list returns early; an empty
        /// one never enters the loop. Either way LstParam.Elementos keeps its previous value.
        /// </summary>
        private void CargarListaEnControl()
        {
            List<string> lListaStrings = new List<string>();
            if (Parametro.ListValues == null)
            {
                return;
            }
            foreach (string Linea in Parametro.ListValues)
            {
                lListaStrings.Add(Linea);
                // Assigned on each pass with the same list instance, so after the loop the editor
                // holds every item in order.
                LstParam.Elementos = lListaStrings;
            }
        }

        /// <summary>
        /// True only for tmpopIn and tmpopNotIn, the operators edited through LstParam.
        /// </summary>
        private bool EsLista()
        {
            if (Parametro.TipoOperador == TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIn ||
               Parametro.TipoOperador == TmspReporteNGParam.TmspReporteNGOperatorType.tmpopNotIn)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shows the "all" row only for auto-search parameters. tmppmDontCare hides it, tmppmAll
        /// shows it ticked and tmppmCare shows it unticked. Any other modifier leaves both flags
        /// unchanged.
        /// </summary>
        private void ConfigurarControlMostrarTodos()
        {
            if (Parametro.EsParamAutoSearch == false)
            {
                TrTodosParamVisible = false;
            }
            else
            {
                if (Parametro.TipoModificador == TmspReporteNGParam.TmspReporteNGParamModifier.tmppmDontCare)
                {
                    TrTodosParamVisible = false;
                }
                else if (Parametro.TipoModificador == TmspReporteNGParam.TmspReporteNGParamModifier.tmppmAll)
                {
                    TrTodosParamVisible = true;
                    ChckbxTodosParamChecked = true;
                }
                else if (Parametro.TipoModificador == TmspReporteNGParam.TmspReporteNGParamModifier.tmppmCare)
                {
                    TrTodosParamVisible = true;
                    ChckbxTodosParamChecked = false;
                }
            }
        }

        /// <summary>
        /// Returns the id of the control that should take focus, or an empty string when there is
        /// none. Blank tests and unlisted types give an empty string. A range focuses its first
        /// control, so index "2" with a tmppaFecha range gives
        /// "ListaParams_2__Clndr1ParamFechaString".
        /// </summary>
        public string GetIdFocus()
        {
            string lPrefijoId = "ListaParams_" + HiddenNumeroParam + "__" ;
            if (Parametro.TipoOperador == TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIn ||
                Parametro.TipoOperador == TmspReporteNGParam.TmspReporteNGOperatorType.tmpopNotIn)
            {
                // List ids are built by the list editor itself from the same index.
                return LstParam.GetId(HiddenNumeroParam);
            }
            else if (Parametro.TipoOperador == TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIsEmpty)
            {
                return string.Empty;
            }
            else if (Parametro.TipoOperador == TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIsNotEmpty)
            {
                return string.Empty;
            }
            else if (DosValores())
            {
                switch (Parametro.TipoParam)
                {
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaFecha:
                        return lPrefijoId + "Clndr1ParamFechaString";
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaFechaHora:
                        return lPrefijoId + "Txtbx1ParamText";
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaNumero:
                        return lPrefijoId + "Txtbx1ParamText";
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaNumeroEntero:
                        return lPrefijoId + "Txtbx1ParamText";
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaSiNo:
                        // Same misconfiguration signal as Inicializar. A yes/no range reaching
                        // here throws rather than returning an id.
                        throw new ApplicationException("El reporte está configurado incorrectamente.");
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaTexto:
                        return lPrefijoId + "Txtbx1ParamText";
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaTiempo:
                        return lPrefijoId + "Txtbx1ParamText";
                    default:
                        break;
                }
            }
            else
            {
                switch (Parametro.TipoParam)
                {
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaFecha:
                        return lPrefijoId + "ClndrParamFechaString";
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaFechaHora:
                        return lPrefijoId + "TxtbxParamText";
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaNumero:
                        return lPrefijoId + "TxtbxParamText";
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaNumeroEntero:
                        return lPrefijoId + "TxtbxParamText";
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaSiNo:
                        return lPrefijoId + "ChckbxParamChecked";
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaTexto:
                        return lPrefijoId + "TxtbxParamText";
                    case TmspReporteNGParam.TmspReporteNGParamType.tmppaTiempo:
                        return lPrefijoId + "TxtbxParamText";
                }
            }
            return string.Empty;
        }

        public TmspReportePersParam()
        {
            // LstParam is created here so that Inicializar and ConfigurarLista can write to it
            // before any list is posted.
            LstParam = new TmspReportePersLista();
        }
    }
}
