/*
 * Recuperar fills in place the preferences object given to the constructor, reading the "Empresa"
 * session; when PREFERENCIAS_CONTABILIDAD has no rows, it uses the server's current calendar month
 * instead.
 */
using System;
using System.Data;
using BrilalinComun;

namespace BrilalinContabilidad
{
  /// <summary>Preferencias de Contabilidad: el período de captura.</summary>
  public class TmspPreferenciasContabilidad
  {
    public DateTime FechaInicialPerCaptura { get; set; }
    public DateTime FechaFinalPerCaptura { get; set; }
  }

  /// <summary>
  /// Lee las preferencias de Contabilidad (PREFERENCIAS_CONTABILIDAD); sin ellas el período de
  /// captura es el mes en curso del servidor.
  /// </summary>
  public class TmspPersPreferenciasContabilidad : TmspPersistor
  {
    private readonly TmspPreferenciasContabilidad FPreferencias;

    public TmspPersPreferenciasContabilidad(TmspPreferenciasContabilidad APreferencias)
    {
      FPreferencias = APreferencias;
      FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
    }

    public override void Recuperar()
    {
      FSesionBD.SetQuery("SELECT FECHA_INI_PER_CAPTURA, FECHA_FIN_PER_CAPTURA FROM PREFERENCIAS_CONTABILIDAD");
      DataTable lTabla = FSesionBD.EjecutarQueryVista();
      // Only the first row is read; a NULL in either date column makes the DateTime cast throw.
      if (lTabla.Rows.Count > 0)
      {
        FPreferencias.FechaInicialPerCaptura = (DateTime)lTabla.Rows[0]["FECHA_INI_PER_CAPTURA"];
        FPreferencias.FechaFinalPerCaptura = (DateTime)lTabla.Rows[0]["FECHA_FIN_PER_CAPTURA"];
        return;
      }
      // The fallback uses the server's clock, not the client's.
      DateTime lHoy = TmspInfoServerBd.GetFechaHoraServer();
      FPreferencias.FechaInicialPerCaptura = new DateTime(lHoy.Year, lHoy.Month, 1);
      // Day 1 plus one month minus one day is always the last day of that month, so February gives
      // 28 or 29 and March gives 31.
      FPreferencias.FechaFinalPerCaptura = FPreferencias.FechaInicialPerCaptura.AddMonths(1).AddDays(-1);
    }
  }
}
