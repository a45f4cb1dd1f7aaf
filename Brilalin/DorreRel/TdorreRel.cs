using System;
using System.Collections.Generic;
using System.Data;
using BrilalinComun;

namespace DorreRel
{
  /// <summary>
  /// Existencias de los artículos.
  /// </summary>
  public class TdorreRel : TmspPersistorInventarios
  {
    /// <summary>
    /// Un renglón por almacén, por nombre: NOMBRE, EXISTENCIA (la disponible; de un juego, los que
    /// se pueden armar con sus componentes), UNIDADES_POR_RECIBIR (pedidos de compra pendientes) y
    /// UNIDADES_POR_SURTIR (pedidos de venta pendientes). ASoloConExistencia deja sólo los almacenes
    /// con existencia.
    /// </summary>
    public DataTable GetExistenciaDisp(TmspBoArticulo AArticulo, bool ASoloConExistencia)
    {
      FSesionBD.SetQuery("SELECT ALMACEN_ID, NOMBRE FROM ALMACENES ORDER BY NOMBRE");
      DataTable lAlmacenes = FSesionBD.EjecutarQueryVista(), lExistencias = new DataTable { Columns = { "NOMBRE",
        { "EXISTENCIA", typeof(decimal) }, { "UNIDADES_POR_RECIBIR", typeof(decimal) }, { "UNIDADES_POR_SURTIR", typeof(decimal) } } };
      foreach (DataRow lAlmacen in lAlmacenes.Rows)
      {
        int lId = (int)lAlmacen["ALMACEN_ID"];
        double lExistencia = AArticulo.EsJuego ? GetEnsamblesMaximos(AArticulo.Id, lId) : GetExistenciaDisponible(AArticulo.Id, lId);
        if (!ASoloConExistencia || lExistencia != 0)
          lExistencias.Rows.Add(lAlmacen["NOMBRE"], lExistencia, GetUnidadesPorRecibir(AArticulo.Id, lId, DateTime.Today),
            GetUnidadesPorSurtir(AArticulo.Id, lId, DateTime.Today));
      }
      return lExistencias;
    }

    /// <summary>La existencia disponible del artículo en todos los almacenes: la suma de GetExistenciaDisp.</summary>
    public decimal GetExistenciaDispTodoAlmacen(TmspBoArticulo AArticulo)
    {
      decimal lExistencia = 0;
      foreach (DataRow lRenglon in GetExistenciaDisp(AArticulo, false).Rows)
        lExistencia += (decimal)lRenglon["EXISTENCIA"];
      return lExistencia;
    }
  }

  /// <summary>Lista de precios de la empresa; ID_INTERNO "L" es la de precio de lista.</summary>
  public class TmspBoPrecioEmpresa : TmspObjetoDeNegocio
  {
    public string Nombre { get; set; }
    public string IdInterno { get; set; }
  }

  /// <summary>Precio de un artículo en una lista de precios, en una moneda.</summary>
  public class TmspBoPrecio : TmspObjetoDeNegocio
  {
    public TmspBoPrecioEmpresa PrecioEmpresa { get; set; }
    public decimal Importe { get; set; }
    public TmspBoMoneda Moneda { get; set; }

    public string PrecioEmpresaStr
    {
      get { return PrecioEmpresa.Nombre; }
    }

    public string SimboloMonedaStr
    {
      get { return Moneda.Simbolo; }
    }
  }

  /// <summary>Los precios de un artículo.</summary>
  public class TmspPrecioArticulo : TmspPersistor
  {
    private readonly TmspBoArticulo FArticulo;

    public TmspPrecioArticulo(TmspBoArticulo AArticulo)
    {
      FArticulo = AArticulo;
      FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
    }

    /// <summary>Un precio por cada lista de precios que tiene el artículo, en el orden de las listas.</summary>
    public List<TmspBoPrecio> ObtenerPrecios()
    {
      FSesionBD.SetQuery("SELECT P.PRECIO_EMPRESA_ID, P.NOMBRE, P.ID_INTERNO, A.PRECIO, M.MONEDA_ID, M.NOMBRE AS MONEDA, M.SIMBOLO"
        + " FROM PRECIOS_ARTICULOS A JOIN PRECIOS_EMPRESA P ON P.PRECIO_EMPRESA_ID = A.PRECIO_EMPRESA_ID"
        + " JOIN MONEDAS M ON M.MONEDA_ID = A.MONEDA_ID WHERE A.ARTICULO_ID = @ARTICULO_ID ORDER BY P.PRECIO_EMPRESA_ID");
      FSesionBD.SetQueryParamAsId("ARTICULO_ID", FArticulo.Id);
      var lPrecios = new List<TmspBoPrecio>();
      foreach (DataRow lRenglon in FSesionBD.EjecutarQueryVista().Rows)
        lPrecios.Add(new TmspBoPrecio
        {
          PrecioEmpresa = new TmspBoPrecioEmpresa
          {
            Id = (int)lRenglon["PRECIO_EMPRESA_ID"], Nombre = lRenglon["NOMBRE"].ToString(), IdInterno = lRenglon["ID_INTERNO"].ToString()
          },
          Importe = (decimal)lRenglon["PRECIO"],
          Moneda = new TmspBoMoneda { Id = (int)lRenglon["MONEDA_ID"], Nombre = lRenglon["MONEDA"].ToString(), Simbolo = lRenglon["SIMBOLO"].ToString() }
        });
      return lPrecios;
    }
  }
}
