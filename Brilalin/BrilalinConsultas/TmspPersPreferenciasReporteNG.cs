using System;
using System.Collections.Generic;
using System.Xml.Linq;
using BrilalinComun;

namespace BrilalinConsultas
{
  /// <summary>
  /// Lo que se guarda de un reporte personalizado: su nombre, el de la favorita y sus parámetros con
  /// los valores indicados.
  /// </summary>
  public class TmspPreferenciasReporteNG
  {
    public string NombreReporte { get; set; }
    public string NombreReporteFavorito { get; set; }
    public List<TmspReporteNGParam> Parametros { get; set; }
  }

  /// <summary>
  /// Guarda, lee y elimina los valores de los parámetros de un reporte personalizado en las opciones
  /// del usuario, bajo la llave GetLlaveRegistry(): los últimos usados (el Id de la consulta
  /// predefinida) con el nombre del reporte sin caracteres especiales, y cada favorita con su Id.
  /// Los errores de lo leído llevan la referencia cReferenciaValidacion: código 4 si no hay nada
  /// guardado, 1, 2 y 3 si lo guardado ya no corresponde a la definición del reporte (otro número
  /// de parámetros, otro nombre, otro tipo u operador).
  /// </summary>
  public class TmspPersPreferenciasReporteNG
  {
    public const string cReferenciaValidacion = "TmspPersPreferenciasReporteNG.ValidarParametrosRecuperados";

    private readonly TmspReporteNG FReporte;
    private readonly TmspPersValorSerializado FPersValor;

    public TmspPersPreferenciasReporteNG(TmspReporteNG AReporte)
    {
      FReporte = AReporte;
      FPersValor = new TmspPersValorSerializado(TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa")) { LlaveRegistry = GetLlaveRegistry() };
    }

    /// <summary>\&lt;Sistema&gt;\&lt;Usuario&gt;\ReportesPers</summary>
    public static string GetLlaveRegistry()
    {
      var lGlobales = TmspStrgyVarGlobales.GetInstancia();
      return @"\" + lGlobales.Sistema + @"\" + lGlobales.Usuario.Nombre + @"\ReportesPers";
    }

    /// <summary>Guarda los parámetros; una favorita con el nombre de otra favorita del mismo reporte se rechaza con el código 1.</summary>
    public void Guardar()
    {
      string lNombreValor = NombreValor();
      if (FReporte.EsConsultaFavorita)
      {
        string lFavorita = (FReporte.NombreReporteFavorito ?? string.Empty).Trim();
        foreach (var lValor in FPersValor.RecuperarValores())
        {
          if (lValor.Key != lNombreValor && Elemento(lValor.Value, "NombreReporte") == FReporte.NombreReporte
              && Elemento(lValor.Value, "NombreReporteFavorito").Trim() == lFavorita)
            throw new TmspException("Ya existe una consulta favorita con el nombre " + lFavorita + ".", 1, "TmspPersPreferenciasReporteNG.Guardar");
        }
      }
      FPersValor.NombreValor = lNombreValor;
      FPersValor.Guardar(new TmspPreferenciasReporteNG
      {
        NombreReporte = FReporte.NombreReporte,
        NombreReporteFavorito = FReporte.NombreReporteFavorito,
        Parametros = FReporte.Parametros
      });
    }

    /// <summary>
    /// Pone en los parámetros del reporte los valores guardados (la definición sigue siendo la del
    /// reporte) y, si es favorita, su nombre.
    /// </summary>
    public void Recuperar()
    {
      FReporte.ParametrosRecuperadosDeRegistry = false;
      TmspPreferenciasReporteNG lGuardadas = Leer();
      if (lGuardadas == null)
        throw new TmspException("No hay parámetros guardados de la consulta " + FReporte.NombreReporte + ".", 4, cReferenciaValidacion);
      List<TmspReporteNGParam> lParametros = lGuardadas.Parametros ?? new List<TmspReporteNGParam>();
      if (lParametros.Count != FReporte.Parametros.Count)
        throw new TmspException("El número de parámetros de la consulta cambió.", 1, cReferenciaValidacion);
      for (int i = 0; i < lParametros.Count; i++)
      {
        TmspReporteNGParam lDefinicion = FReporte.Parametros[i], lGuardado = lParametros[i];
        if (lGuardado.Nombre != lDefinicion.Nombre)
          throw new TmspException("El parámetro " + lGuardado.Nombre + " ya no es parte de la consulta.", 2, cReferenciaValidacion);
        if (lGuardado.TipoParam != lDefinicion.TipoParam || lGuardado.TipoOperador != lDefinicion.TipoOperador)
          throw new TmspException("El tipo o el operador del parámetro " + lGuardado.Nombre + " cambió.", 3, cReferenciaValidacion);
      }
      for (int i = 0; i < lParametros.Count; i++)
      {
        TmspReporteNGParam lDefinicion = FReporte.Parametros[i], lGuardado = lParametros[i];
        lGuardado.Campo = lDefinicion.Campo;
        lGuardado.NombreParamImp = lDefinicion.NombreParamImp;
        lGuardado.TieneValorDefault = lDefinicion.TieneValorDefault;
        if (lDefinicion.TipoModificador == TmspReporteNGParam.TmspReporteNGParamModifier.tmppmDontCare)
          lGuardado.TipoModificador = lDefinicion.TipoModificador;
        FReporte.Parametros[i] = lGuardado;
      }
      if (FReporte.EsConsultaFavorita)
        FReporte.NombreReporteFavorito = lGuardadas.NombreReporteFavorito;
      FReporte.ParametrosRecuperadosDeRegistry = true;
    }

    /// <summary>Las favoritas de los reportes personalizados del usuario, para el menú de las favoritas.</summary>
    public static List<TmspConsultaFavorita> RecuperarFavoritas()
    {
      var lFavoritas = new List<TmspConsultaFavorita>();
      var lPersValor = new TmspPersValorSerializado(TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa")) { LlaveRegistry = GetLlaveRegistry() };
      foreach (var lValor in lPersValor.RecuperarValores())
      {
        Guid lId;
        if (Guid.TryParse(lValor.Key, out lId))
          lFavoritas.Add(new TmspConsultaFavorita
          {
            Id = lId,
            Controlador = "ReportesPers",
            Nombre = Elemento(lValor.Value, "NombreReporteFavorito"),
            NombreReporte = Elemento(lValor.Value, "NombreReporte")
          });
      }
      return lFavoritas;
    }

    public void RecuperarNombreFavorita()
    {
      TmspPreferenciasReporteNG lGuardadas = Leer();
      if (lGuardadas != null)
        FReporte.NombreReporteFavorito = lGuardadas.NombreReporteFavorito;
    }

    public void Eliminar()
    {
      FPersValor.NombreValor = NombreValor();
      FPersValor.Eliminar();
    }

    private TmspPreferenciasReporteNG Leer()
    {
      FPersValor.NombreValor = NombreValor();
      return FPersValor.Recuperar<TmspPreferenciasReporteNG>();
    }

    private static string Elemento(string AXml, string ANombre)
    {
      return (string)XDocument.Parse(AXml).Root.Element(ANombre) ?? string.Empty;
    }

    private string NombreValor()
    {
      return FReporte.EsConsultaFavorita ? FReporte.Id.ToString() : FReporte.NombreSinCaracteresEspeciales;
    }
  }
}
