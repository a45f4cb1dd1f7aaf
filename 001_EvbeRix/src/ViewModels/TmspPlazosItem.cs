/*
 * One due date with its amount; the date prints as day, abbreviated month and two-digit year, and
 * the amount with two decimals.
 */
using System;
using BrilalinComun;

namespace EvbeRix.ViewModels
{
    public class TmspPlazosItem
    {
        public DateTime FechaVencimiento { get; set; }
        public string FechaVencimientoStr { get { return FechaVencimiento.ToString("dd/MMM/yy"); } }
        public decimal Importe { get; set; }
        public string ImporteStr { get { return Importe.ToString("#,##0.00"); } }
    }
}
