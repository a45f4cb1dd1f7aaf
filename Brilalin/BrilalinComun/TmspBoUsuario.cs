namespace BrilalinComun
{
  /// <summary>
  /// Usuario que entró al sistema: el usuario del servidor de base de datos y su registro en la
  /// tabla USUARIOS de la empresa.
  /// </summary>
  public class TmspBoUsuario
  {
    public int Id { get; set; }

    public string Nombre { get; set; }
  }
}
