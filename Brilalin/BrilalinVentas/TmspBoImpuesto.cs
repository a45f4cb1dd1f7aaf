/*
 * Reads a tax's percentage from IMPUESTOS by Id, using a session the caller provides.
 */
using System;
using BrilalinComun;

namespace BrilalinVentas
{
  /// <summary>
  /// Impuesto (IVA, retenciones) con su porcentaje.
  /// </summary>
  public class TmspBoImpuesto : TmspObjetoDeNegocio
  {
    public decimal PctjeImpuesto { get; set; }
  }

  /// <summary>
  /// Lee un impuesto de la tabla IMPUESTOS.
  /// </summary>
  public class TmspPersistorImpuesto : TmspPersistor
  {
    private readonly TmspBoImpuesto FImpuesto;

    public TmspPersistorImpuesto(TmspBoImpuesto AImpuesto, TmspSesionBD ASesionBD)
    {
      FImpuesto = AImpuesto;
      FSesionBD = ASesionBD;
    }

    public override void Recuperar()
    {
      FSesionBD.SetQuery("SELECT PCTJE_IMPUESTO FROM IMPUESTOS WHERE IMPUESTO_ID = @IMPUESTO_ID");
      FSesionBD.SetQueryParamAsId("IMPUESTO_ID", FImpuesto.Id);
      object lPorcentaje = FSesionBD.EjecutarQueryEscalar();
      // A null scalar (no row for that Id) sets the percentage to 0 and marks the tax as new. A
      // found value, such as 16, is converted to decimal and clears EsNuevo.
      FImpuesto.PctjeImpuesto = lPorcentaje == null ? 0 : Convert.ToDecimal(lPorcentaje);
      FImpuesto.EsNuevo = lPorcentaje == null;
    }
  }
}
