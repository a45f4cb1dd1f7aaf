/*
 * Carries the tax and withholding ids and rates from the CxP company preferences; TmspBoCargoCxp
 * copies the three ids from it.
 */
using BrilalinComun;

namespace AllaVo
{
    class TmspBoPreferenciasCxp : TmspObjetoDeNegocio
    {
        public int ImpuestoId { get; set; }

        public decimal PctjeImpuesto { get; set; }

        public int RetencionId { get; set; }
        
        public decimal PctjeRetencion { get; set; }
        
        public int RetencionIsrId { get; set; }
        
        public decimal PctjeRetencionISR { get; set; }
    }
}
