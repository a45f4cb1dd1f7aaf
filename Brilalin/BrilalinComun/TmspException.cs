using System;

namespace BrilalinComun
{
  /// <summary>
  /// Error del sistema con un mensaje para el usuario, un código y una referencia al origen.
  /// Los errores de la base de datos llegan también como TmspException.
  /// </summary>
  public class TmspException : ApplicationException
  {
    public TmspException(string AMensaje)
      : this(AMensaje, 0, string.Empty)
    {
    }

    public TmspException(string AMensaje, int ACodigoError)
      : this(AMensaje, ACodigoError, string.Empty)
    {
    }

    public TmspException(int ACodigoError, string AMensaje)
      : this(AMensaje, ACodigoError, string.Empty)
    {
    }

    public TmspException(string AMensaje, int ACodigoError, string AReferencia)
      : base(AMensaje)
    {
      CodigoError = ACodigoError;
      Referencia = AReferencia ?? string.Empty;
    }

    public TmspException(string AMensaje, int ACodigoError, string AReferencia, Exception AInterna)
      : base(AMensaje, AInterna)
    {
      CodigoError = ACodigoError;
      Referencia = AReferencia ?? string.Empty;
    }

    /// <summary>Mensaje que se muestra al usuario.</summary>
    public string MessageBrilalin
    {
      get { return Message; }
    }

    public int CodigoError { get; private set; }

    public int Numero
    {
      get { return CodigoError; }
    }

    public string Referencia { get; private set; }
  }
}
