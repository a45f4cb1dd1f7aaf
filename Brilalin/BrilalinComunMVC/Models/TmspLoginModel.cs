using System.Collections.Generic;
using BrilalinComunMVC.ViewModels;

namespace BrilalinComunMVC.Models
{
  /// <summary>
  /// Datos de la página de entrada: conexión, usuario, contraseña y, en el segundo paso, la base de
  /// datos de la empresa.
  /// </summary>
  public class TmspLoginModel : TmspViewModel
  {
    public TmspLoginModel()
    {
      Conexiones = new List<string>();
      BasesDatos = new Dictionary<int, string>();
    }

    public string Titulo { get; set; }
    public bool MostrarConexiones { get; set; }
    public List<string> Conexiones { get; set; }
    public string Conexion { get; set; }
    public string Usuario { get; set; }
    public string Password { get; set; }
    public string ErrorUsuario { get; set; }
    public string ErrorPassword { get; set; }

    /// <summary>Verdadero en el paso en que se elige la base de datos.</summary>
    public bool SeleccionarBaseDatos { get; set; }
    public Dictionary<int, string> BasesDatos { get; set; }
    public int BaseDatosId { get; set; }
  }
}
