using BrilalinComun;

namespace BrilalinCxc
{
  /// <summary>
  /// Cliente (tabla CLIENTES).
  /// </summary>
  public class TmspBoCliente : TmspObjetoDeNegocio
  {
    public TmspBoCliente()
    {
      Persistor = new TmspPersCliente(this);
      Inicializar();
    }

    public string Nombre { get; set; }

    public override void Inicializar()
    {
      base.Inicializar();
      Nombre = string.Empty;
    }
  }

  /// <summary>
  /// Lee un cliente por su Id; si no existe lo deja con sus valores iniciales.
  /// </summary>
  public class TmspPersCliente : TmspPersistor
  {
    private readonly TmspBoCliente FCliente;

    public TmspPersCliente(TmspBoCliente ACliente)
    {
      FCliente = ACliente;
      FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
    }

    public override void Recuperar()
    {
      FSesionBD.SetQuery("SELECT NOMBRE FROM CLIENTES WHERE CLIENTE_ID = @CLIENTE_ID");
      FSesionBD.SetQueryParamAsId("CLIENTE_ID", FCliente.Id);
      object lNombre = FSesionBD.EjecutarQueryEscalar();
      FCliente.EsNuevo = lNombre == null;
      FCliente.Nombre = lNombre == null ? string.Empty : lNombre.ToString();
    }
  }

  /// <summary>Lista de selección de los tipos de clientes (TIPO_CLIENTE_ID, NOMBRE).</summary>
  public class TmspListaDeSeleccionTiposClientes : TmspListaDeSeleccion
  {
    public TmspListaDeSeleccionTiposClientes()
    {
      FQueryBusqueda = "SELECT TIPO_CLIENTE_ID, NOMBRE FROM TIPOS_CLIENTES ORDER BY NOMBRE";
      FLlavePrimaria = "TIPO_CLIENTE_ID";
    }
  }

  /// <summary>Lista de selección de las zonas de clientes (ZONA_CLIENTE_ID, NOMBRE).</summary>
  public class TmspListaDeSeleccionZonasClientes : TmspListaDeSeleccion
  {
    public TmspListaDeSeleccionZonasClientes()
    {
      FQueryBusqueda = "SELECT ZONA_CLIENTE_ID, NOMBRE FROM ZONAS_CLIENTES ORDER BY NOMBRE";
      FLlavePrimaria = "ZONA_CLIENTE_ID";
    }
  }
}
