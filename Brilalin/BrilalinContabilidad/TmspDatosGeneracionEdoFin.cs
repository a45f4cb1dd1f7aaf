using System;

namespace BrilalinContabilidad
{
  /// <summary>
  /// Fechas con las que se genera un estado financiero: de corte (estado de situación) o de
  /// período (estado de resultados), una o dos según compare dos períodos.
  /// </summary>
  public class TmspDatosGeneracionEdoFin
  {
    public TmspDatosGeneracionEdoFin(TmspEspecEdoFin AEspecEdoFin)
    {
      EspecEdoFin = AEspecEdoFin;
    }

    public TmspEspecEdoFin EspecEdoFin { get; private set; }

    public DateTime FechaCorte1 { get; set; }
    public DateTime FechaCorte2 { get; set; }
    public DateTime FechaInicial1 { get; set; }
    public DateTime FechaFinal1 { get; set; }
    public DateTime FechaInicial2 { get; set; }
    public DateTime FechaFinal2 { get; set; }

    public bool SonDosPeriodos()
    {
      return EspecEdoFin.Contenido == TmspEspecEdoFin.TmspContEdoFin.ComparativoPeriodos;
    }

    public bool UsarFechasCorte()
    {
      return EspecEdoFin.Tipo == TmspEspecEdoFin.TmspTipoEdoFin.EdoSituacion;
    }
  }
}
