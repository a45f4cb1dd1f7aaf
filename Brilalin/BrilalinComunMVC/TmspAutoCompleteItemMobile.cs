namespace BrilalinComunMVC
{
  /// <summary>
  /// Una opción del cuadro de búsqueda de las fichas, como se entrega en JSON: el id del elemento
  /// (value) y el texto que se muestra (label).
  /// </summary>
  public class TmspAutoCompleteItemMobile
  {
    public string value { get; set; }

    public string label { get; set; }
  }
}
