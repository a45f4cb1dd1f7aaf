using System.Data;
using BrilalinComun;

namespace BrilalinCxc
{
  /// <summary>
  /// Buscador de clientes por nombre o por clave (CLAVES_CLIENTES).
  /// </summary>
  public class TmspBuscadorClientes : TmspBuscador
  {
    public TmspBuscadorClientes()
    {
      FPersitor = new TmspPersBuscadorClientes(this);
    }

    protected override string GetNombreBuscador()
    {
      return "CLIENTES";
    }
  }

  /// <summary>
  /// Busca los clientes cuyo nombre o clave es el texto buscado y, si no hay, los que lo contienen
  /// (o empiezan con él), ordenados por lo buscado; sin distinguir mayúsculas de minúsculas, a
  /// menos que el buscador lo pida. Columnas ID, NOMBRE y CLAVE (la primera clave por nombre).
  /// </summary>
  public class TmspPersBuscadorClientes : TmspPersistor
  {
    private readonly TmspBuscadorClientes FBuscador;

    public TmspPersBuscadorClientes(TmspBuscadorClientes ABuscador)
    {
      FBuscador = ABuscador;
      FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
    }

    public override void Recuperar()
    {
      string lCampo = FBuscador.EsBusquedaXClave ? "B.CLAVE_CLIENTE" : "A.NOMBRE";
      string lQuery = FBuscador.EsBusquedaXClave
        ? "SELECT A.CLIENTE_ID AS ID, A.NOMBRE, B.CLAVE_CLIENTE AS CLAVE FROM CLAVES_CLIENTES B JOIN CLIENTES A ON A.CLIENTE_ID = B.CLIENTE_ID "
        : "SELECT A.CLIENTE_ID AS ID, A.NOMBRE, (SELECT FIRST 1 K.CLAVE_CLIENTE FROM CLAVES_CLIENTES K WHERE K.CLIENTE_ID = A.CLIENTE_ID " +
          "ORDER BY K.CLAVE_CLIENTE) AS CLAVE FROM CLIENTES A ";
      if (FBuscador.CoincidirMayMin)
        lQuery += "WHERE " + lCampo;
      else
        lQuery += "WHERE UPPER(CAST(" + lCampo + " AS VARCHAR(200) CHARACTER SET ISO8859_1) COLLATE ES_ES)";
      string lBusqueda = FBuscador.CoincidirMayMin ? "@BUSQUEDA" : "UPPER(CAST(@BUSQUEDA AS VARCHAR(255) CHARACTER SET ISO8859_1) COLLATE ES_ES)";
      string lTexto = FBuscador.StringBusqueda ?? string.Empty;
      try
      {
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.tstReadOnly, false);
        FSesionBD.StartTransaction(this);
        FBuscador.DtblBusqueda = Buscar(lQuery + " = " + lBusqueda, lTexto);
        if (FBuscador.DtblBusqueda.Rows.Count == 0)
          FBuscador.DtblBusqueda = Buscar(lQuery + " LIKE " + lBusqueda + " ORDER BY " + lCampo, (FBuscador.CualquierPosicion ? "%" : "") + lTexto + "%");
        FSesionBD.CommitTransaction(this);
      }
      catch (TmspException)
      {
        FSesionBD.RollbackTransaction(this);
        throw;
      }
    }

    private DataTable Buscar(string AQuery, string ABusqueda)
    {
      FSesionBD.SetQuery(AQuery);
      FSesionBD.SetQueryParam("BUSQUEDA", ABusqueda);
      return FSesionBD.EjecutarQueryVista();
    }
  }
}
