using BrilalinComun;

namespace BrilalinBancos
{
  /// <summary>Lista de selección de los bancos (BANCO_ID, NOMBRE).</summary>
  public class TmspListaDeSeleccionBancos : TmspListaDeSeleccion
  {
    public TmspListaDeSeleccionBancos()
    {
      FQueryBusqueda = "SELECT BANCO_ID, NOMBRE FROM BANCOS ORDER BY NOMBRE";
      FLlavePrimaria = "BANCO_ID";
    }
  }

  /// <summary>Lista de selección de los tipos de cuentas bancarias (TIPO_CTABAN_ID, NOMBRE).</summary>
  public class TmspListaDeSeleccionTiposCuentasBancarias : TmspListaDeSeleccion
  {
    public TmspListaDeSeleccionTiposCuentasBancarias()
    {
      FQueryBusqueda = "SELECT TIPO_CTABAN_ID, NOMBRE FROM TIPOS_CTAS_BAN ORDER BY NOMBRE";
      FLlavePrimaria = "TIPO_CTABAN_ID";
    }
  }
}
