/*
 * Carries the state of the article lookup view. It holds the search mode and the flags for which
 * report links and panels to show. It also holds preformatted text values such as stock, unit,
 * yearly sales and purchases, suspension reasons and total value. Valuacion is the only list it
 * holds.
 */
#region

using System.Collections.Generic;

#endregion

namespace EvbeRix.ViewModels
{
	public class TmspCRUDArticuloModel : TmspViewModelCEO
	{
		/// <summary>
		/// Starts with the general panel hidden and with name search chosen over key search.
		/// Valuacion begins as an empty list rather than null, so readers can iterate it without a
		/// null check.
		/// </summary>
		public TmspCRUDArticuloModel()
		{
			PnlGeneralVisible = false;
			Valuacion = new List<string>();
			BusquedaNombre = true;
			BusquedaClave = false;
		}

		public string MonedaCompras { get; set; }

		public bool BusquedaNombre { get; set; }
		public bool BusquedaClave { get; set; }
		public bool LigaExistenciasPreciosVisible { get; set; }
		public bool LigaMayoresVentasVisible { get; set; }
		public bool LigaVentasPeriodoVisible { get; set; }
		public bool LigaVentasAnioVisible { get; set; }
		public bool LigaInvAnioVisible { get; set; }
		public bool LigaInvActualVisible { get; set; }
		public bool LigaMayoresComprasVisible { get; set; }
		public bool LigaCompraPeriodoVisible { get; set; }
		public bool LigaComprasAnioVisible { get; set; }
		public bool PnlGeneralVisible { get; set; }
		public string NombreArticulo { get; set; }
		public string ExistenciaArticulo { get; set; }
		public string UmedArticulo { get; set; }
		public bool ExistenciaVisible { get; set; }
		public List<string> Valuacion { get; set; }
		/// <summary>
		/// The selected valuation is a plain string set on its own; nothing here checks that it
		/// appears in Valuacion.
		/// </summary>
		public string ValuacionSeleccionada { get; set; }
		public string VentasAnio { get; set; }
		public string ComprasAnio { get; set; }
		public bool VentasVisible { get; set; }
		public bool ComprasVisible { get; set; }
		public bool PnlRazonesSuspVisible { get; set; }
		public bool LigaArtSuspVisible { get; set; }
		public string RazonesSusp { get; set; }
		public string ValorTotal { get; set; }
		public int IdArticulo { get; set; }
		public bool MostrarDatosValuacion { get; set; }
		public bool DatosValuacionExpandidos { get; set; }
	}
}
