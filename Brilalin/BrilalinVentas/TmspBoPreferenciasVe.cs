using BrilalinComun;

namespace BrilalinVentas
{
  /// <summary>
  /// Preferencias de ventas de la empresa; como política de crédito de los clientes dice si se
  /// verifica su límite de crédito (y por tanto si su crédito disponible cuenta).
  /// </summary>
  public class TmspBoPreferenciasVe : TmspObjetoDeNegocio
  {
    public TmspBoPreferenciasVe()
    {
      Persistor = new TmspPersPreferenciasVe(this);
    }

    public bool VerificarLimiteCredito { get; set; }
  }

  /// <summary>
  /// Lee las preferencias de ventas de las opciones de la empresa (\PreferenciasEmpresa); sin
  /// la opción guardada, el límite de crédito se verifica.
  /// </summary>
  public class TmspPersPreferenciasVe : TmspPersistor
  {
    private readonly TmspBoPreferenciasVe FPreferencias;

    public TmspPersPreferenciasVe(TmspBoPreferenciasVe APreferencias)
    {
      FPreferencias = APreferencias;
      FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
    }

    public override void Recuperar()
    {
      TmspOpcion lOpcion = new TmspOpcion(@"\PreferenciasEmpresa", "VERIFICAR_LIMITE_CREDITO") { ValorString = "S" };
      new TmspPersistorOpcion(FSesionBD).Recuperar(lOpcion);
      FPreferencias.VerificarLimiteCredito = TmspOpcion.OpcStrToBool(lOpcion.ValorString);
      FPreferencias.EsNuevo = false;
    }
  }
}
