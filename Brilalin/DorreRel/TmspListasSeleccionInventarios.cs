using BrilalinComun;

namespace DorreRel
{
  /// <summary>Lista de selección de las líneas de artículos (LINEA_ARTICULO_ID, NOMBRE).</summary>
  public class TmspListaDeSeleccionLineasArticulos : TmspListaDeSeleccion
  {
    public TmspListaDeSeleccionLineasArticulos()
    {
      FQueryBusqueda = "SELECT LINEA_ARTICULO_ID, NOMBRE FROM LINEAS_ARTICULOS ORDER BY NOMBRE";
      FLlavePrimaria = "LINEA_ARTICULO_ID";
    }
  }

  /// <summary>Lista de selección de los grupos de líneas (GRUPO_LINEA_ID, NOMBRE).</summary>
  public class TmspListaDeSeleccionGruposLineas : TmspListaDeSeleccion
  {
    public TmspListaDeSeleccionGruposLineas()
    {
      FQueryBusqueda = "SELECT GRUPO_LINEA_ID, NOMBRE FROM GRUPOS_LINEAS ORDER BY NOMBRE";
      FLlavePrimaria = "GRUPO_LINEA_ID";
    }
  }

  /// <summary>Lista de selección de los almacenes (ALMACEN_ID, NOMBRE).</summary>
  public class TmspListaDeSeleccionAlmacenes : TmspListaDeSeleccion
  {
    public TmspListaDeSeleccionAlmacenes()
    {
      FQueryBusqueda = "SELECT ALMACEN_ID, NOMBRE FROM ALMACENES ORDER BY NOMBRE";
      FLlavePrimaria = "ALMACEN_ID";
    }
  }
}
