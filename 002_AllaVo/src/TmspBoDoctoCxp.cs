/*
 * Base class shared by CxP charges and credits, holding the concept, folio, dates, supplier,
 * exchange rate, amounts and posting flags. Subclasses supply the nature, amount type and tax
 * behavior through the virtual members, and read and write the protected FImporte and
 * FImporteImpuesto fields. ValidarDatos holds the checks common to both, and the subclasses call
 * it before their own checks.
 */
using System;
using BrilalinComun;

namespace AllaVo
{
    public class TmspBoDoctoCxp: TmspObjetoDeNegocio
    {
        public enum TmspSistemaOrigen
        {
            mspBancos,
            mspCuentasPorCobrar,
            mspCompras,
            mspContabilidad,
            mspCuentasPorPagar,
            dorreRel,
            mspZennerexEnRuta,
            mspNomina,
            mspPuntoDeVenta,
            mspVentas,
        }
        
        public enum TmspTipoImpte
        {
            impteCargo,
            impteCredito,
        }

        private int FConceptoCpId;
        private string FFolio;
        private string FConsecutivo;
        protected decimal FImporte;
        protected decimal FImporteImpuesto;

        public int ConceptoCpId
        {
            get
            {
                return this.FConceptoCpId;
            }
            set
            {
                this.FConceptoCpId = value;
            }
        }

        /// <summary>
        /// Folio and FolioJustificado share FFolio: setting either replaces it, and each getter
        /// formats the stored value its own way through TmspFormatos. Consecutivo and
        /// ConsecutivoJustificado work the same way on FConsecutivo.
        /// </summary>
        public string Folio
        {
            get
            {
                return TmspFormatos.FolioSinJustificar(FFolio);
            }
            set
            {
                this.FFolio = value;
            }
        }

        public string FolioJustificado
        {
            get
            {
                return TmspFormatos.JustificarFolio(FFolio);
            }
            set
            {
                this.FFolio = value;
            }
        }

        public string Consecutivo
        {
            get
            {
                return TmspFormatos.FolioSinJustificar(FConsecutivo);
            }
            set
            {
                this.FConsecutivo = value;
            }
        }

        public string ConsecutivoJustificado
        {
            get
            {
                return TmspFormatos.JustificarFolio(FConsecutivo);
            }
            set
            {
                this.FConsecutivo = value;
            }
        }
		
        /// <summary>
        /// Null here; subclasses return their nature, and ValidarDatos rejects an empty one.
        /// </summary>
        public virtual string NaturalezaConcepto { get; }

        public DateTime Fecha { get; set; }

        /// <summary>
        /// Queried from the database through a new TmspPersProveedor on every read.
        /// </summary>
        public string ClaveProv 
        { 
            get 
            {
                TmspPersProveedor PersProv = new TmspPersProveedor("EmpresaMspRentas");
                return PersProv.RecuperarClaveProv(ProveedorId); 
            } 
        }

        public int ProveedorId { get; set; }

        public decimal TipoCambio { get; set; }

        public bool Cancelado { get; set; }

        public bool Aplicado { get; set; }

        public string Descripcion { get; set; }

        public string CuentaConcepto { get; set; }
		
		public bool FormaEmitida { get; set; }
		
		public bool Contabilizado { get; set; }

        public bool ContabilizadoGyp { get; set; }

        public TmspSistemaOrigen SistemaOrigen { get; set; }

        public bool IntegBa { get; set; }

        public bool ContabilizadoBa { get; set; }

        public bool TieneCFD { get; set; }

        public int ImpteDoctoCpId { get; set; }
             
        public virtual string TipoImpte { get; }			

        /// <summary>
        /// This auto-property has its own storage and does not touch FImporte; the subclasses
        /// override it to use FImporte.
        /// </summary>
        public virtual decimal Importe { get; set; }

        public virtual decimal ImporteImpuesto
        {
            get
            {
                return FImporteImpuesto;
            }
        }

        public decimal IVARetenido { get; set; }

        public decimal ISRRetenido { get; set; }             

        protected TmspBoConceptoCp Concepto { get; set; }

        /// <summary>
        /// Creates a new TmspPersistorCargoCxp on each call and asks it for one field of the
        /// concept identified by ConceptoCpId.
        /// </summary>
        public string RecuperarDatosConcepto(string ACampo)
        {
            TmspPersistorCargoCxp LPersCargo = new TmspPersistorCargoCxp();
            return LPersCargo.RecuperarDatosConcepto(this.ConceptoCpId, ACampo);
        }
		
		/// <summary>
		/// The checks run in a fixed order, and the first failure throws.
		/// </summary>
		public override void ValidarDatos()
        {
           TmspPeriodoCapturaSistemasNG LPeriodoCapturaNG = new TmspPeriodoCapturaSistemasNG("EmpresaMspRentas");

            LPeriodoCapturaNG.ObtenerDatos(TmspSistemasMspNG.mspCuentasPorPagar);

            // Only the date parts are compared, so a Fecha at any hour on the period's last day
            // passes. This check runs before the MinValue check below.
            if (this.Fecha.Date < LPeriodoCapturaNG.FechaInicial.Date || this.Fecha.Date > LPeriodoCapturaNG.FechaFinal.Date)
            {
                throw new TmspException("La fecha está incorrecta. Debe ser una fecha del período de captura. "
                + "Período: " + LPeriodoCapturaNG.FechaInicial + " al " + LPeriodoCapturaNG.FechaFinal);
            }

            if (this.ConceptoCpId == 0)
            {
                throw new TmspException("El concepto no ha sido indicado.");
            }

            // The empty check uses the unjustified form of the folio.
            if (String.IsNullOrEmpty(this.Folio))
            {
                throw new TmspException("El concepto debe manejar folios automáticos.");
            }

            if (String.IsNullOrEmpty(this.NaturalezaConcepto))
            {
                throw new TmspException("La naturaleza del concepto no ha sido indicada.");
            }

            if (this.Fecha == DateTime.MinValue)
            {
                throw new TmspException("La fecha del documento no ha sido indicada.");
            }

            if (this.ProveedorId == 0)
            {
                throw new TmspException("El proveedor no ha sido indicado.");
            }

            // Zero and negative exchange rates both fail.
            if (this.TipoCambio == decimal.Zero || this.TipoCambio < decimal.Zero)
            {
                throw new TmspException("El tipo de cambio debe ser mayor a cero.");
            }

            // Only zero is rejected; a negative amount passes this check.
            if (this.Importe == decimal.Zero)
            {
                throw new TmspException("El importe no ha sido indicado.");
            }


        }
    }
}
