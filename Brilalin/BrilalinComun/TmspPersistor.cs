namespace BrilalinComun
{
  /// <summary>
  /// Base de los persistores: guardan y leen un objeto de negocio con una sesión de base de datos.
  /// </summary>
  public class TmspPersistor
  {
    protected TmspSesionBD FSesionBD;

    public TmspPersistor()
    {
    }

    public virtual void Recuperar()
    {
    }

    public virtual void Recuperar(int AElementoId)
    {
    }

    public virtual void Guardar()
    {
    }

    public virtual void Eliminar()
    {
    }

    /// <summary>La siguiente transacción será de lectura y escritura, de lo confirmado.</summary>
    protected void ConfigTransaction()
    {
      FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.None, false);
    }

    protected void StartTransaction(object AOwner)
    {
      FSesionBD.StartTransaction(AOwner);
    }

    protected void CommitTransaction(object AOwner)
    {
      FSesionBD.CommitTransaction(AOwner);
    }
  }
}
