namespace BrilalinComunMVC.ViewModels
{
  /// <summary>
  /// Datos "Acerca de" de la aplicación.
  /// </summary>
  public interface ImspModeloAcercaDe
  {
    string Licencias { get; set; }
    string Serie { get; set; }
    string Tipo { get; set; }
    string Version { get; set; }
  }
}
