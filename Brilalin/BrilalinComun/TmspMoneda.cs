using System;

namespace BrilalinComun
{
  /// <summary>
  /// Moneda de la empresa (tabla MONEDAS): su nombre, su símbolo y si es la moneda local.
  /// </summary>
  public class TmspBoMoneda : TmspObjetoDeNegocio
  {
    public TmspBoMoneda()
    {
      Persistor = new TmspPersistorMoneda(this);
      Inicializar();
    }

    public string Nombre { get; set; }
    public string Simbolo { get; set; }
    public bool EsMonedaLocal { get; set; }

    /// <summary>Lee la moneda AId.</summary>
    public void Recuperar(int AId, bool ALazyMode)
    {
      Id = AId;
      Recuperar(ALazyMode);
    }

    public override void Inicializar()
    {
      base.Inicializar();
      Nombre = string.Empty;
      Simbolo = string.Empty;
      EsMonedaLocal = false;
    }
  }

  /// <summary>
  /// Lee una moneda por su Id; si no existe la deja con sus valores iniciales.
  /// </summary>
  public class TmspPersistorMoneda : TmspPersistor
  {
    private readonly TmspBoMoneda FMoneda;

    public TmspPersistorMoneda(TmspBoMoneda AMoneda)
    {
      FMoneda = AMoneda;
      FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
    }

    public override void Recuperar()
    {
      FSesionBD.SetQuery("SELECT NOMBRE, SIMBOLO, ES_LOCAL FROM MONEDAS WHERE MONEDA_ID = @MONEDA_ID");
      FSesionBD.SetQueryParamAsId("MONEDA_ID", FMoneda.Id);
      var lLector = FSesionBD.EjecutarQuery();
      try
      {
        FMoneda.EsNuevo = !lLector.Read();
        if (FMoneda.EsNuevo)
          return;
        FMoneda.Nombre = lLector["NOMBRE"].ToString();
        FMoneda.Simbolo = lLector["SIMBOLO"].ToString();
        FMoneda.EsMonedaLocal = TmspOpcion.OpcStrToBool(lLector["ES_LOCAL"].ToString());
      }
      finally
      {
        lLector.Close();
      }
    }
  }

  /// <summary>
  /// Consultas sueltas de la empresa.
  /// </summary>
  public class TmspPersistorMisc : TmspPersistor
  {
    public TmspPersistorMisc()
    {
      FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
    }

    /// <summary>Id de la moneda local de la empresa (0 si no hay una marcada).</summary>
    public int GetMonedaLocalId()
    {
      FSesionBD.SetQuery("SELECT FIRST 1 MONEDA_ID FROM MONEDAS WHERE ES_LOCAL = @ES_LOCAL ORDER BY MONEDA_ID");
      FSesionBD.SetQueryParam("ES_LOCAL", 'S');
      return Convert.ToInt32(FSesionBD.EjecutarQueryEscalar() ?? 0);
    }
  }

  /// <summary>
  /// Lista de selección de las monedas: MONEDA_ID, NOMBRE y ES_PREDET (la que se propone).
  /// </summary>
  public class TmspListaDeSeleccionMonedas : TmspListaDeSeleccion
  {
    public TmspListaDeSeleccionMonedas()
    {
      FQueryBusqueda = "SELECT MONEDA_ID, NOMBRE, ES_PREDET FROM MONEDAS ORDER BY NOMBRE";
      FLlavePrimaria = "MONEDA_ID";
    }
  }
}
