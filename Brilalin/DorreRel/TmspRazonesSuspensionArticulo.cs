using System.Collections.Generic;

namespace DorreRel
{
  /// <summary>
  /// Razones por las que un artículo está suspendido.
  /// </summary>
  public class TmspRazonesSuspensionArticulo
  {
    /// <summary>Su suspensión (estatus "S" o "R") y la causa anotada; vacía si no está suspendido.</summary>
    public List<string> RazonesSuspensionArticulo(TmspBoArticulo AArticulo)
    {
      List<string> lRazones = new List<string>();
      if (!AArticulo.Suspendido)
        return lRazones;
      lRazones.Add("Artículo suspendido.");
      if (!string.IsNullOrEmpty(AArticulo.CausaSusp))
        lRazones.Add(AArticulo.CausaSusp);
      return lRazones;
    }
  }
}
