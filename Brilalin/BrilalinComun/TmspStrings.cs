using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace BrilalinComun
{
  /// <summary>
  /// Funciones de texto: nombres de archivo y fechas escritas dd/MM/yyyy.
  /// </summary>
  public static class TmspStrings
  {
    private static readonly Regex cCaracteresEspeciales = new Regex(@"[^\p{L}\p{N} _\-]");

    /// <summary>El texto sin los caracteres que no caben en un nombre de archivo (deja letras, dígitos, espacio, '-' y '_').</summary>
    public static string QuitarCaracteresEspeciales(string ATexto)
    {
      return cCaracteresEspeciales.Replace(ATexto ?? string.Empty, string.Empty);
    }

    /// <summary>Convierte una fecha dd/MM/yyyy; un texto que no lo es lanza TmspException.</summary>
    public static DateTime StrToDateTimeddMMyyyy(string AFecha)
    {
      DateTime lFecha;
      if (!DateTime.TryParseExact((AFecha ?? string.Empty).Trim(), new[] { "dd/MM/yyyy", "d/M/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out lFecha))
        throw new TmspException("La fecha " + AFecha + " no es válida; escríbala como dd/mm/aaaa.", 0, "TmspStrings.StrToDateTimeddMMyyyy");
      return lFecha;
    }

    /// <summary>Convierte una fecha y hora dd/MM/yyyy HH:mm:ss; un texto que no lo es lanza TmspException.</summary>
    public static DateTime StrToDateTimeddMMyyyyHHmmss(string AFechaHora)
    {
      DateTime lFechaHora;
      if (!DateTime.TryParseExact((AFechaHora ?? string.Empty).Trim(), "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out lFechaHora))
        throw new TmspException("La fecha y hora " + AFechaHora + " no es válida; escríbala como dd/mm/aaaa hh:mm:ss.", 0, "TmspStrings.StrToDateTimeddMMyyyyHHmmss");
      return lFechaHora;
    }

    /// <summary>Convierte una hora HH:mm:ss; un texto que no lo es lanza TmspException.</summary>
    public static TimeSpan StrToTimeHHmmss(string AHora)
    {
      DateTime lHora;
      if (!DateTime.TryParseExact((AHora ?? string.Empty).Trim(), "HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out lHora))
        throw new TmspException("La hora " + AHora + " no es válida; escríbala como hh:mm:ss.", 0, "TmspStrings.StrToTimeHHmmss");
      return lHora.TimeOfDay;
    }
  }

  /// <summary>
  /// Funciones de imágenes.
  /// </summary>
  public static class TmspImgFuncs
  {
    /// <summary>El contenido de un archivo PNG en base 64, para incluirlo en una página como data URI.</summary>
    public static string PngABase64(string ARuta)
    {
      return Convert.ToBase64String(File.ReadAllBytes(ARuta));
    }
  }
}
