using BrilalinComun;

namespace DorreRel
{
  /// <summary>
  /// Valor del inventario de un artículo hoy, en todos los almacenes, con un método de valuación
  /// (el de costeo de la empresa si no se da otro; el último costo si la empresa no tiene uno).
  /// </summary>
  public class TmspArticuloValorInv
  {
    public TmspArticuloValorInv(int AArticuloId)
    {
      ArticuloId = AArticuloId;
      TipoValuacion = TmspTiposComunesInventarios.ValuacionDeLaEmpresa();
    }

    public int ArticuloId { get; set; }
    public TmspTiposComunesInventarios.TmspTipoValuacion TipoValuacion { get; set; }
    public decimal ValorInventario { get; set; }
  }

  /// <summary>Calcula el valor como la consulta "Inventario actual" de un artículo.</summary>
  public class TmspPersArticuloValorInv : TmspPersistor
  {
    private readonly TmspArticuloValorInv FValorInv;

    public TmspPersArticuloValorInv(TmspArticuloValorInv AValorInv)
    {
      FValorInv = AValorInv;
    }

    public override void Recuperar()
    {
      TmspConsInvValor lConsulta = new TmspConsInvValor
      {
        ArticuloId = FValorInv.ArticuloId,
        TipoConsulta = TmspTiposComunesInventarios.TmspTipoConsultaInventarios.cistArticulo,
        TipoValuacion = (TmspConsInvValor.TmspValuacionConsulta)FValorInv.TipoValuacion
      };
      new TmspPersConsInvValor(new TmspStrtgyConsInvValorArticulo()).ObtenerDatos(lConsulta);
      FValorInv.ValorInventario = lConsulta.TblTotales.Rows.Count == 0 ? 0 : (decimal)lConsulta.TblTotales.Rows[0]["VALOR_TOTAL_INVENTARIO"];
    }
  }
}
