using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using BrilalinComun;

namespace AllaVo
{
	/// <summary>
	/// CLASE BASE DEL OBJETO DE NEGOCIO PROVEEDOR
	/// </summary>
	public class TmspBoProveedor 
		: TmspObjetoDeNegocio 
	{
		/// <summary>Nombre del proveedor.</summary>
        public string Nombre { get; set; }

		/// <summary>Nombre de contacto del proveedor.</summary>
		public string Contacto1 { get; set; }
		
		/// <summary>Nombre de contacto del proveedor.</summary>
		public string Contacto2 { get; set; }
		
		/// <summary>Calle del proveedor. </summary>
		public string Calle { get; set; }

        /// <summary>Nombre de la calle del proveedor.</summary>
        public string NombreCalle { get; set; }

        /// <summary>Número exterior del proveedor.</summary>
		public string NumeroExterior { get; set; }
		
		/// <summary>Número interior del proveedor.</summary>
		public string NumeroInterior { get; set; }

        /// <summary>Colonia del proveedor.</summary>
	    public string Colonia { get; set; }

        /// <summary>Población del proveedor.</summary>
	    public string Poblacion { get; set; }

        /// <summary>Referencia de la dirección del proveedor.</summary>
	    public string Referencia { get; set; }

	    /// <summary>Id de la ciudad del proveedor.</summary>
		public int CiudadId { get; set; }
		
        /// <summary>Nombre de la ciudad del proveedor.</summary>
	    public string Ciudad { get; set; }

        /// <summary>Id del estado del proveedor.</summary>
	    public int EstadoId { get; set; }

        /// <summary>Nombre del estado del proveedor.</summary>
	    public string Estado { get; set; }

        /// <summary>Código postal del proveedor.</summary>
	    public string CodigoPostal { get; set; }

  		/// <summary>Dirección del proveedor.</summary>
		public string Direccion
        {
            get
            {
                // Parts are joined with single spaces and nulls append nothing, so empty parts
                // leave runs of spaces; NombreCalle, numbers, Colonia and Poblacion are not
                // included.
                StringBuilder Dir = new StringBuilder();
                Dir.Append(Calle);
                Dir.Append(" ");
                Dir.Append(Ciudad);
                Dir.Append(" ");
                Dir.Append(Estado);
                Dir.Append(" ");
                Dir.Append(Pais);
                Dir.Append(" ");
                Dir.Append(CodigoPostal);
                return Dir.ToString();
            }
        }
	
		/// <summary>Id del país del proveedor.</summary>
		public int PaisId { get; set; }
		
        /// <summary>Nombre del país del proveedor.</summary>
	    public string Pais { get; set; }

        /// <summary>Teléfono 1 del proveedor.</summary>
		public string Telefono1 { get; set; }

        /// <summary>Telefono 2 del proveedor.</summary>
	    public string Telefono2 { get; set; }

        /// <summary>Fax del proveedor.</summary>
		public string Fax { get; set; }

	    /// <summary>Cuentas de correo de proveedor.</summary>
	    public List<String> EMail { get; set; }

	    ///<summary>Cuentas de correo del proveedor para impresión.</summary>
	    public string EMailImp
	    {
	        get
	        {
	            // EMail is created by Inicializar, so it is non-null after construction unless a
	            // caller assigns null.
	            if (EMail.Count == 0)
	            {
	                return String.Empty;
	            }
	            else if (EMail.Count == 1)
	            {
	                return EMail[0];
	            }
	            // With two or more addresses each is followed by "; " and the last separator is
	            // trimmed, e.g. ["a@x", "b@y"] gives "a@x; b@y".
	            string respuesta = String.Empty;
	            foreach (var s in EMail)
	            {
	                respuesta = respuesta + s + "; ";
	            }
	            if (respuesta.Length > 2)
	            {
	                respuesta = respuesta.Remove(respuesta.Length - 2);
	            }
	            return respuesta;
	        }
	    }

		/// <summary>RFC del proveedor.</summary>
		public string RFCCURP { get; set; }

		/// <summary>Vía de embarque del proveedor.</summary>
        public int ViaEmbarqueId { get; set; }

		///<summary>Estatus del proveedor.</summary>
		public string Estatus { get; set; }

		///<summary>Indica Si el proveedor esta suspendido.</summary>
		public bool Suspendido
		{
			get
			{
				// A null or empty status means the supplier is not suspended.
				if (string.IsNullOrEmpty(Estatus))
				{
					return false;
				}
				// Only the codes "R" and "S" count as suspended; any other code, including "B",
				// returns false.
				if (Estatus == "R" || Estatus == "S")
				{
					return true;
				}
				return false;
			}
		}

		// Causa de suspencion del proveedor.
		public string CausaSusp { get; set; }
		
		// Fecha de suspención del proveedor.
		public DateTime FechaSusp { get; set; }
	
		/// <summary>Carga impuestos del proveedor?</summary>
		public bool CargaImpuestos { get; set; }
		
        /// <summary>Retiene impuestos del proveedor?</summary>
	    public bool RetenerImpuestos { get; set; }
	
		/// <summary>Proveedor del extranjero?</summary>
        public bool Extranjero { get; set; }

		/// <summary>Limíte de crédito del proveedor.</summary>
		public decimal LimiteCredito { get; set; }

		/// <summary>Moneda del proveedor.</summary>
		public int MonedaId { get; set; }
		
	    /// <summary>Condición de pago del proveedor.</summary>
		public int CondPagoId { get; set; }

		/// <summary>Tipo de proveedor del proveedor.</summary>
	    public int TipoProvId { get; set; }

	    /// <summary>Notas del proveedor.</summary>
		public string Notas { get; set; }

		/// <summary>Cuenta por pagar del proveedor.</summary>
		public string CuentaCxp { get; set; }

		/// <summary>Cuenta de anticipos del proveedor.</summary>
		public string CuentaAnticipos { get; set; }

		///<summary>Concepto de banco del proveedor.</summary>
		public int ConceptoBaId { get; set; }

		///<summary>ActividadPrincipal.</summary>
		public string ActividadPrincipal { get; set; }

        ///<summary>Clave del proveedor.</summary>
        public string Clave { get; set; }

        ///<summary>Lista de campos particulares</summary>
        public List<TmspCampoParticular> ListaCamposParticulares { get; set; }


		/// <summary>
		/// Constructor del Objeto Proveedor.
		/// </summary>
		public TmspBoProveedor()
		{
			// Se inicializan los miembros del objeto.
			FDescripcionSingular = "proveedor";
			// The descriptions and gender are set before Inicializar runs so the base class sees
			// them during initialisation.
			FDescripcionPlural = "proveedores";
			FGenero = TmspCommon.TmspNaturalezaType.MASCULINO;
			ListaCamposParticulares = new List<TmspCampoParticular>();
			Inicializar();
		}

		/// <summary>
		/// Inicializa el objeto a condiciones iniciales
		/// </summary>
		public override void Inicializar()
		{
			// Se pasa al ancestro.
			base.Inicializar();

			// Se inicializan los miembros del objeto.
		    Nombre = String.Empty;
		    Contacto1 = String.Empty;
		    Contacto2 = String.Empty;
		    Calle = String.Empty;
		    NombreCalle = string.Empty;
		    NumeroExterior = String.Empty;
		    NumeroInterior = String.Empty;
		    Colonia = String.Empty;
		    Poblacion = String.Empty;
		    Referencia = String.Empty;
	        CiudadId = 0;
            EstadoId = 0;
		    CodigoPostal = String.Empty;
		    PaisId = 0;
		    Telefono1 = String.Empty;
		    Telefono2 = String.Empty;
		    Fax = String.Empty;
		    // The existing list is cleared rather than replaced, so a caller holding a reference
		    // to EMail sees it emptied.
		    if (EMail == null)
		    {
		        EMail = new List<string>();
		    }
		    else
		    {
		        EMail.Clear();
		    }
		    RFCCURP = String.Empty;
		    ViaEmbarqueId = 0;
		    Estatus = String.Empty;
		    CausaSusp = String.Empty;
		    // DateTime.MinValue marks the absence of a suspension date.
		    FechaSusp = DateTime.MinValue;
		    CargaImpuestos = false;
		    RetenerImpuestos = false;
		    Extranjero = false;
		    LimiteCredito = 0.0M;
		    MonedaId = 0;
		    CondPagoId = 0;
		    TipoProvId = 0;
		    Notas = String.Empty;
		    CuentaCxp = String.Empty;
		    CuentaAnticipos = String.Empty;
		    ConceptoBaId = 0;
		    // Nombre through ActividadPrincipal are reset, but Ciudad, Estado, Pais, Clave and
		    // ListaCamposParticulares keep their previous values.
		    ActividadPrincipal = String.Empty;
		    
		}

        /// <summary>
        /// Returns the value of the first custom field whose name matches exactly; the match is
        /// case-sensitive. With no such field, the value is null.
        /// </summary>
        public string GetCampo(string ANombreCampo)
        {
            return ListaCamposParticulares.Find(x => x.NombreCampo == ANombreCampo)?.ValorCampo;
        }

	}
}
