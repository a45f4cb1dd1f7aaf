/*
 * Sets up Firebird databases for the web application over a SYSDBA connection read from a named
 * `Conexion.*` entry of Web.config. CrearEmpresa creates CONFIG.FDB from config.sql if it cannot
 * be found. It then builds the company file from the other scripts, gives the role rights on every
 * user object, and adds the company to EMPRESAS. CrearUsuario adds or updates the server user,
 * grants that role, and upserts the user's USUARIOS row and privileges. CrearUsuario opens
 * NOMBRE_CORTO.FDB and grants the role created there, so the company must be created first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Isql;
using FirebirdSql.Data.Services;

namespace EvbeRix.Db
{
  /// <summary>
  /// Creates, on the Firebird server of a connection of the web application's settings, the
  /// configuration database, company databases (from the schema in db/empresa) and their users.
  /// The server keeps the users and checks their passwords; each company's USUARIOS and
  /// PRIVILEGIOS_USUARIOS say who may enter it and what each one may see.
  /// </summary>
  public class TmspAdminBD
  {
    public string Servidor { get; set; } = "127.0.0.1";
    public int Puerto { get; set; } = 3050;
    public string Carpeta { get; set; }
    public string Rol { get; set; }
    public string PasswordSysdba { get; set; } = "masterkey";

    /// <summary>
    /// A letter followed by at most 30 letters, digits or '_', so 31 characters at most. The user
    /// name is concatenated into GRANT text and the short name into a file name, so only this shape
    /// reaches them.
    /// </summary>
    private static readonly Regex cIdentificador = new Regex("^[A-Za-z][A-Za-z0-9_]{0,30}$");

    /// <summary>Reads the connection from the appSettings of the web application's Web.config.</summary>
    public static TmspAdminBD DeConfiguracion(string AWebConfig, string AConexion)
    {
      // Duplicate appSettings keys make ToDictionary throw.
      var lSettings = XDocument.Load(AWebConfig).Descendants("appSettings").Elements("add")
        .ToDictionary(e => (string)e.Attribute("key"), e => (string)e.Attribute("value"));
      // Each part splits at its first '=' only, so "Servidor=db;Puerto=3050;Carpeta=/data;Rol=APP"
      // yields four keys matched case-insensitively. A part without '=' or a missing key throws.
      var lValores = lSettings["Conexion." + AConexion].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
        .Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => p[0].Trim(), p => p[1].Trim(), StringComparer.OrdinalIgnoreCase);
      return new TmspAdminBD
      {
        Servidor = lValores["Servidor"],
        Puerto = int.Parse(lValores["Puerto"]),
        Carpeta = lValores["Carpeta"],
        Rol = lValores["Rol"],
        PasswordSysdba = Environment.GetEnvironmentVariable("FB_PASS") ?? "masterkey"
      };
    }

    private static string CarpetaSql
    {
      // The .sql scripts are read from a "sql" folder next to the running program.
      get { return Path.Combine(AppContext.BaseDirectory, "sql"); }
    }

    public string CadenaConexion(string AArchivo, string ACharset = "UTF8")
    {
      // Trailing slashes of Carpeta are trimmed before joining: "/data/" and "ACME.FDB" give
      // "/data/ACME.FDB". With pooling off, disposing a connection closes it at the server.
      return new FbConnectionStringBuilder
      {
        DataSource = Servidor,
        Port = Puerto,
        Database = Carpeta.TrimEnd('/') + "/" + AArchivo,
        UserID = "SYSDBA",
        Password = PasswordSysdba,
        Charset = ACharset,
        Pooling = false
      }.ToString();
    }

    /// <summary>Connects as SYSDBA to a company database (NOMBRE_CORTO).</summary>
    public FbConnection ConectarEmpresa(string ANombreCorto)
    {
      var lConexion = new FbConnection(CadenaConexion(ANombreCorto.ToUpperInvariant() + ".FDB"));
      lConexion.Open();
      return lConexion;
    }

    /// <summary>Creates the company's database from the schema and registers it; returns its EMPRESA_ID.</summary>
    public int CrearEmpresa(string ANombreCorto, string ANombre)
    {
      string lCorto = ValidarIdentificador(ANombreCorto, "nombre corto").ToUpperInvariant();
      // File.Exists only helps when Carpeta is reachable as a local path; otherwise a test
      // connection decides.
      if (!File.Exists(Path.Combine(Carpeta, "CONFIG.FDB")) && !ExisteBase("CONFIG.FDB"))
        CrearBase("CONFIG.FDB", new[] { Path.Combine(CarpetaSql, "config.sql") });

      // Ordinal order makes file names set the run order, e.g. "010_tablas.sql" before
      // "020_vistas.sql".
      var lScripts = Directory.GetFiles(CarpetaSql, "*.sql").Where(f => Path.GetFileName(f) != "config.sql").OrderBy(f => f, StringComparer.Ordinal);
      CrearBase(lCorto + ".FDB", lScripts);
      using (var lConexion = ConectarEmpresa(lCorto))
        OtorgarAlRol(lConexion);

      using (var lConfig = new FbConnection(CadenaConexion("CONFIG.FDB")))
      {
        lConfig.Open();
        // GEN_ID advances the ID_EMPRESAS generator, and RETURNING hands the new id to
        // ExecuteScalar.
        using (var lComando = new FbCommand("INSERT INTO EMPRESAS (EMPRESA_ID, NOMBRE_CORTO, NOMBRE) VALUES (GEN_ID(ID_EMPRESAS, 1), @CORTO, @NOMBRE) RETURNING EMPRESA_ID", lConfig))
        {
          lComando.Parameters.AddWithValue("@CORTO", lCorto);
          lComando.Parameters.AddWithValue("@NOMBRE", ANombre);
          return Convert.ToInt32(lComando.ExecuteScalar());
        }
      }
    }

    /// <summary>
    /// Creates the server user (or sets his password), gives him the application's role in the
    /// company and registers him there with the privileges given.
    /// </summary>
    public int CrearUsuario(string ANombreCorto, string AUsuario, string APassword, IEnumerable<string> APrivilegios)
    {
      string lUsuario = ValidarIdentificador(AUsuario, "usuario").ToUpperInvariant();
      // A services connection to the server itself, not to a database. DisplayUser gives null for
      // an unknown user, who is added; a known one only gets the new password.
      var lSeguridad = new FbSecurity(new FbConnectionStringBuilder { DataSource = Servidor, Port = Puerto, UserID = "SYSDBA", Password = PasswordSysdba }.ToString());
      var lDatos = new FbUserData { UserName = lUsuario, UserPassword = APassword };
      if (lSeguridad.DisplayUser(lUsuario) == null)
        lSeguridad.AddUser(lDatos);
      else
        lSeguridad.ModifyUser(lDatos);

      using (var lConexion = ConectarEmpresa(ANombreCorto))
      {
        // Runs outside the transaction below, so it stays even if registering the user fails.
        Ejecutar(lConexion, "GRANT " + Rol + " TO " + lUsuario);
        using (var lTransaccion = lConexion.BeginTransaction())
        {
          // COALESCE keeps the USUARIO_ID of an existing name and draws a new one only for a new
          // name, so running this again does not duplicate the user.
          var lComando = new FbCommand("UPDATE OR INSERT INTO USUARIOS (USUARIO_ID, NOMBRE) VALUES (COALESCE((SELECT USUARIO_ID FROM USUARIOS WHERE NOMBRE = @NOMBRE), GEN_ID(ID_USUARIOS, 1)), @NOMBRE) MATCHING (NOMBRE) RETURNING USUARIO_ID", lConexion, lTransaccion);
          lComando.Parameters.AddWithValue("@NOMBRE", lUsuario);
          int lUsuarioId = Convert.ToInt32(lComando.ExecuteScalar());
          foreach (string lPrivilegio in APrivilegios)
          {
            // Without MATCHING, Firebird matches on the primary key. Privileges not listed are
            // left as they were.
            var lInsert = new FbCommand("UPDATE OR INSERT INTO PRIVILEGIOS_USUARIOS (USUARIO_ID, CLAVE_PRIVILEGIO) VALUES (@USUARIO_ID, @CLAVE)", lConexion, lTransaccion);
            lInsert.Parameters.AddWithValue("@USUARIO_ID", lUsuarioId);
            lInsert.Parameters.AddWithValue("@CLAVE", lPrivilegio.ToUpperInvariant());
            lInsert.ExecuteNonQuery();
          }
          // If any statement throws first, disposing the uncommitted transaction rolls all the
          // rows back.
          lTransaccion.Commit();
          return lUsuarioId;
        }
      }
    }

    private bool ExisteBase(string AArchivo)
    {
      try
      {
        // Any FbException counts as a missing database, not only an absent file.
        using (var lConexion = new FbConnection(CadenaConexion(AArchivo)))
          lConexion.Open();
        return true;
      }
      catch (FbException)
      {
        return false;
      }
    }

    private void CrearBase(string AArchivo, IEnumerable<string> AScripts)
    {
      string lCadena = CadenaConexion(AArchivo, "ISO8859_1");
      // Page size 8192, forced writes on and no overwrite, so an existing company file throws
      // before EMPRESAS gets a row.
      FbConnection.CreateDatabase(lCadena, 8192, true, false);
      using (var lConexion = new FbConnection(lCadena))
      {
        lConexion.Open();
        foreach (string lArchivo in AScripts)
        {
          var lScript = new FbScript(File.ReadAllText(lArchivo));
          lScript.Parse();
          var lLote = new FbBatchExecution(lConexion);
          lLote.AppendSqlStatements(lScript);
          // Each statement is committed as it runs, so objects created by DDL exist for the
          // statements that follow.
          lLote.Execute(true);
        }
      }
    }

    /// <summary>The application's role gets every right on the company's tables, procedures and generators.</summary>
    private void OtorgarAlRol(FbConnection AConexion)
    {
      // Roles belong to each database, so the newly created file does not have this one yet.
      Ejecutar(AConexion, "CREATE ROLE " + Rol);
      var lInstrucciones = new List<string>();
      // Covers tables and views, procedures and generators whose system flag is 0 or null. The
      // GRANTs are collected first and run only after the reader is closed.
      using (var lComando = new FbCommand(
        "SELECT 'GRANT ALL ON ' || TRIM(RDB$RELATION_NAME) FROM RDB$RELATIONS WHERE COALESCE(RDB$SYSTEM_FLAG, 0) = 0 " +
        "UNION ALL SELECT 'GRANT EXECUTE ON PROCEDURE ' || TRIM(RDB$PROCEDURE_NAME) FROM RDB$PROCEDURES WHERE COALESCE(RDB$SYSTEM_FLAG, 0) = 0 " +
        "UNION ALL SELECT 'GRANT USAGE ON GENERATOR ' || TRIM(RDB$GENERATOR_NAME) FROM RDB$GENERATORS WHERE COALESCE(RDB$SYSTEM_FLAG, 0) = 0", AConexion))
      using (var lLector = lComando.ExecuteReader())
        while (lLector.Read())
          lInstrucciones.Add(lLector.GetString(0) + " TO " + Rol);
      foreach (string lInstruccion in lInstrucciones)
        Ejecutar(AConexion, lInstruccion);
    }

    private static void Ejecutar(FbConnection AConexion, string ASql)
    {
      using (var lComando = new FbCommand(ASql, AConexion))
        lComando.ExecuteNonQuery();
    }

    private static string ValidarIdentificador(string AValor, string AQue)
    {
      if (AValor == null || !cIdentificador.IsMatch(AValor))
        throw new ArgumentException("El " + AQue + " debe empezar con una letra y llevar sólo letras, dígitos y '_' (hasta 31).");
      return AValor;
    }
  }
}
