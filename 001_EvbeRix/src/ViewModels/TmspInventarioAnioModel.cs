/*
 * Models a yearly inventory query, optionally compared against the prior year. The query can cover
 * all items or a single article, given by ArticuloId. TmspInvItemListaDet2 holds one row of the
 * detail list, and the main model holds the options, the selections and the totals. The options
 * are built by the constructor and LlenarListas, ValidarParametros checks the year against the
 * database server's current year, and the header properties turn the selections into display text.
 * Numeric values use the same parse-or-zero string properties found in the other view models.
 */
#region TmspInventarioAnioModel

using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.ComponentModel;
using System.Globalization;

using BrilalinComun;
using BrilalinComunWeb;
using BrilalinVentas;
using BrilalinCxc;
using DorreRel;
using BrilalinComunMVC.ViewModels;
using EvbeRix.Controllers;

namespace EvbeRix.ViewModels
{
    /// <summary>
    /// One detail row pairs a month label with the current and previous quantities and a
    /// percentage. The setters turn unparseable text into 0.
    /// </summary>
    public class TmspInvItemListaDet2
    {
        public string Mes { get; set; }

        private decimal FPerc;
        public string Perc 
        {
            // Shown with two decimals and no percent sign, so 12.3 becomes "12.30".
            get { return FPerc.ToString("#,##0.00"); }
            set { 
                try
                {
                    FPerc = decimal.Parse(value);
                }
                catch
                {
                    FPerc = 0;
                }
            }
        }

        private decimal FCantidadActual;
        public string CantidadActual 
        {
            get { return FCantidadActual.ToString("#,##0"); }
            set
            {
                try
                {
                    FCantidadActual = decimal.Parse(value);
                }
                catch
                {
                    FCantidadActual = 0;
                }
            }
        }

        private decimal FCantidadAnterior;
        public string CantidadAnterior 
        {
            get { return FCantidadAnterior.ToString("#,##0"); }
            set
            {
                try
                {
                    FCantidadAnterior = decimal.Parse(value);
                }
                catch
                {
                    FCantidadAnterior = 0;
                }
            }
        }

    }

    public class TmspInventarioAnioModel : TmspViewModelCEO, ImspAgregarFavoritaModel
    {
        public const string cMensajeAnioNumerico = "El año debe ser un valor numérico.";
        public const int cAnioMenor = 1900;
        public const string cMensajeAnioMenorA = "El año no debe ser menor a ";
        public const string cMensajeAnioMayorA = "El año no debe ser mayor a  ";

        /// <summary>
        /// Reads the database server's date on every access rather than caching it.
        /// </summary>
        public int AnioMayor
        {
            get {
                try
                {
                    DateTime Hoy = TmspInfoServerBd.GetFechaHoraServer();
                    return Hoy.Year;
                }
                catch
                {
                    // Any failure while reading the server date yields this fixed year, so
                    // validation can still run.
                    return 2050;
                }
            }
        }

        public bool OcultarItemsNoImprimibles { get; set; }

        [DisplayName("Año:")]
        public string AnioConsulta { get; set; }

        /// <summary>
        /// For "2024" this returns "2023"; text that does not parse is returned unchanged.
        /// </summary>
        public string AnioPrevioConsulta
        {
            get
            {
                int AnioC;

                if (int.TryParse(this.AnioConsulta, out AnioC))
                {
                    return (AnioC - 1).ToString(CultureInfo.CurrentCulture);
                }
                else
                {
                    return this.AnioConsulta;
                }
            }
        }

        public string EncabezadoTotales
        {
            get 
            {
                // Shows the chosen period label unless "Otro" is selected, which becomes a generic
                // heading. A null selection is returned as null.
                if (this.PeriodoSeleccionado != "Otro")
                {
                    return this.PeriodoSeleccionado;
                }
                else
                {
                    return "Del período";
                }
            }
        }

        public string EncabezadoDetalles
        {
            get
            {
                // Maps each analysis option to a short column heading; any other value gives an
                // empty heading.
                if (this.AnalizarPorSeleccionado == "Línea de artículos")
                {
                    return "Línea";
                }
                else if (this.AnalizarPorSeleccionado == "Grupo de líneas")
                {
                    return "Grupo";
                }
                else if (this.AnalizarPorSeleccionado == "Almacén")
                {
                    return "Almacén";
                }
                else
                {
                    return string.Empty;
                }

            }
        }



        public List<string> Periodos { get; set; }
        public string PeriodoSeleccionado { get; set; }

        [DisplayName("Valuación:")]
        public List<string> TipoValuacion { get; set; }
        public string TipoValuacionSeleccionado { get; set; }

        public List<string> AnalizarPor { get; set; }
        public string AnalizarPorSeleccionado { get; set; }
        [DisplayName("Analizar por:")]
        public bool AnalizarPorChecked { get; set; }

        public int ArticuloId { get; set; }

        public bool VisibilidadSelectorValorUnidades
        {
            get
            {
                return (this.ArticuloId != 0); // consulta de un articulo en especifico, nomas de las unidades
            }
        }

        [DisplayName("Fecha final:")]
        public string FechaFinal { get; set; }
        public bool CompararAnioAnterior { get; set; }
        
        public string InventarioEnSeleccionado { get; set; }

        /// <summary>
        /// Every read with a nonzero ArticuloId creates a TmspBoArticulo and calls Recuperar, so
        /// each access triggers a fresh retrieval.
        /// </summary>
        public string NombreElemento
        {
            get {
                if (this.ArticuloId != 0)
                {
                    TmspBoArticulo Art = new TmspBoArticulo();
                    Art.Id = this.ArticuloId;
                    Art.Recuperar(false);
                    return Art.Nombre;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// Builds the extra header lines for the query. A valuation line appears only when the
        /// inventory is shown in "Valor", and a filter line appears only when AnalizarPorChecked is
        /// set.
        /// </summary>
        public List<string> EncabezadoConsulta
        {
            get 
            {
                List<string> lLineasEncabezado = new List<string>();

                if (this.InventarioEnSeleccionado == "Valor")
                {
                    lLineasEncabezado.Add("Valuación: " + this.TipoValuacionSeleccionado);
                }

                string dato = string.Empty;


                if (this.AnalizarPorChecked)
                {
                    // An unlisted option leaves the label empty, so the line starts with a space
                    // followed by the filter name.
                    switch (this.AnalizarPorSeleccionado)
                    {
                        case "Grupo de líneas":
                            dato = "Grupo:";
                            break;
                        case "Línea de artículos":
                            dato = "Línea:";
                            break;
                        case "Almacén":
                            dato = "Almacén:";
                            break;
                    }

                    TmspHelperListasSeleccion hls = new TmspHelperListasSeleccion();
                    // Example: "Almacén" with IdFiltroSeleccionado 3 gives "Almacén: " plus
                    // whatever name the helper returns for that id.
                    dato = dato + " " + hls.ObtenerNombreFiltro(this.AnalizarPorSeleccionado, this.IdFiltroSeleccionado);
                    lLineasEncabezado.Add(dato);
                }

                return lLineasEncabezado;
            }
        }

        /// <summary>
        /// "Unidades" becomes "Inventario en unidades", lowercased with the current culture.
        /// </summary>
        public string UnidadesEnc
        {
            get 
            {
                if (!string.IsNullOrEmpty(this.InventarioEnSeleccionado))
                {
                    return "Inventario en " + this.InventarioEnSeleccionado.ToLower();
                }
                    return string.Empty;
            }
        }

        /// <summary>
        /// Null-safe: a missing list and an empty list both hide the details.
        /// </summary>
        public bool ListaDetallesVisible
        {
            get 
            {
                if (this.ListaDet != null && this.ListaDet.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Totals use the same parse-or-zero pattern as the detail rows.
        /// </summary>
        private decimal FTotalInventarioActual;
        public string TotalInventarioActual 
        {
            get { return FTotalInventarioActual.ToString("#,##0"); }
            set { 
                try
                {
                    FTotalInventarioActual = decimal.Parse(value);
                }
                catch
                {
                    FTotalInventarioActual = 0;
                }
            }
        }

        private decimal FTotalInventarioAnterior;
        public string TotalInventarioAnterior 
        {
            get { return FTotalInventarioAnterior.ToString("#,##0"); }
            set
            {
                try
                {
                    FTotalInventarioAnterior = decimal.Parse(value);
                }
                catch
                {
                    FTotalInventarioAnterior = 0;
                }
            }
        }

        private decimal FPerc;
        public string Perc
        {
            // Unlike the detail rows, this percentage is rounded to a whole number, so 12.6 shows
            // as "13".
            get { return FPerc.ToString("#,##0"); }
            set
            {
                try
                {
                    FPerc = decimal.Parse(value);
                }
                catch
                {
                    FPerc = 0;
                }
            }
        }

        public List<TmspInvItemListaDet2> ListaDet { get; set; }

        [DisplayName("Inventario en:")]
        public List<string> InventarioEn { get; set; }

        public bool CancelarVisible { get; set; }
        public string NombreFavorita { get; set; }

        public bool EsConsultaArticulo
        {
            get 
            {
                if (this.ArticuloId != 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        public bool EsConsultaDefault { get; set; }

        public Dictionary<int, string> Filtro { get; set; }
        public string NombreFiltro { get; set; }  //La cadena es por si se recupera un favorito y el filtro no esta en el combo, poder mostrarlo
        public int IdFiltroSeleccionado { get; set; }

        public bool FindAnalizarPor(string ACadena)
        {
            foreach (string lItem in this.AnalizarPor)
            {
                if (lItem == ACadena)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets fixed option lists: five period labels and the two InventarioEn choices. It starts
        /// with an empty detail list and marks the query as the default one.
        /// </summary>
        public TmspInventarioAnioModel() : base()
        {
            this.Periodos = new List<string>();
            this.TipoValuacion = new List<string>();

            this.Periodos.Add("Del día");
            this.Periodos.Add("De la semana");
            this.Periodos.Add("Del mes");
            this.Periodos.Add("Del año");
            this.Periodos.Add("Otro");

            this.AnalizarPor = new List<string>();

            this.InventarioEn = new List<string>() { "Valor", "Unidades" };
            this.Filtro = new Dictionary<int, string>();
            // Uses the web server's local clock, not the database server used by AnioMayor. The
            // "/" in the custom format is replaced by the current culture's date separator.
            this.FechaFinal = DateTime.Now.ToString("dd/MM/yyyy");
            this.ListaDet = new List<TmspInvItemListaDet2>();
            this.OcultarItemsNoImprimibles = false;
            this.EsConsultaDefault = true;
        }

        /// <summary>
        /// Rebuilds AnalizarPor, TipoValuacion and Filtro. Queries for a single article
        /// (AEsConsultaArticulo true) offer only "Almacén" for analysis.
        /// </summary>
        public void LlenarListas(ArrayList AListasSeleccion, bool AEsConsultaArticulo)
        {
            ArrayList Ar = AListasSeleccion;

            //Analizar por
            this.AnalizarPor.Clear();

            if (Ar.IndexOf("Línea de artículos") >= 0 && AEsConsultaArticulo == false)
                this.AnalizarPor.Add("Línea de artículos");

            if (Ar.IndexOf("Grupo de líneas") >= 0 && AEsConsultaArticulo == false)
                this.AnalizarPor.Add("Grupo de líneas");

            if (Ar.IndexOf("Almacén") >= 0)
                this.AnalizarPor.Add("Almacén");

            // Unlike the portfolio model, an empty selection is stored back here, so later header
            // text and filters see the first option.
            if (this.AnalizarPor.Count > 0 && string.IsNullOrEmpty(this.AnalizarPorSeleccionado))
                this.AnalizarPorSeleccionado = this.AnalizarPor[0];


            string lTipoValuacion = string.Empty;
            // Loads the company's inventory preferences on every call to read the costing method.
            TmspBoPreferenciasEmpresaInventarios lPrefEmpInv = new TmspBoPreferenciasEmpresaInventarios();
            lPrefEmpInv.Recuperar(false);

            this.TipoValuacion.Clear();
            // The codes C, P and U map to a valuation label, and any other code adds no
            // method-specific entry. Example: "P" yields ["PEPS", "Último costo"].
            switch (lPrefEmpInv.MetodoCosteo)
            {
                case "C":
                    lTipoValuacion = "Costo promedio";
                    break;
                case "P":
                    lTipoValuacion = "PEPS";
                    break;
                case "U":
                    lTipoValuacion = "UEPS";
                    break;
            }

            if (!string.IsNullOrEmpty(lTipoValuacion))
            {
                this.TipoValuacion.Add(lTipoValuacion);
            }

            // Always appended, and always last, so the list is never empty.
            this.TipoValuacion.Add("Último costo");

            //Filtro
            this.Filtro.Clear();

            TmspHelperListasSeleccion HListSel = new TmspHelperListasSeleccion();
            // If no analysis option was available, AnalizarPorSeleccionado may still be null or
            // empty when passed here.
            HListSel.LlenarFiltrosAnalizarPor(this.AnalizarPorSeleccionado, this.Filtro);
        }

        /// <summary>
        /// Checks run in order: the year must be an integer (code 0), then at least cAnioMenor
        /// (code 1), then no later than the server's current year (code 2). The first failure sets
        /// focus on spnbxAnio and throws. Example: "1899" fails with code 1.
        /// </summary>
        public void ValidarParametros()
        {
            int Tmp;

            if (!int.TryParse(this.AnioConsulta, out Tmp))
            {
                this.FocoId = "spnbxAnio";
                throw new TmspException(TmspInventarioAnioModel.cMensajeAnioNumerico, 0, "TmspVentasAnioModel.Validar");
            }
            
            if (int.Parse(this.AnioConsulta) < TmspInventarioAnioModel.cAnioMenor)
            {
                this.FocoId = "spnbxAnio";
                throw new TmspException(TmspInventarioAnioModel.cMensajeAnioMenorA + TmspInventarioAnioModel.cAnioMenor.ToString() + ".", 1, "TmspVentasAnioModel.Validar");
            }

            // AnioMayor is read once so the comparison and the error message use the same year,
            // even if the server call fails and falls back.
            int AnioMaximo = this.AnioMayor;

            if (int.Parse(this.AnioConsulta) > AnioMaximo)
            {
                this.FocoId = "spnbxAnio";
                throw new TmspException(TmspInventarioAnioModel.cMensajeAnioMayorA + AnioMaximo.ToString() + ".", 2, "TmspVentasAnioModel.Validar");
            }
        }


        /// <summary>
        /// The explicit interface members return this model's own error state through
        /// ImspAgregarFavoritaModel.
        /// </summary>
        bool ImspAgregarFavoritaModel.ErrorVisible
        {
            get
            {
                return this.ErrorVisible;
            }
        }

        string ImspAgregarFavoritaModel.ErrorHtml
        {
            get
            {
                return this.ErrorHtml;
            }
        }

    }
}

#endregion
