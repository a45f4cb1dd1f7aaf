/*
 * Holds the view state for a sales-by-period query: the period, an optional grouping for the
 * details, a date range, amount or units, a comparison with the previous year, an optional article
 * or client, and a paged detail list. Read-only properties work out headings and visibility from
 * those selections. Totals are stored as decimals but read and written as strings: the setters
 * parse the text and fall back to 0, and the getters format the number. LlenarListas limits the
 * grouping options to those the user may use and that fit an article or client query.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using BrilalinComun;

namespace EvbeRix.ViewModels
{
  public class TmspVentasPeriodoModel : TmspViewModelCEO, BrilalinComunMVC.ViewModels.ImspAgregarFavoritaModel
  {
    #region Propiedades
    public bool OcultarItemsNoImprimibles { get; set; }
    /// <summary>
    /// The pager is hidden only when there is exactly one page; 0 pages still shows it.
    /// </summary>
    public bool MostrarPager { get { return TotalPaginas != 1; } }
    public string EncabezadoTotales
    {
      get
      {
        // "Otro" becomes "Del período", and any other selection, including null, is returned as it
        // is.
        return PeriodoSeleccionado != "Otro" ? PeriodoSeleccionado : "Del período";
      }
    }
    public string EncabezadoDetalles
    {
      get
      {
        // Maps each grouping option to a short column heading; an unknown or null selection gives
        // an empty string.
        if(DetallarPorSeleccionado == "Línea de artículos")
          return "Línea";

        if(DetallarPorSeleccionado == "Grupo de líneas")
          return "Grupo";

        if(DetallarPorSeleccionado == "Zona de clientes")
          return "Zona";

        if(DetallarPorSeleccionado == "Tipo de clientes")
          return "Tipo";

        if(DetallarPorSeleccionado == "Almacén")
          return "Almacén";

        return string.Empty;
      }
    }
    public List<string> Periodos { get; set; }
    public string PeriodoSeleccionado { get; set; }
    public List<string> DetallarPor { get; set; }
    public string DetallarPorSeleccionado { get; set; }
    [DisplayName("Detallar por:")]
    public bool DetallarPorChecked { get; set; }
    public int ArticuloId { get; set; }
    public int ClienteId { get; set; }
    /// <summary>
    /// The amount/units selector is shown only for an article query.
    /// </summary>
    public bool VisibilidadSelectorImporteUnidades { get { return ArticuloId != 0; } }
    [DisplayName("Fecha inicial:")]
    public string FechaInicial { get; set; }
    [DisplayName("Fecha final:")]
    public string FechaFinal { get; set; }
    public bool CompararAnioAnterior { get; set; }
    public string VentasEnSeleccionado { get; set; }
    public bool GraficaVisible { get; set; }
    public string NombreElemento
    {
      // Each read loads the record again through Recuperar. If both ids are set, the article takes
      // precedence over the client.
      get
      {
        if(ArticuloId != 0)
        {
          var LArticulo = new DorreRel.TmspBoArticulo();
          LArticulo.Id = ArticuloId;
          LArticulo.Recuperar(false);
          return LArticulo.Nombre;
        }
        else if(ClienteId != 0)
        {
          var LCliente = new BrilalinCxc.TmspBoCliente();
          LCliente.Id = ClienteId;
          LCliente.Recuperar(false);
          return LCliente.Nombre;
        }
        else
          return string.Empty;
      }
    }
    public string PeriodoEnc { get; set; }
    public string UnidadesEnc
    {
      get
      {
        return "Ventas en "+VentasEnSeleccionado;
      }
    }
    public bool ListaDetallesVisible
    {
      get
      {
        return DetallarPorChecked && ListaDet != null && ListaDet.Count>0;
      }
    }

    private decimal FVentaCantidadActual;
    public string VentaCantidadActual
    {
      get { return FVentaCantidadActual.ToString("#,##0"); }
      set
      {
        try
        {
          // decimal.Parse uses the current culture, and any failure (null, empty or non-numeric
          // text) stores 0. For example, "1234.4" reads back as "1,234" in a culture that groups
          // with commas.
          FVentaCantidadActual = decimal.Parse(value);
        }
        catch
        {
          FVentaCantidadActual = 0;
        }
      }
    }
    private decimal FPorcentajeTotal;
    public string PorcentajeTotal
    {
      // The value is shown with two decimals, so 12.3 reads back as "12.30".
      get { return FPorcentajeTotal.ToString("##0.00"); }
      set
      {
        try
        {
          FPorcentajeTotal = decimal.Parse(value);
        }
        catch
        {
          FPorcentajeTotal = 0;
        }
      }
    }
    private decimal FVentaAnteriorTot;
    public string VentaAnteriorTot
    {
      get { return FVentaAnteriorTot.ToString("#,##0"); }
      set
      {
        try
        {
          FVentaAnteriorTot = decimal.Parse(value);
        }
        catch
        {
          FVentaAnteriorTot = 0;
        }
      }
    }
    public List<TmspVentasItemListaDet1> ListaDet { get; set; }
    [DisplayName("Ventas en:")]
    public List<string> VentasEn { get; set; }
    public bool CancelarVisible { get; set; }
    public int PaginaActual { get; set; }
    public int TotalPaginas { get; set; }
    public string NombreFavorita { get; set; }
    public bool EsConsultaClienteOArticulo
    {
      get
      {
        return ClienteId != 0 || ArticuloId != 0;
      }
    }
    public bool EsConsultaDefault { get; set; }
    #endregion

    #region Metodos publicos
    public bool FindDetallarPor(string ACadena)
    {
      // The match is an exact, case-sensitive string comparison against the current DetallarPor
      // list.
      foreach (string S in DetallarPor)
        if(S == ACadena)
          return true;

      return false;
    }

    #endregion

    #region Constructores
    /// <summary>
    /// Constructor
    /// </summary>
    public TmspVentasPeriodoModel()
    {
      // Defaults are today's date as dd/MM/yyyy from the web server's local clock, page 1, and the
      // chart shown.
      Periodos = new List<string>() { "Del día", "De la semana", "Del mes", "Del año", "Otro" };
      DetallarPor = new List<string>();
      VentasEn = new List<string>() { "Importe", "Unidades" };
      FechaInicial = System.DateTime.Now.ToString("dd/MM/yyyy");
      FechaFinal = System.DateTime.Now.ToString("dd/MM/yyyy");
      ListaDet = new List<TmspVentasItemListaDet1>();
      GraficaVisible = true;
      PaginaActual =1;
      OcultarItemsNoImprimibles = false;
      EsConsultaDefault = true;
    }
    #endregion

    #region Metodos Publicos
    /// <summary>
    /// Rebuilds DetallarPor in a fixed order from the options present in AListasSeleccion. An
    /// article query drops the line and group options, and a client query drops client type and
    /// zone. For example, a client query whose list allows everything gets "Línea de artículos",
    /// "Grupo de líneas" and "Almacén".
    /// </summary>
    public void LlenarListas(System.Collections.ArrayList AListasSeleccion, bool AEsConsultaArticulo, bool AEsConsultaCliente)
    {
      var LListasSeleccion = AListasSeleccion;

      DetallarPor.Clear();

      if(LListasSeleccion.IndexOf("Línea de artículos") >= 0 && !AEsConsultaArticulo)
        DetallarPor.Add("Línea de artículos");
      if(LListasSeleccion.IndexOf("Grupo de líneas") >= 0 && !AEsConsultaArticulo)
        DetallarPor.Add("Grupo de líneas");
      if(LListasSeleccion.IndexOf("Tipo de clientes") >= 0 && !AEsConsultaCliente)
        DetallarPor.Add("Tipo de clientes");
      if(LListasSeleccion.IndexOf("Zona de clientes") >= 0 && !AEsConsultaCliente)
        DetallarPor.Add("Zona de clientes");
      if(LListasSeleccion.IndexOf("Almacén") >= 0)
        DetallarPor.Add("Almacén");
    }
    #endregion

    #region Metodos explicitos de interfaz
    #region ImspAgregarFavoritaModel (Explicit)

    /// <summary>
    /// The explicit interface members hand back the inherited ErrorVisible and ErrorHtml values.
    /// </summary>
    bool BrilalinComunMVC.ViewModels.ImspAgregarFavoritaModel.ErrorVisible
    {
      get { return this.ErrorVisible; }
    }

    string BrilalinComunMVC.ViewModels.ImspAgregarFavoritaModel.ErrorHtml
    {
      get { return this.ErrorHtml; }
    }
    #endregion
    #endregion
  }
}
