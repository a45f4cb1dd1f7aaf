/*
 * Carries the supplier lookup view's state. It holds the name-or-key search choice and the flags
 * for the payables, purchases, contact, balance and suspension parts. It also holds preformatted
 * strings for purchases, balance, currencies and contact details.
 */
namespace EvbeRix.ViewModels
{
	public class TmspCRUDProveedorModel : TmspViewModelCEO
	{
		/// <summary>
		/// A new model hides the general panel and searches by name rather than key; every other
		/// flag starts false and IdProveedor starts at 0.
		/// </summary>
		public TmspCRUDProveedorModel()
		{
			PnlGeneralVisible = false;
			BusquedaNombre = true;
			BusquedaClave = false;
		}

		public bool BusquedaNombre { get; set; }
		public bool BusquedaClave { get; set; }
		public bool LigaCuentasPorPagarVisible { get; set; }
		public bool LigaMayoresComprasVisible { get; set; }
		public bool LigaComprasPeriodoVisible { get; set; }
		public bool LigaComprasAnioVisible { get; set; }
		public bool PnlGeneralVisible { get; set; }
		public string NombreProveedor { get; set; }
		public string ComprasAnio { get; set; }
		public string SaldoActual { get; set; }
		public bool ComprasVisible { get; set; }
		public bool ContactoVisible { get; set; }
		public bool SaldoVisible { get; set; }
		public bool PnlRazonesSuspVisible { get; set; }
		public bool LigaProvSuspVisible { get; set; }
		public string RazonesSusp { get; set; }
		public string LigaContacto { get; set; }
		public int IdProveedor { get; set; }
		public string NombreContacto { get; set; }
		public string DireccionContacto { get; set; }
		public string CorreoContacto { get; set; }
		public string TelefonoContacto { get; set; }
		public string MonedaComprasAnio { get; set; }
		public string MonedaSaldoActual { get; set; }
	}
}
