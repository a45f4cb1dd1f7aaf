using System;
using System.Data;
using System.Linq;
using BrilalinComun;
using BrilalinVentas;
using Xunit;

namespace EvbeRix.Tests
{
  /// <summary>
  /// Sales queries (BrilalinVentas) on documents entered here: what counts as a sale (returns,
  /// cancelled documents, exchange rates, point of sale), their scope, filters, breakdowns and
  /// periods, and how their parameters are kept.
  /// </summary>
  [Collection("Empresa")]
  public class VentasTests
  {
    private static bool FDatos;
    private readonly TmspEmpresaPrueba FEmpresa;

    public VentasTests(TmspEmpresaPrueba AEmpresa)
    {
      FEmpresa = AEmpresa;
      if (FDatos)
        return;
      FDatos = true;
      foreach (string lSql in new[]
      {
        "INSERT INTO MONEDAS (MONEDA_ID, NOMBRE) VALUES (501, 'Pesos')",
        "INSERT INTO MONEDAS (MONEDA_ID, NOMBRE) VALUES (502, 'Dólares')",
        "INSERT INTO TIPOS_CLIENTES (TIPO_CLIENTE_ID, NOMBRE) VALUES (511, 'Mayoreo')",
        "INSERT INTO TIPOS_CLIENTES (TIPO_CLIENTE_ID, NOMBRE) VALUES (512, 'Menudeo')",
        "INSERT INTO ZONAS_CLIENTES (ZONA_CLIENTE_ID, NOMBRE) VALUES (521, 'Norte')",
        "INSERT INTO ZONAS_CLIENTES (ZONA_CLIENTE_ID, NOMBRE) VALUES (522, 'Sur')",
        "INSERT INTO GRUPOS_LINEAS (GRUPO_LINEA_ID, NOMBRE) VALUES (531, 'Ferretería')",
        "INSERT INTO LINEAS_ARTICULOS (LINEA_ARTICULO_ID, GRUPO_LINEA_ID, NOMBRE) VALUES (541, 531, 'Tornillos')",
        "INSERT INTO LINEAS_ARTICULOS (LINEA_ARTICULO_ID, GRUPO_LINEA_ID, NOMBRE) VALUES (542, 531, 'Clavos')",
        "INSERT INTO ALMACENES (ALMACEN_ID, NOMBRE) VALUES (551, 'General')",
        "INSERT INTO ALMACENES (ALMACEN_ID, NOMBRE) VALUES (552, 'Sucursal')",
        "INSERT INTO VENDEDORES (VENDEDOR_ID, NOMBRE) VALUES (561, 'Ana')",
        "INSERT INTO VENDEDORES (VENDEDOR_ID, NOMBRE) VALUES (562, 'Luis')",
        "INSERT INTO CLIENTES (CLIENTE_ID, NOMBRE, TIPO_CLIENTE_ID, ZONA_CLIENTE_ID) VALUES (571, 'Acme', 511, 521)",
        "INSERT INTO CLIENTES (CLIENTE_ID, NOMBRE, TIPO_CLIENTE_ID, ZONA_CLIENTE_ID) VALUES (572, 'Beta', 512, 522)",
        "INSERT INTO ARTICULOS (ARTICULO_ID, NOMBRE, LINEA_ARTICULO_ID) VALUES (581, 'Taquete', 541)",
        "INSERT INTO ARTICULOS (ARTICULO_ID, NOMBRE, LINEA_ARTICULO_ID) VALUES (582, 'Remache', 542)"
      })
        FEmpresa.Ejecutar(lSql);
      // Document: id, type, date, client, warehouse, seller, currency, rate, point of sale, cancelled; then its lines.
      Documento(601, "F", "2024-03-10", 571, 551, 561, 501, 1m, "N", "N", (581, 10m, 1000m), (582, 5m, 500m));
      Documento(602, "F", "2024-03-20", 572, 552, 562, 502, 17.5m, "N", "N", (581, 2m, 100m));
      Documento(603, "D", "2024-07-01", 571, 551, 561, 501, 1m, "N", "N", (581, 1m, 100m));
      Documento(604, "F", "2024-08-05", 571, 551, 561, 501, 1m, "N", "S", (582, 100m, 9999m));
      Documento(605, "F", "2024-05-05", 572, 552, 562, 501, 1m, "S", "N", (582, 3m, 300m));
      Documento(606, "F", "2023-03-15", 571, 551, 561, 501, 1m, "N", "N", (581, 4m, 400m));
      Documento(607, "F", "2023-11-11", 572, 552, 562, 501, 1m, "N", "N", (582, 2m, 200m));
    }

    private void Documento(int AId, string ATipo, string AFecha, int ACliente, int AAlmacen, int AVendedor, int AMoneda,
      decimal ATipoCambio, string AEsPdV, string ACancelado, params (int Articulo, decimal Unidades, decimal Importe)[] ARenglones)
    {
      FEmpresa.Ejecutar("INSERT INTO DOCTOS_VE (DOCTO_VE_ID, TIPO_DOCTO, FOLIO, FECHA, CLIENTE_ID, ALMACEN_ID, VENDEDOR_ID, MONEDA_ID, " +
        "TIPO_CAMBIO, ES_PDV, CANCELADO) VALUES (@ID, @TIPO, @FOLIO, @FECHA, @CLIENTE, @ALMACEN, @VENDEDOR, @MONEDA, @TC, @PDV, @CANCELADO)",
        "@ID", AId, "@TIPO", ATipo, "@FOLIO", "A" + AId, "@FECHA", DateTime.Parse(AFecha), "@CLIENTE", ACliente, "@ALMACEN", AAlmacen,
        "@VENDEDOR", AVendedor, "@MONEDA", AMoneda, "@TC", ATipoCambio, "@PDV", AEsPdV, "@CANCELADO", ACancelado);
      int lRenglon = 0;
      foreach (var r in ARenglones)
        FEmpresa.Ejecutar("INSERT INTO DOCTOS_VE_DET (DOCTO_VE_DET_ID, DOCTO_VE_ID, ARTICULO_ID, UNIDADES, PRECIO_TOTAL_NETO) " +
          "VALUES (@ID, @DOCTO, @ARTICULO, @UNIDADES, @IMPORTE)", "@ID", AId * 10 + lRenglon++, "@DOCTO", AId,
          "@ARTICULO", r.Articulo, "@UNIDADES", r.Unidades, "@IMPORTE", r.Importe);
    }

    private static decimal[] Fila(DataTable ATabla, int ARenglon, params string[] AColumnas)
    {
      return AColumnas.Select(c => Convert.ToDecimal(ATabla.Rows[ARenglon][c])).ToArray();
    }

    private static readonly string[] cComparativo = { "VENTA_CANTIDAD_ACTUAL", "VENTA_CANTIDAD_ANTERIOR", "PERC" };

    [Fact]
    public void LasVentasDelAnioSumanFacturasMenosDevolucionesEnMonedaDeLaEmpresaMesPorMes()
    {
      var lConsulta = new TmspConsVentasAnio { Anio = 2024, CompararAnioAnterior = true };
      new TmspPersConsVentasAnio(new TmspStrtgyConsVentasAnioTodas()).ObtenerDatos(lConsulta);

      // March: 1000 + 500 + 100 USD at 17.5, against 400; July: a return of 100; the cancelled August invoice counts for nothing.
      Assert.Equal(new[] { 3450m, 600m, 475m }, Fila(lConsulta.TblTotales, 0, cComparativo));
      Assert.Equal(12, lConsulta.TblDesglose.Rows.Count);
      Assert.Equal("Marzo", lConsulta.TblDesglose.Rows[2]["NOMBRE"]);
      Assert.Equal(new[] { 3250m, 400m, 712.5m }, Fila(lConsulta.TblDesglose, 2, cComparativo));
      Assert.Equal(new[] { -100m, 0m }, Fila(lConsulta.TblDesglose, 6, "VENTA_CANTIDAD_ACTUAL", "VENTA_CANTIDAD_ANTERIOR"));
      Assert.Equal(new[] { 0m, 0m }, Fila(lConsulta.TblDesglose, 7, "VENTA_CANTIDAD_ACTUAL", "VENTA_CANTIDAD_ANTERIOR"));
      Assert.Equal(new[] { 0m, 200m, -100m }, Fila(lConsulta.TblDesglose, 10, cComparativo));

      // Without the comparison the previous year is neither read nor compared.
      lConsulta.CompararAnioAnterior = false;
      lConsulta.IncluirDatosPdV = false;
      new TmspPersConsVentasAnio(new TmspStrtgyConsVentasAnioTodas()).ObtenerDatos(lConsulta);
      Assert.Equal(new[] { 3150m, 0m, 0m }, Fila(lConsulta.TblTotales, 0, cComparativo));

      lConsulta.Anio = 2022;
      new TmspPersConsVentasAnio(new TmspStrtgyConsVentasAnioTodas()).ObtenerDatos(lConsulta);
      Assert.Equal(0, lConsulta.TblTotales.Rows.Count);
    }

    [Fact]
    public void LasVentasDelAnioSeFiltranYSeLimitanAUnClienteOAUnArticulo()
    {
      var lConsulta = new TmspConsVentasAnio { Anio = 2024, CompararAnioAnterior = true, FiltrarConsulta = true,
        TipoFiltro = TmspConsVentasAnio.TmspFiltroConsulta.tpLinea, IdFiltro = 542 };
      new TmspPersConsVentasAnio(new TmspStrtgyConsVentasAnioTodas()).ObtenerDatos(lConsulta);
      Assert.Equal(new[] { 800m, 200m }, Fila(lConsulta.TblTotales, 0, "VENTA_CANTIDAD_ACTUAL", "VENTA_CANTIDAD_ANTERIOR"));

      var lCliente = new TmspConsVentasAnio { Anio = 2024, CompararAnioAnterior = true, ClienteId = 572 };
      new TmspPersConsVentasAnio(new TmspStrtgyConsVentasAnioCliente()).ObtenerDatos(lCliente);
      Assert.Equal(new[] { 2050m, 200m }, Fila(lCliente.TblTotales, 0, "VENTA_CANTIDAD_ACTUAL", "VENTA_CANTIDAD_ANTERIOR"));

      var lArticulo = new TmspConsVentasAnio { Anio = 2024, CompararAnioAnterior = true, ArticuloId = 581,
        TipoDatosConsulta = TmspTiposComunesVentas.TmspTipoDatosConsulta.tdcUnidades };
      new TmspPersConsVentasAnio(new TmspStrtgyConsVentasAnioArticulo()).ObtenerDatos(lArticulo);
      Assert.Equal(new[] { 11m, 4m }, Fila(lArticulo.TblTotales, 0, "VENTA_CANTIDAD_ACTUAL", "VENTA_CANTIDAD_ANTERIOR"));
    }

    [Fact]
    public void LasVentasDeUnPeriodoSeComparanConElAnioAnteriorYSeDesglosan()
    {
      var lConsulta = new TmspConsVentasPorPeriodo
      {
        TipoFiltroPeriodo = TmspConsVentasPorPeriodo.TmspPeriodoReporte.tpOtro,
        FechaInicial = new DateTime(2024, 3, 1), FechaFinal = new DateTime(2024, 3, 31),
        CompararAnioAnterior = true, DesglosarResultados = true,
        TipoDesglose = TmspConsVentasPorPeriodo.TmspDesgloseReporte.tpZonaClientes
      };
      new TmspPersConsVentasPorPeriodo(new TmspStrtgyConsVentasPorPeriodoTodas()).ObtenerDatos(lConsulta);
      Assert.Equal(new[] { 3250m, 400m, 712.5m }, Fila(lConsulta.TblTotales, 0, cComparativo));
      Assert.Equal(new[] { "Sur", "Norte" }, lConsulta.TblDesglose.AsEnumerable().Select(r => r["NOMBRE"]).ToArray());
      Assert.Equal(new[] { 1750m, 0m, 100m }, Fila(lConsulta.TblDesglose, 0, cComparativo));
      Assert.Equal(new[] { 1500m, 400m, 275m }, Fila(lConsulta.TblDesglose, 1, cComparativo));

      lConsulta.DesglosarResultados = false;
      lConsulta.FechaInicial = new DateTime(2024, 2, 1);
      lConsulta.FechaFinal = new DateTime(2024, 2, 29);
      new TmspPersConsVentasPorPeriodo(new TmspStrtgyConsVentasPorPeriodoTodas()).ObtenerDatos(lConsulta);
      Assert.Equal(0, lConsulta.TblTotales.Rows.Count);
      Assert.Equal(0, lConsulta.TblDesglose.Rows.Count);
    }

    [Fact]
    public void LosPeriodosPredefinidosTerminanHoyDelServidor()
    {
      DateTime lHoy = TmspInfoServerBd.GetFechaHoraServer().Date;
      var lConsulta = new TmspConsVentasPorPeriodo { TipoFiltroPeriodo = TmspConsVentasPorPeriodo.TmspPeriodoReporte.tpSemana };
      new TmspPersConsVentasPorPeriodo(new TmspStrtgyConsVentasPorPeriodoTodas()).ObtenerDatos(lConsulta);
      Assert.Equal(lHoy, lConsulta.FechaFinal);
      Assert.Equal(DayOfWeek.Monday, lConsulta.FechaInicial.DayOfWeek);
      Assert.InRange((lHoy - lConsulta.FechaInicial).Days, 0, 6);

      var lMayores = new TmspConsVentasMayores { TipoFiltroPeriodo = TmspConsVentasMayores.TmspPeriodoConsulta.pcAño };
      new TmspPersConsVentasMayores(new TmspStrtgyConsVentasMayoresTodas()).ObtenerDatos(lMayores);
      Assert.Equal(new DateTime(lHoy.Year, 1, 1), lMayores.FechaInicial);
      Assert.Equal(lHoy, lMayores.FechaFinal);
    }

    [Fact]
    public void LasMayoresVentasDanLosPrimerosElementosConSuParteDelTotal()
    {
      var lConsulta = new TmspConsVentasMayores
      {
        TipoFiltroPeriodo = TmspConsVentasMayores.TmspPeriodoConsulta.pcOtro,
        FechaInicial = new DateTime(2024, 1, 1), FechaFinal = new DateTime(2024, 12, 31),
        TipoDesglose = TmspConsVentasMayores.TmspDesgloseConsulta.dcLineaArticulos, NumMaximoElementos = 1
      };
      new TmspPersConsVentasMayores(new TmspStrtgyConsVentasMayoresTodas()).ObtenerDatos(lConsulta);
      Assert.Equal(1, lConsulta.TblDesglose.Rows.Count);
      Assert.Equal("Tornillos", lConsulta.TblDesglose.Rows[0]["NOMBRE"]);
      Assert.Equal(new[] { 2650m, 76.81m }, Fila(lConsulta.TblDesglose, 0, "VENTA_CANTIDAD", "PERC"));
      Assert.Equal(new[] { 3450m, 2650m, 76.81m }, Fila(lConsulta.TblTotales, 0, "CANTIDAD_TOTAL", "CANTIDAD_N_ELEMENTOS", "PERC"));

      lConsulta.TipoDesglose = TmspConsVentasMayores.TmspDesgloseConsulta.dcVendedor;
      lConsulta.NumMaximoElementos = 10;
      lConsulta.ClienteId = 571;
      new TmspPersConsVentasMayores(new TmspStrtgyConsVentasMayoresCliente()).ObtenerDatos(lConsulta);
      Assert.Equal(new object[] { "Ana" }, lConsulta.TblDesglose.AsEnumerable().Select(r => r["NOMBRE"]).ToArray());
      Assert.Equal(new[] { 1400m, 1400m, 100m }, Fila(lConsulta.TblTotales, 0, "CANTIDAD_TOTAL", "CANTIDAD_N_ELEMENTOS", "PERC"));
    }

    [Fact]
    public void CadaAlcanceGuardaSuUltimaConsultaAparteYLasFavoritasSeComparten()
    {
      var lTodas = new TmspPersConsVentasMayores(new TmspStrtgyConsVentasMayoresTodas());
      var lCliente = new TmspPersConsVentasMayores(new TmspStrtgyConsVentasMayoresCliente());
      lTodas.Guardar(new TmspConsVentasMayores { Id = TmspPersConsulta.cIdConsultaPredefinida, NumMaximoElementos = 7,
        TipoFiltroPeriodo = TmspConsVentasMayores.TmspPeriodoConsulta.pcAño,
        TipoConsulta = TmspTiposComunesVentas.TmspTipoConsultaVentas.tcTodos });
      Assert.Null(lCliente.Recuperar(TmspPersConsulta.cIdConsultaPredefinida));

      var lLeida = (TmspConsVentasMayores)lTodas.Recuperar(TmspPersConsulta.cIdConsultaPredefinida);
      Assert.Equal(7, lLeida.NumMaximoElementos);
      Assert.Equal(TmspConsVentasMayores.TmspPeriodoConsulta.pcAño, lLeida.TipoFiltroPeriodo);
      Assert.Equal(TmspTiposComunesVentas.TmspTipoConsultaVentas.tcvVendieronoCompraron, lLeida.TipoConsulta);

      // A favourite made from a client's query opens from the menu whatever the scope at hand.
      var lFavorita = new TmspConsVentasMayores { Id = Guid.NewGuid(), NombreConsultaFavorita = "De un cliente", ClienteId = 571 };
      lCliente.Guardar(lFavorita);
      Assert.Equal(571, ((TmspConsVentasMayores)lTodas.Recuperar(lFavorita.Id)).ClienteId);
    }
  }
}
