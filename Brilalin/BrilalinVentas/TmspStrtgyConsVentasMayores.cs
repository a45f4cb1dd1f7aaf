/*
 * Ranks the sales of a date range by catalogue element and keeps the largest. EjecutarConsulta
 * asks the base Sumar for one row per element, with no prior-year comparison and with
 * point-of-sale sales included. It then fills TblDesglose with the first rows and TblTotales with
 * the grand total and the part shown. The three concrete classes only fix the scope: all sales,
 * one customer or one article.
 */
using System;
using System.Data;
using BrilalinComun;

namespace BrilalinVentas
{
  /// <summary>
  /// Estrategia de la consulta de mayores ventas: lee las ventas de su alcance.
  /// </summary>
  public interface ImspStrtgyConsVentasMayores
  {
    string LlaveRegistry { get; }
    void EjecutarConsulta(TmspConsVentasMayores AConsulta, TmspSesionBD ASesionBD);
    DataTable TblTotales { get; }
    DataTable TblDesglose { get; }
  }

  /// <summary>
  /// Ventas de FechaInicial a FechaFinal por elemento, de mayor a menor: los NumMaximoElementos
  /// primeros con su parte del total (PERC, en %), y el total de todos. Sin ventas, totales sin
  /// renglones.
  /// </summary>
  public abstract class TmspStrtgyConsVentasMayores : TmspStrtgyConsVentas, ImspStrtgyConsVentasMayores
  {
    /// <summary>
    /// Passes the query name VentasMayores to the base, so LlaveRegistry keeps these saved queries
    /// apart from the year and period ones.
    /// </summary>
    protected TmspStrtgyConsVentasMayores(TmspTiposComunesVentas.TmspTipoConsultaVentas AAlcance)
      : base("VentasMayores", AAlcance)
    {
    }

    public void EjecutarConsulta(TmspConsVentasMayores AConsulta, TmspSesionBD ASesionBD)
    {
      // Sumar orders the grouped rows by the summed amount descending (ORDER BY 2 DESC), so the
      // first rows are the largest elements.
      DataTable lVentas = Sumar(ASesionBD, AConsulta, AConsulta.FechaInicial, AConsulta.FechaFinal, false,
        Elemento(AConsulta.TipoDesglose), TmspAgrupadorVentas.Ninguno, 0, true);
      // Covers every element, not only those shown, so each PERC is a share of the whole result.
      decimal lTotal = Total(lVentas, "VENTA_CANTIDAD_ACTUAL");

      TblDesglose = new DataTable();
      TblDesglose.Columns.Add("NOMBRE", typeof(string));
      TblDesglose.Columns.Add("VENTA_CANTIDAD", typeof(decimal));
      TblDesglose.Columns.Add("PERC", typeof(decimal));
      // Math.Min keeps the index inside the result, and a maximum of zero or less shows no rows.
      // For example, sums of 500, 300 and 200 with a maximum of 2 give the rows 500 and 300, each
      // measured against 1000.
      for (int lIdx = 0; lIdx < Math.Min(AConsulta.NumMaximoElementos, lVentas.Rows.Count); lIdx++)
      {
        decimal lCantidad = Convert.ToDecimal(lVentas.Rows[lIdx]["VENTA_CANTIDAD_ACTUAL"]);
        TblDesglose.Rows.Add(lVentas.Rows[lIdx]["NOMBRE"].ToString(), lCantidad, TmspNumFuncs.GetParte(lCantidad, lTotal));
      }

      TblTotales = new DataTable();
      TblTotales.Columns.Add("CANTIDAD_TOTAL", typeof(decimal));
      TblTotales.Columns.Add("CANTIDAD_N_ELEMENTOS", typeof(decimal));
      TblTotales.Columns.Add("PERC", typeof(decimal));
      // An empty result leaves TblTotales with its columns but no row. Otherwise, in the example
      // above, the row holds 1000, then 800, then the part that 800 is of 1000.
      if (lVentas.Rows.Count > 0)
      {
        decimal lMostrados = Total(TblDesglose, "VENTA_CANTIDAD");
        TblTotales.Rows.Add(lTotal, lMostrados, TmspNumFuncs.GetParte(lMostrados, lTotal));
      }
    }

    /// <summary>
    /// Any breakdown not listed falls to Vendedor.
    /// </summary>
    private static TmspAgrupadorVentas Elemento(TmspConsVentasMayores.TmspDesgloseConsulta ADesglose)
    {
      switch (ADesglose)
      {
        case TmspConsVentasMayores.TmspDesgloseConsulta.dcArticulo: return TmspAgrupadorVentas.Articulo;
        case TmspConsVentasMayores.TmspDesgloseConsulta.dcLineaArticulos: return TmspAgrupadorVentas.Linea;
        case TmspConsVentasMayores.TmspDesgloseConsulta.dcGrupoLineas: return TmspAgrupadorVentas.Grupo;
        case TmspConsVentasMayores.TmspDesgloseConsulta.dcAlmacen: return TmspAgrupadorVentas.Almacen;
        case TmspConsVentasMayores.TmspDesgloseConsulta.dcCliente: return TmspAgrupadorVentas.Cliente;
        case TmspConsVentasMayores.TmspDesgloseConsulta.dcTipoClientes: return TmspAgrupadorVentas.TipoCliente;
        case TmspConsVentasMayores.TmspDesgloseConsulta.dcZonaClientes: return TmspAgrupadorVentas.Zona;
        default: return TmspAgrupadorVentas.Vendedor;
      }
    }
  }

  /// <summary>Mayores ventas de todos los clientes y artículos.</summary>
  public class TmspStrtgyConsVentasMayoresTodas : TmspStrtgyConsVentasMayores
  {
    public TmspStrtgyConsVentasMayoresTodas() : base(TmspTiposComunesVentas.TmspTipoConsultaVentas.tcvVendieronoCompraron) { }
  }

  /// <summary>Mayores ventas al cliente ClienteId de la consulta.</summary>
  public class TmspStrtgyConsVentasMayoresCliente : TmspStrtgyConsVentasMayores
  {
    public TmspStrtgyConsVentasMayoresCliente() : base(TmspTiposComunesVentas.TmspTipoConsultaVentas.tcvPorCliente) { }
  }

  /// <summary>Mayores ventas del artículo ArticuloId de la consulta.</summary>
  public class TmspStrtgyConsVentasMayoresArticulo : TmspStrtgyConsVentasMayores
  {
    public TmspStrtgyConsVentasMayoresArticulo() : base(TmspTiposComunesVentas.TmspTipoConsultaVentas.tcvPorArticulo) { }
  }
}
