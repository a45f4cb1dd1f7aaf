/*
 * Checks stock figures of TmspPersistorInventarios against rows written straight into the tables
 * by SQL. An article gets an entry, an exit and an order line, and from these the persistor must
 * derive available stock, units to receive and units to dispatch.
 */
using System;
using DorreRel;
using Xunit;

namespace EvbeRix.Tests
{
  /// <summary>Inventory (DorreRel): stock figures through TmspPersistorInventarios.</summary>
  [Collection("Empresa")]
  public class InventariosTests
  {
    private readonly TmspEmpresaPrueba FEmpresa;

    public InventariosTests(TmspEmpresaPrueba AEmpresa)
    {
      FEmpresa = AEmpresa;
    }

    /// <summary>
    /// UPDATE OR INSERT lets the line and key role already exist, but the article and its key are
    /// plain inserts, so each AId works once per database.
    /// </summary>
    private int NuevoArticulo(int AId, string ANombre, string AClave)
    {
      FEmpresa.Ejecutar("UPDATE OR INSERT INTO LINEAS_ARTICULOS (LINEA_ARTICULO_ID, GRUPO_LINEA_ID) VALUES (@L, @G)", ("L", 5), ("G", 9));
      FEmpresa.Ejecutar("UPDATE OR INSERT INTO ROLES_CLAVES_ARTICULOS (ROL_CLAVE_ART_ID, ES_PPAL) VALUES (1, 'S')");
      FEmpresa.Ejecutar("INSERT INTO ARTICULOS (ARTICULO_ID, NOMBRE, UNIDAD_VENTA, LINEA_ARTICULO_ID) VALUES (@ID, @NOMBRE, 'PZA', 5)", ("ID", AId), ("NOMBRE", ANombre));
      FEmpresa.Ejecutar("INSERT INTO CLAVES_ARTICULOS (ARTICULO_ID, ROL_CLAVE_ART_ID, CLAVE_ARTICULO) VALUES (@ID, 1, @CLAVE)", ("ID", AId), ("CLAVE", AClave));
      return AId;
    }

    [Fact]
    public void LasExistenciasYLosPendientesSeCalculanDeLosMovimientos()
    {
      int lId = NuevoArticulo(1004, "Taladro", "TAL-04");
      var lHoy = DateTime.Today;
      FEmpresa.Ejecutar("INSERT INTO MOVTOS_IN (MOVTO_IN_ID, ARTICULO_ID, ALMACEN_ID, FECHA, NATURALEZA, UNIDADES) VALUES (1, @ID, 1, @F, 'E', 10)", ("ID", lId), ("F", lHoy));
      FEmpresa.Ejecutar("INSERT INTO MOVTOS_IN (MOVTO_IN_ID, ARTICULO_ID, ALMACEN_ID, FECHA, NATURALEZA, UNIDADES) VALUES (2, @ID, 1, @F, 'S', 3)", ("ID", lId), ("F", lHoy));
      FEmpresa.Ejecutar("INSERT INTO PEDIDOS_DET (PEDIDO_DET_ID, PEDIDO_ID, TIPO, ARTICULO_ID, ALMACEN_ID, FECHA, UNIDADES, UNIDADES_ATENDIDAS) VALUES (1, 1, 'C', @ID, 1, @F, 8, 2)", ("ID", lId), ("F", lHoy));

      var lInventarios = new TmspPersistorInventarios();
      // 10 units in ('E') less 3 out ('S') leaves 7 in warehouse 1.
      Assert.Equal(7.0, lInventarios.GetExistenciaDisponible(lId, 1));
      // The order line of type 'C' counts toward units to receive: 8 ordered less 2 attended gives
      // 6. It adds nothing to units to dispatch.
      Assert.Equal(6.0, lInventarios.GetUnidadesPorRecibir(lId, 1, lHoy));
      Assert.Equal(0.0, lInventarios.GetUnidadesPorSurtir(lId, 1, lHoy));
    }
  }
}
