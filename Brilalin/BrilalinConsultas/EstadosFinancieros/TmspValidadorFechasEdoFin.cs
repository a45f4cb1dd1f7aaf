using System;
using BrilalinComun;
using BrilalinContabilidad;

namespace BrilalinConsultas.EstadosFinancieros
{
  /// <summary>
  /// Revisa los períodos de un estado de resultados antes de generarlo: cada uno termina en o
  /// después de su inicio (códigos 105 y 106 para el período 1 y 2) y queda dentro de un año
  /// (107 y 108). Las fechas de corte de un estado de situación no tienen restricción.
  /// </summary>
  public static class TmspValidadorFechasEdoFin
  {
    public static void Validar(TmspDatosGeneracionEdoFin ADatos)
    {
      if (ADatos.UsarFechasCorte())
        return;
      ValidarPeriodo(1, ADatos.FechaInicial1, ADatos.FechaFinal1);
      if (ADatos.SonDosPeriodos())
        ValidarPeriodo(2, ADatos.FechaInicial2, ADatos.FechaFinal2);
    }

    private static void ValidarPeriodo(int APeriodo, DateTime AInicial, DateTime AFinal)
    {
      if (AFinal < AInicial)
        throw new TmspException("La fecha final del período " + APeriodo + " es anterior a la inicial.", 104 + APeriodo, "TmspValidadorFechasEdoFin.Validar");
      if (AFinal.Year != AInicial.Year)
        throw new TmspException("El período " + APeriodo + " debe quedar dentro de un mismo año.", 106 + APeriodo, "TmspValidadorFechasEdoFin.Validar");
    }
  }
}
