/*
 * Applies the sales-query rules for one controller: permission checks, setting up a query
 * recovered from storage, looking up the name of the selected client or article, and mapping the
 * data-type selector to and from the query. Each method reads the controller's TipoConsulta,
 * ClienteId, ArticuloId or EsConsulta* values from the controller given to the constructor. The
 * class keeps no state besides that reference. The methods do not depend on each other, so callers
 * may use them in any order.
 */
using BrilalinBancos.DataActions;
using BrilalinBancos.ModuleActions;
using BrilalinBancos;
using BrilalinComun;
using BrilalinComun.DataActions;
using BrilalinComun.ModuleActions;
using BrilalinComunMVC.Controllers;
using System.Web.Mvc;
using System.Web;
using EvbeRix.ViewModels;
using BrilalinComunMVC.ViewModels;
using System.Net.Mail;
using System.Web.UI.DataVisualization.Charting;
using BrilalinComunWeb;
using BrilalinCompras.DataActions;
using BrilalinCompras.ModuleActions;
using BrilalinCompras;
using BrilalinConsultas.Mobile;
using BrilalinConsultas;
using BrilalinCxc.DataActions;
using BrilalinCxc.ModuleActions;
using BrilalinCxc;
using BrilalinContabilidad.DataActions;
using BrilalinContabilidad.ModuleActions;
using BrilalinContabilidad;

using System.Web.Optimization;

using AllaVo.DataActions;
using AllaVo.ModuleActions;
using AllaVo;
using DorreRel.DataActions;
using DorreRel.ModuleActions;
using DorreRel;
using BrilalinVentas.DataActions;
using BrilalinVentas.ModuleActions;
using BrilalinVentas;
using BrilalinComunMVC;
using Microsoft.Win32;

using BrilalinComunMVC.Models;



namespace EvbeRix.Controllers
{
  /// <summary>
  /// Stateless helper. Every decision depends on the query kind the wrapped controller reports at
  /// the time of the call.
  /// </summary>
  public class TmspComportamientoConsVentas
  {
    private readonly ImspControllerConsultaVentas FController;

    public TmspComportamientoConsVentas(ImspControllerConsultaVentas AController)
    {
      FController = AController;
    }

    public void ValidarPermisosConsultaVentas()
    {
      TmspBoUsuario Usuario = TmspStrgyVarGlobales.GetInstancia().Usuario;
      if (FController.TipoConsulta != TmspConsultaControllerBase.TmspTipoConsulta.tpNoAsignado)
      {
        switch (FController.TipoConsulta)
        {
          case TmspConsultaControllerBase.TmspTipoConsulta.tpTodos:
            if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(Usuario, "C10"))
            {
              throw new TmspException(0, "No tiene el permiso para ver esta página.");
            }

            break;
          case TmspConsultaControllerBase.TmspTipoConsulta.tpClientes:
            if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(Usuario, "C31"))
            {
              throw new TmspException(0, "No tiene el permiso para ver esta página.");
            }

            break;
          case TmspConsultaControllerBase.TmspTipoConsulta.tpArticulos:
            if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(Usuario, "C25"))
            {
              throw new TmspException(0, "No tiene el permiso para ver esta página.");
            }

            break;
          default:
            if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(Usuario, "C10"))
            {
              throw new TmspException(0, "No tiene el permiso para ver esta página.");
            }

            break;
        }
      }
      else if (!TmspVerificadorDePrivilegio.VerificarPrivilegio(Usuario, "C10"))
      {
        throw new TmspException(0, "No tiene el permiso para ver esta página.");
      }
    }

    /// <summary>
    /// Sets the query type on a query recovered from storage. Clients map to tcvPorCliente and
    /// articles to tcvPorArticulo. Every other kind, including unassigned, maps to
    /// tcvVendieronoCompraron.
    /// </summary>
    public void ConfigurarConsultaRecuperada(ImspConsultaVentasArtCli AConsulta)
    {
      if (FController.TipoConsulta != TmspConsultaControllerBase.TmspTipoConsulta.tpNoAsignado)
      {
        switch (FController.TipoConsulta)
        {
          case TmspConsultaControllerBase.TmspTipoConsulta.tpTodos:
            AConsulta.TipoConsulta = TmspTiposComunesVentas.TmspTipoConsultaVentas.tcvVendieronoCompraron;
            break;
          case TmspConsultaControllerBase.TmspTipoConsulta.tpClientes:
            AConsulta.TipoConsulta = TmspTiposComunesVentas.TmspTipoConsultaVentas.tcvPorCliente;

            // A zero id is skipped, so the recovered query keeps whatever client id it was saved
            // with.
            if (FController.ClienteId != 0)
            {
              AConsulta.ClienteId = FController.ClienteId;
            }
            break;
          case TmspConsultaControllerBase.TmspTipoConsulta.tpArticulos:
            AConsulta.TipoConsulta = TmspTiposComunesVentas.TmspTipoConsultaVentas.tcvPorArticulo;

            // Same rule as for clients: an ArticuloId of 0 leaves the stored article id untouched.
            if (FController.ArticuloId != 0)
            {
              AConsulta.ArticuloId = FController.ArticuloId;
            }
            break;
          default:
            AConsulta.TipoConsulta = TmspTiposComunesVentas.TmspTipoConsultaVentas.tcvVendieronoCompraron;
            break;
        }
      }
      else
      {
        AConsulta.TipoConsulta = TmspTiposComunesVentas.TmspTipoConsultaVentas.tcvVendieronoCompraron;
      }
    }

    /// <summary>
    /// Leaves ALabel unchanged unless the query is for a client or an article. The article branch
    /// runs second, so it would overwrite the client name if both flags were true.
    /// </summary>
    public void MostrarNombreElemento(ref string ALabel)
    {
      if (FController.EsConsultaCliente)
      {
        var cliente = new TmspBoCliente();
        cliente.Id = FController.ClienteId;
        cliente.Recuperar(true);
        ALabel = cliente.Nombre;
      }

      if (FController.EsConsultaArticulo)
      {
        var articulo = new TmspBoArticulo();
        articulo.Id = FController.ArticuloId;
        articulo.Recuperar(true);
        ALabel = articulo.Nombre;
      }
    }

    /// <summary>
    /// Only the Importe and Unidades values are mapped; any other value leaves AResultado as the
    /// caller passed it. These strings must match the ones CargarTipoDatosEnConsulta compares
    /// against.
    /// </summary>
    public void CargarTipoDatosEnSelector(ImspConsultaVentasArtCli AConsulta, ref string AResultado)
    {
      if (AConsulta.TipoDatosConsulta == TmspTiposComunesVentas.TmspTipoDatosConsulta.tdcImporte)
      {
        AResultado = "Importe";
      }

      if (AConsulta.TipoDatosConsulta == TmspTiposComunesVentas.TmspTipoDatosConsulta.tdcUnidades)
      {
        AResultado = "Unidades";
      }
    }

    /// <summary>
    /// The selection is applied only to article queries; for any other kind the query's data type
    /// is left as it was. An unrecognised AValor also changes nothing.
    /// </summary>
    public void CargarTipoDatosEnConsulta(ImspConsultaVentasArtCli AConsulta, string AValor)
    {
      if (FController.EsConsultaArticulo)
      {
        if (AValor == "Unidades")
        {
          AConsulta.TipoDatosConsulta = TmspTiposComunesVentas.TmspTipoDatosConsulta.tdcUnidades;
        }

        if (AValor == "Importe")
        {
          AConsulta.TipoDatosConsulta = TmspTiposComunesVentas.TmspTipoDatosConsulta.tdcImporte;
        }
      }
    }
  }
}
