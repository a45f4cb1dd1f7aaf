/*
 * Represents a CxP credit applied against one or more charges listed in the CargosPorAcreditar
 * table. It carries no tax, and ImportePorAcreditar is the credit amount less what the rows apply.
 * ValidarDatos runs the base document checks and requires the credit to be fully and validly
 * distributed. It then clears or checks the bank-transfer or cheque details according to
 * TipoMovtoFiscal.
 */
using System;
using BrilalinComun;
using System.Data;

namespace AllaVo
{
    public class TmspBoCreditoCxp: TmspBoDoctoCxp
    {
        public decimal SaldoPorAcreditar;

        public override decimal Importe
        {
            get 
            {
                return FImporte;
            }
            set
            {
                FImporte = value;
            }
        }

        /// <summary>
        /// Credits always report zero tax.
        /// </summary>
        public override decimal ImporteImpuesto
        {
            get
            {
                return decimal.Zero;
			}
        }

        public bool Exportado { get; set; }

        public decimal DsctoPpag { get; set; }

        public DataTable CargosPorAcreditar { get; set; }

        public int BeneficiarioId { get; set; }

        /// <summary>
        /// Looked up on every read through a new TmspPersProveedor, keyed by ProveedorId rather
        /// than BeneficiarioId; RFCBeneficiario works the same way.
        /// </summary>
        public string NombreBeneficiario
        {
            get
            {
                return RecuperarDatosBeneficiario("NombreBeneficiario");
            }
        }

        public string RFCBeneficiario
        {
            get
            {
                return RecuperarDatosBeneficiario("RFCBeneficiario");
            }
        }

		public string CuentaBanDest { get; set; }

		public string ClaveBancoDest { get; set; }

		public string NomBancoDestExt { get; set; }

		public string Refer { get; set; }

		public string TipoMovtoFiscal { get; set; }

		public string MetodoPago {get;set;}

		public int IdCuentaBancariaOrigen { get; set; }
		
        public override string TipoImpte
        {
            get
            {
                return "R";
            }
        }

        /// <summary>
        /// Sums the IMPORTE_ACREDITADO column over all rows, so Importe 500 with rows of 300 and
        /// 200 gives 0. The table must be assigned before this is read.
        /// </summary>
        public decimal ImportePorAcreditar 
        { 
            get
            {
                decimal lImporteAcreditado = default(decimal);
                foreach (DataRow lDataRow in CargosPorAcreditar.Rows)
                {
                    lImporteAcreditado += Convert.ToDecimal(lDataRow["IMPORTE_ACREDITADO"]);
                }
                return this.FImporte - lImporteAcreditado;
            }
        }

        public override string NaturalezaConcepto
        {
            get
            {
                return "R";
            }
        }

        public TmspBoCreditoCxp()
            : base()
        {
            this.CrearObjetosEmbebidos();
            SaldoPorAcreditar = 0;
			
			this.Concepto = new TmspBoConceptoCp();
        }

        

        public override void ValidarDatos()
        {
            base.ValidarDatos();

            if (CargosPorAcreditar.Rows.Count == 0)
            {
                throw new TmspException("No se han indicado cargos por acreditar.");
            }

            // No row may apply more than its SALDO_CARGO; the error names the CARGO_ID of the
            // first offending row.
            foreach (DataRow lDataRow in CargosPorAcreditar.Rows)
            {
                if (Convert.ToDecimal(lDataRow["IMPORTE_ACREDITADO"]) > Convert.ToDecimal(lDataRow["SALDO_CARGO"]))
                {
                    throw new TmspException("El importe acreditado del cargo " + lDataRow["CARGO_ID"].ToString() + " debe ser igual o menor a su saldo.");
                }
            }
            // The credit must be applied in full, leaving no remainder and no over-application.
            if (ImportePorAcreditar != decimal.Zero)
            {
                throw new TmspException("El monto del crédito no está acreditado correctamente. El importe por acreditar debe quedar en cero.");
            }

			// For a transfer ("T") without an origin account, the fiscal type and destination
			// details are cleared, which also keeps the cheque block below from running.
			if ( this.TipoMovtoFiscal == "T" )
			{
				if ( this.IdCuentaBancariaOrigen == 0 )
				{
					this.TipoMovtoFiscal = "";
					this.ClaveBancoDest = "";
					this.CuentaBanDest = "";
					this.Refer = "";
				}

				if ( this.IdCuentaBancariaOrigen == 0 && 
					String.IsNullOrEmpty(this.ClaveBancoDest) && 
					String.IsNullOrEmpty(this.CuentaBanDest) )
				{
					this.TipoMovtoFiscal = "";
					this.Refer = "";
				}
				
				// With an origin account, both the destination bank and the destination account
				// are required.
				if ( this.IdCuentaBancariaOrigen > 0 )
				{
					if ( String.IsNullOrEmpty(this.ClaveBancoDest) )
					{
						throw new TmspException("El banco destino no ha sido indicado.");
					}
					if ( String.IsNullOrEmpty(this.CuentaBanDest) )
					{
						throw new TmspException("La cuenta destino no ha sido indicada.");
					}
				}
			}
			
			// For a cheque ("C"), Refer holds the cheque number. Without an origin account or
			// reference, the type is cleared; with an origin account, the reference is required.
			if ( this.TipoMovtoFiscal == "C" )
			{
				if ( this.IdCuentaBancariaOrigen == 0 && String.IsNullOrEmpty(this.Refer) )
				{
					this.TipoMovtoFiscal = "";
				}

				if ( this.IdCuentaBancariaOrigen > 0 && String.IsNullOrEmpty(this.Refer) )
				{
					throw new TmspException("El número de cheque no ha sido indicado.");
				}
			}
        }

        public string RecuperarDatosBeneficiario(string ACampo)
        {
            TmspPersProveedor PersProv = new TmspPersProveedor("EmpresaMspRentas");
            return PersProv.RecuperarDatosProveedor(this.ProveedorId, ACampo);
        }
    }
}
