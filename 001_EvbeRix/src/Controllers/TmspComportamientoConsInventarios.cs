/*
 * Does for inventory queries what the purchases behaviour class does for purchases: through the
 * controller kept in FController, it checks the user's privilege for the query type, scopes a
 * recovered inventory query, shows the selected article's name, and converts the data-type
 * selector text to and from the query. Only the all-articles and single-article types have their
 * own branches, and there is no supplier branch. Unlike the purchases class, the selector defaults
 * to "Valor" and the data type is accepted for every query type.
 */
using BrilalinComun;
using DorreRel;
using static EvbeRix.Controllers.TmspConsultaControllerBase;
using static DorreRel.TmspTiposComunesInventarios;
namespace EvbeRix.Controllers {
    public class TmspComportamientoConsInventarios {
        private readonly ImspControllerConsultaInventarios FController;
        public TmspComportamientoConsInventarios(ImspControllerConsultaInventarios AController) {
            FController = AController;
        }
        /// <summary>
        /// Throws TmspException with code 0 unless the current user holds C26 for an article query,
        /// or C10 for tpTodos, tpNoAsignado or any other type.
        /// </summary>
        public void ValidarPermisosConsultaInventarios() {
            TmspBoUsuario lUsuario = TmspStrgyVarGlobales.GetInstancia().Usuario;
            if (FController.TipoConsulta != TmspTipoConsulta.tpNoAsignado) {
                switch (FController.TipoConsulta) {
                    case TmspTipoConsulta.tpTodos:
                        if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(lUsuario, "C10"))
                            throw new TmspException(0, "No tiene el permiso para ver esta página.");
                        break;
                    case TmspTipoConsulta.tpArticulos:
                        if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(lUsuario, "C26"))
                            throw new TmspException(0, "No tiene el permiso para ver esta página.");
                        break;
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
        /// An article query gets the one-article scope (tiGlobal); an unassigned or unknown type gives
        /// the whole inventory (tiArticulos). An article id of 0 keeps the one already in the
        /// recovered query.
        /// </summary>
        public void ConfigurarConsultaRecuperada(ImspConsultaInvArt AConsulta) {
            if (FController.TipoConsulta != TmspTipoConsulta.tpNoAsignado) {
                switch (FController.TipoConsulta) {
                    case TmspTipoConsulta.tpTodos:
                        AConsulta.TipoConsulta = TmspTipoConsultaInventarios.tiArticulos;
                        break;
                    case TmspTipoConsulta.tpArticulos:
                        AConsulta.TipoConsulta = TmspTipoConsultaInventarios.tiGlobal;
                        if (FController.ArticuloId != 0)
                            AConsulta.ArticuloId = FController.ArticuloId;
                        break;
                    default:
                        AConsulta.TipoConsulta = TmspTipoConsultaInventarios.tiArticulos;
                        break;
                }
            }
            else
                AConsulta.TipoConsulta = TmspTipoConsultaInventarios.tiArticulos;
        }
        /// <summary>
        /// Sets ALabel to the article's Nombre after Recuperar(true) on an object carrying only the
        /// id. For non-article queries, ALabel keeps the caller's value.
        /// </summary>
        public void MostrarNombreElemento(ref string ALabel) {
            if (FController.EsConsultaArticulo) {
                TmspBoArticulo lArticulo = new TmspBoArticulo() { Id = FController.ArticuloId };
                lArticulo.Recuperar(true);
                ALabel = lArticulo.Nombre;
            }
        }
        /// <summary>
        /// AResultado starts as "Valor" because an out parameter must be assigned on every path. A
        /// data type other than tdValor or tdUnidades therefore also yields "Valor", and the
        /// tdValor branch gives the same text.
        /// </summary>
        public void CargarTipoDatosEnSelector(ImspConsultaInvArt AConsulta, out string AResultado) {
            AResultado = "Valor";
            if (AConsulta.TipoDatosConsulta == TmspTipoDatosConsulta.tdValor) {
                AResultado = "Valor";
            }
            if (AConsulta.TipoDatosConsulta == TmspTipoDatosConsulta.tdUnidades) {
                AResultado = "Unidades";
            }
        }
        /// <summary>
        /// Needs an exact, case-sensitive match on "Unidades" or "Valor"; any other text leaves
        /// TipoDatosConsulta as it was. It is applied whatever the query type, with no
        /// EsConsultaArticulo check.
        /// </summary>
        public void CargarTipoDatosEnConsulta(ImspConsultaInvArt AConsulta, string AInventarioEn) {
            if (AInventarioEn == "Unidades") {
                AConsulta.TipoDatosConsulta = TmspTipoDatosConsulta.tdUnidades;
            }
            if (AInventarioEn == "Valor") {
                AConsulta.TipoDatosConsulta = TmspTipoDatosConsulta.tdValor;
            }
        }
    }
}
