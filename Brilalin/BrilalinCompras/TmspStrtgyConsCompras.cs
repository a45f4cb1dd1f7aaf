using System;
using System.Data;
using System.Text;
using BrilalinComun;

namespace BrilalinCompras
{
  /// <summary>
  /// Estrategia de una consulta de compras: ejecuta la consulta sobre las compras de su alcance y
  /// deja los resultados en TblTotales y TblDesglose. LlaveRegistry es donde se guardan los
  /// parámetros de la consulta.
  /// </summary>
  public interface ImspStrtgyConsCompras<TConsulta>
  {
    string LlaveRegistry { get; }
    DataTable TblTotales { get; }
    DataTable TblDesglose { get; }
    void EjecutarConsulta(TConsulta AConsulta, TmspSesionBD ASesionBD);
  }

  /// <summary>
  /// Base de las estrategias de compras. Leen la vista VISTA_COMPRAS (un renglón por línea de
  /// compra no cancelada, con su importe en moneda nacional) de todas las compras, de las de un
  /// proveedor o de las de un artículo, según el alcance de la estrategia.
  /// </summary>
  public abstract class TmspStrtgyConsCompras
  {
    /// <summary>
    /// Columnas (id, nombre) de VISTA_COMPRAS de cada dimensión por la que se desglosa o filtra, en
    /// el orden de los enumerados de las consultas: línea, grupo de líneas, tipo de proveedor,
    /// almacén, artículo, proveedor.
    /// </summary>
    private static readonly string[,] cDimensiones =
    {
      { "LINEA_ARTICULO_ID", "LINEA" }, { "GRUPO_LINEA_ID", "GRUPO" }, { "TIPO_PROV_ID", "TIPO_PROV" },
      { "ALMACEN_ID", "ALMACEN" }, { "ARTICULO_ID", "ARTICULO" }, { "PROVEEDOR_ID", "PROVEEDOR" }
    };

    private readonly TmspTiposComunesCompras.TmspTipoConsultaCompras FAlcance;
    private readonly string FNombreConsulta;

    /// <param name="AAlcance">Todas las compras, las de un proveedor o las de un artículo.</param>
    /// <param name="ANombreConsulta">Nombre del controlador de la consulta (último segmento de la llave).</param>
    protected TmspStrtgyConsCompras(TmspTiposComunesCompras.TmspTipoConsultaCompras AAlcance, string ANombreConsulta)
    {
      FAlcance = AAlcance;
      FNombreConsulta = ANombreConsulta;
    }

    /// <summary>La llave de la consulta en su alcance (TmspPersConsulta.LlaveConsulta).</summary>
    public string LlaveRegistry
    {
      get
      {
        return TmspPersConsulta.LlaveConsulta(FNombreConsulta, FAlcance == TmspTiposComunesCompras.TmspTipoConsultaCompras.tcProveedor ? "Proveedor"
          : FAlcance == TmspTiposComunesCompras.TmspTipoConsultaCompras.tcArticulo ? "Articulo" : null);
      }
    }

    public DataTable TblTotales { get; protected set; }

    public DataTable TblDesglose { get; protected set; }

    /// <summary>
    /// Fija en la sesión "SELECT AColumnas FROM VISTA_COMPRAS WHERE ACondicion ACola", con la
    /// condición del alcance, y asigna el parámetro del alcance; el llamador asigna los suyos.
    /// </summary>
    protected void PrepararConsulta(TmspSesionBD ASesionBD, ImspConsultaComprasArtProv AConsulta, string AColumnas,
      string ACondicion, string ACola)
    {
      var lSql = new StringBuilder();
      lSql.Append("SELECT ").Append(AColumnas).Append(" FROM VISTA_COMPRAS WHERE ").Append(ACondicion);
      if (FAlcance == TmspTiposComunesCompras.TmspTipoConsultaCompras.tcProveedor)
        lSql.Append(" AND PROVEEDOR_ID = @PROVEEDOR_ID");
      else if (FAlcance == TmspTiposComunesCompras.TmspTipoConsultaCompras.tcArticulo)
        lSql.Append(" AND ARTICULO_ID = @ARTICULO_ID");
      lSql.Append(' ').Append(ACola);
      ASesionBD.SetQuery(lSql.ToString());
      if (FAlcance == TmspTiposComunesCompras.TmspTipoConsultaCompras.tcProveedor)
        ASesionBD.SetQueryParamAsId("PROVEEDOR_ID", AConsulta.ProveedorId);
      else if (FAlcance == TmspTiposComunesCompras.TmspTipoConsultaCompras.tcArticulo)
        ASesionBD.SetQueryParamAsId("ARTICULO_ID", AConsulta.ArticuloId);
    }

    /// <summary>Columna que se suma: UNIDADES o IMPORTE.</summary>
    protected static string Valor(ImspConsultaComprasArtProv AConsulta)
    {
      return AConsulta.TipoDatosConsulta == TmspTiposComunesCompras.TmspTipoDatosConsulta.tdUnidades ? "UNIDADES" : "IMPORTE";
    }

    /// <summary>Columna del id de una dimensión.</summary>
    protected static string IdDimension(int ADimension)
    {
      return cDimensiones[ADimension, 0];
    }

    /// <summary>Nombre y agrupación de un desglose por una dimensión: "MIN(nombre) AS NOMBRE" y "GROUP BY id".</summary>
    protected static string NombreDimension(int ADimension)
    {
      return "MIN(" + cDimensiones[ADimension, 1] + ") AS NOMBRE";
    }

    protected static string AgruparPor(int ADimension)
    {
      return "GROUP BY " + cDimensiones[ADimension, 0];
    }

    /// <summary>Tabla de resultados: NOMBRE es texto, las demás columnas son decimales.</summary>
    protected static DataTable CrearTabla(params string[] AColumnas)
    {
      var lTabla = new DataTable();
      foreach (string lColumna in AColumnas)
        lTabla.Columns.Add(lColumna, lColumna == "NOMBRE" ? typeof(string) : typeof(decimal));
      return lTabla;
    }

    /// <summary>Variación contra el año anterior, o 0 cuando no se compara.</summary>
    protected static decimal Variacion(decimal AActual, decimal AAnterior, bool AComparar)
    {
      return AComparar ? TmspNumFuncs.GetPorcentaje(AActual, AAnterior) : 0;
    }
  }

  /// <summary>
  /// Persistor de una consulta de compras: ejecuta su estrategia en una transacción y
  /// guarda los parámetros bajo la llave de la estrategia.
  /// </summary>
  public abstract class TmspPersConsCompras<TConsulta> : TmspPersConsulta where TConsulta : TmspConsCompras
  {
    private readonly ImspStrtgyConsCompras<TConsulta> FEstrategia;

    protected TmspPersConsCompras(ImspStrtgyConsCompras<TConsulta> AEstrategia)
    {
      FEstrategia = AEstrategia;
      FPersValorSerializado.LlaveRegistry = AEstrategia.LlaveRegistry;
    }

    protected override ImspConsulta Recuperar()
    {
      return FPersValorSerializado.Recuperar<TConsulta>();
    }

    protected override void GuardarSerializado(ImspConsulta AConsulta)
    {
      FPersValorSerializado.Guardar(AConsulta as TConsulta);
    }

    public override void ObtenerDatos(ImspConsulta AConsulta)
    {
      var lConsulta = (TConsulta)AConsulta;
      lConsulta.TblTotales = null;
      lConsulta.TblDesglose = null;
      try
      {
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.None, false);
        FSesionBD.StartTransaction(this);
        FEstrategia.EjecutarConsulta(lConsulta, FSesionBD);
        FSesionBD.CommitTransaction(this);
      }
      catch (TmspException lEx)
      {
        FSesionBD.RollbackTransaction(this);
        RedactarError(lEx, "generar");
        throw;
      }
      lConsulta.TblTotales = FEstrategia.TblTotales;
      lConsulta.TblDesglose = FEstrategia.TblDesglose;
    }

    /// <summary>La llave de la estrategia (vacía mientras el constructor base aún no la tiene).</summary>
    public override string GetLlaveRegistry()
    {
      return FEstrategia == null ? string.Empty : FEstrategia.LlaveRegistry;
    }

    protected override string GetNombreValorRegistry()
    {
      return "default";
    }
  }
}
