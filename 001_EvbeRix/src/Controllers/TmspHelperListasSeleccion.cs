/*
 * Turns filter categories, named by their Spanish display captions, into data from the matching
 * selection list. ObtenerNombreFiltro looks up one name by id, and LlenarFiltrosAnalizarPor copies
 * every id and name into a caller's dictionary. Each branch builds a new list object, calls
 * ObtenerDatos to fill its DatosSelector table, and then reads that category's own id column plus
 * the NOMBRE column, parsing ids with Int32.Parse. The fill method handles eight of the nine
 * captions the lookup knows, all but "Monedas". An unknown caption returns an empty string or
 * leaves the dictionary untouched.
 */
using BrilalinBancos;
using BrilalinComun;
using BrilalinCxc;
using AllaVo;
using DorreRel;
using BrilalinVentas;
using System;
using System.Collections.Generic;
using System.Data;

namespace EvbeRix.Controllers {
    public class TmspHelperListasSeleccion {
        /// <summary>
        /// Scans every row of the chosen list and returns the NOMBRE of the row whose id equals
        /// AIdFiltro, or string.Empty when the caption is unknown or no row matches. The loop does
        /// not stop at a match, so with duplicate ids the last matching row wins: rows (3,"Norte")
        /// and (3,"Sur") with AIdFiltro 3 give "Sur".
        /// </summary>
        public string ObtenerNombreFiltro(string ATipoFiltro, int AIdFiltro) {
            string lNombre = string.Empty;
            switch (ATipoFiltro) {
                case "Línea de artículos":
                    // The list object is local to this case, so each call creates and fills a new
                    // one and nothing is cached between calls.
                    TmspListaDeSeleccionLineasArticulos lLineas = new TmspListaDeSeleccionLineasArticulos();
                    lLineas.ObtenerDatos();
                    // The id cell goes through ToString and then Int32.Parse. A DBNull cell
                    // becomes an empty string, which makes Parse throw FormatException, and a
                    // non-numeric id throws in the same way.
                    foreach (DataRow row in lLineas.DatosSelector.Rows) {
                        if (Int32.Parse(row["LINEA_ARTICULO_ID"].ToString()) == AIdFiltro)
                            lNombre = row["NOMBRE"].ToString();
                    }
                    break;
                case "Grupo de líneas":
                    TmspListaDeSeleccionGruposLineas lGrupos = new TmspListaDeSeleccionGruposLineas();
                    lGrupos.ObtenerDatos();
                    foreach (DataRow row in lGrupos.DatosSelector.Rows) {
                        if (Int32.Parse(row["GRUPO_LINEA_ID"].ToString()) == AIdFiltro)
                            lNombre = row["NOMBRE"].ToString();
                    }
                    break;
                case "Tipo de clientes":
                    TmspListaDeSeleccionTiposClientes lTipos = new TmspListaDeSeleccionTiposClientes();
                    lTipos.ObtenerDatos();
                    foreach (DataRow row in lTipos.DatosSelector.Rows) {
                        if (Int32.Parse(row["TIPO_CLIENTE_ID"].ToString()) == AIdFiltro)
                            lNombre = row["NOMBRE"].ToString();
                    }
                    break;
                case "Zona de clientes":
                    TmspListaDeSeleccionZonasClientes lZonas = new TmspListaDeSeleccionZonasClientes();
                    lZonas.ObtenerDatos();
                    foreach (DataRow row in lZonas.DatosSelector.Rows) {
                        if (Int32.Parse(row["ZONA_CLIENTE_ID"].ToString()) == AIdFiltro)
                            lNombre = row["NOMBRE"].ToString();
                    }
                    break;
                case "Almacén":
                    TmspListaDeSeleccionAlmacenes lAlmacenes = new TmspListaDeSeleccionAlmacenes();
                    lAlmacenes.ObtenerDatos();
                    foreach (DataRow row in lAlmacenes.DatosSelector.Rows) {
                        if (Int32.Parse(row["ALMACEN_ID"].ToString()) == AIdFiltro)
                            lNombre = row["NOMBRE"].ToString();
                    }
                    break;
                case "Tipo de proveedores":
                    TmspListaDeSeleccionTiposProveedores lTiposProv = new TmspListaDeSeleccionTiposProveedores();
                    lTiposProv.ObtenerDatos();
                    foreach (DataRow row in lTiposProv.DatosSelector.Rows) {
                        if (Int32.Parse(row["TIPO_PROV_ID"].ToString()) == AIdFiltro)
                            lNombre = row["NOMBRE"].ToString();
                    }
                    break;
                // This caption is accepted only here; LlenarFiltrosAnalizarPor has no matching
                // case, so the same caption fills nothing there.
                case "Monedas":
                    TmspListaDeSeleccionMonedas lMonedas = new TmspListaDeSeleccionMonedas();
                    lMonedas.ObtenerDatos();
                    foreach (DataRow row in lMonedas.DatosSelector.Rows) {
                        if (Int32.Parse(row["MONEDA_ID"].ToString()) == AIdFiltro)
                            lNombre = row["NOMBRE"].ToString();
                    }
                    break;
                case "Banco":
                    TmspListaDeSeleccionBancos lBancos = new TmspListaDeSeleccionBancos();
                    lBancos.ObtenerDatos();
                    // Each caption reads its own key column (here BANCO_ID), the same column the
                    // fill method uses for that caption.
                    foreach (DataRow row in lBancos.DatosSelector.Rows) {
                        if (Int32.Parse(row["BANCO_ID"].ToString()) == AIdFiltro)
                            lNombre = row["NOMBRE"].ToString();
                    }
                    break;
                case "Tipo de cuenta":
                    TmspListaDeSeleccionTiposCuentasBancarias lTiposCta = new TmspListaDeSeleccionTiposCuentasBancarias();
                    lTiposCta.ObtenerDatos();
                    foreach (DataRow row in lTiposCta.DatosSelector.Rows) {
                        if (Int32.Parse(row["TIPO_CTABAN_ID"].ToString()) == AIdFiltro)
                            lNombre = row["NOMBRE"].ToString();
                    }
                    break;
            }
            // string.Empty serves as the result for both an unknown caption and an unmatched id,
            // so a caller cannot tell those two cases apart.
            return lNombre;
        }
        /// <summary>
        /// Adds one entry per row of the chosen list to the caller-owned AFiltros, keyed by the
        /// parsed id, without clearing it first. Dictionary.Add throws ArgumentException when a key
        /// is already present, whether from an earlier call with the same dictionary or from two
        /// rows sharing an id. An unknown caption adds nothing.
        /// </summary>
        public void LlenarFiltrosAnalizarPor(string AFiltro, Dictionary<int, string> AFiltros) {
            switch (AFiltro) {
                case "Línea de artículos":
                    TmspListaDeSeleccionLineasArticulos lLinArts = new TmspListaDeSeleccionLineasArticulos();
                    lLinArts.ObtenerDatos();
                    foreach (DataRow row in lLinArts.DatosSelector.Rows) {
                        // Entries are added in DatosSelector row order; as in the lookup, a null
                        // or non-numeric id makes Int32.Parse throw before anything is added for
                        // that row.
                        AFiltros.Add(Int32.Parse(row["LINEA_ARTICULO_ID"].ToString()), row["NOMBRE"].ToString());
                    }
                    break;
                case "Grupo de líneas":
                    TmspListaDeSeleccionGruposLineas lGrupoLinea = new TmspListaDeSeleccionGruposLineas();
                    lGrupoLinea.ObtenerDatos();
                    foreach (DataRow row in lGrupoLinea.DatosSelector.Rows) {
                        AFiltros.Add(Int32.Parse(row["GRUPO_LINEA_ID"].ToString()), row["NOMBRE"].ToString());
                    }
                    break;
                case "Tipo de clientes":
                    TmspListaDeSeleccionTiposClientes lTiposClis = new TmspListaDeSeleccionTiposClientes();
                    lTiposClis.ObtenerDatos();
                    foreach (DataRow row in lTiposClis.DatosSelector.Rows) {
                        AFiltros.Add(Int32.Parse(row["TIPO_CLIENTE_ID"].ToString()), row["NOMBRE"].ToString());
                    }
                    break;
                case "Zona de clientes":
                    TmspListaDeSeleccionZonasClientes lZonasClientes = new TmspListaDeSeleccionZonasClientes();
                    lZonasClientes.ObtenerDatos();
                    foreach (DataRow row in lZonasClientes.DatosSelector.Rows) {
                        AFiltros.Add(Int32.Parse(row["ZONA_CLIENTE_ID"].ToString()), row["NOMBRE"].ToString());
                    }
                    break;
                case "Almacén":
                    TmspListaDeSeleccionAlmacenes lAlmacenes = new TmspListaDeSeleccionAlmacenes();
                    lAlmacenes.ObtenerDatos();
                    foreach (DataRow row in lAlmacenes.DatosSelector.Rows) {
                        AFiltros.Add(Int32.Parse(row["ALMACEN_ID"].ToString()), row["NOMBRE"].ToString());
                    }
                    break;
                // The case order differs from ObtenerNombreFiltro, but each caption maps to the
                // same list class and id column in both methods.
                case "Banco":
                    TmspListaDeSeleccionBancos lBancos = new TmspListaDeSeleccionBancos();
                    lBancos.ObtenerDatos();
                    foreach (DataRow row in lBancos.DatosSelector.Rows) {
                        AFiltros.Add(Int32.Parse(row["BANCO_ID"].ToString()), row["NOMBRE"].ToString());
                    }
                    break;
                case "Tipo de cuenta":
                    TmspListaDeSeleccionTiposCuentasBancarias lTiposCuentas = new TmspListaDeSeleccionTiposCuentasBancarias();
                    lTiposCuentas.ObtenerDatos();
                    foreach (DataRow row in lTiposCuentas.DatosSelector.Rows) {
                        AFiltros.Add(Int32.Parse(row["TIPO_CTABAN_ID"].ToString()), row["NOMBRE"].ToString());
                    }
                    break;
                case "Tipo de proveedores":
                    TmspListaDeSeleccionTiposProveedores lTiposProvs = new TmspListaDeSeleccionTiposProveedores();
                    lTiposProvs.ObtenerDatos();
                    foreach (DataRow row in lTiposProvs.DatosSelector.Rows) {
                        AFiltros.Add(Int32.Parse(row["TIPO_PROV_ID"].ToString()), row["NOMBRE"].ToString());
                    }
                    break;
            }
        }
    }
}
