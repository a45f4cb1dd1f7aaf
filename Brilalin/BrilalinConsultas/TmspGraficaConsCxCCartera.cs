namespace BrilalinConsultas
{
  /// <summary>
  /// Gráficas del análisis de cartera de clientes: las del análisis de cuentas por pagar (sus tablas
  /// tienen las mismas columnas de vencido y por vencer) con el título de cuentas por cobrar.
  /// </summary>
  public class TmspGraficaConsCxCCartera : TmspGraficaConsCxPAnalisis
  {
    protected override string TituloTotales
    {
      get { return "Saldo de cuentas por cobrar"; }
    }
  }
}
