using System.Data;

namespace BrilalinComun
{
  /// <summary>
  /// Base de las listas de selección: corre su consulta (FQueryBusqueda) y deja los renglones en
  /// DatosSelector; FLlavePrimaria es la columna de la llave.
  /// </summary>
  public class TmspListaDeSeleccion
  {
    protected string FQueryBusqueda;
    protected string FLlavePrimaria;

    public DataTable DatosSelector { get; private set; }

    public void ObtenerDatos()
    {
      var lSesion = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
      lSesion.SetQuery(FQueryBusqueda);
      DatosSelector = lSesion.EjecutarQueryVista();
    }
  }
}
