using System;
using System.Data;

namespace BrilalinComunWeb
{
  /// <summary>
  /// Divide los renglones de una tabla en páginas.
  /// </summary>
  public class TmspPaginadorDataTable
  {
    /// <summary>
    /// Regresa los renglones de la página APagina (la primera es 1). Una página fuera de rango se
    /// ajusta a la primera o a la última; APaginaActual regresa la página entregada.
    /// </summary>
    public DataTable ObtenerPaginaDataTable(int APagina, DataTable ADatos, int ANumRegistrosPorPag, out int ATotalPaginas, out int APaginaActual)
    {
      int lPorPagina = Math.Max(1, ANumRegistrosPorPag);
      int lRenglones = ADatos.Rows.Count;
      ATotalPaginas = (int)Math.Ceiling(lRenglones / (double)lPorPagina);
      APaginaActual = Math.Max(1, Math.Min(APagina, Math.Max(1, ATotalPaginas)));

      var lPagina = ADatos.Clone();
      long lInicio = (long)(APaginaActual - 1) * lPorPagina;
      for (long i = lInicio; i < lRenglones && i < lInicio + lPorPagina; i++)
        lPagina.ImportRow(ADatos.Rows[(int)i]);
      return lPagina;
    }
  }
}
