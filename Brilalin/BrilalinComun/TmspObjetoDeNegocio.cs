using System.ComponentModel;

namespace BrilalinComun
{
  /// <summary>
  /// Base de los objetos de negocio: su id, si es nuevo o fue modificado, y el persistor que lo
  /// guarda y lo lee.
  /// </summary>
  public class TmspObjetoDeNegocio : INotifyPropertyChanged
  {
    protected string FDescripcionSingular;
    protected string FDescripcionPlural;
    protected TmspCommon.TmspNaturalezaType FGenero;

    public TmspObjetoDeNegocio()
    {
      EsNuevo = true;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public int Id { get; set; }

    /// <summary>Verdadero mientras el objeto no se ha guardado ni leído de la base de datos.</summary>
    public bool EsNuevo { get; set; }

    public bool EsModificado { get; set; }

    public TmspPersistor Persistor { get; set; }

    /// <summary>Regresa el objeto a sus valores iniciales (nuevo, sin id).</summary>
    public virtual void Inicializar()
    {
      Id = 0;
      EsNuevo = true;
      EsModificado = false;
    }

    /// <summary>Lee el objeto de la base de datos por su Id.</summary>
    public virtual void Recuperar(bool ALazyMode)
    {
      Persistor.Recuperar();
    }

    public virtual void Guardar()
    {
      Persistor.Guardar();
    }

    /// <summary>Valida los datos antes de guardar; lanza TmspException con el problema.</summary>
    public virtual void ValidarDatos()
    {
    }

    public virtual void RecuperarObjetosEmbebidos()
    {
    }

    protected virtual void CrearObjetosEmbebidos()
    {
    }

    protected void FirePropertyChangedNotification(string APropiedad)
    {
      var lEvento = PropertyChanged;
      if (lEvento != null)
        lEvento(this, new PropertyChangedEventArgs(APropiedad));
    }
  }
}
