namespace BrilalinComun
{
  /// <summary>
  /// Tipos comunes del sistema. Donde un mismo valor se escribe de varias formas en el código,
  /// las otras formas son alias del mismo valor.
  /// </summary>
  public class TmspCommon
  {
    /// <summary>Tipo de transacción de una sesión de base de datos.</summary>
    public enum TmspTransactionType
    {
      /// <summary>Lectura y escritura con lectura de lo confirmado (el tipo por omisión).</summary>
      None = 0,
      ttWrite = None,
      mspReadCommitted = None,
      /// <summary>Sólo lectura, lee lo confirmado.</summary>
      tstReadOnly = 1,
      ttReadOnly = tstReadOnly,
      /// <summary>Lectura de lo confirmado.</summary>
      tntRead = 2,
      ttRead = tntRead,
      /// <summary>Instantánea: lo leído no cambia dentro de la transacción.</summary>
      mspRepeatableRead = 3,
      /// <summary>Instantánea, como mspRepeatableRead: no bloquea las tablas.</summary>
      TABLE_STABILITY = 4
    }

    /// <summary>Dónde se guarda una preferencia.</summary>
    public enum TmspSessionType
    {
      stGenerica,
      tsUser,
      LocalMachine,
      UserApplication,
      Registry
    }

    /// <summary>Naturaleza de un dato (para validar y para redactar mensajes).</summary>
    public enum TmspNaturalezaType
    {
      Otro,
      Info,
      Numero,
      Numerica = Numero,
      MASCULINO,
      FEMENINO
    }

    /// <summary>Cardinalidad de un dato: si puede quedar vacío.</summary>
    public enum TmspCardinalityType
    {
      Simple,
      Escalar = Simple,
      Obligatorio,
      Requerido = Obligatorio
    }
  }
}
