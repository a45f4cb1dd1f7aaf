using System;
using System.Data;
using BrilalinComun;
using static BrilalinCompras.TmspTiposComunesCompras;

namespace BrilalinCompras
{
  public interface ImspStrtgyConsComprasAnio : ImspStrtgyConsCompras<TmspConsComprasAnio>
  {
  }

  /// <summary>
  /// "Compras del año". TblDesglose: un renglón por mes, de enero al mes actual si el año es el
  /// del servidor (si no, a diciembre): NOMBRE (el mes), COMPRA_CANTIDAD_ACTUAL,
  /// COMPRA_CANTIDAD_ANTERIOR (el mismo mes del año anterior) y PERC (variación). TblTotales: las
  /// sumas de esos meses y su variación. Ambas sin renglones si en esos meses no hubo compras.
  /// </summary>
  public abstract class TmspStrtgyConsComprasAnio : TmspStrtgyConsCompras, ImspStrtgyConsComprasAnio
  {
    protected TmspStrtgyConsComprasAnio(TmspTipoConsultaCompras AAlcance)
      : base(AAlcance, "ComprasAnio")
    {
    }

    /// <summary>Un año 0 (no elegido) es el año del servidor.</summary>
    public void EjecutarConsulta(TmspConsComprasAnio AConsulta, TmspSesionBD ASesionBD)
    {
      DateTime lHoy = TmspInfoServerBd.GetFechaHoraServer().Date;
      if (AConsulta.Anio == 0)
        AConsulta.Anio = lHoy.Year;
      int lMeses = AConsulta.Anio == lHoy.Year ? lHoy.Month : 12;
      bool lComparar = AConsulta.CompararAnioAnterior;
      var lInicioAnio = new DateTime(AConsulta.Anio, 1, 1);
      string lValor = Valor(AConsulta);
      string lCondicion = "FECHA BETWEEN @FECHA_INI AND @FECHA_FIN AND EXTRACT(MONTH FROM FECHA) <= @MESES";
      if (AConsulta.FiltrarConsulta)
        lCondicion += " AND " + IdDimension((int)AConsulta.TipoFiltro) + " = @ID_FILTRO";
      PrepararConsulta(ASesionBD, AConsulta,
        "EXTRACT(MONTH FROM FECHA) AS MES, SUM(IIF(FECHA >= @INICIO_ANIO, " + lValor + ", 0)) AS ACTUAL, " +
        "SUM(IIF(FECHA < @INICIO_ANIO, " + lValor + ", 0)) AS ANTERIOR", lCondicion, "GROUP BY 1");
      ASesionBD.SetQueryParam("FECHA_INI", lComparar ? lInicioAnio.AddYears(-1) : lInicioAnio);
      ASesionBD.SetQueryParam("FECHA_FIN", lInicioAnio.AddYears(1).AddDays(-1));
      ASesionBD.SetQueryParam("INICIO_ANIO", lInicioAnio);
      ASesionBD.SetQueryParam("MESES", lMeses);
      if (AConsulta.FiltrarConsulta)
        ASesionBD.SetQueryParamAsId("ID_FILTRO", AConsulta.IdFiltro);
      DataTable lCompras = ASesionBD.EjecutarQueryVista();

      TblDesglose = CrearTabla("NOMBRE", "COMPRA_CANTIDAD_ACTUAL", "COMPRA_CANTIDAD_ANTERIOR", "PERC");
      TblTotales = CrearTabla("COMPRA_CANTIDAD_ACTUAL", "COMPRA_CANTIDAD_ANTERIOR", "PERC");
      if (lCompras.Rows.Count == 0)
        return;
      var lActual = new decimal[13];
      var lAnterior = new decimal[13];
      foreach (DataRow lRenglon in lCompras.Rows)
      {
        int lMes = Convert.ToInt32(lRenglon["MES"]);
        lActual[lMes] = Convert.ToDecimal(lRenglon["ACTUAL"]);
        lAnterior[lMes] = Convert.ToDecimal(lRenglon["ANTERIOR"]);
      }
      decimal lTotalActual = 0, lTotalAnterior = 0;
      for (int lMes = 1; lMes <= lMeses; lMes++)
      {
        TblDesglose.Rows.Add(TmspPeriodoDeFechas.cMeses[lMes - 1], lActual[lMes], lAnterior[lMes], Variacion(lActual[lMes], lAnterior[lMes], lComparar));
        lTotalActual += lActual[lMes];
        lTotalAnterior += lAnterior[lMes];
      }
      TblTotales.Rows.Add(lTotalActual, lTotalAnterior, Variacion(lTotalActual, lTotalAnterior, lComparar));
    }
  }

  /// <summary>Compras del año de todos los proveedores y artículos.</summary>
  public class TmspStrtgyConsComprasAnioTodas : TmspStrtgyConsComprasAnio
  {
    public TmspStrtgyConsComprasAnioTodas() : base(TmspTipoConsultaCompras.tcTodas) { }
  }

  /// <summary>Compras del año al proveedor ProveedorId de la consulta.</summary>
  public class TmspStrtgyConsComprasAnioProveedor : TmspStrtgyConsComprasAnio
  {
    public TmspStrtgyConsComprasAnioProveedor() : base(TmspTipoConsultaCompras.tcProveedor) { }
  }

  /// <summary>Compras del año del artículo ArticuloId de la consulta.</summary>
  public class TmspStrtgyConsComprasAnioArticulo : TmspStrtgyConsComprasAnio
  {
    public TmspStrtgyConsComprasAnioArticulo() : base(TmspTipoConsultaCompras.tcArticulo) { }
  }

  public class TmspPersConsComprasAnio : TmspPersConsCompras<TmspConsComprasAnio>
  {
    public TmspPersConsComprasAnio(ImspStrtgyConsComprasAnio AEstrategia) : base(AEstrategia) { }
  }
}
