using System;
using System.Collections.Generic;
using System.Linq;

namespace BrilalinComun
{
  /// <summary>
  /// Sesiones de base de datos abiertas por un usuario, por nombre ("Empresa", ...). Varios nombres
  /// pueden apuntar a la misma sesión.
  /// </summary>
  public class TmspListaSesionesBD
  {
    private readonly Dictionary<string, TmspSesionBD> FSesiones = new Dictionary<string, TmspSesionBD>(StringComparer.OrdinalIgnoreCase);

    public void Agregar(string ANombre, TmspSesionBD ASesion)
    {
      FSesiones[ANombre] = ASesion;
    }

    public TmspSesionBD GetSesion(string ANombre)
    {
      TmspSesionBD lSesion;
      if (!FSesiones.TryGetValue(ANombre, out lSesion))
        throw new TmspException("No hay una sesión abierta con la base de datos " + ANombre + ".", 0, "TmspListaSesionesBD.GetSesion");
      return lSesion;
    }

    /// <summary>Cierra las conexiones de todas las sesiones.</summary>
    public void DesconectarSesiones()
    {
      foreach (var lSesion in FSesiones.Values.Distinct())
        lSesion.Desconectar();
      FSesiones.Clear();
    }
  }
}
