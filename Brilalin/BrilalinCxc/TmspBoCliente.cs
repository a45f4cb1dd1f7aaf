using System;
using System.Collections.Generic;
using System.Data;
using BrilalinComun;
using BrilalinVentas;

namespace BrilalinCxc
{
  /// <summary>
  /// Cliente (tabla CLIENTES), con lo que su cartera lee de él: moneda, crédito, cargos con sus
  /// plazos y dirección principal.
  /// </summary>
  public class TmspBoCliente : TmspObjetoDeNegocio
  {
    private readonly Dictionary<int, List<TmspPlazoSaldo>> FPlazos = new Dictionary<int, List<TmspPlazoSaldo>>();
    private TmspBoMoneda FMoneda;

    public TmspBoCliente()
    {
      Persistor = new TmspPersCliente(this);
      Inicializar();
    }

    public string Nombre { get; set; }

    public int MonedaId { get; set; }

    /// <summary>La moneda del cliente, leída la primera vez que se pide.</summary>
    public TmspBoMoneda Moneda
    {
      get
      {
        if (FMoneda == null || FMoneda.Id != MonedaId)
        {
          FMoneda = new TmspBoMoneda { Id = MonedaId };
          FMoneda.Recuperar(false);
        }
        return FMoneda;
      }
    }

    /// <summary>Límite de crédito; 0: sin límite.</summary>
    public decimal LimiteCredito { get; set; }

    /// <summary>Política de crédito con la que se calcula su crédito disponible.</summary>
    public TmspBoPreferenciasVe StrategyPoliticasCredito { get; set; }

    /// <summary>Cargos con saldo, de CargarCargosyPlazos (columnas en TmspPersCargosCliente).</summary>
    public DataTable Cargos { get; private set; }

    public override void Inicializar()
    {
      base.Inicializar();
      Nombre = string.Empty;
      MonedaId = 0;
      LimiteCredito = 0;
    }

    /// <summary>Carga los cargos con saldo y sus plazos a la fecha de corte (null: la fecha del servidor).</summary>
    public void CargarCargosyPlazos(DateTime? AFechaCorte)
    {
      Cargos = new TmspPersCargosCliente(this).RecuperarCargos(AFechaCorte ?? TmspInfoServerBd.GetFechaHoraServer().Date, FPlazos);
    }

    /// <summary>Los plazos con saldo de un cargo cargado (vacío si no lo está).</summary>
    public IList<TmspPlazoSaldo> GetPlazos(int ACargoId)
    {
      List<TmspPlazoSaldo> lPlazos;
      return FPlazos.TryGetValue(ACargoId, out lPlazos) ? lPlazos : new List<TmspPlazoSaldo>();
    }

    /// <summary>La dirección principal del cliente (vacía si no tiene).</summary>
    public TmspDireccionCliente ObtenerDireccionPrincipal()
    {
      return new TmspPersCargosCliente(this).RecuperarDireccionPrincipal();
    }
  }

  /// <summary>
  /// Lee un cliente por su Id; si no existe lo deja con sus valores iniciales.
  /// </summary>
  public class TmspPersCliente : TmspPersistor
  {
    private readonly TmspBoCliente FCliente;

    public TmspPersCliente(TmspBoCliente ACliente)
    {
      FCliente = ACliente;
      FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
    }

    public override void Recuperar()
    {
      FSesionBD.SetQuery("SELECT NOMBRE, MONEDA_ID, LIMITE_CREDITO FROM CLIENTES WHERE CLIENTE_ID = @CLIENTE_ID");
      FSesionBD.SetQueryParamAsId("CLIENTE_ID", FCliente.Id);
      DataTable lDatos = FSesionBD.EjecutarQueryVista();
      FCliente.EsNuevo = lDatos.Rows.Count == 0;
      FCliente.Nombre = FCliente.EsNuevo ? string.Empty : lDatos.Rows[0]["NOMBRE"].ToString();
      FCliente.MonedaId = FCliente.EsNuevo ? 0 : TmspOpcion.OpcStrToInt(lDatos.Rows[0]["MONEDA_ID"].ToString());
      FCliente.LimiteCredito = FCliente.EsNuevo ? 0 : (decimal)lDatos.Rows[0]["LIMITE_CREDITO"];
    }
  }

  /// <summary>Lista de selección de los tipos de clientes (TIPO_CLIENTE_ID, NOMBRE).</summary>
  public class TmspListaDeSeleccionTiposClientes : TmspListaDeSeleccion
  {
    public TmspListaDeSeleccionTiposClientes()
    {
      FQueryBusqueda = "SELECT TIPO_CLIENTE_ID, NOMBRE FROM TIPOS_CLIENTES ORDER BY NOMBRE";
      FLlavePrimaria = "TIPO_CLIENTE_ID";
    }
  }

  /// <summary>Lista de selección de las zonas de clientes (ZONA_CLIENTE_ID, NOMBRE).</summary>
  public class TmspListaDeSeleccionZonasClientes : TmspListaDeSeleccion
  {
    public TmspListaDeSeleccionZonasClientes()
    {
      FQueryBusqueda = "SELECT ZONA_CLIENTE_ID, NOMBRE FROM ZONAS_CLIENTES ORDER BY NOMBRE";
      FLlavePrimaria = "ZONA_CLIENTE_ID";
    }
  }
}
