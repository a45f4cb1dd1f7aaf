/*
 * Gets the head-office branch id through a caller-supplied session: the lowest SUCURSAL_ID among
 * rows marked ES_MATRIZ = 'S'.
 */
using System;

namespace BrilalinComun
{
  /// <summary>
  /// Lee las sucursales de la empresa.
  /// </summary>
  public class TmspPersistorSucursal
  {
    private readonly TmspSesionBD FSesionBD;

    public TmspPersistorSucursal(TmspSesionBD ASesionBD)
    {
      FSesionBD = ASesionBD;
    }

    /// <summary>Id de la sucursal matriz.</summary>
    public int RecuperarIdDeMatriz()
    {
      FSesionBD.SetQuery("SELECT MIN(SUCURSAL_ID) FROM SUCURSALES WHERE ES_MATRIZ = 'S'");
      object lId = FSesionBD.EjecutarQueryEscalar();
      // MIN over no matching rows yields NULL, which EjecutarQueryEscalar returns as null, so a
      // missing head office throws.
      if (lId == null)
        throw new TmspException("No hay una sucursal matriz registrada en la empresa.", 0, "TmspPersistorSucursal.RecuperarIdDeMatriz");
      return Convert.ToInt32(lId);
    }
  }
}
