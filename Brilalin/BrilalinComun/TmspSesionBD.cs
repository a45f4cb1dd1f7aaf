using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace BrilalinComun
{
  /// <summary>
  /// Datos con los que se abre una sesión de base de datos.
  /// </summary>
  public class TmspParametrosSesionBD
  {
    /// <summary>Nombre de la conexión elegida al entrar (de la configuración).</summary>
    public string Conexion { get; set; }
    /// <summary>Servidor de base de datos (nombre o dirección).</summary>
    public string Servidor { get; set; }
    public int Puerto { get; set; } = 3050;
    public string DatabasePath { get; set; }
    public string Usuario { get; set; }
    public string Password { get; set; }
    public string RoleName { get; set; }

    public TmspParametrosSesionBD Copia()
    {
      return (TmspParametrosSesionBD)MemberwiseClone();
    }
  }

  /// <summary>
  /// Sesión de base de datos: una conexión, una transacción que se anida y la consulta en curso con
  /// sus parámetros. Los parámetros se escriben @NOMBRE en el SQL y se asignan sin la arroba.
  /// Las transacciones se anidan: sólo el Commit más externo confirma; un Rollback deshace la
  /// transacción completa; Commit o Rollback sin transacción abierta no hacen nada. Cada nivel
  /// tiene su propia consulta en curso.
  /// </summary>
  public abstract class TmspSesionBD
  {
    /// <summary>Consulta en curso y sus parámetros.</summary>
    private class TmspContextoQuery
    {
      public string Query;
      public Dictionary<string, object> Parametros = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

      public TmspContextoQuery Copia()
      {
        return new TmspContextoQuery { Query = Query, Parametros = new Dictionary<string, object>(Parametros, StringComparer.OrdinalIgnoreCase) };
      }
    }

    private DbConnection FConexion;
    private DbTransaction FTransaccion;
    private TmspCommon.TmspTransactionType FTipoTransaccion = TmspCommon.TmspTransactionType.None;
    private bool FSinEspera;
    // Cada StartTransaction abre un nivel con una copia de la consulta en curso; el Commit de ese
    // nivel la descarta, así una llamada anidada no cambia la consulta de quien la llamó.
    private readonly Stack<TmspContextoQuery> FNiveles = new Stack<TmspContextoQuery>();
    private TmspContextoQuery FContextoBase = new TmspContextoQuery();

    private TmspContextoQuery Contexto
    {
      get { return FNiveles.Count > 0 ? FNiveles.Peek() : FContextoBase; }
    }

    protected TmspSesionBD()
    {
      ParametrosDeSesion = new TmspParametrosSesionBD();
    }

    public TmspParametrosSesionBD ParametrosDeSesion { get; set; }

    public bool Conectada
    {
      get { return FConexion != null && FConexion.State == ConnectionState.Open; }
    }

    protected abstract DbConnection CrearConexion();
    protected abstract DbTransaction IniciarTransaccion(DbConnection AConexion, TmspCommon.TmspTransactionType ATipo, bool ASinEspera);
    protected abstract DbParameter CrearParametro(string ANombre, object AValor);
    /// <summary>Convierte un error del proveedor en un TmspException con un mensaje para el usuario.</summary>
    protected abstract TmspException TraducirError(DbException AError, string AReferencia);

    /// <summary>Copia los datos de conexión de otra sesión.</summary>
    public void Clonar(TmspSesionBD ASesion)
    {
      ParametrosDeSesion = ASesion.ParametrosDeSesion.Copia();
    }

    public virtual void Conectar()
    {
      if (Conectada)
        return;
      try
      {
        FConexion = CrearConexion();
        FConexion.Open();
      }
      catch (DbException ex)
      {
        FConexion = null;
        throw TraducirError(ex, "TmspSesionBD.Conectar");
      }
    }

    public void Desconectar()
    {
      if (FConexion == null)
        return;
      try
      {
        if (FTransaccion != null)
          FTransaccion.Rollback();
      }
      catch (DbException)
      {
      }
      FTransaccion = null;
      FNiveles.Clear();
      FConexion.Dispose();
      FConexion = null;
    }

    private DbConnection Conexion
    {
      get
      {
        if (!Conectada)
          Conectar();
        return FConexion;
      }
    }

    #region Transacciones
    public void SetTransactionType(TmspCommon.TmspTransactionType AType)
    {
      SetTransactionType(AType, false);
    }

    /// <summary>
    /// Tipo de la próxima transacción que se inicie; no cambia una transacción ya abierta.
    /// ASinEspera: un conflicto de bloqueo falla de inmediato en vez de esperar.
    /// </summary>
    public void SetTransactionType(TmspCommon.TmspTransactionType AType, bool ASinEspera)
    {
      FTipoTransaccion = AType;
      FSinEspera = ASinEspera;
    }

    public void StartTransaction(object AOwner)
    {
      var lContexto = Contexto.Copia();
      if (FTransaccion == null)
      {
        try
        {
          FTransaccion = IniciarTransaccion(Conexion, FTipoTransaccion, FSinEspera);
        }
        catch (DbException ex)
        {
          throw TraducirError(ex, "TmspSesionBD.StartTransaction");
        }
        FNiveles.Clear();
      }
      FNiveles.Push(lContexto);
    }

    public void CommitTransaction(object AOwner)
    {
      if (FTransaccion == null)
        return;
      FNiveles.Pop();
      if (FNiveles.Count > 0)
        return;
      var lTransaccion = FTransaccion;
      FTransaccion = null;
      FTipoTransaccion = TmspCommon.TmspTransactionType.None;
      try
      {
        lTransaccion.Commit();
      }
      catch (DbException ex)
      {
        throw TraducirError(ex, "TmspSesionBD.CommitTransaction");
      }
    }

    public void RollbackTransaction(object AOwner)
    {
      if (FTransaccion == null)
        return;
      var lTransaccion = FTransaccion;
      FTransaccion = null;
      FNiveles.Clear();
      FTipoTransaccion = TmspCommon.TmspTransactionType.None;
      try
      {
        lTransaccion.Rollback();
      }
      catch (DbException)
      {
        // La conexión pudo perderse; no queda nada por deshacer.
      }
    }
    #endregion

    #region Consultas
    /// <summary>Fija el SQL de la consulta en curso y borra sus parámetros.</summary>
    public void SetQuery(string ASql)
    {
      Contexto.Query = ASql;
      Contexto.Parametros.Clear();
    }

    public void SetQueryParam(string AName, object AValue)
    {
      Contexto.Parametros[AName.TrimStart('@')] = AValue ?? DBNull.Value;
    }

    public void SetQueryParam(string AName, string AValue) { SetQueryParam(AName, (object)AValue); }
    public void SetQueryParam(string AName, int AValue) { SetQueryParam(AName, (object)AValue); }
    public void SetQueryParam(string AName, long AValue) { SetQueryParam(AName, (object)AValue); }
    public void SetQueryParam(string AName, decimal AValue) { SetQueryParam(AName, (object)AValue); }
    public void SetQueryParam(string AName, double AValue) { SetQueryParam(AName, (object)AValue); }
    public void SetQueryParam(string AName, DateTime AValue) { SetQueryParam(AName, (object)AValue); }
    public void SetQueryParam(string AName, byte[] AValue) { SetQueryParam(AName, (object)AValue); }

    /// <summary>Un carácter se guarda como texto de un carácter ('S' / 'N').</summary>
    public void SetQueryParam(string AName, char AValue) { SetQueryParam(AName, (object)AValue.ToString()); }

    /// <summary>Asigna la llave (id) de un registro.</summary>
    public void SetQueryParamAsId(string AName, int AId) { SetQueryParam(AName, (object)AId); }

    public void SetQueryParamToNull(string AName) { SetQueryParam(AName, (object)null); }

    private DbCommand CrearComando()
    {
      if (string.IsNullOrEmpty(Contexto.Query))
        throw new TmspException("No se ha indicado la consulta a ejecutar.", 0, "TmspSesionBD.EjecutarQuery");
      var lComando = Conexion.CreateCommand();
      lComando.CommandText = Contexto.Query;
      lComando.Transaction = FTransaccion;
      foreach (var lParametro in Contexto.Parametros)
        lComando.Parameters.Add(CrearParametro("@" + lParametro.Key, lParametro.Value));
      return lComando;
    }

    /// <summary>Ejecuta la consulta en curso y regresa un lector de sus renglones.</summary>
    public DbDataReader EjecutarQuery()
    {
      try
      {
        return CrearComando().ExecuteReader();
      }
      catch (DbException ex)
      {
        throw TraducirError(ex, "TmspSesionBD.EjecutarQuery");
      }
    }

    /// <summary>Ejecuta la consulta en curso y regresa sus renglones en una tabla; las columnas llevan los alias del SQL.</summary>
    public DataTable EjecutarQueryVista()
    {
      try
      {
        using (var lComando = CrearComando())
        using (var lLector = lComando.ExecuteReader())
          return LeerTabla(lLector);
      }
      catch (DbException ex)
      {
        throw TraducirError(ex, "TmspSesionBD.EjecutarQueryVista");
      }
    }

    /// <summary>Ejecuta una instrucción INSERT, UPDATE o DELETE y regresa los renglones afectados.</summary>
    public int EjecutarQueryUpdate()
    {
      try
      {
        using (var lComando = CrearComando())
          return lComando.ExecuteNonQuery();
      }
      catch (DbException ex)
      {
        throw TraducirError(ex, "TmspSesionBD.EjecutarQueryUpdate");
      }
    }

    /// <summary>Ejecuta la consulta en curso y regresa la primera columna del primer renglón (null si no hay).</summary>
    public object EjecutarQueryEscalar()
    {
      try
      {
        using (var lComando = CrearComando())
        {
          var lValor = lComando.ExecuteScalar();
          return lValor == DBNull.Value ? null : lValor;
        }
      }
      catch (DbException ex)
      {
        throw TraducirError(ex, "TmspSesionBD.EjecutarQueryEscalar");
      }
    }

    private static DataTable LeerTabla(DbDataReader ALector)
    {
      var lTabla = new DataTable();
      for (int i = 0; i < ALector.FieldCount; i++)
      {
        string lNombre = ALector.GetName(i);
        string lUnico = lNombre;
        for (int n = 1; lTabla.Columns.Contains(lUnico); n++)
          lUnico = lNombre + n;
        lTabla.Columns.Add(lUnico, ALector.GetFieldType(i));
      }
      var lValores = new object[ALector.FieldCount];
      while (ALector.Read())
      {
        ALector.GetValues(lValores);
        lTabla.Rows.Add(lValores);
      }
      return lTabla;
    }
    #endregion
  }
}
