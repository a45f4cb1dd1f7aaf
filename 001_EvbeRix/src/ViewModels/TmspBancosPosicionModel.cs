using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using BrilalinComun;
using EvbeRix.Controllers;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace EvbeRix.ViewModels
{
    /// <summary>
    /// Detail row whose amounts are stored as decimals but exchanged as strings formatted with
    /// "#,##0", so 1234567.8 reads back as "1,234,568".
    /// </summary>
    public class TmspBancosPosItemListaDet
    {
        #region Campos
        private decimal FSaldoDisponible;
        private decimal FSaldoTotal;
        private decimal FDepositos;
        private decimal FRetiros;
        #endregion

        #region Propiedades
        public string Nombre { get; set; }
        /// <summary>
        /// Any text decimal.Parse rejects, including null or empty, is stored as 0 instead of
        /// throwing; parsing uses the current culture.
        /// </summary>
        public string SaldoDisponible { get { return this.FSaldoDisponible.ToString("#,##0"); } set { try { FSaldoDisponible = decimal.Parse(value); } catch { FSaldoDisponible = 0M; } } }
        public string SaldoTotal { get { return this.FSaldoTotal.ToString("#,##0"); } set { try { FSaldoTotal = decimal.Parse(value); } catch { FSaldoTotal = 0M; } } }
        public string Depositos { get { return this.FDepositos.ToString("#,##0"); } set { try { FDepositos = decimal.Parse(value); } catch { FDepositos = 0M; } } }
        public string Retiros { get { return this.FRetiros.ToString("#,##0"); } set { try { FRetiros = decimal.Parse(value); } catch { FRetiros = 0M; } } }

        #endregion
    }

    /// <summary>
    /// Bank position view model; holds the "Analizar por" combo, its dependent filter, the currency
    /// combo and the paged detail rows.
    /// </summary>
    public class TmspBancosPosicionModel : TmspViewModelCEO, BrilalinComunMVC.ViewModels.ImspAgregarFavoritaModel
    {
        #region Campos

        private decimal FSaldoDisponible;
        private decimal FSaldoTotal;
        private decimal FDepositos;
        private decimal FRetiros;
        #endregion

        #region Propiedades

        public bool OcultarItemsNoImprimibles { get; set; } // Propiedad que controlará la visibilidad de los items del reporte con el mismo nombre
        
        /// <summary>
        /// Lista llenada en el constructor con las opciones para el combo de "Analizar por:"
        /// </summary>
        public List<string> AnalizarPor { get; set; }

        /// <summary>
        /// String que representa todos los datos seleccionados por el usuario, DESPUÉS de dar clic en el botón Buscar, es decir, se empiezan a mostrar los datos de la consulta
        /// </summary>
        public List<string> EncabezadoConsulta
        {
            // Built anew on every read; the filter line appears only when the checkbox is ticked,
            // the currency line always appears.
            get
            {
                List<string> Lista = new List<string>();

                TmspHelperListasSeleccion Helper = new TmspHelperListasSeleccion();

                if (this.AnalizarPorChecked)
                {
                    Lista.Add(this.AnalizarPorSeleccionado + ": " + Helper.ObtenerNombreFiltro(this.AnalizarPorSeleccionado, this.IdFiltroSeleccionado));
                }

                // Uses the selected currency id even when it is 0, so the helper receives whatever
                // id the form posted.
                Lista.Add(Helper.ObtenerNombreFiltro("Monedas", IdMonedaSeleccionada));

                return Lista;
            }
        }

        /// <summary>
        /// Item del combobox "Analizar por:" que ha sido seleccionado realmente por el usuario
        /// </summary>
        public string AnalizarPorSeleccionado { get; set; }

        /// <summary>
        /// Indica si se ha de analizar o no por algo seleccionado en el combo "Analizar por"
        /// El CheckBox de "Analizar por"
        /// </summary>
        [DisplayName("Analizar por:")]
        public bool AnalizarPorChecked { get; set; }

        /// <summary>
        /// El combo del filtro de "Analizar por:"
        /// </summary>
        public Dictionary<int, string> Filtro { get; set; }


        /// <summary>
        /// Filtro proveniente del combo "Analizar por:"
        /// </summary>
        public int IdFiltroSeleccionado { get; set; }

        /// <summary>
        /// Monedas proveniente del combo de monedas
        /// </summary>
        public Dictionary<int, string> Monedas { get; set; }

        /// <summary>
        /// Moneda proveniente del combo de tipos de cambio
        /// </summary>
        public int IdMonedaSeleccionada { get; set; }

        /// <summary>
        /// Propiedad para controlar la visibilidad de la lista de detalles
        /// </summary>
        public bool ListaDetallesVisible { get { return true; } }

        /// <summary>
        /// Same parse-or-zero rule as the detail row: "#,##0" rounds to whole units, so 10.5
        /// displays as "10" or "11" by decimal rounding, not "10.5".
        /// </summary>
        public string SaldoDisponible { get { return this.FSaldoDisponible.ToString("#,##0"); } set { try { FSaldoDisponible = decimal.Parse(value); } catch { FSaldoDisponible = 0M; } } }
        public string SaldoTotal { get { return this.FSaldoTotal.ToString("#,##0"); } set { try { FSaldoTotal = decimal.Parse(value); } catch { FSaldoTotal = 0M; } } }
        public string Depositos { get { return this.FDepositos.ToString("#,##0"); } set { try { FDepositos = decimal.Parse(value); } catch { FDepositos = 0M; } } }
        public string Retiros { get { return this.FRetiros.ToString("#,##0"); } set { try { FRetiros = decimal.Parse(value); } catch { FRetiros = 0M; } } }

        public List<TmspBancosPosItemListaDet> ListaDet { get; set; }

        public bool CancelarVisible { get; set; } // Visibilidad del botón Cancelar
        public int PaginaActual { get; set; } // Número de página actual
        public int TotalPaginas { get; set; } // Número total de páginas
        public string NombreFavorita { get; set; } // Nombre ntroducido por el usuario para la consulta favorita

        public bool EsConsultaDefault { get; set; } // Indica si la consulta es Default (Ventas Diarias, o alguna otra consulta que siempre se esté ejecutando)

        public string NumElementos { get; set; } // Número de elementos por página

        /// <summary>
        /// Visibilidad del control del pager
        /// </summary>
        public bool MostrarPager { get { return !(this.TotalPaginas == 1); } }
        #endregion

        #region Métodos

        /// <summary>
        /// Linear, case-sensitive match against the combo options; throws if AnalizarPor was set to
        /// null.
        /// </summary>
        public bool FindAnalizarPor(string ACadena)
        {
            foreach (string s in AnalizarPor)
            {
                if (s == ACadena)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks only the keys, so a posted filter id is accepted only if it was loaded into
        /// Filtro.
        /// </summary>
        public bool FindFiltroPorId(int AId)
        {
            foreach (KeyValuePair<int, string> Item in Filtro)
            {
                if (Item.Key == AId)
                    return true;
            }

            return false;
        }

        #endregion

        #region Constructor
        public TmspBancosPosicionModel()
        {
            // Constructor defaults; LlenarListas clears and rebuilds this list from the allowed
            // selection lists.
            this.AnalizarPor = new List<string>() { "Banco", "Tipo de cuenta" };
            this.Filtro = new Dictionary<int, string>();
            this.ListaDet = new List<TmspBancosPosItemListaDet>();
            this.Monedas = new Dictionary<int, string>();
            this.OcultarItemsNoImprimibles = false;
        }

        /// <summary>
        /// Este método DEBE llamarse al entrar a la página de las opciones del reporte personalizado
        /// </summary>
        /// <param name="AListasSeleccion"></param>
        public void LlenarListas(System.Collections.ArrayList AListasSeleccion, bool ASeleccionarMonedaDefault)
        {
            // The list names in AListasSeleccion differ from the combo captions, e.g. "Bancos"
            // becomes "Banco", so both spellings must be kept in step.
            ArrayList datos = AListasSeleccion;

            #region Combo "Analizar por"
            this.AnalizarPor.Clear();
            if (datos.IndexOf("Bancos") >= 0)
            {
                this.AnalizarPor.Add("Banco");
            }
            if (datos.IndexOf("Tipo de cuenta bancaria") >= 0)
            {
                this.AnalizarPor.Add("Tipo de cuenta");
            }

            #region Filtros
            TmspHelperListasSeleccion Helper = new TmspHelperListasSeleccion();

            // Filtros
            this.Filtro.Clear();
            // Se realizará al llamar al evento on_change del combo "Analizar por"
            if (!string.IsNullOrEmpty(this.AnalizarPorSeleccionado))
            {
                Helper.LlenarFiltrosAnalizarPor(this.AnalizarPorSeleccionado, this.Filtro);
            }
            else if (AnalizarPor != null && AnalizarPor.Count > 0) //  Siempre va a ser la primera opcion (la opción default) 
            {
                Helper.LlenarFiltrosAnalizarPor(this.AnalizarPor[0], this.Filtro);
            }
            #endregion
            #endregion

            BrilalinComun.TmspListaDeSeleccionMonedas ListaSeleccion = new BrilalinComun.TmspListaDeSeleccionMonedas();

            // Monedas
            this.Monedas.Clear();

            ListaSeleccion.ObtenerDatos();
            foreach (DataRow Registro in ListaSeleccion.DatosSelector.Rows)
            {
                // Ids are parsed from text, so a non-numeric MONEDA_ID throws, and a repeated id
                // throws on Dictionary.Add.
                this.Monedas.Add(int.Parse(Registro["MONEDA_ID"].ToString()), Registro["NOMBRE"].ToString());
            }

            // Seleccionar la moneda default
            if (ASeleccionarMonedaDefault)
            {
                foreach (DataRow Registro in ListaSeleccion.DatosSelector.Rows)
                {
                    if (BrilalinComun.TmspOpcion.OpcStrToBool(Registro["ES_PREDET"].ToString()))
                    {
                        this.IdMonedaSeleccionada = int.Parse(Registro["MONEDA_ID"].ToString());
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Permite revisar si el identificador enviado por parámetro se encuentra dentro del combo de monedas
        /// </summary>
        /// <param name="AIdFiltro"></param>
        /// <returns></returns>
        public bool FindMoneda(int AIdFiltro)
        {
            foreach (KeyValuePair<int, string> Item in Monedas)
            {
                if (Item.Key == AIdFiltro)
                    return true;
            }

            return false;
        }
        #endregion

        bool BrilalinComunMVC.ViewModels.ImspAgregarFavoritaModel.ErrorVisible
        {
            get { return base.ErrorVisible; }
        }
        string BrilalinComunMVC.ViewModels.ImspAgregarFavoritaModel.ErrorHtml
        {
            get { return base.ErrorHtml; }
        }
    }
}
