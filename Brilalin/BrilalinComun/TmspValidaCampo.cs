using System;
using System.Globalization;

namespace BrilalinComun
{
  /// <summary>
  /// Valida el texto capturado en un campo; cada validación lanza TmspException con un mensaje
  /// para el usuario que nombra el campo.
  /// </summary>
  public class TmspValidaCampo
  {
    private readonly string FValor;
    private readonly string FNombreCampo;
    private readonly TmspCommon.TmspCardinalityType FCardinalidad;

    public TmspValidaCampo(string AValor, string ANombreCampo, TmspCommon.TmspNaturalezaType ANaturaleza, TmspCommon.TmspCardinalityType ACardinalidad)
    {
      FValor = (AValor ?? string.Empty).Trim();
      FNombreCampo = ANombreCampo;
      FCardinalidad = ACardinalidad;
    }

    public void ValidaInt()
    {
      int lValor;
      Validar(int.TryParse(FValor, NumberStyles.Integer, CultureInfo.CurrentCulture, out lValor), "debe ser un número entero");
    }

    public void ValidaDouble()
    {
      double lValor;
      Validar(double.TryParse(FValor, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out lValor), "debe ser un número");
    }

    /// <summary>El valor, ya validado como entero, debe estar entre AMin y AMax.</summary>
    public void ValidaRango(int AMin, int AMax)
    {
      int lValor;
      bool lEsEntero = int.TryParse(FValor, NumberStyles.Integer, CultureInfo.CurrentCulture, out lValor);
      Validar(lEsEntero && lValor >= AMin && lValor <= AMax, "debe estar entre " + AMin + " y " + AMax);
    }

    public void ValidaCadenaLongitud(int AMax)
    {
      Validar(FValor.Length <= AMax, "no debe exceder " + AMax + " caracteres");
    }

    public void ValidaFecha()
    {
      ValidarFormato("dd/MM/yyyy", "debe ser una fecha (dd/mm/aaaa)");
    }

    public void ValidaFechaHora()
    {
      ValidarFormato("dd/MM/yyyy HH:mm:ss", "debe ser una fecha y hora (dd/mm/aaaa hh:mm:ss)");
    }

    public void ValidaHora()
    {
      ValidarFormato("HH:mm:ss", "debe ser una hora (hh:mm:ss)");
    }

    private void ValidarFormato(string AFormato, string AProblema)
    {
      DateTime lValor;
      Validar(DateTime.TryParseExact(FValor, AFormato, CultureInfo.InvariantCulture, DateTimeStyles.None, out lValor), AProblema);
    }

    /// <summary>Un campo obligatorio vacío se rechaza como tal; cualquier otro valor que no cumple, con el problema.</summary>
    private void Validar(bool ACumple, string AProblema)
    {
      if (FValor.Length == 0 && FCardinalidad == TmspCommon.TmspCardinalityType.Obligatorio)
        throw new TmspException("El campo " + FNombreCampo + " es obligatorio.", 1, "TmspValidaCampo");
      if (!ACumple)
        throw new TmspException("El valor de " + FNombreCampo + " " + AProblema + ".", 2, "TmspValidaCampo");
    }
  }
}
