using System;
using System.Collections.Generic;
using System.Data;
using BrilalinComun;
using DorreRel;

namespace BrilalinCompras
{
  /// <summary>
  /// Compras de un artículo, de las compras no canceladas (DOCTOS_CM, DOCTOS_CM_DET).
  /// </summary>
  public class TmspCompras : TmspPersistor
  {
    public TmspCompras()
    {
      FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
    }

    /// <summary>
    /// La última compra del artículo a cada proveedor, de la más reciente a la más antigua; con
    /// AUltimosMeses mayor que 0, sólo las de esos últimos meses. Columnas: NOMBRE y PROVEEDOR_ID
    /// del proveedor, FECHA_COM, PRECIO_UNITARIO (por unidad de venta) y PCTJE_DSCTO, MONEDA (su
    /// símbolo), APLICA_POL_DSCTO ('S' si el proveedor tenía políticas de descuento por volumen del
    /// artículo vigentes ese día), UNIDAD_COMPRA, CONTENIDO_UMED (unidades de venta que trae),
    /// PRECIO_UNIDAD_COMPRA y UNIDAD_VENTA.
    /// </summary>
    public DataTable GetUltimasCompras(TmspBoArticulo AArticulo, int AUltimosMeses)
    {
      DateTime lDesde = AUltimosMeses > 0 ? TmspInfoServerBd.GetFechaHoraServer().Date.AddMonths(-AUltimosMeses) : new DateTime(1900, 1, 1);
      FSesionBD.SetQuery("SELECT P.NOMBRE, D.PROVEEDOR_ID, D.FECHA AS FECHA_COM, DD.PRECIO_UNITARIO, DD.PCTJE_DSCTO, M.SIMBOLO AS MONEDA,"
        + " IIF(EXISTS (SELECT 1 FROM POLITICAS_DSCTOS_VIG_CM(DD.ARTICULO_ID, D.PROVEEDOR_ID, D.FECHA)), 'S', 'N') AS APLICA_POL_DSCTO,"
        + " COALESCE(DD.UNIDAD_COMPRA, A.UNIDAD_VENTA) AS UNIDAD_COMPRA, DD.CONTENIDO_UMED,"
        + " CAST(DD.PRECIO_UNITARIO * DD.CONTENIDO_UMED AS NUMERIC(18,6)) AS PRECIO_UNIDAD_COMPRA, A.UNIDAD_VENTA"
        + " FROM DOCTOS_CM D JOIN DOCTOS_CM_DET DD ON DD.DOCTO_CM_ID = D.DOCTO_CM_ID"
        + " JOIN PROVEEDORES P ON P.PROVEEDOR_ID = D.PROVEEDOR_ID JOIN ARTICULOS A ON A.ARTICULO_ID = DD.ARTICULO_ID"
        + " LEFT JOIN MONEDAS M ON M.MONEDA_ID = COALESCE(D.MONEDA_ID, (SELECT MIN(MONEDA_ID) FROM MONEDAS WHERE ES_LOCAL = 'S'))"
        + " WHERE DD.ARTICULO_ID = @ARTICULO_ID AND D.CANCELADO = 'N' AND D.FECHA >= @FECHA_INI"
        + " AND DD.DOCTO_CM_DET_ID = (SELECT FIRST 1 U.DOCTO_CM_DET_ID FROM DOCTOS_CM C JOIN DOCTOS_CM_DET U ON U.DOCTO_CM_ID = C.DOCTO_CM_ID"
        + "   WHERE C.PROVEEDOR_ID = D.PROVEEDOR_ID AND U.ARTICULO_ID = DD.ARTICULO_ID AND C.CANCELADO = 'N'"
        + "   ORDER BY C.FECHA DESC, C.DOCTO_CM_ID DESC, U.DOCTO_CM_DET_ID DESC)"
        + " ORDER BY D.FECHA DESC, D.DOCTO_CM_ID DESC");
      FSesionBD.SetQueryParamAsId("ARTICULO_ID", AArticulo.Id);
      FSesionBD.SetQueryParam("FECHA_INI", lDesde);
      return FSesionBD.EjecutarQueryVista();
    }

    public bool ExistenComprasDelArticulo(TmspBoArticulo AArticulo)
    {
      FSesionBD.SetQuery("SELECT COUNT(*) FROM DOCTOS_CM D JOIN DOCTOS_CM_DET DD ON DD.DOCTO_CM_ID = D.DOCTO_CM_ID"
        + " WHERE DD.ARTICULO_ID = @ARTICULO_ID AND D.CANCELADO = 'N'");
      FSesionBD.SetQueryParamAsId("ARTICULO_ID", AArticulo.Id);
      return Convert.ToInt32(FSesionBD.EjecutarQueryEscalar()) > 0;
    }
  }

  /// <summary>Política de descuento por volumen de un proveedor.</summary>
  public class TmspPoliticaVigCM
  {
    public int Id { get; set; }
    public string Nombre { get; set; }
  }

  /// <summary>Escalón de una política por volumen: desde Unidades compradas, PctjeDscto de descuento.</summary>
  public class TmspPoliticaVigDetCM
  {
    public decimal Unidades { get; set; }
    public decimal PctjeDscto { get; set; }
  }

  /// <summary>
  /// Políticas de descuento por volumen del proveedor ProveedorId para el Articulo vigentes en la
  /// Fecha (procedimiento POLITICAS_DSCTOS_VIG_CM), y el detalle de una política.
  /// </summary>
  public class TmspPoliticasDesctosVigentesSpCM : TmspPersistor
  {
    private List<TmspPoliticaVigCM> FPoliticasVigentesVol;

    public TmspPoliticasDesctosVigentesSpCM()
    {
      FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
    }

    public TmspBoArticulo Articulo { get; set; }
    public int ProveedorId { get; set; }
    public DateTime Fecha { get; set; }

    /// <summary>Se leen la primera vez que se piden, por nombre.</summary>
    public List<TmspPoliticaVigCM> PoliticasVigentesVol
    {
      get
      {
        if (FPoliticasVigentesVol == null)
        {
          FSesionBD.SetQuery("SELECT POLITICA_DSCTO_CM_ID, NOMBRE FROM POLITICAS_DSCTOS_VIG_CM(@ARTICULO_ID, @PROVEEDOR_ID, @FECHA)");
          FSesionBD.SetQueryParamAsId("ARTICULO_ID", Articulo.Id);
          FSesionBD.SetQueryParamAsId("PROVEEDOR_ID", ProveedorId);
          FSesionBD.SetQueryParam("FECHA", Fecha);
          FPoliticasVigentesVol = new List<TmspPoliticaVigCM>();
          foreach (DataRow lRenglon in FSesionBD.EjecutarQueryVista().Rows)
            FPoliticasVigentesVol.Add(new TmspPoliticaVigCM { Id = (int)lRenglon["POLITICA_DSCTO_CM_ID"], Nombre = lRenglon["NOMBRE"].ToString() });
        }
        return FPoliticasVigentesVol;
      }
    }

    /// <summary>Los escalones de la política, de menos a más unidades.</summary>
    public List<TmspPoliticaVigDetCM> ObtenerDetallePoliticaVolumen(int APoliticaId)
    {
      FSesionBD.SetQuery("SELECT UNIDADES, PCTJE_DSCTO FROM POLITICAS_DSCTOS_CM_DET WHERE POLITICA_DSCTO_CM_ID = @POLITICA_ID ORDER BY UNIDADES");
      FSesionBD.SetQueryParamAsId("POLITICA_ID", APoliticaId);
      var lDetalle = new List<TmspPoliticaVigDetCM>();
      foreach (DataRow lRenglon in FSesionBD.EjecutarQueryVista().Rows)
        lDetalle.Add(new TmspPoliticaVigDetCM { Unidades = (decimal)lRenglon["UNIDADES"], PctjeDscto = (decimal)lRenglon["PCTJE_DSCTO"] });
      return lDetalle;
    }
  }
}
