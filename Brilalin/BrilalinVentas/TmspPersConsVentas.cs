using System;
using BrilalinComun;

namespace BrilalinVentas
{
  /// <summary>
  /// Base de los persistores de las consultas de ventas: guarda y lee sus parámetros bajo la llave
  /// de la estrategia (la última consulta usada como "default") y ejecuta la consulta en
  /// una transacción de sólo lectura.
  /// </summary>
  public abstract class TmspPersConsVentas<TConsulta> : TmspPersConsulta where TConsulta : class, ImspConsulta
  {
    private readonly string FLlaveRegistry;

    protected TmspPersConsVentas(string ALlaveRegistry)
    {
      FLlaveRegistry = ALlaveRegistry;
      FPersValorSerializado.LlaveRegistry = ALlaveRegistry;
    }

    /// <summary>Lee las ventas de la consulta con la estrategia y deja sus tablas en la consulta.</summary>
    protected abstract void Ejecutar(TConsulta AConsulta);

    protected override ImspConsulta Recuperar()
    {
      return FPersValorSerializado.Recuperar<TConsulta>();
    }

    protected override void GuardarSerializado(ImspConsulta AConsulta)
    {
      FPersValorSerializado.Guardar(AConsulta as TConsulta);
    }

    public override void ObtenerDatos(ImspConsulta AConsulta)
    {
      try
      {
        FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.tstReadOnly, false);
        FSesionBD.StartTransaction(this);
        Ejecutar((TConsulta)AConsulta);
        FSesionBD.CommitTransaction(this);
      }
      catch (Exception e)
      {
        // Cualquier error deshace la transacción: la sesión de la empresa sigue en uso en la sesión web.
        FSesionBD.RollbackTransaction(this);
        if (e is TmspException)
          RedactarError((TmspException)e, "generar");
        throw;
      }
    }

    /// <summary>La llave de la estrategia (vacía mientras el constructor base aún no la recibe).</summary>
    public override string GetLlaveRegistry()
    {
      return FLlaveRegistry ?? string.Empty;
    }

    protected override string GetNombreValorRegistry()
    {
      return "default";
    }
  }

  /// <summary>Persistor de la consulta de ventas del año; un año 0 (nunca indicado) es el año en curso del servidor.</summary>
  public class TmspPersConsVentasAnio : TmspPersConsVentas<TmspConsVentasAnio>
  {
    private readonly ImspStrtgyConsVentasAnio FStrategy;

    public TmspPersConsVentasAnio(ImspStrtgyConsVentasAnio AStrategy) : base(AStrategy.LlaveRegistry)
    {
      FStrategy = AStrategy;
    }

    protected override void Ejecutar(TmspConsVentasAnio AConsulta)
    {
      AConsulta.TblTotales = null;
      AConsulta.TblDesglose = null;
      if (AConsulta.Anio == 0)
        AConsulta.Anio = TmspInfoServerBd.GetFechaHoraServer().Year;
      FStrategy.EjecutarConsulta(AConsulta, FSesionBD);
      AConsulta.TblTotales = FStrategy.TblTotales;
      AConsulta.TblDesglose = FStrategy.TblDesglose;
    }
  }

  /// <summary>Persistor de la consulta de ventas de un período; fija antes las fechas del período.</summary>
  public class TmspPersConsVentasPorPeriodo : TmspPersConsVentas<TmspConsVentasPorPeriodo>
  {
    private readonly ImspStrtgyConsVentasPorPeriodo FStrategy;

    public TmspPersConsVentasPorPeriodo(ImspStrtgyConsVentasPorPeriodo AStrategy) : base(AStrategy.LlaveRegistry)
    {
      FStrategy = AStrategy;
    }

    protected override void Ejecutar(TmspConsVentasPorPeriodo AConsulta)
    {
      AConsulta.TblTotales = null;
      AConsulta.TblDesglose = null;
      (AConsulta.FechaInicial, AConsulta.FechaFinal) = TmspPeriodoDeFechas.FechasPeriodo((int)AConsulta.TipoFiltroPeriodo, AConsulta.FechaInicial, AConsulta.FechaFinal);
      FStrategy.EjecutarConsulta(AConsulta, FSesionBD);
      AConsulta.TblTotales = FStrategy.TblTotales;
      AConsulta.TblDesglose = FStrategy.TblDesglose;
    }
  }

  /// <summary>Persistor de la consulta de mayores ventas; fija antes las fechas del período.</summary>
  public class TmspPersConsVentasMayores : TmspPersConsVentas<TmspConsVentasMayores>
  {
    private readonly ImspStrtgyConsVentasMayores FStrategy;

    public TmspPersConsVentasMayores(ImspStrtgyConsVentasMayores AStrategy) : base(AStrategy.LlaveRegistry)
    {
      FStrategy = AStrategy;
    }

    protected override void Ejecutar(TmspConsVentasMayores AConsulta)
    {
      AConsulta.TblTotales = null;
      AConsulta.TblDesglose = null;
      (AConsulta.FechaInicial, AConsulta.FechaFinal) = TmspPeriodoDeFechas.FechasPeriodo((int)AConsulta.TipoFiltroPeriodo, AConsulta.FechaInicial, AConsulta.FechaFinal);
      FStrategy.EjecutarConsulta(AConsulta, FSesionBD);
      AConsulta.TblTotales = FStrategy.TblTotales;
      AConsulta.TblDesglose = FStrategy.TblDesglose;
    }
  }
}
