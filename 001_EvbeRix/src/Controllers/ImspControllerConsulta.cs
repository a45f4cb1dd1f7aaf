/*
 * Declares three interfaces for purchase, inventory and sales query controllers. Each exposes the
 * query type as read-write, the read-only ids of the article, supplier or client being queried,
 * and flags saying whether the query is per article, supplier or client. VentasPeriodoController
 * implements the sales interface, and its TipoConsulta picks both the persistence strategy and the
 * type stamped on new query objects.
 */
using System.Web;
using BrilalinComun;
using System.Web.SessionState;
using System.Web.UI.DataVisualization.Charting;
using BrilalinConsultas;
using BrilalinVentas;
using System.Drawing.Imaging;
using BrilalinComunWeb;
using System.Web.Mvc;


namespace EvbeRix.Controllers
{
    public interface ImspControllerConsultaCompras
    {
        /// <summary>
        /// Both readable and writable, so callers can switch the kind of query on an existing
        /// controller.
        /// </summary>
        TmspConsultaControllerBase.TmspTipoConsulta TipoConsulta
        {
            get;
            set;
        }

        #region Parámetros de consulta
        int ArticuloId { get; }

        int ProveedorId { get; }

        /// <summary>
        /// Writable, unlike the ids, so the implementer can record whether saved preferences were
        /// found.
        /// </summary>
        bool ExistenPreferenciasGuardadas { get; set; }
        #endregion Parámetros de consulta

        bool EsConsultaArticulo { get; }

        bool EsConsultaProveedor { get; }
    }

    public interface ImspControllerConsultaInventarios
    {
        TmspConsultaControllerBase.TmspTipoConsulta TipoConsulta
        {
            get;
            set;
        }
        #region Parámetros de consulta
        int ArticuloId { get; }

        bool ExistenPreferenciasGuardadas { get; set; }
        #endregion Parámetros de consulta

        bool EsConsultaArticulo { get; }

        bool EsConsultaCliente { get; }
    }

    public interface ImspControllerConsultaVentas
    {
        TmspConsultaControllerBase.TmspTipoConsulta TipoConsulta
        {
            get;
            set;
        }

        #region Parámetros de consulta
        int ArticuloId { get; }

        int ClienteId { get; }

        bool ExistenPreferenciasGuardadas { get; set; }
        #endregion Parámetros de consulta

        bool EsConsultaArticulo { get; }

        bool EsConsultaCliente { get; }
    }
}
