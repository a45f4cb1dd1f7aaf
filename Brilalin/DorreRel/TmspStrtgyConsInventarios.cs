using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using BrilalinComun;

namespace DorreRel
{
  /// <summary>Estrategia de "Inventario actual": todo el inventario o el de un artículo.</summary>
  public interface ImspStrtgyConsInvValor
  {
    string LlaveRegistry { get; }
    DataTable TblTotales { get; }
    DataTable TblDesglose { get; }
    void EjecutarConsulta(TmspConsInvValor AConsulta, TmspSesionBD ASesionBD);
  }

  /// <summary>Estrategia de "Inventario en el año": todo el inventario o el de un artículo.</summary>
  public interface ImspStrtgyConsInvValorAnio
  {
    string LlaveRegistry { get; }
    DataTable TblTotales { get; }
    DataTable TblDesglose { get; }
    void EjecutarConsulta(TmspConsInvValorAnio AConsulta, TmspSesionBD ASesionBD);
  }

  /// <summary>
  /// Base de las estrategias de inventarios: valúan, a una o varias fechas de corte, las
  /// existencias de cada artículo en cada almacén a partir de sus movimientos (MOVTOS_IN no
  /// cancelados), de todos los artículos o sólo del de la consulta.
  /// </summary>
  public abstract class TmspStrtgyConsInv
  {
    /// <summary>Métodos de TmspValuacionInventario en el orden de los enumerados de valuación: PEPS, promedio, UEPS, último costo.</summary>
    private static readonly string[] cMetodos = { "P", "C", "U", "UC" };

    /// <summary>Nombre y columna del id de cada dimensión por la que se desglosa o filtra: línea, grupo de líneas, almacén.</summary>
    private static readonly string[,] cDimensiones =
    {
      { "L.NOMBRE", "A.LINEA_ARTICULO_ID", "(Sin línea)" }, { "G.NOMBRE", "L.GRUPO_LINEA_ID", "(Sin grupo)" },
      { "AL.NOMBRE", "M.ALMACEN_ID", "(Sin almacén)" }
    };

    private readonly bool FDeUnArticulo;
    private readonly string FNombreConsulta;

    /// <param name="ADeUnArticulo">Sólo las existencias del artículo de la consulta.</param>
    /// <param name="ANombreConsulta">Controlador de la consulta (último segmento de la llave).</param>
    protected TmspStrtgyConsInv(bool ADeUnArticulo, string ANombreConsulta)
    {
      FDeUnArticulo = ADeUnArticulo;
      FNombreConsulta = ANombreConsulta;
    }

    /// <summary>La llave de la consulta en su alcance (TmspPersConsulta.LlaveConsulta).</summary>
    public string LlaveRegistry
    {
      get
      {
        return TmspPersConsulta.LlaveConsulta(FNombreConsulta, FDeUnArticulo ? "Articulo" : null);
      }
    }

    public DataTable TblTotales { get; protected set; }

    public DataTable TblDesglose { get; protected set; }

    /// <summary>
    /// Suma las existencias valuadas con el método AValuacion a cada fecha de corte de AFechas
    /// (de menor a mayor) por elemento de la dimensión ADesglose (-1: un solo elemento ""), con
    /// el filtro AFiltro = AIdFiltro (-1: sin filtro). Regresa por elemento, ordenados por nombre,
    /// [fecha, 0] las unidades y [fecha, 1] el valor.
    /// </summary>
    protected SortedDictionary<string, decimal[,]> Valuar(TmspSesionBD ASesionBD, ImspConsultaInvArt AConsulta, int AValuacion,
      int ADesglose, int AFiltro, int AIdFiltro, DateTime[] AFechas)
    {
      var lSql = new StringBuilder("SELECT M.ARTICULO_ID, M.ALMACEN_ID, M.FECHA, M.NATURALEZA, M.UNIDADES, M.COSTO_UNITARIO, ");
      lSql.AppendLine(ADesglose < 0 ? "'' AS NOMBRE" : cDimensiones[ADesglose, 0] + " AS NOMBRE");
      lSql.AppendLine("FROM MOVTOS_IN M JOIN ARTICULOS A ON A.ARTICULO_ID = M.ARTICULO_ID");
      lSql.AppendLine("LEFT JOIN LINEAS_ARTICULOS L ON L.LINEA_ARTICULO_ID = A.LINEA_ARTICULO_ID");
      lSql.AppendLine("LEFT JOIN GRUPOS_LINEAS G ON G.GRUPO_LINEA_ID = L.GRUPO_LINEA_ID");
      lSql.AppendLine("LEFT JOIN ALMACENES AL ON AL.ALMACEN_ID = M.ALMACEN_ID");
      lSql.Append("WHERE M.CANCELADO = 'N' AND M.FECHA <= @FECHA");
      if (FDeUnArticulo)
        lSql.Append(" AND M.ARTICULO_ID = @ARTICULO_ID");
      if (AFiltro >= 0)
        lSql.Append(" AND ").Append(cDimensiones[AFiltro, 1]).Append(" = @FILTRO");
      lSql.AppendLine().Append("ORDER BY M.ARTICULO_ID, M.ALMACEN_ID, M.FECHA, M.MOVTO_IN_ID");
      ASesionBD.SetQuery(lSql.ToString());
      ASesionBD.SetQueryParam("FECHA", AFechas[AFechas.Length - 1]);
      if (FDeUnArticulo)
        ASesionBD.SetQueryParamAsId("ARTICULO_ID", AConsulta.ArticuloId);
      if (AFiltro >= 0)
        ASesionBD.SetQueryParamAsId("FILTRO", AIdFiltro);

      var lResultado = new SortedDictionary<string, decimal[,]>(StringComparer.CurrentCulture);
      TmspValuacionInventario lValuacion = null;
      string lPar = null, lNombre = null;
      int lCorte = 0;
      // Suma la existencia del par artículo-almacén a las fechas de corte anteriores a ALimite.
      void Registrar(DateTime ALimite)
      {
        for (; lValuacion != null && lCorte < AFechas.Length && AFechas[lCorte] < ALimite; lCorte++)
        {
          decimal[,] lSumas;
          if (!lResultado.TryGetValue(lNombre, out lSumas))
            lResultado.Add(lNombre, lSumas = new decimal[AFechas.Length, 2]);
          lSumas[lCorte, 0] += lValuacion.Unidades;
          lSumas[lCorte, 1] += lValuacion.Valor;
        }
      }

      var lLector = ASesionBD.EjecutarQuery();
      try
      {
        while (lLector.Read())
        {
          string lParLeido = lLector["ARTICULO_ID"] + "/" + lLector["ALMACEN_ID"];
          if (lParLeido != lPar)
          {
            Registrar(DateTime.MaxValue);
            lPar = lParLeido;
            lValuacion = new TmspValuacionInventario(cMetodos[AValuacion]);
            lCorte = 0;
            lNombre = ADesglose < 0 ? string.Empty
              : lLector["NOMBRE"] is DBNull ? cDimensiones[ADesglose, 2] : lLector["NOMBRE"].ToString();
          }
          Registrar(Convert.ToDateTime(lLector["FECHA"]));
          lValuacion.Agregar(lLector["NATURALEZA"].ToString() == "E", Convert.ToDecimal(lLector["UNIDADES"]),
            Convert.ToDecimal(lLector["COSTO_UNITARIO"]));
        }
      }
      finally
      {
        lLector.Close();
      }
      Registrar(DateTime.MaxValue);
      return lResultado;
    }

    /// <summary>Columna de las sumas de Valuar que pide la consulta: 0 unidades, 1 valor.</summary>
    protected static int Dato(ImspConsultaInvArt AConsulta)
    {
      return AConsulta.TipoDatosConsulta == TmspTiposComunesInventarios.TmspTipoDatosConsulta.tdUnidades ? 0 : 1;
    }

    /// <summary>Tabla vacía con esas columnas: de texto las de nombre (…NOMBRE, MES), decimales las demás.</summary>
    protected static DataTable Tabla(params string[] AColumnas)
    {
      var lTabla = new DataTable();
      foreach (string lColumna in AColumnas)
        lTabla.Columns.Add(lColumna, lColumna.EndsWith("NOMBRE") || lColumna == "MES" ? typeof(string) : typeof(decimal));
      return lTabla;
    }
  }

  /// <summary>
  /// "Inventario actual": el total a la fecha final (VALOR_TOTAL_INVENTARIO, en valor o unidades) y,
  /// si se desglosa, un renglón por elemento con existencia (DETALLE_NOMBRE, VALOR_TOTAL). Sin
  /// existencias los totales quedan vacíos.
  /// </summary>
  public abstract class TmspStrtgyConsInvValorBase : TmspStrtgyConsInv, ImspStrtgyConsInvValor
  {
    protected TmspStrtgyConsInvValorBase(bool ADeUnArticulo) : base(ADeUnArticulo, "InventarioActual")
    {
    }

    public void EjecutarConsulta(TmspConsInvValor AConsulta, TmspSesionBD ASesionBD)
    {
      // El inventario actual es el de hoy, también el de una consulta guardada que se abre directamente.
      AConsulta.FechaFinal = TmspInfoServerBd.GetFechaHoraServer();
      var lValores = Valuar(ASesionBD, AConsulta, (int)AConsulta.TipoValuacion, AConsulta.DesglosarResultados ? (int)AConsulta.TipoDesglose : -1,
        -1, 0, new[] { AConsulta.FechaFinal.Date });
      int lDato = Dato(AConsulta);
      TblDesglose = Tabla("DETALLE_NOMBRE", "VALOR_TOTAL");
      TblTotales = Tabla("VALOR_TOTAL_INVENTARIO");
      decimal lTotal = 0;
      bool lHayExistencia = false;
      foreach (var lElemento in lValores)
      {
        if (lElemento.Value[0, 0] == 0 && lElemento.Value[0, 1] == 0)
          continue;
        lHayExistencia = true;
        lTotal += lElemento.Value[0, lDato];
        if (AConsulta.DesglosarResultados)
          TblDesglose.Rows.Add(lElemento.Key, lElemento.Value[0, lDato]);
      }
      if (lHayExistencia)
        TblTotales.Rows.Add(lTotal);
    }
  }

  public class TmspStrtgyConsInvValorTodos : TmspStrtgyConsInvValorBase
  {
    public TmspStrtgyConsInvValorTodos() : base(false)
    {
    }
  }

  public class TmspStrtgyConsInvValorArticulo : TmspStrtgyConsInvValorBase
  {
    public TmspStrtgyConsInvValorArticulo() : base(true)
    {
    }
  }

  /// <summary>
  /// "Inventario en el año": el inventario al cierre de cada mes del año (VALOR_ACTUAL) y del
  /// anterior si se compara (VALOR_ANTERIOR), doce renglones de enero a diciembre (MES); el cierre
  /// de los meses desde el del fin del período es el fin del período (un año antes, en el
  /// anterior). Los totales son los del fin del período (VALOR_TOTAL_ACTUAL, VALOR_TOTAL_ANTERIOR).
  /// PERC de ambas tablas lo calcula el persistor.
  /// </summary>
  public abstract class TmspStrtgyConsInvValorAnioBase : TmspStrtgyConsInv, ImspStrtgyConsInvValorAnio
  {
    protected TmspStrtgyConsInvValorAnioBase(bool ADeUnArticulo) : base(ADeUnArticulo, "InventarioAnio")
    {
    }

    public void EjecutarConsulta(TmspConsInvValorAnio AConsulta, TmspSesionBD ASesionBD)
    {
      DateTime lHoy = TmspInfoServerBd.GetFechaHoraServer().Date;
      // Una consulta nueva abierta directamente (la de un artículo) aún no tiene año: el actual.
      if (AConsulta.Anio == 0)
        AConsulta.Anio = lHoy.Year;
      DateTime lFin = AConsulta.Anio >= lHoy.Year ? lHoy : new DateTime(AConsulta.Anio, 12, 31);
      AConsulta.FechaFinalPeriodoActual = lFin;
      // Los cierres del año anterior (si se compara) van primero, para que las fechas vayan de menor a mayor.
      int lAnios = AConsulta.CompararAnioAnterior ? 2 : 1;
      var lFechas = new DateTime[12 * lAnios];
      for (int lAnio = 0; lAnio < lAnios; lAnio++)
        for (int lMes = 1; lMes <= 12; lMes++)
        {
          DateTime lCierre = new DateTime(AConsulta.Anio - lAnio, lMes, 1).AddMonths(1).AddDays(-1);
          lFechas[(lAnios - 1 - lAnio) * 12 + lMes - 1] = lCierre < lFin.AddYears(-lAnio) ? lCierre : lFin.AddYears(-lAnio);
        }
      var lValores = Valuar(ASesionBD, AConsulta, (int)AConsulta.TipoValuacion, -1,
        AConsulta.FiltrarConsulta ? (int)AConsulta.TipoFiltro : -1, AConsulta.IdFiltro, lFechas);
      decimal[,] lSumas;
      if (!lValores.TryGetValue(string.Empty, out lSumas))
        lSumas = new decimal[lFechas.Length, 2];
      int lDato = Dato(AConsulta);
      int lActual = (lAnios - 1) * 12;
      TblDesglose = Tabla("MES", "VALOR_ACTUAL", "VALOR_ANTERIOR", "PERC");
      DateTimeFormatInfo lFormato = CultureInfo.GetCultureInfo("es-MX").DateTimeFormat;
      for (int lMes = 0; lMes < 12; lMes++)
      {
        string lNombreMes = lFormato.GetMonthName(lMes + 1);
        TblDesglose.Rows.Add(char.ToUpper(lNombreMes[0]) + lNombreMes.Substring(1), lSumas[lActual + lMes, lDato],
          lAnios == 2 ? lSumas[lMes, lDato] : 0m, 0m);
      }
      TblTotales = Tabla("VALOR_TOTAL_ACTUAL", "VALOR_TOTAL_ANTERIOR", "PERC");
      DataRow lUltimoMes = TblDesglose.Rows[lFin.Month - 1];
      TblTotales.Rows.Add(lUltimoMes["VALOR_ACTUAL"], lUltimoMes["VALOR_ANTERIOR"], 0m);
    }
  }

  public class TmspStrtgyConsInvValorAnioTodos : TmspStrtgyConsInvValorAnioBase
  {
    public TmspStrtgyConsInvValorAnioTodos() : base(false)
    {
    }
  }

  public class TmspStrtgyConsInvValorAnioArticulo : TmspStrtgyConsInvValorAnioBase
  {
    public TmspStrtgyConsInvValorAnioArticulo() : base(true)
    {
    }
  }

  /// <summary>
  /// Ejecuta y guarda "Inventario actual"; la estrategia decide qué inventario se lee y la llave
  /// con que se guardan los parámetros.
  /// </summary>
  public class TmspPersConsInvValor : TmspPersConsulta
  {
    private readonly ImspStrtgyConsInvValor FStrategyPersistor;

    public TmspPersConsInvValor(ImspStrtgyConsInvValor AStrtgyConsInvValor)
    {
      FStrategyPersistor = AStrtgyConsInvValor;
      FPersValorSerializado.LlaveRegistry = FStrategyPersistor.LlaveRegistry;
    }

    protected override ImspConsulta Recuperar()
    {
      return FPersValorSerializado.Recuperar<TmspConsInvValor>();
    }

    protected override void GuardarSerializado(ImspConsulta AConsulta)
    {
      FPersValorSerializado.Guardar(AConsulta as TmspConsInvValor);
    }

    public override void ObtenerDatos(ImspConsulta AConsulta)
    {
      var lConsulta = AConsulta as TmspConsInvValor;
      lConsulta.TblDesglose = null;
      lConsulta.TblTotales = null;
      try
      {
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.None, false);
        FSesionBD.StartTransaction(this);
        FStrategyPersistor.EjecutarConsulta(lConsulta, FSesionBD);
        FSesionBD.CommitTransaction(this);
      }
      catch (TmspException e)
      {
        FSesionBD.RollbackTransaction(this);
        RedactarError(e, "generar");
        throw;
      }
      lConsulta.TblTotales = FStrategyPersistor.TblTotales;
      lConsulta.TblDesglose = FStrategyPersistor.TblDesglose;
    }

    public override string GetLlaveRegistry()
    {
      return FStrategyPersistor != null ? FStrategyPersistor.LlaveRegistry : string.Empty;
    }

    protected override string GetNombreValorRegistry()
    {
      return "default";
    }
  }
}
