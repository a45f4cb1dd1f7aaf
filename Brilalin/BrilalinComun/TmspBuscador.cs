using System.Data;

namespace BrilalinComun
{
  /// <summary>
  /// Base de los buscadores de un catálogo (proveedores, artículos, clientes): buscan por nombre o
  /// por clave; primero coincidencias exactas y, si no hay, parciales. La forma de buscar se guarda
  /// como preferencia del usuario bajo el nombre del buscador.
  /// </summary>
  public abstract class TmspBuscador
  {
    protected TmspPersistor FPersitor;
    protected bool FBusquedaEfectuada;

    protected TmspBuscador()
    {
      CualquierPosicion = true;
    }

    /// <summary>Texto a buscar.</summary>
    public string StringBusqueda { get; set; }

    /// <summary>Verdadero: busca por clave; falso: por nombre.</summary>
    public bool EsBusquedaXClave { get; set; }

    /// <summary>Si distingue mayúsculas y minúsculas.</summary>
    public bool CoincidirMayMin { get; protected set; }

    /// <summary>Si una coincidencia parcial puede estar en cualquier posición o sólo al principio.</summary>
    public bool CualquierPosicion { get; protected set; }

    /// <summary>Resultado de la búsqueda: columnas ID, NOMBRE y CLAVE.</summary>
    public DataTable DtblBusqueda { get; set; }

    protected abstract string GetNombreBuscador();

    protected virtual void CrearObjetosEmbebidos()
    {
    }

    public void EjecutarBusqueda()
    {
      FPersitor.Recuperar();
      FBusquedaEfectuada = true;
    }

    /// <summary>Lee las preferencias de búsqueda del usuario.</summary>
    public void Recuperar()
    {
      EsBusquedaXClave = LeerOpcion("BUSQUEDA_X_CLAVE", EsBusquedaXClave);
      CoincidirMayMin = LeerOpcion("COINCIDIR_MAY_MIN", CoincidirMayMin);
      CualquierPosicion = LeerOpcion("CUALQUIER_POSICION", CualquierPosicion);
    }

    /// <summary>Guarda las preferencias de búsqueda del usuario.</summary>
    public void GuardarOpciones()
    {
      var lPersistor = new TmspPersistorOpcion();
      lPersistor.Guardar(new TmspOpcion(Llave, "BUSQUEDA_X_CLAVE") { ValorString = TmspOpcion.OpcBoolToStr(EsBusquedaXClave) });
      lPersistor.Guardar(new TmspOpcion(Llave, "COINCIDIR_MAY_MIN") { ValorString = TmspOpcion.OpcBoolToStr(CoincidirMayMin) });
      lPersistor.Guardar(new TmspOpcion(Llave, "CUALQUIER_POSICION") { ValorString = TmspOpcion.OpcBoolToStr(CualquierPosicion) });
    }

    private string Llave
    {
      get
      {
        var lVarGlobales = TmspStrgyVarGlobales.GetInstancia();
        return @"\" + lVarGlobales.Sistema + @"\" + lVarGlobales.Usuario.Nombre + @"\Buscadores\" + GetNombreBuscador();
      }
    }

    private bool LeerOpcion(string ANombre, bool AValorInicial)
    {
      var lOpcion = new TmspOpcion(Llave, ANombre) { ValorString = TmspOpcion.OpcBoolToStr(AValorInicial) };
      new TmspPersistorOpcion().Recuperar(lOpcion);
      return TmspOpcion.OpcStrToBool(lOpcion.ValorString);
    }
  }
}
