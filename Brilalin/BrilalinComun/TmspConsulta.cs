using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;

namespace BrilalinComun
{
  /// <summary>
  /// Una consulta: sus parámetros (que se guardan como favorita o como la última usada) y las
  /// tablas de resultados.
  /// </summary>
  public interface ImspConsulta
  {
    Guid Id { get; set; }
    string NombreConsultaFavorita { get; set; }
    DataTable TblTotales { get; }
  }

  /// <summary>
  /// Ejecuta una consulta y guarda, lee y elimina sus parámetros por Id.
  /// </summary>
  public interface ImspPersConsulta
  {
    void ObtenerDatos(ImspConsulta AConsulta);
    /// <summary>La consulta guardada con ese Id, o null.</summary>
    ImspConsulta Recuperar(Guid AId);
    void Guardar(ImspConsulta AConsulta);
    void Eliminar(Guid AId);
  }

  /// <summary>
  /// Base de los persistores de consultas. Los parámetros se guardan como XML en las opciones, bajo
  /// la llave de la consulta (GetLlaveRegistry): la consulta predefinida (la última usada, con el
  /// Id cIdConsultaPredefinida) con el nombre GetNombreValorRegistry, y cada favorita con su Id.
  /// </summary>
  public abstract class TmspPersConsulta : ImspPersConsulta
  {
    /// <summary>
    /// Llave de una consulta: \&lt;Sistema&gt;\&lt;Usuario&gt;\Consultas\&lt;AConsulta&gt; la de todos los
    /// elementos y, tras ella, \&lt;AAlcance&gt; (Cliente, Articulo o Proveedor) la de uno, así cada
    /// alcance guarda su última consulta y sus favoritas.
    /// </summary>
    public static string LlaveConsulta(string AConsulta, string AAlcance)
    {
      var lGlobales = TmspStrgyVarGlobales.GetInstancia();
      return @"\" + lGlobales.Sistema + @"\" + lGlobales.Usuario.Nombre + @"\Consultas\" + AConsulta + (string.IsNullOrEmpty(AAlcance) ? string.Empty : @"\" + AAlcance);
    }

    /// <summary>Id con el que se guarda la última consulta predefinida usada.</summary>
    public static readonly Guid cIdConsultaPredefinida = new Guid("11111111111111111111111111111111");

    protected TmspSesionBD FSesionBD;
    protected TmspPersValorSerializado FPersValorSerializado;

    protected TmspPersConsulta()
    {
      FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
      FPersValorSerializado = new TmspPersValorSerializado(FSesionBD)
      {
        LlaveRegistry = GetLlaveRegistry(),
        NombreValor = GetNombreValorRegistry()
      };
    }

    /// <summary>Lee la consulta guardada bajo la llave y el nombre de valor actuales (null si no hay).</summary>
    protected abstract ImspConsulta Recuperar();

    protected abstract void GuardarSerializado(ImspConsulta AConsulta);

    public abstract void ObtenerDatos(ImspConsulta AConsulta);

    public abstract string GetLlaveRegistry();

    protected abstract string GetNombreValorRegistry();

    public ImspConsulta Recuperar(Guid AId)
    {
      FPersValorSerializado.NombreValor = NombreValor(AId);
      return Recuperar();
    }

    /// <summary>
    /// Guarda la consulta bajo su Id. Una favorita con el nombre de otra favorita de la misma
    /// consulta se rechaza con el código 1.
    /// </summary>
    public void Guardar(ImspConsulta AConsulta)
    {
      string lNombreValor = NombreValor(AConsulta.Id);
      if (!string.IsNullOrEmpty(AConsulta.NombreConsultaFavorita))
      {
        bool lRepetida = FPersValorSerializado.RecuperarValores()
          .Any(v => v.Key != lNombreValor && NombreFavorita(v.Value) == AConsulta.NombreConsultaFavorita.Trim());
        if (lRepetida)
          throw new TmspException("Ya existe una consulta favorita con el nombre " + AConsulta.NombreConsultaFavorita + ".", 1, "TmspPersConsulta.Guardar");
      }
      FPersValorSerializado.NombreValor = lNombreValor;
      GuardarSerializado(AConsulta);
    }

    public void Eliminar(Guid AId)
    {
      FPersValorSerializado.NombreValor = NombreValor(AId);
      FPersValorSerializado.Eliminar();
    }

    /// <summary>Deja constancia del error de la acción (por ejemplo "generar") antes de que el llamador lo relance.</summary>
    protected void RedactarError(TmspException AEx, string AAccion)
    {
      Trace.TraceError("Error al " + AAccion + " la consulta " + GetLlaveRegistry() + ": " + AEx.Message);
    }

    private string NombreValor(Guid AId)
    {
      return AId == cIdConsultaPredefinida || AId == Guid.Empty ? GetNombreValorRegistry() : AId.ToString();
    }

    /// <summary>El nombre de favorita guardado en el XML de una consulta.</summary>
    public static string NombreFavorita(string AXml)
    {
      var lElemento = XDocument.Parse(AXml).Root.Element("NombreConsultaFavorita");
      return lElemento == null ? string.Empty : lElemento.Value.Trim();
    }
  }
}
