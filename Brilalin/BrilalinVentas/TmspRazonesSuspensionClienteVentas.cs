using System.Collections.Generic;
using BrilalinCxc;

namespace BrilalinVentas
{
  /// <summary>
  /// Razones por las que un cliente no puede venderse.
  /// </summary>
  public class TmspRazonesSuspensionClienteVentas
  {
    /// <summary>Su suspensión y la causa anotada en el cliente; vacía si no está suspendido.</summary>
    public List<string> RazonesSuspensionCliente(TmspBoCliente ACliente)
    {
      List<string> lRazones = new List<string>();
      if (!ACliente.SuspendidoVentas)
        return lRazones;
      lRazones.Add("Cliente suspendido de ventas.");
      if (!string.IsNullOrEmpty(ACliente.CausaSusp))
        lRazones.Add(ACliente.CausaSusp);
      return lRazones;
    }
  }
}
