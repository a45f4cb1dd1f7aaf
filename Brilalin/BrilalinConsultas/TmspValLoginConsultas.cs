using System.Collections;
using System.Web;
using BrilalinComun;
using BrilalinComunMVC;

namespace BrilalinConsultas
{
  /// <summary>
  /// Validaciones de la aplicación de consultas al entrar: deja en Session["ListasSeleccion"] las
  /// listas de selección por las que se pueden filtrar y analizar las consultas.
  /// </summary>
  public class TmspValLoginConsultas : ImspValidacionesLoginApp
  {
    private static readonly string[] cListasSeleccion =
    {
      "Línea de artículos", "Grupo de líneas", "Almacén", "Artículo",
      "Tipo de clientes", "Zona de clientes", "Cliente", "Vendedor",
      "Tipo de proveedor", "Proveedor", "Bancos", "Tipo de cuenta bancaria"
    };

    public void ValidarLogin(TmspBoUsuario AUsuario, HttpSessionStateBase ASesionWeb)
    {
      ASesionWeb["ListasSeleccion"] = new ArrayList(cListasSeleccion);
    }
  }
}
