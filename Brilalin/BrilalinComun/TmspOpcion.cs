using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

namespace BrilalinComun
{
  /// <summary>
  /// Una opción guardada: un valor de texto bajo una llave (una ruta como
  /// \Sistema\Usuario\Consultas) y un nombre. Las conversiones de texto a valor tratan el texto
  /// vacío como cero o falso.
  /// </summary>
  public class TmspOpcion
  {
    public TmspOpcion(string ALlave, string ANombreValor)
    {
      Llave = ALlave;
      NombreValor = ANombreValor;
    }

    public string Llave { get; private set; }

    public string NombreValor { get; private set; }

    /// <summary>El valor; Recuperar lo deja igual cuando no hay nada guardado.</summary>
    public string ValorString { get; set; }

    /// <summary>Si la opción es propia de este equipo en vez de la empresa (se guarda igual en la base de datos).</summary>
    public bool GuardarEnRegistry { get; set; }

    public static int OpcStrToInt(string AValor)
    {
      return string.IsNullOrWhiteSpace(AValor) ? 0 : Convert.ToInt32(decimal.Parse(AValor, CultureInfo.CurrentCulture));
    }

    public static decimal OpcStrToDecimal(string AValor)
    {
      return string.IsNullOrWhiteSpace(AValor) ? 0m : decimal.Parse(AValor, CultureInfo.CurrentCulture);
    }

    /// <summary>"S" es verdadero; cualquier otro valor, falso.</summary>
    public static bool OpcStrToBool(string AValor)
    {
      return AValor != null && AValor.Trim().Equals("S", StringComparison.OrdinalIgnoreCase);
    }

    public static string OpcBoolToStr(bool AValor)
    {
      return AValor ? "S" : "N";
    }

    /// <summary>Convierte un texto "yyyyMMdd HH:mm:ss".</summary>
    public static DateTime OpcStrToDateTime(string AValor)
    {
      return DateTime.ParseExact(AValor, "yyyyMMdd HH:mm:ss", CultureInfo.CurrentCulture);
    }
  }

  /// <summary>
  /// Guarda y lee opciones en la tabla OPCIONES de la base de datos de la empresa.
  /// </summary>
  public class TmspPersistorOpcion
  {
    private readonly TmspSesionBD FSesionBD;

    public TmspPersistorOpcion()
      : this(TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa"))
    {
    }

    public TmspPersistorOpcion(TmspSesionBD ASesionBD)
    {
      FSesionBD = ASesionBD;
    }

    public void Recuperar(TmspOpcion AOpcion)
    {
      string lValor = LeerValor(AOpcion.Llave, AOpcion.NombreValor);
      if (lValor != null)
        AOpcion.ValorString = lValor;
    }

    public void Guardar(TmspOpcion AOpcion)
    {
      GuardarValor(AOpcion.Llave, AOpcion.NombreValor, AOpcion.ValorString);
    }

    internal string LeerValor(string ALlave, string ANombre)
    {
      FSesionBD.SetQuery("SELECT VALOR FROM OPCIONES WHERE LLAVE = @LLAVE AND NOMBRE = @NOMBRE");
      FSesionBD.SetQueryParam("LLAVE", ALlave);
      FSesionBD.SetQueryParam("NOMBRE", ANombre);
      object lValor = FSesionBD.EjecutarQueryEscalar();
      return lValor == null ? null : lValor.ToString();
    }

    internal void GuardarValor(string ALlave, string ANombre, string AValor)
    {
      FSesionBD.SetQuery("UPDATE OR INSERT INTO OPCIONES (LLAVE, NOMBRE, VALOR) VALUES (@LLAVE, @NOMBRE, @VALOR) MATCHING (LLAVE, NOMBRE)");
      FSesionBD.SetQueryParam("LLAVE", ALlave);
      FSesionBD.SetQueryParam("NOMBRE", ANombre);
      FSesionBD.SetQueryParam("VALOR", AValor);
      FSesionBD.EjecutarQueryUpdate();
    }

    internal void EliminarValor(string ALlave, string ANombre)
    {
      FSesionBD.SetQuery("DELETE FROM OPCIONES WHERE LLAVE = @LLAVE AND NOMBRE = @NOMBRE");
      FSesionBD.SetQueryParam("LLAVE", ALlave);
      FSesionBD.SetQueryParam("NOMBRE", ANombre);
      FSesionBD.EjecutarQueryUpdate();
    }

    /// <summary>Los valores guardados bajo una llave, por nombre.</summary>
    internal Dictionary<string, string> LeerValores(string ALlave)
    {
      FSesionBD.SetQuery("SELECT NOMBRE, VALOR FROM OPCIONES WHERE LLAVE = @LLAVE ORDER BY NOMBRE");
      FSesionBD.SetQueryParam("LLAVE", ALlave);
      var lValores = new Dictionary<string, string>();
      var lLector = FSesionBD.EjecutarQuery();
      try
      {
        while (lLector.Read())
          lValores[lLector["NOMBRE"].ToString()] = lLector["VALOR"].ToString();
      }
      finally
      {
        lLector.Close();
      }
      return lValores;
    }
  }

  /// <summary>
  /// Guarda un objeto como XML en una opción (llave y nombre de valor) y lo vuelve a leer.
  /// </summary>
  public class TmspPersValorSerializado
  {
    private readonly TmspPersistorOpcion FPersistor;

    public TmspPersValorSerializado(TmspSesionBD ASesionBD)
    {
      FPersistor = new TmspPersistorOpcion(ASesionBD);
    }

    public string LlaveRegistry { get; set; }

    public string NombreValor { get; set; }

    /// <summary>El objeto guardado, o null si no hay nada guardado bajo la llave y el nombre.</summary>
    public T Recuperar<T>() where T : class
    {
      string lXml = FPersistor.LeerValor(LlaveRegistry, NombreValor);
      return lXml == null ? null : Deserializar<T>(lXml);
    }

    public void Guardar(object AValor)
    {
      if (AValor == null)
        return;
      using (var lEscritor = new StringWriter(CultureInfo.InvariantCulture))
      {
        new XmlSerializer(AValor.GetType()).Serialize(lEscritor, AValor);
        FPersistor.GuardarValor(LlaveRegistry, NombreValor, lEscritor.ToString());
      }
    }

    public void Eliminar()
    {
      FPersistor.EliminarValor(LlaveRegistry, NombreValor);
    }

    /// <summary>El XML de todos los objetos guardados bajo la llave, por nombre de valor.</summary>
    public Dictionary<string, string> RecuperarValores()
    {
      return FPersistor.LeerValores(LlaveRegistry);
    }

    private static T Deserializar<T>(string AXml) where T : class
    {
      using (var lLector = new StringReader(AXml))
        return (T)new XmlSerializer(typeof(T)).Deserialize(lLector);
    }
  }
}
