/*
 * Links a CxP document to a CFDI and its XML content, recording the system, document type and date
 * of the link. ValidarDatos checks that the required fields are filled before the link is used.
 */
using System;
using System.Linq;
using BrilalinComun;

namespace AllaVo
{
    public class TmspLigaCargoCxpCFDI
    {
        public enum TmspClaveSistema
        {
            mspBancos,
            mspCuentasPorCobrar,
            mspCompras,
            mspContabilidad,
            mspCuentasPorPagar,
            dorreRel,
            mspMicrosipEnRuta,
            mspNomina,
            mspPuntoDeVenta,
            mspVentas,
        }

        public int Id { get; set; }

        public TmspClaveSistema ClaveSistema { get; set; }

        public int DoctoId { get; set; }

        public DateTime Fecha { get; set; }
        
        public byte[] XML { get; set; }
        
        public int CFDIId { get; set; }

        public string TipoDoctoMsp { get; set; }

        /// <summary>
        /// Always true for a link.
        /// </summary>
        public bool TieneCFD
        {
            get
            {
                return true;
            }
        }

		public bool EsNuevo { get; set; }


        /// <summary>
        /// Throws on the first missing value, in this order: document id, XML (null or zero bytes),
        /// date, CFDI id, then document type. ClaveSistema is not checked, and its default value is
        /// mspBancos.
        /// </summary>
        public void ValidarDatos()
        {
            if (DoctoId == 0)
            {
				throw new TmspException("El id del cargo no ha sido indicado.");
            }
            if (XML == null || XML.Count() == 0)
            {
                throw new TmspException("El XML no ha sido indicado.");
            }
            if (Fecha == DateTime.MinValue)
            {
                throw new TmspException("La fecha del CFDI no ha sido indicada.");
            }
            if (CFDIId == 0)
            {
                throw new TmspException("El CFDI no ha sido indicado.");
            }
            if (String.IsNullOrEmpty(TipoDoctoMsp))
            {
                throw new TmspException("El tipo del documento no ha sido indicado.");
            }

        }
    }

}
