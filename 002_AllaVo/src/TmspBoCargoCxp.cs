/*
 * Represents a CxP charge whose amount, tax and total stay consistent through the Importe and
 * Total setters. Construction loads tax ids from the CxP preferences and the VAT rate from the
 * database, so PctjeImpuesto is in place before any amount is set. ValidarDatos runs the base
 * document checks and normalizes the prompt-payment discount. It loads the payment-term due dates
 * when none are given, then checks the due-date schedule.
 */
using System;
using System.Collections.Generic;
using BrilalinComun;
using BrilalinVentas;

namespace AllaVo
{
    public class TmspBoCargoCxp: TmspBoDoctoCxp
    {
        // ATRIBUTOS OBLIGATORIOS
        private decimal FTotal;

        /// <summary>
        /// Local abbreviation, returned only while no concept id is set.
        /// </summary>
        private string FNombreAbrevConcepto;
       
        public int CondPagoId { get; set; }

        public DateTime FechaDsctoPpag { get; set; }

        public decimal PctjeDsctoPpag { get; set; }

        public int ImpteDoctoCpImptoId { get; set; }

        /// <summary>
        /// Setting Importe derives tax and total from PctjeImpuesto: Importe 100 at 16% gives
        /// ImporteImpuesto 16.00 and Total 116.00. Changing PctjeImpuesto later does not recompute
        /// them.
        /// </summary>
        public override decimal Importe
        {
            get 
            {
                return base.FImporte;
            }
            set
            {
                FImporte = value;
                FImporteImpuesto = TmspNumFuncs.RoundMin(FImporte * (PctjeImpuesto / 100), 0.01m);
                FTotal = TmspNumFuncs.RoundMin(FImporte + FImporteImpuesto, 0.01m);
            }
        }

        /// <summary>
        /// Setting Total backs out the net amount: Total 116 at 16% gives Importe 100.00 and
        /// ImporteImpuesto 16.00. Each part goes through RoundMin separately.
        /// </summary>
        public decimal Total
        {
            get 
            { 
                return FTotal; 
            }
            set 
            { 
                FTotal = value;
                FImporteImpuesto = TmspNumFuncs.RoundMin((FTotal * 100 / (100 +  PctjeImpuesto) * (PctjeImpuesto / 100)), 0.01m);
                FImporte = TmspNumFuncs.RoundMin(FTotal * 100 / (100 + PctjeImpuesto), 0.01m);
            }
        }

        /// <summary>
        /// Read-only here; the tax only changes through the Importe or Total setters.
        /// </summary>
        public override decimal ImporteImpuesto
        {
            get
            {
                return base.FImporteImpuesto;
            }
        }

        public int ImpuestoId { get; set; }
        
        public int RetencionId { get; set; }

        public int RetencionIsrId { get; set; }

        public decimal PctjeImpuesto { get; set; }

        public decimal PctjeRetencion { get; set; }

        public decimal PctjeRetencionISR { get; set; }

        public override string TipoImpte 
        { 
            get 
            { 
                return "C"; 
            } 
        }

        public List<TmspVencimientoCargoCxp> Vencimientos { get; set; }
		
		/// <summary>
		/// With a concept id set, the value is fetched from the database on every read and the
		/// stored field is ignored.
		/// </summary>
		public string NombreAbrevConcepto
		{
			get
			{
				if ( this.ConceptoCpId > 0 )
					return base.RecuperarDatosConcepto("NombreAbrevConcepto");
				else
					return this.FNombreAbrevConcepto;
			}
			set
			{
				this.FNombreAbrevConcepto = value;
			}
		}

        public override string NaturalezaConcepto
        {
            get
            {
                return "C";
            }
        }

        /// <summary>
        /// The order matters: the preferences and VAT rate are loaded before any amount can be set,
        /// so every new cargo performs database reads.
        /// </summary>
        public TmspBoCargoCxp()
        {
            Vencimientos = new List<TmspVencimientoCargoCxp>();
			
			this.RecuperarObjetosEmbebidos();
			this.Concepto = new TmspBoConceptoCp();        
        }

        public override void ValidarDatos()
        {
            base.ValidarDatos();

            if (CondPagoId == 0)
            {
                throw new TmspException("La condición de pago no ha sido indicada.");
            }

            if (ImpuestoId == 0)
            {
                throw new TmspException("El IVA acreditable no ha sido indicado en las preferencias de la empresa de cuentas por pagar.");
            }

            if (this.ImporteImpuesto == decimal.Zero)
            {
                throw new TmspException("El importe del impuesto debe ser mayor a cero.");
            }

            // With the discount enabled but at zero percent, only the date is cleared; with the
            // discount disabled, both date and percent are cleared below.
            if (Concepto.AplicaDsctoxPPago && PctjeDsctoPpag == decimal.Zero)
            {
                FechaDsctoPpag = DateTime.MinValue;
            }

            if (!Concepto.AplicaDsctoxPPago)
            {
                FechaDsctoPpag = DateTime.MinValue;
                PctjeDsctoPpag = decimal.Zero;
            }

            // With no due dates given, a TmspPersistorCargoCxp over this cargo is asked to supply
            // them through RecuperarPlazosCondPagCp before the schedule checks run.
            if (Vencimientos.Count == 0)
            {
                TmspPersistorCargoCxp persistor = new TmspPersistorCargoCxp(this);
                persistor.RecuperarPlazosCondPagCp();
            }

            ValidarFechasVencimientos();
            ValidarPctjesVencimientos();
            // The discount date is only checked when the discount applies and a date survived the
            // clearing above.
            if (Concepto.AplicaDsctoxPPago && FechaDsctoPpag != DateTime.MinValue)
                ValidarFechaDsctoPpag();

        }

        /// <summary>
        /// Copies the tax ids from the CXP preferences, then loads the VAT rate through a cloned,
        /// separately connected session, which is disconnected afterwards.
        /// </summary>
        public override void RecuperarObjetosEmbebidos()
        {
            TmspBoPreferenciasCxp BoPreferenciasCxp = new TmspBoPreferenciasCxp();
            TmspPersPreferenciasCxp PersPreferenciasCxp = new TmspPersPreferenciasCxp(BoPreferenciasCxp, "EmpresaMspRentas");
            PersPreferenciasCxp.Recuperar();
            this.ImpuestoId = BoPreferenciasCxp.ImpuestoId;
            this.RetencionId = BoPreferenciasCxp.RetencionId;
            this.RetencionIsrId = BoPreferenciasCxp.RetencionIsrId;

            TmspSesionBDFirebird SesionBD = new TmspSesionBDFirebird();
            SesionBD.Clonar(TmspStrgyVarGlobales.GetInstancia().GetSesion("EmpresaMspRentas"));
            SesionBD.Conectar();

            TmspBoImpuesto BoImpuesto = new TmspBoImpuesto();

            BoImpuesto.Id = this.ImpuestoId;
            TmspPersistorImpuesto PersistorImpto = new TmspPersistorImpuesto(BoImpuesto, SesionBD);
            PersistorImpto.Recuperar();
            this.PctjeImpuesto = BoImpuesto.PctjeImpuesto;
            SesionBD.Desconectar();

        }

        /// <summary>
        /// The percentages must add to exactly 100: 50 + 50 passes, while 33.33 three times gives
        /// 99.99 and fails. An empty list sums to 0 and fails.
        /// </summary>
        public void ValidarPctjesVencimientos()
        {
            decimal LPctje = 0;
            foreach (TmspVencimientoCargoCxp Vencimiento in this.Vencimientos)
            {
                LPctje += Vencimiento.PctjeVen;
            }

            if (LPctje != 100)
            {
                throw new TmspException("La suma de los porcentajes de los vencimientos está incorrecta, Asigne el 100%.");
            }
        }

        /// <summary>
        /// Each due date must fall on or after the cargo date, and no two may be equal; equality
        /// compares the full DateTime, time included.
        /// </summary>
        public void ValidarFechasVencimientos()
        {
            foreach (TmspVencimientoCargoCxp Vencimiento in this.Vencimientos)
            {
                if (DateTime.Compare(Vencimiento.FechaVencimiento, this.Fecha) < 0)
                {
                    throw new TmspException("La fecha del vencimiento debe ser igual o posterior a la fecha del cargo.");
                }
            }

            foreach (TmspVencimientoCargoCxp LVencimiento in this.Vencimientos)
            {
                if (this.Vencimientos.FindAll(x => x.FechaVencimiento == LVencimiento.FechaVencimiento).Count > 1)
                {
                    throw new TmspException("Varios vencimientos tienen la misma fecha, indique fechas diferentes para cada uno de ellos.");
                }
            }
        }

        /// <summary>
        /// The discount date may equal a due date or the cargo date, but it must not be after any
        /// due date nor before the cargo date.
        /// </summary>
        public void ValidarFechaDsctoPpag()
        {
            foreach (TmspVencimientoCargoCxp Vencimiento in this.Vencimientos)
            {
                if (this.FechaDsctoPpag > Vencimiento.FechaVencimiento)
                {
                    throw new TmspException("La fecha de descuento por pronto pago está incorrecta. Indique una fecha anterior al vencimiento.");
                }
            }
            if (this.FechaDsctoPpag < this.Fecha)
            {
                throw new TmspException("La fecha de descuento por pronto está incorrecta. Indique una fecha igual o posterior a la del cargo.");
            }
        }

        /// <summary>
        /// Compares exactly, without rounding: Importe 100, tax 16, IVA retained 10.67 and ISR
        /// retained 10 match only an expected total of 95.33.
        /// </summary>
        public bool ValidarTotal(decimal ATotalEsperado)
        {
            if (this.Importe + this.ImporteImpuesto - this.IVARetenido - this.ISRRetenido != ATotalEsperado)
            {
                return false;
            }

            return true;
        }

    }
}
