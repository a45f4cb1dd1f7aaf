/*
 * One stock row with total, to-receive and to-fill quantities, each shown with up to five
 * decimals, so 1234.5 prints "1,234.5".
 */
using System;

namespace EvbeRix.ViewModels
{
	public class TmspExistenciaItem
	{
		public string Nombre { get; set; }
		public Decimal ExistenciaTotal { get; set; }
		public string ExistenciaTotalStr { get { return ExistenciaTotal.ToString("#,##0.#####"); } }
        public Decimal PorRecibir { get; set; }
		public string PorRecibirStr { get { return PorRecibir.ToString("#,##0.#####"); } }
		/// <summary>
		/// These visibility flags are true only for strictly positive quantities; zero and negative
		/// values hide them.
		/// </summary>
		public Boolean PorRecibirVisible { get { return PorRecibir > 0; } }
        public Decimal PorSurtir { get; set; }
		public string PorSurtirStr { get { return PorSurtir.ToString("#,##0.#####"); } }
		public Boolean PorSurtirVisible { get { return PorSurtir > 0; } }
	}
}
