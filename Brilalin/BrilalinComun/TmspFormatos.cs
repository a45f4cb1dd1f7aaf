using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace BrilalinComun
{
  /// <summary>
  /// Formatos de folios y de listas para consultas. Un folio es una serie (letras) y un número; el
  /// folio justificado lleva el número con ceros a la izquierda hasta 9 caracteres ("A00000015"),
  /// el folio sin justificar no ("A15").
  /// </summary>
  public static class TmspFormatos
  {
    private const int cLongitudFolio = 9;
    private static readonly Regex cFolio = new Regex(@"^(\D*)(\d*)$");

    public static string JustificarFolio(string AFolio)
    {
      var lPartes = Partes(AFolio);
      if (lPartes == null)
        return AFolio ?? string.Empty;
      return lPartes.Item1 + lPartes.Item2.PadLeft(Math.Max(0, cLongitudFolio - lPartes.Item1.Length), '0');
    }

    public static string FolioSinJustificar(string AFolio)
    {
      var lPartes = Partes(AFolio);
      if (lPartes == null || lPartes.Item2.Length == 0)
        return AFolio ?? string.Empty;
      string lNumero = lPartes.Item2.TrimStart('0');
      return lPartes.Item1 + (lNumero.Length == 0 ? "0" : lNumero);
    }

    /// <summary>El folio siguiente, con la misma serie y el mismo ancho.</summary>
    public static string IncrementarFolio(string AFolio)
    {
      var lPartes = Partes(AFolio);
      if (lPartes == null)
        return AFolio;
      long lNumero = lPartes.Item2.Length == 0 ? 0 : long.Parse(lPartes.Item2);
      return lPartes.Item1 + (lNumero + 1).ToString().PadLeft(lPartes.Item2.Length, '0');
    }

    /// <summary>Los valores de una columna como lista SQL de textos: 'a','b' (comillas duplicadas).</summary>
    public static string GenerarCadenaConsulta(DataTable ATabla, string AColumna)
    {
      return string.Join(",", ATabla.AsEnumerable()
        .Select(r => r[AColumna].ToString())
        .Where(v => v.Length > 0)
        .Select(v => "'" + v.Replace("'", "''") + "'"));
    }

    private static Tuple<string, string> Partes(string AFolio)
    {
      if (string.IsNullOrEmpty(AFolio))
        return null;
      var lCoincidencia = cFolio.Match(AFolio.Trim());
      return lCoincidencia.Success ? Tuple.Create(lCoincidencia.Groups[1].Value, lCoincidencia.Groups[2].Value) : null;
    }
  }

  /// <summary>
  /// Funciones numéricas.
  /// </summary>
  public static class TmspNumFuncs
  {
    /// <summary>Redondea al múltiplo de AMinimo más cercano (0.01: centavos).</summary>
    public static decimal RoundMin(decimal AValor, decimal AMinimo)
    {
      return Math.Round(AValor / AMinimo, MidpointRounding.AwayFromZero) * AMinimo;
    }

    /// <summary>Variación porcentual de AAnterior a AActual; de cero a algo es 100 %, de cero a cero 0 %.</summary>
    /// <summary>Porcentaje de ATotal que es AParte, a dos decimales (0 con un total de 0).</summary>
    public static decimal GetParte(decimal AParte, decimal ATotal)
    {
      return ATotal == 0 ? 0 : Math.Round(AParte * 100 / ATotal, 2);
    }

    public static decimal GetPorcentaje(decimal AActual, decimal AAnterior)
    {
      if (AAnterior == 0)
        return AActual == 0 ? 0 : 100;
      return Math.Round((AActual - AAnterior) / Math.Abs(AAnterior) * 100, 2);
    }
  }
}
