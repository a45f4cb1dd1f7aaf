/*
 * Carries the customer lookup view's state. It holds the name-or-key search choice and the
 * visibility flags for report links and for the sales, balance, contact and suspension panels. It
 * also holds preformatted strings for sales, balance, currencies and contact details.
 */
namespace EvbeRix.ViewModels
{
	public class TmspCRUDClienteModel : TmspViewModelCEO
	{
		/// <summary>
		/// A new model hides the general panel and searches by name; all other flags start false
		/// and all strings start null.
		/// </summary>
		public TmspCRUDClienteModel()
		{
			PnlGeneralVisible = false;
			BusquedaNombre = true;
			BusquedaClave = false;
		}

		public bool BusquedaNombre { get; set; }
		public bool BusquedaClave { get; set; }
		public bool LigaCarteraVisible { get; set; }
		public bool LigaMayoresVentasVisible { get; set; }
		public bool LigaVentasPeriodoVisible { get; set; }
		public bool LigaVentasAnioVisible { get; set; }
		public bool PnlGeneralVisible { get; set; }
		public string NombreCliente { get; set; }
		public string VentasAnio { get; set; }
		public string SaldoActual { get; set; }
		public bool VentasVisible { get; set; }
		public bool ContactoVisible { get; set; }
		public bool SaldoVisible { get; set; }
		public bool PnlRazonesSuspVisible { get; set; }
		public bool LigaCliSuspVisible { get; set; }
		public string RazonesSusp { get; set; }
		public string LigaContacto { get; set; }
		public int IdCliente { get; set; }
		public string NombreContacto { get; set; }
		public string DireccionContacto { get; set; }
		public string CorreoContacto { get; set; }
		public string TelefonoContacto { get; set; }
		public string MonedaVentasAnio { get; set; }
		public string MonedaSaldoActual { get; set; }
	}
}
