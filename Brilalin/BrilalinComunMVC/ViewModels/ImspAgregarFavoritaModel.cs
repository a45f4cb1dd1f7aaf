namespace BrilalinComunMVC.ViewModels
{
  /// <summary>
  /// Modelo de la vista "Agregar a favoritas" de una consulta.
  /// </summary>
  public interface ImspAgregarFavoritaModel
  {
    bool ErrorVisible { get; }
    string ErrorHtml { get; }
    string NombreFavorita { get; set; }
    string TituloPagina { get; set; }
  }
}
