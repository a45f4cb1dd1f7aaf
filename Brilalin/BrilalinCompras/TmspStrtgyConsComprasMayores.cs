using System;
using System.Data;
using BrilalinComun;
using static BrilalinCompras.TmspTiposComunesCompras;

namespace BrilalinCompras
{
  public interface ImspStrtgyConsComprasMayores : ImspStrtgyConsCompras<TmspConsComprasMayores>
  {
  }

  /// <summary>
  /// "Mayores compras". TblDesglose: los NumMaximoElementos elementos del desglose a los que más se
  /// compró en el período, de mayor a menor: NOMBRE, COMPRA_CANTIDAD y PERC (su parte del total).
  /// TblTotales: CANTIDAD_TOTAL (todos los elementos), CANTIDAD_N_ELEMENTOS (los listados) y PERC
  /// (la parte de los listados); sin renglones si no hubo compras.
  /// </summary>
  public abstract class TmspStrtgyConsComprasMayores : TmspStrtgyConsCompras, ImspStrtgyConsComprasMayores
  {
    protected TmspStrtgyConsComprasMayores(TmspTipoConsultaCompras AAlcance)
      : base(AAlcance, "ComprasMayores")
    {
    }

    /// <summary>Fija las fechas de un período fijo (hasta hoy, según el servidor) y ejecuta la consulta.</summary>
    public void EjecutarConsulta(TmspConsComprasMayores AConsulta, TmspSesionBD ASesionBD)
    {
      (AConsulta.FechaInicial, AConsulta.FechaFinal) = TmspPeriodoDeFechas.FechasPeriodo((int)AConsulta.TipoFiltroPeriodo, AConsulta.FechaInicial, AConsulta.FechaFinal);
      int lDesglose = (int)AConsulta.TipoDesglose;
      PrepararConsulta(ASesionBD, AConsulta, NombreDimension(lDesglose) + ", SUM(" + Valor(AConsulta) + ") AS CANTIDAD",
        "FECHA BETWEEN @FECHA_INI AND @FECHA_FIN", AgruparPor(lDesglose) + " ORDER BY 2 DESC, 1");
      ASesionBD.SetQueryParam("FECHA_INI", AConsulta.FechaInicial);
      ASesionBD.SetQueryParam("FECHA_FIN", AConsulta.FechaFinal);
      DataTable lCompras = ASesionBD.EjecutarQueryVista();

      TblDesglose = CrearTabla("NOMBRE", "COMPRA_CANTIDAD", "PERC");
      TblTotales = CrearTabla("CANTIDAD_TOTAL", "CANTIDAD_N_ELEMENTOS", "PERC");
      if (lCompras.Rows.Count == 0)
        return;
      decimal lTotal = 0, lListados = 0;
      foreach (DataRow lRenglon in lCompras.Rows)
        lTotal += Convert.ToDecimal(lRenglon["CANTIDAD"]);
      for (int i = 0; i < lCompras.Rows.Count && i < AConsulta.NumMaximoElementos; i++)
      {
        decimal lCantidad = Convert.ToDecimal(lCompras.Rows[i]["CANTIDAD"]);
        TblDesglose.Rows.Add(lCompras.Rows[i]["NOMBRE"], lCantidad, TmspNumFuncs.GetParte(lCantidad, lTotal));
        lListados += lCantidad;
      }
      TblTotales.Rows.Add(lTotal, lListados, TmspNumFuncs.GetParte(lListados, lTotal));
    }
  }

  /// <summary>Mayores compras entre todos los proveedores y artículos.</summary>
  public class TmspStrtgyConsComprasMayoresTodas : TmspStrtgyConsComprasMayores
  {
    public TmspStrtgyConsComprasMayoresTodas() : base(TmspTipoConsultaCompras.tcTodas) { }
  }

  /// <summary>Mayores compras al proveedor ProveedorId de la consulta.</summary>
  public class TmspStrtgyConsComprasMayoresProveedor : TmspStrtgyConsComprasMayores
  {
    public TmspStrtgyConsComprasMayoresProveedor() : base(TmspTipoConsultaCompras.tcProveedor) { }
  }

  /// <summary>Mayores compras del artículo ArticuloId de la consulta.</summary>
  public class TmspStrtgyConsComprasMayoresArticulo : TmspStrtgyConsComprasMayores
  {
    public TmspStrtgyConsComprasMayoresArticulo() : base(TmspTipoConsultaCompras.tcArticulo) { }
  }

  public class TmspPersConsComprasMayores : TmspPersConsCompras<TmspConsComprasMayores>
  {
    public TmspPersConsComprasMayores(ImspStrtgyConsComprasMayores AEstrategia) : base(AEstrategia) { }
  }
}
