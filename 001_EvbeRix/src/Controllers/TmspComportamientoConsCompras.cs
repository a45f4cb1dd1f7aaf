/*
 * Adapts a purchases query screen to the kind of query its controller was opened with. It checks
 * the current user's privilege for that kind, sets the recovered query's type and its selected
 * supplier or article, looks up the display name of that supplier or article, and maps the
 * data-type selector text to and from the query's TipoDatosConsulta. Every method reads the same
 * controller held in FController, and none keeps state of its own. The selector round-trips only
 * the two texts "Importe" and "Unidades".
 */
using BrilalinComun;
using BrilalinCompras;
using AllaVo;
using DorreRel;
using static EvbeRix.Controllers.TmspConsultaControllerBase;
using static BrilalinCompras.TmspTiposComunesCompras;
namespace EvbeRix.Controllers {
    public class TmspComportamientoConsCompras {
        /// <summary>
        /// Source of TipoConsulta, ProveedorId, ArticuloId and the EsConsulta flags read by every
        /// method; it is set once in the constructor and never replaced.
        /// </summary>
        private readonly ImspControllerConsultaCompras FController;
        public TmspComportamientoConsCompras(ImspControllerConsultaCompras AController) {
            FController = AController;
        }
        /// <summary>
        /// Reads the user from the global instance and throws TmspException with code 0 unless that
        /// user holds the privilege tied to the query type: C41 for suppliers, C27 for articles,
        /// and C10 for tpTodos, tpNoAsignado or any other value. It returns normally when the check
        /// passes.
        /// </summary>
        public void ValidarPermisosConsultaCompras() {
            TmspBoUsuario lUsuario = TmspStrgyVarGlobales.GetInstancia().Usuario;
            if (FController.TipoConsulta != TmspTipoConsulta.tpNoAsignado) {
                switch (FController.TipoConsulta) {
                    case TmspTipoConsulta.tpTodos:
                        if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(lUsuario, "C10"))
                            throw new TmspException(0, "No tiene el permiso para ver esta página.");
                        break;
                    case TmspTipoConsulta.tpProveedores:
                        if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(lUsuario, "C41"))
                            throw new TmspException(0, "No tiene el permiso para ver esta página.");
                        break;
                    case TmspTipoConsulta.tpArticulos:
                        if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(lUsuario, "C27"))
                            throw new TmspException(0, "No tiene el permiso para ver esta página.");
                        break;
                    // Any type not listed above falls back to the same C10 check used for tpTodos
                    // and tpNoAsignado.
                    default:
                        if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(lUsuario, "C10"))
                            throw new TmspException(0, "No tiene el permiso para ver esta página.");
                        break;
                }
            }
            else {
                if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(lUsuario, "C10"))
                    throw new TmspException(0, "No tiene el permiso para ver esta página.");
            }
        }
        /// <summary>
        /// Maps the controller's type onto the purchases query type. tpTodos, tpNoAsignado and any
        /// other value give tcArticulos (plural), tpProveedores gives tcProveedores, and
        /// tpArticulos gives tcArticulo (singular).
        /// </summary>
        public void ConfigurarConsultaRecuperada(ImspConsultaComprasArtProv AConsulta) {
            if (FController.TipoConsulta != TmspTipoConsulta.tpNoAsignado) {
                switch (FController.TipoConsulta) {
                    case TmspTipoConsulta.tpTodos:
                        AConsulta.TipoConsulta = TmspTipoConsultaCompras.tcArticulos;
                        break;
                    case TmspTipoConsulta.tpProveedores:
                        AConsulta.TipoConsulta = TmspTipoConsultaCompras.tcProveedores;
                        // An id of 0 leaves the id already stored in the recovered query
                        // unchanged; for example, ProveedorId 0 keeps the recovered supplier,
                        // while 15 overwrites it with 15.
                        if (FController.ProveedorId != 0)
                            AConsulta.ProveedorId = FController.ProveedorId;
                        break;
                    case TmspTipoConsulta.tpArticulos:
                        AConsulta.TipoConsulta = TmspTipoConsultaCompras.tcArticulo;
                        if (FController.ArticuloId != 0)
                            AConsulta.ArticuloId = FController.ArticuloId;
                        break;
                    default:
                        AConsulta.TipoConsulta = TmspTipoConsultaCompras.tcArticulos;
                        break;
                }
            }
            else
                AConsulta.TipoConsulta = TmspTipoConsultaCompras.tcArticulos;
        }
        /// <summary>
        /// Loads the supplier or article by id and writes its Nombre into ANombreElemento. If
        /// neither flag is set, the caller's string is left as passed in. The two checks are
        /// independent, so if both flags were true the article name would be the one left.
        /// </summary>
        public void MostrarNombreElemento(ref string ANombreElemento) {
            if (FController.EsConsultaProveedor) {
                TmspBoProveedor lProveedor = new TmspBoProveedor {
                    Id = FController.ProveedorId
                };
                // Recuperar is given lProveedor itself, and Nombre is then read from that same
                // object.
                new TmspPersProveedor(lProveedor).Recuperar();
                ANombreElemento = lProveedor.Nombre;
            }
            if (FController.EsConsultaArticulo) {
                TmspBoArticulo lArticulo = new TmspBoArticulo() {
                    Id = FController.ArticuloId
                };
                lArticulo.Recuperar(true);
                ANombreElemento = lArticulo.Nombre;
            }
        }
        /// <summary>
        /// AResultado is left as passed in when TipoDatosConsulta is neither tdImporte nor
        /// tdUnidades.
        /// </summary>
        public void CargarTipoDatosEnSelector(ImspConsultaComprasArtProv AConsulta, ref string AResultado) {
            if (AConsulta.TipoDatosConsulta == TmspTipoDatosConsulta.tdImporte) {
                AResultado = "Importe";
            }
            if (AConsulta.TipoDatosConsulta == TmspTipoDatosConsulta.tdUnidades) {
                AResultado = "Unidades";
            }
        }
        /// <summary>
        /// Only article queries take the selector value. For other query types, and for any text
        /// other than the two exact strings, TipoDatosConsulta keeps its previous value. The string
        /// comparison is ordinal and case-sensitive.
        /// </summary>
        public void CargarTipoDatosEnConsulta(ImspConsultaComprasArtProv AConsulta, string AValor) {
            if (FController.EsConsultaArticulo) {
                if (AValor == "Unidades") {
                    AConsulta.TipoDatosConsulta = TmspTipoDatosConsulta.tdUnidades;
                }
                if (AValor == "Importe") {
                    AConsulta.TipoDatosConsulta = TmspTipoDatosConsulta.tdImporte;
                }
            }
        }
    }
}
