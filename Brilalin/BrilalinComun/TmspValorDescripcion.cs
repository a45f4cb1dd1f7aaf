namespace BrilalinComun
{
  /// <summary>
  /// Un valor con su descripción (para listas).
  /// </summary>
  public class TmspValorDescripcion
  {
    public TmspValorDescripcion(string AValor, string ADescripcion)
    {
      Valor = AValor;
      Descripcion = ADescripcion;
    }

    public string Valor { get; set; }

    public string Descripcion { get; set; }
  }
}
