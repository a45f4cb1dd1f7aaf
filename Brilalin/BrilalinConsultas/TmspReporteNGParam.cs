using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BrilalinConsultas
{
  /// <summary>
  /// Un parámetro de un reporte personalizado: su definición (el nombre con que lo usa la consulta,
  /// la columna que filtra si es de búsqueda, su tipo, su operador) y los valores indicados. Cada
  /// tipo guarda sus valores en sus propiedades (DateValue, IntValue, ...); los operadores entre y no
  /// entre usan también el segundo valor y los de lista, ListValues. Las horas se guardan con la
  /// fecha 01/01/1900.
  /// </summary>
  public class TmspReporteNGParam
  {
    public enum TmspReporteNGParamType { tmppaFecha, tmppaFechaHora, tmppaNumero, tmppaNumeroEntero, tmppaSiNo, tmppaTexto, tmppaTiempo }

    public enum TmspReporteNGOperatorType
    {
      tmpopIs, tmpopDistinct, tmpopIsGreater, tmpopIsGreaterEqual, tmpopIsLower, tmpopIsLowerEqual, tmpopBeginsWith,
      tmpopNotBeginsWith, tmpopIn, tmpopNotIn, tmpopInside, tmpopNotInside, tmpopIsEmpty, tmpopIsNotEmpty
    }

    /// <summary>tmppmAll: se muestran todos (sin filtro); tmppmCare: se filtra; tmppmDontCare: se filtra siempre, sin la opción "Todos".</summary>
    public enum TmspReporteNGParamModifier { tmppmAll, tmppmCare, tmppmDontCare }

    /// <summary>Nombre del parámetro en la consulta (@Nombre).</summary>
    public string Nombre { get; set; }

    /// <summary>Columna de la consulta que filtra un parámetro de búsqueda; vacía si la consulta usa el parámetro.</summary>
    public string Campo { get; set; }

    /// <summary>Nombre que ve el usuario.</summary>
    public string NombreParamImp { get; set; }

    public TmspReporteNGParamType TipoParam { get; set; }
    public TmspReporteNGOperatorType TipoOperador { get; set; }
    public TmspReporteNGParamModifier TipoModificador { get; set; }

    /// <summary>Un parámetro de búsqueda filtra una columna con su operador y ofrece la opción "Todos".</summary>
    public bool EsParamAutoSearch
    {
      get { return !string.IsNullOrEmpty(Campo); }
    }

    public bool TieneValorDefault { get; set; }

    public DateTime DateValue { get; set; }
    public DateTime DateValue2 { get; set; }
    public DateTime DateTimeValue { get; set; }
    public DateTime DateTimeValue2 { get; set; }
    public DateTime TimeValue { get; set; }
    public DateTime TimeValue2 { get; set; }
    public double DoubleValue { get; set; }
    public double DoubleValue2 { get; set; }
    public int IntValue { get; set; }
    public int IntValue2 { get; set; }
    public string StringValue { get; set; }
    public string StringValue2 { get; set; }
    public bool SiNoValue { get; set; }
    public List<string> ListValues { get; set; }

    /// <summary>
    /// Asigna los valores escritos como texto (los de la definición del reporte): fechas dd/MM/yyyy,
    /// fechas-hora dd/MM/yyyy HH:mm:ss, horas HH:mm:ss, números con punto decimal, sí/no 'S'/'N' y las
    /// listas separadas por '|'. Un valor vacío no se asigna.
    /// </summary>
    internal void AsignarValoresTexto(string AValor, string AValor2)
    {
      TieneValorDefault = !string.IsNullOrEmpty(AValor);
      if (!TieneValorDefault)
        return;
      if (TipoOperador == TmspReporteNGOperatorType.tmpopIn || TipoOperador == TmspReporteNGOperatorType.tmpopNotIn)
      {
        ListValues = AValor.Split('|').ToList();
        return;
      }
      AsignarValor(Convertir(AValor, CultureInfo.InvariantCulture), false);
      if (!string.IsNullOrEmpty(AValor2))
        AsignarValor(Convertir(AValor2, CultureInfo.InvariantCulture), true);
    }

    /// <summary>El primer o el segundo valor, como lo recibe el motor de reportes (fecha sin hora, hora sin fecha).</summary>
    internal object ValorParaMotor(bool ASegundo)
    {
      switch (TipoParam)
      {
        case TmspReporteNGParamType.tmppaFecha: return (ASegundo ? DateValue2 : DateValue).Date;
        case TmspReporteNGParamType.tmppaFechaHora: return ASegundo ? DateTimeValue2 : DateTimeValue;
        case TmspReporteNGParamType.tmppaNumero: return ASegundo ? DoubleValue2 : DoubleValue;
        case TmspReporteNGParamType.tmppaNumeroEntero: return ASegundo ? IntValue2 : IntValue;
        case TmspReporteNGParamType.tmppaSiNo: return SiNoValue;
        case TmspReporteNGParamType.tmppaTexto: return ASegundo ? StringValue2 : StringValue;
        default: return (ASegundo ? TimeValue2 : TimeValue).TimeOfDay;
      }
    }

    /// <summary>Los elementos de la lista (escritos como los captura el usuario), como los recibe el motor de reportes.</summary>
    internal List<object> ListaParaMotor()
    {
      var lValores = new List<object>();
      foreach (string lTexto in ListValues ?? new List<string>())
      {
        object lValor = Convertir(lTexto, CultureInfo.CurrentCulture);
        if (TipoParam == TmspReporteNGParamType.tmppaTiempo)
          lValor = ((DateTime)lValor).TimeOfDay;
        lValores.Add(lValor);
      }
      return lValores;
    }

    private object Convertir(string AValor, IFormatProvider AFormato)
    {
      switch (TipoParam)
      {
        case TmspReporteNGParamType.tmppaFecha: return DateTime.ParseExact(AValor.Trim(), "dd/MM/yyyy", CultureInfo.InvariantCulture);
        case TmspReporteNGParamType.tmppaFechaHora: return DateTime.ParseExact(AValor.Trim(), "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        case TmspReporteNGParamType.tmppaNumero: return double.Parse(AValor, AFormato);
        case TmspReporteNGParamType.tmppaNumeroEntero: return int.Parse(AValor, AFormato);
        case TmspReporteNGParamType.tmppaSiNo: return AValor.Trim() == "S";
        case TmspReporteNGParamType.tmppaTexto: return AValor;
        default: return DateTime.ParseExact("01/01/1900 " + AValor.Trim(), "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
      }
    }

    private void AsignarValor(object AValor, bool ASegundo)
    {
      switch (TipoParam)
      {
        case TmspReporteNGParamType.tmppaFecha: if (ASegundo) DateValue2 = (DateTime)AValor; else DateValue = (DateTime)AValor; break;
        case TmspReporteNGParamType.tmppaFechaHora: if (ASegundo) DateTimeValue2 = (DateTime)AValor; else DateTimeValue = (DateTime)AValor; break;
        case TmspReporteNGParamType.tmppaNumero: if (ASegundo) DoubleValue2 = (double)AValor; else DoubleValue = (double)AValor; break;
        case TmspReporteNGParamType.tmppaNumeroEntero: if (ASegundo) IntValue2 = (int)AValor; else IntValue = (int)AValor; break;
        case TmspReporteNGParamType.tmppaSiNo: SiNoValue = (bool)AValor; break;
        case TmspReporteNGParamType.tmppaTexto: if (ASegundo) StringValue2 = (string)AValor; else StringValue = (string)AValor; break;
        default: if (ASegundo) TimeValue2 = (DateTime)AValor; else TimeValue = (DateTime)AValor; break;
      }
    }
  }
}
