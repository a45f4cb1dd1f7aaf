using System;
using System.Data;
using System.Text;
using BrilalinComun;

namespace BrilalinVentas
{
  /// <summary>
  /// Base de las estrategias de las consultas de ventas. La estrategia fija el alcance (todas las
  /// ventas, las de un cliente o las de un artículo) y dónde se guardan sus consultas; las ventas
  /// se leen de la vista VENTAS_DET (renglones en moneda de la empresa, negativos en las
  /// devoluciones).
  /// </summary>
  public abstract class TmspStrtgyConsVentas
  {
    /// <summary>Por qué se agrupan o filtran las ventas: nada, el mes o un elemento de un catálogo.</summary>
    protected enum TmspAgrupadorVentas
    {
      Ninguno,
      Mes,
      Articulo,
      Linea,
      Grupo,
      Almacen,
      Cliente,
      TipoCliente,
      Zona,
      Vendedor
    }

    private readonly string FConsulta;
    private readonly TmspTiposComunesVentas.TmspTipoConsultaVentas FAlcance;

    /// <param name="AConsulta">Nombre de la consulta en la llave (el del controlador que la muestra).</param>
    protected TmspStrtgyConsVentas(string AConsulta, TmspTiposComunesVentas.TmspTipoConsultaVentas AAlcance)
    {
      FConsulta = AConsulta;
      FAlcance = AAlcance;
    }

    /// <summary>La llave de la consulta en su alcance (TmspPersConsulta.LlaveConsulta).</summary>
    public string LlaveRegistry
    {
      get
      {
        return TmspPersConsulta.LlaveConsulta(FConsulta, FAlcance == TmspTiposComunesVentas.TmspTipoConsultaVentas.tcvPorCliente ? "Cliente"
          : FAlcance == TmspTiposComunesVentas.TmspTipoConsultaVentas.tcvPorArticulo ? "Articulo" : null);
      }
    }

    public DataTable TblTotales { get; protected set; }

    public DataTable TblDesglose { get; protected set; }

    /// <summary>
    /// Suma las ventas del alcance de AFechaIni a AFechaFin (VENTA_CANTIDAD_ACTUAL) y, si se
    /// compara, las del mismo período un año antes (VENTA_CANTIDAD_ANTERIOR; si no, 0), en importe o
    /// en unidades según la consulta, con los renglones de venta leídos (RENGLONES). Agrupadas por
    /// AAgrupador: un renglón por mes (NOMBRE es el número del mes) o por elemento (NOMBRE es el
    /// suyo), o uno solo. AFiltro deja sólo las ventas del elemento AIdFiltro; sin AIncluirPdV se
    /// dejan fuera las del punto de venta.
    /// </summary>
    protected DataTable Sumar(TmspSesionBD ASesionBD, ImspConsultaVentasArtCli AConsulta, DateTime AFechaIni, DateTime AFechaFin,
      bool AComparar, TmspAgrupadorVentas AAgrupador, TmspAgrupadorVentas AFiltro, int AIdFiltro, bool AIncluirPdV)
    {
      string lCantidad = AConsulta.TipoDatosConsulta == TmspTiposComunesVentas.TmspTipoDatosConsulta.tdcUnidades ? "V.UNIDADES" : "V.IMPORTE";
      const string cActual = "V.FECHA BETWEEN @FECHA_INI AND @FECHA_FIN";
      const string cAnterior = "V.FECHA BETWEEN @FECHA_INI_ANT AND @FECHA_FIN_ANT";
      var lSql = new StringBuilder("SELECT ");
      if (AAgrupador == TmspAgrupadorVentas.Mes)
        lSql.Append("EXTRACT(MONTH FROM V.FECHA) AS NOMBRE, ");
      else if (AAgrupador != TmspAgrupadorVentas.Ninguno)
        lSql.Append("E.NOMBRE AS NOMBRE, ");
      lSql.Append("COALESCE(SUM(IIF(").Append(cActual).Append(", ").Append(lCantidad).Append(", 0)), 0) AS VENTA_CANTIDAD_ACTUAL, ");
      if (AComparar)
        lSql.Append("COALESCE(SUM(IIF(").Append(cAnterior).Append(", ").Append(lCantidad).Append(", 0)), 0)");
      else
        lSql.Append("0");
      lSql.Append(" AS VENTA_CANTIDAD_ANTERIOR, COUNT(*) AS RENGLONES FROM VENTAS_DET V");
      if (AAgrupador > TmspAgrupadorVentas.Mes)
        lSql.Append(" LEFT JOIN ").Append(Tabla(AAgrupador)).Append(" E ON E.").Append(Columna(AAgrupador)).Append(" = V.").Append(Columna(AAgrupador));
      lSql.Append(" WHERE (").Append(cActual);
      if (AComparar)
        lSql.Append(" OR ").Append(cAnterior);
      lSql.Append(")");
      if (FAlcance == TmspTiposComunesVentas.TmspTipoConsultaVentas.tcvPorCliente)
        lSql.Append(" AND V.CLIENTE_ID = @ELEMENTO_ID");
      else if (FAlcance == TmspTiposComunesVentas.TmspTipoConsultaVentas.tcvPorArticulo)
        lSql.Append(" AND V.ARTICULO_ID = @ELEMENTO_ID");
      if (AFiltro > TmspAgrupadorVentas.Mes)
        lSql.Append(" AND V.").Append(Columna(AFiltro)).Append(" = @FILTRO_ID");
      if (!AIncluirPdV)
        lSql.Append(" AND V.ES_PDV = 'N'");
      if (AAgrupador == TmspAgrupadorVentas.Mes)
        lSql.Append(" GROUP BY 1");
      else if (AAgrupador != TmspAgrupadorVentas.Ninguno)
        lSql.Append(" GROUP BY V.").Append(Columna(AAgrupador)).Append(", E.NOMBRE ORDER BY 2 DESC, 1");

      ASesionBD.SetQuery(lSql.ToString());
      ASesionBD.SetQueryParam("FECHA_INI", AFechaIni.Date);
      ASesionBD.SetQueryParam("FECHA_FIN", AFechaFin.Date);
      if (AComparar)
      {
        ASesionBD.SetQueryParam("FECHA_INI_ANT", AFechaIni.Date.AddYears(-1));
        ASesionBD.SetQueryParam("FECHA_FIN_ANT", AFechaFin.Date.AddYears(-1));
      }
      if (FAlcance == TmspTiposComunesVentas.TmspTipoConsultaVentas.tcvPorCliente)
        ASesionBD.SetQueryParamAsId("ELEMENTO_ID", AConsulta.ClienteId);
      else if (FAlcance == TmspTiposComunesVentas.TmspTipoConsultaVentas.tcvPorArticulo)
        ASesionBD.SetQueryParamAsId("ELEMENTO_ID", AConsulta.ArticuloId);
      if (AFiltro > TmspAgrupadorVentas.Mes)
        ASesionBD.SetQueryParamAsId("FILTRO_ID", AIdFiltro);
      return ASesionBD.EjecutarQueryVista();
    }

    /// <summary>Columna de VENTAS_DET con la llave del elemento (es también la de su catálogo).</summary>
    private static string Columna(TmspAgrupadorVentas AElemento)
    {
      switch (AElemento)
      {
        case TmspAgrupadorVentas.Articulo: return "ARTICULO_ID";
        case TmspAgrupadorVentas.Linea: return "LINEA_ARTICULO_ID";
        case TmspAgrupadorVentas.Grupo: return "GRUPO_LINEA_ID";
        case TmspAgrupadorVentas.Almacen: return "ALMACEN_ID";
        case TmspAgrupadorVentas.Cliente: return "CLIENTE_ID";
        case TmspAgrupadorVentas.TipoCliente: return "TIPO_CLIENTE_ID";
        case TmspAgrupadorVentas.Zona: return "ZONA_CLIENTE_ID";
        default: return "VENDEDOR_ID";
      }
    }

    /// <summary>Catálogo del elemento, con su NOMBRE.</summary>
    private static string Tabla(TmspAgrupadorVentas AElemento)
    {
      switch (AElemento)
      {
        case TmspAgrupadorVentas.Articulo: return "ARTICULOS";
        case TmspAgrupadorVentas.Linea: return "LINEAS_ARTICULOS";
        case TmspAgrupadorVentas.Grupo: return "GRUPOS_LINEAS";
        case TmspAgrupadorVentas.Almacen: return "ALMACENES";
        case TmspAgrupadorVentas.Cliente: return "CLIENTES";
        case TmspAgrupadorVentas.TipoCliente: return "TIPOS_CLIENTES";
        case TmspAgrupadorVentas.Zona: return "ZONAS_CLIENTES";
        default: return "VENDEDORES";
      }
    }

    /// <summary>Suma de una columna numérica de una tabla (0 sin renglones).</summary>
    protected static decimal Total(DataTable ATabla, string AColumna)
    {
      decimal lTotal = 0;
      foreach (DataRow lRenglon in ATabla.Rows)
        lTotal += Convert.ToDecimal(lRenglon[AColumna]);
      return lTotal;
    }

    /// <summary>Tabla de VENTA_CANTIDAD_ACTUAL, VENTA_CANTIDAD_ANTERIOR y PERC, con NOMBRE antes si ANombre.</summary>
    protected static DataTable TablaComparativa(bool ANombre)
    {
      var lTabla = new DataTable();
      if (ANombre)
        lTabla.Columns.Add("NOMBRE", typeof(string));
      lTabla.Columns.Add("VENTA_CANTIDAD_ACTUAL", typeof(decimal));
      lTabla.Columns.Add("VENTA_CANTIDAD_ANTERIOR", typeof(decimal));
      lTabla.Columns.Add("PERC", typeof(decimal));
      return lTabla;
    }

    /// <summary>Agrega un renglón a una tabla comparativa; PERC es la variación de lo anterior a lo actual (0 sin comparar).</summary>
    protected static void AgregarComparativo(DataTable ATabla, bool AComparar, decimal AActual, decimal AAnterior, string ANombre = null)
    {
      decimal lPerc = AComparar ? TmspNumFuncs.GetPorcentaje(AActual, AAnterior) : 0;
      if (ANombre == null)
        ATabla.Rows.Add(AActual, AAnterior, lPerc);
      else
        ATabla.Rows.Add(ANombre, AActual, AAnterior, lPerc);
    }
  }
}
