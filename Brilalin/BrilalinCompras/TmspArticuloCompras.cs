using System;
using BrilalinComun;
using DorreRel;

namespace BrilalinCompras
{
  /// <summary>
  /// Compras de un artículo entre dos fechas, en moneda nacional, como las cuentan las consultas
  /// de compras (VISTA_COMPRAS).
  /// </summary>
  public class TmspArticuloCompras
  {
    public TmspArticuloCompras(int AArticuloId)
    {
      ArticuloId = AArticuloId;
    }

    public int ArticuloId { get; set; }
    public DateTime FechaInicial { get; set; }
    public DateTime FechaFinal { get; set; }
    public TmspTiposComunesInventarios.TmspTipoCompra TipoCompra { get; set; }
    public decimal ImporteCompras { get; set; }
  }

  /// <summary>Lee el importe de las compras de un artículo.</summary>
  public class TmspPersArticuloCompras : TmspPersistor
  {
    private readonly TmspArticuloCompras FCompras;

    public TmspPersArticuloCompras(TmspArticuloCompras ACompras)
    {
      FCompras = ACompras;
      FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
    }

    public override void Recuperar()
    {
      FSesionBD.SetQuery("SELECT COALESCE(SUM(IMPORTE), 0) FROM VISTA_COMPRAS WHERE ARTICULO_ID = @ARTICULO_ID AND FECHA BETWEEN @FECHA_INI AND @FECHA_FIN");
      FSesionBD.SetQueryParamAsId("ARTICULO_ID", FCompras.ArticuloId);
      FSesionBD.SetQueryParam("FECHA_INI", FCompras.FechaInicial.Date);
      FSesionBD.SetQueryParam("FECHA_FIN", FCompras.FechaFinal.Date);
      FCompras.ImporteCompras = Convert.ToDecimal(FSesionBD.EjecutarQueryEscalar());
    }
  }
}
