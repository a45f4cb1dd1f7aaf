using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using BrilalinComun;
using ReporteadorNG;

namespace BrilalinConsultas
{
  /// <summary>
  /// Reporte personalizado de la empresa (tabla REPORTES_PERS), leído con la conexión del usuario:
  /// su definición y sus parámetros (REPORTES_PERS_PARAMS), y la página que genera con ellos el
  /// motor de reportes.
  /// </summary>
  public class TmspReporteNG
  {
    public string Usuario { get; set; }
    public string Password { get; set; }
    public string DBPath { get; set; }
    public string Server { get; set; }
    public string RolBD { get; set; }
    public int EmpresaId { get; set; }

    /// <summary>Borra los datos del reporte y de la conexión.</summary>
    public void Inicializar()
    {
      Usuario = Password = DBPath = Server = RolBD = string.Empty;
      EmpresaId = 0;
      NombreSis = NombreReporte = NombreReporteFavorito = BodyReporte = StyleReporte = string.Empty;
      Id = TmspPersConsulta.cIdConsultaPredefinida;
      Parametros = new List<TmspReporteNGParam>();
      ParametrosRecuperadosDeRegistry = false;
      AnchoReporte = 0;
    }

    /// <summary>Los nombres de los reportes personalizados de la empresa, en orden.</summary>
    public List<string> GetReportes()
    {
      var lSesion = CrearSesion();
      var lNombres = new List<string>();
      try
      {
        lSesion.SetQuery("SELECT NOMBRE FROM REPORTES_PERS ORDER BY NOMBRE");
        var lLector = lSesion.EjecutarQuery();
        while (lLector.Read())
          lNombres.Add(lLector["NOMBRE"].ToString());
        lLector.Close();
      }
      finally
      {
        lSesion.Desconectar();
      }
      return lNombres;
    }

    /// <summary>Operadores de la definición de un parámetro (REPORTES_PERS_PARAMS.OPERADOR), como los recibe el motor.</summary>
    private static readonly Dictionary<string, TmspReporteNGParam.TmspReporteNGOperatorType> cOperadores = new Dictionary<string, TmspReporteNGParam.TmspReporteNGOperatorType>
    {
      { "=", TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIs }, { "<>", TmspReporteNGParam.TmspReporteNGOperatorType.tmpopDistinct },
      { ">", TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIsGreater }, { ">=", TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIsGreaterEqual },
      { "<", TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIsLower }, { "<=", TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIsLowerEqual },
      { "COMIENZA", TmspReporteNGParam.TmspReporteNGOperatorType.tmpopBeginsWith }, { "NO COMIENZA", TmspReporteNGParam.TmspReporteNGOperatorType.tmpopNotBeginsWith },
      { "EN", TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIn }, { "NO EN", TmspReporteNGParam.TmspReporteNGOperatorType.tmpopNotIn },
      { "ENTRE", TmspReporteNGParam.TmspReporteNGOperatorType.tmpopInside }, { "NO ENTRE", TmspReporteNGParam.TmspReporteNGOperatorType.tmpopNotInside },
      { "VACIO", TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIsEmpty }, { "NO VACIO", TmspReporteNGParam.TmspReporteNGOperatorType.tmpopIsNotEmpty }
    };

    private static readonly Dictionary<string, TmspReporteNGParam.TmspReporteNGParamType> cTipos = new Dictionary<string, TmspReporteNGParam.TmspReporteNGParamType>
    {
      { "FECHA", TmspReporteNGParam.TmspReporteNGParamType.tmppaFecha }, { "FECHAHORA", TmspReporteNGParam.TmspReporteNGParamType.tmppaFechaHora },
      { "NUMERO", TmspReporteNGParam.TmspReporteNGParamType.tmppaNumero }, { "ENTERO", TmspReporteNGParam.TmspReporteNGParamType.tmppaNumeroEntero },
      { "SINO", TmspReporteNGParam.TmspReporteNGParamType.tmppaSiNo }, { "TEXTO", TmspReporteNGParam.TmspReporteNGParamType.tmppaTexto },
      { "TIEMPO", TmspReporteNGParam.TmspReporteNGParamType.tmppaTiempo }
    };

    private static readonly Dictionary<string, TmspReporteNGParam.TmspReporteNGParamModifier> cModificadores = new Dictionary<string, TmspReporteNGParam.TmspReporteNGParamModifier>
    {
      { "TODOS", TmspReporteNGParam.TmspReporteNGParamModifier.tmppmAll }, { "FILTRA", TmspReporteNGParam.TmspReporteNGParamModifier.tmppmCare },
      { "SIEMPRE", TmspReporteNGParam.TmspReporteNGParamModifier.tmppmDontCare }
    };

    /// <summary>Nombre de la aplicación que genera los reportes.</summary>
    public string NombreSis { get; set; }

    /// <summary>Nombre del reporte (REPORTES_PERS.NOMBRE).</summary>
    public string NombreReporte { get; set; }

    /// <summary>Nombre de la favorita que se muestra.</summary>
    public string NombreReporteFavorito { get; set; }

    /// <summary>El nombre del reporte sin caracteres especiales: nombre de archivo y de sus preferencias.</summary>
    public string NombreSinCaracteresEspeciales
    {
      get { return TmspStrings.QuitarCaracteresEspeciales(NombreReporte ?? string.Empty); }
    }

    /// <summary>TmspPersConsulta.cIdConsultaPredefinida, o el Id de la favorita que se muestra.</summary>
    public Guid Id { get; set; }

    public bool EsConsultaFavorita
    {
      get { return Id != TmspPersConsulta.cIdConsultaPredefinida; }
    }

    public List<TmspReporteNGParam> Parametros { get; private set; }

    /// <summary>Si los valores de los parámetros son los guardados (TmspPersPreferenciasReporteNG.Recuperar).</summary>
    public bool ParametrosRecuperadosDeRegistry { get; set; }

    /// <summary>Contenido del body de la página generada (sus imágenes son archivos de la carpeta de GeneraReporte).</summary>
    public string BodyReporte { get; private set; }

    public string StyleReporte { get; private set; }

    public int AnchoReporte { get; private set; }

    /// <summary>
    /// Lee de la base de datos de la empresa los parámetros del reporte, con sus valores por omisión.
    /// Si el reporte ya no existe lanza TmspException con el código 10.
    /// </summary>
    public void GetParamsReporte()
    {
      var lSesion = CrearSesion();
      try
      {
        LeerDefinicion(lSesion, "REPORTE_ID");
        int lReporteId = Convert.ToInt32(lSesion.EjecutarQueryEscalar() ?? throw ReporteNoExiste());
        lSesion.SetQuery("SELECT NOMBRE, NOMBRE_IMP, TIPO, OPERADOR, CAMPO, MODIFICADOR, VALOR, VALOR2 FROM REPORTES_PERS_PARAMS WHERE REPORTE_ID = @REPORTE_ID ORDER BY POSICION");
        lSesion.SetQueryParamAsId("REPORTE_ID", lReporteId);
        Parametros.Clear();
        foreach (DataRow lRenglon in lSesion.EjecutarQueryVista().Rows)
        {
          var lParam = new TmspReporteNGParam
          {
            Nombre = lRenglon["NOMBRE"].ToString().Trim(),
            NombreParamImp = lRenglon["NOMBRE_IMP"].ToString().Trim(),
            Campo = lRenglon["CAMPO"].ToString().Trim(),
            TipoParam = cTipos[lRenglon["TIPO"].ToString().Trim()],
            TipoOperador = cOperadores[lRenglon["OPERADOR"].ToString().Trim()],
            TipoModificador = cModificadores[lRenglon["MODIFICADOR"].ToString().Trim()]
          };
          lParam.AsignarValoresTexto(lRenglon["VALOR"] as string, lRenglon["VALOR2"] as string);
          Parametros.Add(lParam);
        }
      }
      finally
      {
        lSesion.Desconectar();
      }
    }

    /// <summary>
    /// Genera el reporte con los valores de sus parámetros: el motor de reportes escribe la página
    /// (y sus imágenes) en la carpeta ARuta, y de ella se toman el body, el estilo y el ancho. Si el
    /// reporte ya no existe lanza TmspException con el código 10.
    /// </summary>
    public void GeneraReporte(string ARuta)
    {
      var lSesion = CrearSesion();
      var lMotor = new MotorReporte { CadenaConexion = lSesion.CadenaConexion };
      try
      {
        LeerDefinicion(lSesion, "CONSULTA, ESTILO, ANCHO, IMAGEN");
        DataTable lDefinicion = lSesion.EjecutarQueryVista();
        if (lDefinicion.Rows.Count == 0)
          throw ReporteNoExiste();
        lMotor.Consulta = lDefinicion.Rows[0]["CONSULTA"].ToString();
        lMotor.Estilo = lDefinicion.Rows[0]["ESTILO"].ToString();
        lMotor.Ancho = Convert.ToInt32(lDefinicion.Rows[0]["ANCHO"]);
        lMotor.Imagen = lDefinicion.Rows[0]["IMAGEN"] as byte[];
      }
      finally
      {
        lSesion.Desconectar();
      }
      foreach (TmspReporteNGParam lParam in Parametros)
        lMotor.Parametros.Add(new ParametroMotor
        {
          Nombre = lParam.Nombre,
          Campo = lParam.Campo,
          Operador = cOperadores.First(o => o.Value == lParam.TipoOperador).Key,
          Todos = lParam.TipoModificador == TmspReporteNGParam.TmspReporteNGParamModifier.tmppmAll,
          Valor = lParam.ValorParaMotor(false),
          Valor2 = lParam.ValorParaMotor(true),
          Valores = lParam.ListaParaMotor()
        });

      string lArchivo = Path.Combine(ARuta, NombreSinCaracteresEspeciales + " " + Usuario + ".html");
      try
      {
        lMotor.ExportarHtml(lArchivo);
      }
      catch (Exception ex)
      {
        throw new TmspException("No fue posible generar la consulta " + NombreReporte + ": " + ex.Message, 0, "TmspReporteNG.GeneraReporte", ex);
      }
      var lLector = new TmspReporteNGHtmlReader(lArchivo);
      lLector.LeerHtmlReporte();
      BodyReporte = lLector.BodyReporte;
      StyleReporte = lLector.StyleReporte;
      AnchoReporte = lLector.AnchoReporte;
    }

    private void LeerDefinicion(TmspSesionBD ASesion, string AColumnas)
    {
      ASesion.SetQuery("SELECT " + AColumnas + " FROM REPORTES_PERS WHERE NOMBRE = @NOMBRE");
      ASesion.SetQueryParam("NOMBRE", NombreReporte);
    }

    private TmspException ReporteNoExiste()
    {
      return new TmspException("La consulta " + NombreReporte + " ya no existe.", 10, "BrilalinConsultas.TmspReporteNG");
    }

    private TmspSesionBDFirebird CrearSesion()
    {
      // El puerto es el de la conexión de la sesión de la empresa, de la que vienen Server y DBPath.
      int lPuerto = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa").ParametrosDeSesion.Puerto;
      return new TmspSesionBDFirebird(new TmspParametrosSesionBD { Servidor = Server, Puerto = lPuerto, DatabasePath = DBPath, Usuario = Usuario, Password = Password, RoleName = RolBD });
    }
  }
}
