/*
 * Configures a selection list of supplier types, reading TIPO_PROV_ID and NOMBRE from TIPOS_PROV
 * ordered by name.
 */
namespace AllaVo
{
	public class TmspListaDeSeleccionTiposProveedores : BrilalinComun.TmspListaDeSeleccion
	{
		public TmspListaDeSeleccionTiposProveedores() 
			: base()
		{
			FQueryBusqueda = "SELECT TIPO_PROV_ID, NOMBRE FROM TIPOS_PROV ORDER BY NOMBRE";
			FLlavePrimaria = "TIPO_PROV_ID";
		}
	}
}
