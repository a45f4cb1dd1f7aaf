using System.Collections.Generic;
using System.Data;
using BrilalinComun;

namespace BrilalinContabilidad
{
  /// <summary>
  /// Definición de un estado financiero de Contabilidad (ESTADOS_FIN): su nombre, su tipo y si
  /// compara dos períodos.
  /// </summary>
  public class TmspEspecEdoFin
  {
    /// <summary>Estado de situación (a fechas de corte) o de resultados (por períodos).</summary>
    public enum TmspTipoEdoFin { EdoSituacion, EdoResultados }

    /// <summary>Una fecha de corte o período, o dos comparados.</summary>
    public enum TmspContEdoFin { Periodo, ComparativoPeriodos }

    public int Id { get; set; }
    public string Nombre { get; set; }
    public TmspTipoEdoFin Tipo { get; set; }
    public TmspContEdoFin Contenido { get; set; }
  }

  /// <summary>
  /// Lee de la base de datos de la empresa un estado financiero por su Id, o la lista de todos los
  /// definidos ordenada por nombre.
  /// </summary>
  public class TmspPersEspecEdoFin : TmspPersistor
  {
    private const string cSelect = "SELECT ESTADO_FIN_ID, NOMBRE, TIPO, CONTENIDO FROM ESTADOS_FIN";
    private readonly TmspEspecEdoFin FEspecEdoFin;
    private readonly List<TmspEspecEdoFin> FLista;

    public TmspPersEspecEdoFin(TmspEspecEdoFin AEspecEdoFin)
    {
      FEspecEdoFin = AEspecEdoFin;
      FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
    }

    public TmspPersEspecEdoFin(List<TmspEspecEdoFin> ALista)
    {
      FLista = ALista;
      FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
    }

    public override void Recuperar()
    {
      FSesionBD.SetQuery(cSelect + " WHERE ESTADO_FIN_ID = @ESTADO_FIN_ID");
      FSesionBD.SetQueryParamAsId("ESTADO_FIN_ID", FEspecEdoFin.Id);
      DataTable lTabla = FSesionBD.EjecutarQueryVista();
      if (lTabla.Rows.Count == 0)
        throw new TmspException("El estado financiero no está definido en Contabilidad.", 0, "TmspPersEspecEdoFin.Recuperar");
      Cargar(lTabla.Rows[0], FEspecEdoFin);
    }

    public void RecuperarLista()
    {
      FSesionBD.SetQuery(cSelect + " ORDER BY NOMBRE");
      foreach (DataRow lRenglon in FSesionBD.EjecutarQueryVista().Rows)
      {
        var lEspec = new TmspEspecEdoFin();
        Cargar(lRenglon, lEspec);
        FLista.Add(lEspec);
      }
    }

    private static void Cargar(DataRow ARenglon, TmspEspecEdoFin AEspec)
    {
      AEspec.Id = (int)ARenglon["ESTADO_FIN_ID"];
      AEspec.Nombre = ARenglon["NOMBRE"].ToString();
      AEspec.Tipo = ARenglon["TIPO"].ToString() == "S" ? TmspEspecEdoFin.TmspTipoEdoFin.EdoSituacion : TmspEspecEdoFin.TmspTipoEdoFin.EdoResultados;
      AEspec.Contenido = ARenglon["CONTENIDO"].ToString() == "C" ? TmspEspecEdoFin.TmspContEdoFin.ComparativoPeriodos : TmspEspecEdoFin.TmspContEdoFin.Periodo;
    }
  }
}
