using System;
using System.Globalization;

namespace BrilalinComun
{
  /// <summary>
  /// Opción con un período de fechas elegido y su texto para mostrarlo ("1 de enero de 2024 al 31
  /// de marzo de 2024").
  /// </summary>
  public class TmspOpcionPeriodo : TmspOpcion
  {
    /// <summary>Tipo de período: un rango de fechas entre FechaIni y FechaFin.</summary>
    public const int cTipoRango = 2;

    private static readonly CultureInfo cCultura = new CultureInfo("es-MX");

    public TmspOpcionPeriodo(string ALlave, string ANombreValor)
      : base(ALlave, ANombreValor)
    {
      TipoPeriodo = cTipoRango;
    }

    public int TipoPeriodo { get; set; }
    public DateTime FechaIni { get; set; }
    public DateTime FechaFin { get; set; }

    /// <summary>Texto del período: una sola fecha si empieza y termina el mismo día, si no "fecha al fecha".</summary>
    public string TextoPeriodoSel()
    {
      string lInicial = FechaIni.ToString("d 'de' MMMM 'de' yyyy", cCultura);
      if (FechaIni.Date == FechaFin.Date)
        return lInicial;
      return lInicial + " al " + FechaFin.ToString("d 'de' MMMM 'de' yyyy", cCultura);
    }
  }

  /// <summary>
  /// Cálculo de fechas de períodos.
  /// </summary>
  public static class TmspPeriodoDeFechas
  {
    /// <summary>Último día del mes de la fecha.</summary>
    public static DateTime FinMes(DateTime AFecha)
    {
      return new DateTime(AFecha.Year, AFecha.Month, DateTime.DaysInMonth(AFecha.Year, AFecha.Month));
    }

    /// <summary>Los nombres de los meses, de enero (0) a diciembre (11).</summary>
    public static readonly string[] cMeses =
    {
      "Enero", "Febrero", "Marzo", "Abril", "Mayo", "Junio",
      "Julio", "Agosto", "Septiembre", "Octubre", "Noviembre", "Diciembre"
    };

    /// <summary>
    /// Fechas (inicial, final) de un período fijo que termina hoy (del servidor): 0 el día, 1 la
    /// semana desde el lunes, 2 el mes, 3 el año. Otro período (4) conserva las fechas que trae.
    /// </summary>
    public static (DateTime, DateTime) FechasPeriodo(int APeriodo, DateTime AFechaInicial, DateTime AFechaFinal)
    {
      if (APeriodo > 3)
        return (AFechaInicial, AFechaFinal);
      DateTime lHoy = TmspInfoServerBd.GetFechaHoraServer().Date;
      switch (APeriodo)
      {
        case 1:
          return (lHoy.AddDays(-(((int)lHoy.DayOfWeek + 6) % 7)), lHoy);
        case 2:
          return (new DateTime(lHoy.Year, lHoy.Month, 1), lHoy);
        case 3:
          return (new DateTime(lHoy.Year, 1, 1), lHoy);
        default:
          return (lHoy, lHoy);
      }
    }

    /// <summary>Primer día del año en curso.</summary>
    public static DateTime GetFechaInicialAnio()
    {
      return new DateTime(DateTime.Today.Year, 1, 1);
    }

    /// <summary>El día de hoy.</summary>
    public static DateTime GetFechaDiaActual()
    {
      return DateTime.Today;
    }
  }
}
