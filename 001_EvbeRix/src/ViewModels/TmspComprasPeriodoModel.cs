/*
 * View model for a purchases report over a period. It holds the choices the user picks from
 * (period, breakdown, amount or units), the date range as text, the totals, and a detail list with
 * paging flags. LlenarListas must be called before the breakdown choices exist, because
 * DetallarPor starts empty. EncabezadoDetalles and FindDetallarPor compare against the exact texts
 * LlenarListas adds. The totals are stored as decimals, but callers read and write them as
 * strings: a string that fails to parse is stored as zero, and the getters format the decimal for
 * display.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

using EvbeRix.ViewModels;
using BrilalinConsultas;
using BrilalinComunMVC.ViewModels;
using BrilalinComunMVC.Models;
using BrilalinComunMVC.Controllers;
using BrilalinComun;
using DorreRel;
using AllaVo;

namespace EvbeRix.ViewModels
{
  public class TmspComprasPeriodoModel : TmspViewModelCEO, ImspAgregarFavoritaModel
  {
    /// <summary>
    /// Backing decimals for the three string totals below; the setters parse into them and the
    /// getters format from them.
    /// </summary>
    private decimal FVentaCantidadActual;
    private decimal FPorcentajeTotal;
    private decimal FVentaAnteriorTot;
    
    public bool OcultarItemsNoImprimibles { get; set; }

    public TmspComprasPeriodoModel()
    {
      // Only the last entry, "Otro", is replaced by a generic caption in EncabezadoTotales; the
      // others are shown as they are.
      this.Periodos = new List<string>() { "Del día", "De la semana", "Del mes", "Del año", "Otro" };
      this.DetallarPor = new List<string>();
      this.ComprasEn = new List<string>() { "Importe", "Unidades" };

      // Both dates default to today as dd/MM/yyyy text, so a new model covers a single day.
      this.FechaInicial = System.DateTime.Now.ToString("dd/MM/yyyy");
      this.FechaFinal = System.DateTime.Now.ToString("dd/MM/yyyy");

      this.ListaDet = new List<TmspComprasItemListaDet1>();

      this.GraficaVisible = true;
      this.PaginaActual = 1;
      this.OcultarItemsNoImprimibles = false;
      this.EsConsultaDefault = true;
    }

    public string EncabezadoTotales
    {
      get
      {
        // An unset period (null) also differs from "Otro", so it is returned as null.
        if (this.PeriodoSeleccionado != "Otro")
          return this.PeriodoSeleccionado;
        else
          return "Del período";
      }
    }

    public List<string> Periodos { get; set; }
    public string PeriodoSeleccionado { get; set; }

    public string EncabezadoDetalles
    {
      get
      {
        // Matches the exact texts LlenarListas adds, including the plural "Tipo de proveedores";
        // any other value gives an empty caption.
        if (this.DetallarPorSeleccionado == "Línea de artículos")
          return "Línea";
        else if (this.DetallarPorSeleccionado == "Grupo de líneas")
          return "Grupo";
        else if (this.DetallarPorSeleccionado == "Tipo de proveedores")
          return "Tipo";
        else if (this.DetallarPorSeleccionado == "Almacén")
          return "Almacén";
        else
          return String.Empty; 
      }
    }

    public List<string> DetallarPor { get; set; }
    public string DetallarPorSeleccionado { get; set; }

    [DisplayName("Detallar por:")]
    public bool DetallarPorChecked { get; set; }

    public int ArticuloId { get; set; }
    public int ProveedorId { get; set; }
    public bool VisibilidadSelectorImporteUnidades
    {
      get
      {
        // The amount/units selector is shown only when ArticuloId is set.
        return this.ArticuloId != 0;
      }
    }

    /// <summary>
    /// Rebuilds DetallarPor from the names in AListasSeleccion. Line and group are dropped for an
    /// article query, and supplier type is dropped for a supplier query. Almacén is kept whenever
    /// it is listed. The output order is fixed here and does not follow the input order.
    /// </summary>
    public void LlenarListas(System.Collections.ArrayList AListasSeleccion,
      bool AEsConsultaArticulo, bool AEsConsultaProveedor)
    {
      System.Collections.ArrayList Lista = AListasSeleccion;

      this.DetallarPor.Clear();
      if (Lista.IndexOf("Línea de artículos") >= 0 && !AEsConsultaArticulo)
        this.DetallarPor.Add("Línea de artículos");

      if (Lista.IndexOf("Grupo de líneas") >= 0 && !AEsConsultaArticulo)
        this.DetallarPor.Add("Grupo de líneas");

      // The input name is singular but the stored option is plural, and the plural is the form
      // EncabezadoDetalles and FindDetallarPor compare against.
      if (Lista.IndexOf("Tipo de proveedor") >= 0 && !AEsConsultaProveedor)
        this.DetallarPor.Add("Tipo de proveedores");

      if (Lista.IndexOf("Almacén") >= 0)
        this.DetallarPor.Add("Almacén");
    }

    [DisplayName("Fecha inicial:")]
    public string FechaInicial { get; set; }
    [DisplayName("Fecha final:")]
    public string FechaFinal { get; set; }
    public bool CompararAnioAnterior { get; set; }

    public string ComprasEnSeleccionado { get; set; }
    public bool GraficaVisible { get; set; }

    public string NombreElemento
    {
      get
      {
        // ArticuloId takes precedence when both ids are set. Each read builds an object with only
        // Id set and calls Recuperar before reading Nombre, so the call repeats on every access.
        if (this.ArticuloId != 0)
        {
          TmspBoArticulo lArticulo = new TmspBoArticulo();
          lArticulo.Id = this.ArticuloId;
          lArticulo.Recuperar(false);
          return lArticulo.Nombre;
        }
        else if (this.ProveedorId != 0)
        {
          TmspBoProveedor lProveedor = new TmspBoProveedor();
          lProveedor.Id = this.ProveedorId;
          new TmspPersProveedor(lProveedor).Recuperar();
          return lProveedor.Nombre;
        }
        else
          return String.Empty;
      }        
    }

    public string PeriodoEnc { get; set; }
    public string UnidadesEnc
    {
      get
      {
        if (!String.IsNullOrEmpty(this.ComprasEnSeleccionado))
          return "Compras en " + this.ComprasEnSeleccionado.ToLower();
        else
          return String.Empty;
      }
    }

    public string VentaCantidadActual
    {
      get
      {
        // Rounds to whole units with group separators; for example, 1234.56 becomes "1,235" under
        // comma grouping.
        return this.FVentaCantidadActual.ToString("#,##0");
      }
      set
      {
        try
        {
          // Decimal.Parse uses the current culture. Null, non-numeric or out-of-range text throws,
          // and the catch stores 0 instead.
          this.FVentaCantidadActual = Decimal.Parse(value);
        }
        catch
        {
          this.FVentaCantidadActual = 0;
        }
      }
    }

    public string PorcentajeTotal
    {
      get
      {
        // Uses no group separator and two decimals; for example, 5 gives "5.00" and 1234.5 gives
        // "1234.50".
        return this.FPorcentajeTotal.ToString("##0.00");
      }
      set
      {
        try
        {
          this.FPorcentajeTotal = Decimal.Parse(value);
        }
        catch
        {
          this.FPorcentajeTotal = 0;
        }
      }
    }

    public string VentaAnteriorTot
    {
      get
      {
        return this.FVentaAnteriorTot.ToString("#,##0");
      }
      set
      {
        try
        {
          this.FVentaAnteriorTot = Decimal.Parse(value);
        }
        catch
        {
          this.FVentaAnteriorTot = 0;
        }
      }
    }

    public bool MostrarPager
    {
      get
      {
        // Any value other than 1 shows the pager, including the unset default of 0.
        return this.TotalPaginas != 1;
      }
    }

    public bool ListaDetallesVisible
    {
      get
      {
        // Details are shown only when the breakdown box is checked and the list is non-null and
        // non-empty.
        if (DetallarPorChecked && ListaDet != null && ListaDet.Count > 0)
          return true;
        return false;
      }
    }

    public List<TmspComprasItemListaDet1> ListaDet { get; set; }

    [DisplayName("Compras en:")]
    public List<string> ComprasEn { get; set; }
    public bool CancelarVisible { get; set; }
    public int PaginaActual { get; set; }
    public int TotalPaginas { get; set; }

    public string NombreFavorita { get; set; }

    public bool EsConsultaProveedorOArticulo
    {
      get
      {
        return (this.ProveedorId != 0 || this.ArticuloId != 0);
      }
    }

    public bool EsConsultaDefault { get; set; }

    /// <summary>
    /// Exact, case-sensitive match against the current DetallarPor entries.
    /// </summary>
    public bool FindDetallarPor(string ACadena)
    {
      foreach (String Cadena in this.DetallarPor)
      {
        if (Cadena == ACadena)
        {
          return true;
        }
      }
      return false;
    }

    #region ImspAgregarFavoritaModel Members

    /// <summary>
    /// These explicit interface members forward to the base class's error state, so code that holds
    /// the model through ImspAgregarFavoritaModel sees the same values.
    /// </summary>
    bool ImspAgregarFavoritaModel.ErrorVisible
    {
      get { return base.ErrorVisible; }
    }

    string ImspAgregarFavoritaModel.ErrorHtml
    {
      get { return base.ErrorHtml; }
    }

    #endregion
  }
}
