/*
 * Supplies the Firebird side of the base session's provider hooks. It builds the connection string
 * from ParametrosDeSesion, maps the transaction type and no-wait flag to FbTransactionBehavior
 * flags, creates FbParameter objects and turns provider errors into TmspException. CadenaConexion
 * is rebuilt on every read, so parameter changes apply to the next connection.
 */
using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;

namespace BrilalinComun
{
  /// <summary>
  /// Sesión de base de datos sobre un servidor Firebird.
  /// </summary>
  public class TmspSesionBDFirebird : TmspSesionBD
  {
    /// <summary>Código de Firebird para un usuario o contraseña no válidos.</summary>
    private const int cErrorLogin = 335544472;

    public TmspSesionBDFirebird()
    {
    }

    public TmspSesionBDFirebird(TmspParametrosSesionBD AParametros)
    {
      ParametrosDeSesion = AParametros;
    }

    public string CadenaConexion
    {
      get
      {
        var lParametros = ParametrosDeSesion;
        var lCadena = new FbConnectionStringBuilder
        {
          DataSource = lParametros.Servidor,
          Port = lParametros.Puerto,
          Database = lParametros.DatabasePath,
          UserID = lParametros.Usuario,
          Password = lParametros.Password,
          Charset = "ISO8859_1",
          Dialect = 3,
          Pooling = true
        };
        if (!string.IsNullOrEmpty(lParametros.RoleName))
          lCadena.Role = lParametros.RoleName;
        return lCadena.ToString();
      }
    }

    protected override DbConnection CrearConexion()
    {
      return new FbConnection(CadenaConexion);
    }

    protected override DbTransaction IniciarTransaccion(DbConnection AConexion, TmspCommon.TmspTransactionType ATipo, bool ASinEspera)
    {
      // The no-wait choice is set first, and the switch then ORs in the access mode and the
      // isolation level.
      FbTransactionBehavior lComportamiento = ASinEspera ? FbTransactionBehavior.NoWait : FbTransactionBehavior.Wait;
      switch (ATipo)
      {
        case TmspCommon.TmspTransactionType.tstReadOnly:
          // Read-only transactions use read committed with record versions, so they read the
          // latest committed data.
          lComportamiento |= FbTransactionBehavior.Read | FbTransactionBehavior.ReadCommitted | FbTransactionBehavior.RecVersion;
          break;
        case TmspCommon.TmspTransactionType.mspRepeatableRead:
        case TmspCommon.TmspTransactionType.TABLE_STABILITY:
          // Both repeatable-read types map to Firebird snapshot (Concurrency) isolation, which
          // keeps one fixed view for the whole transaction.
          lComportamiento |= FbTransactionBehavior.Write | FbTransactionBehavior.Concurrency;
          break;
        default:
          // Any other type, including None, gets a read-write, read-committed transaction.
          lComportamiento |= FbTransactionBehavior.Write | FbTransactionBehavior.ReadCommitted | FbTransactionBehavior.RecVersion;
          break;
      }
      return ((FbConnection)AConexion).BeginTransaction(new FbTransactionOptions { TransactionBehavior = lComportamiento });
    }

    protected override DbParameter CrearParametro(string ANombre, object AValor)
    {
      return new FbParameter(ANombre, AValor);
    }

    protected override TmspException TraducirError(DbException AError, string AReferencia)
    {
      var lError = AError as FbException;
      // A login failure gets a fixed message for the user. Every other error keeps the provider's
      // message, with code 0 when it is not an FbException.
      if (lError != null && lError.ErrorCode == cErrorLogin)
        return new TmspException("El usuario o la contraseña no son correctos.", lError.ErrorCode, AReferencia, AError);
      return new TmspException(AError.Message, lError != null ? lError.ErrorCode : 0, AReferencia, AError);
    }
  }
}
