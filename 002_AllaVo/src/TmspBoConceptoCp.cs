/*
 * Holds the data of a CxP concept: names, folio series and next number, nature, internal id, and
 * the flags for taxes, prompt-payment discount and withholdings. Each setter marks the object
 * modified, and most also raise a property-change notification. Every instance builds its own
 * TmspPersistorConceptoCp over itself at construction, and loading goes through that persistor.
 * Saving is not supported.
 */
using System;
using BrilalinComun;

namespace AllaVo
{
    public class TmspBoConceptoCp: TmspObjetoDeNegocio
    {
        private string FNombre;
        private string FNombreAbrev;
        private string FFolio;
        private string FConsecutivo;
        private string FNaturaleza;
        private string FIdInterno;
        private bool FAplicaImpuestos;
        private bool FAplicaDsctoxPPago;
        private bool FRetieneIva;
        private bool FRetieneImpuestos;

        public string Nombre
        {
            get { return this.FNombre; }
            set
            {
                this.FNombre = value;
                this.EsModificado = true;
                this.FirePropertyChangedNotification("Nombre");
            }
        }

        public string NombreAbrev
        {
            get { return this.FNombreAbrev; }
            set
            {
                this.FNombreAbrev = value;
                this.EsModificado = true;
                this.FirePropertyChangedNotification("NombreAbrev");
            }
        }

        public string Folio
        {
            get { return this.FFolio; }
            set
            {
                this.FFolio = value;
                this.EsModificado = true;
                this.FirePropertyChangedNotification("Folio");
            }
        }

        public string Consecutivo
        {
            get { return this.FConsecutivo; }
            set
            {
                this.FConsecutivo = value;
                this.EsModificado = true;
                this.FirePropertyChangedNotification("Consecutivo");
            }
        }

        public string Naturaleza
        {
            get { return this.FNaturaleza; }
            set
            {
                this.FNaturaleza = value;
                this.EsModificado = true;
                this.FirePropertyChangedNotification("Naturaleza");
            }
        }

        /// <summary>
        /// Unlike most setters, this one and AplicaImpuestos mark the object modified without
        /// raising a notification.
        /// </summary>
        public string IdInterno
        {
            get { return FIdInterno; }
            set
            {
                FIdInterno = value;
                EsModificado = true;
            }
        }

        public bool AplicaImpuestos
        {
            get { return FAplicaImpuestos; }
            set
            {
                FAplicaImpuestos = value;
                EsModificado = true;
            }
        }

        public bool AplicaDsctoxPPago
        {
            get { return FAplicaDsctoxPPago; }
            set
            {
                FAplicaDsctoxPPago = value;
                EsModificado = true;
                FirePropertyChangedNotification("AplicaDsctoxPPago");
            }
        }

        public bool RetieneIva
        {
            get { return FRetieneIva; }
            set
            {
                FRetieneIva = value;
                EsModificado = true;
                FirePropertyChangedNotification("RetieneIva");
            }
        }

        public bool RetieneImpuestos
        {
            get { return FRetieneImpuestos; }
            set
            {
                FRetieneImpuestos = value;
                EsModificado = true;
                FirePropertyChangedNotification("RetieneImpuestos");
            }
        }

        /// <summary>
        /// The persistor receives this instance and the default "EmpresaMspRentas" session, and
        /// later fills this same object on load.
        /// </summary>
        public TmspBoConceptoCp()
            : base()
        {
            Persistor = new MspCxc.TmspPersistorConceptoCp(this);
			
			this.Inicializar();
        }

        /// <summary>
        /// Same as the default constructor, but with the session named by ASesion.
        /// </summary>
        public TmspBoConceptoCp(string ASesion)
        {
            Persistor = new MspCxc.TmspPersistorConceptoCp(this, ASesion);
			
			this.Inicializar();
        }

        /// <summary>
        /// Fields are assigned directly rather than through the setters, so a reset raises no
        /// notifications and does not itself set EsModificado. The persistor also calls this when
        /// no row is found.
        /// </summary>
        public override void Inicializar()
        {
            base.Inicializar();
            FNombre = "";
            FNombreAbrev = "";
            FNaturaleza = "";
            FIdInterno = "";
            FAplicaImpuestos = false;
            FAplicaDsctoxPPago = false;
            FRetieneIva = false;
            FRetieneImpuestos = false;
            FFolio = "";
        }

        /// <summary>
        /// A null or empty AIdInterno does nothing and leaves the object as it is; otherwise the
        /// persistor sets IdInterno and reloads.
        /// </summary>
        public void Recuperar(string AIdInterno, bool ALazyMode)
        {
            if (!String.IsNullOrEmpty(AIdInterno))
            {
                ((MspCxc.TmspPersistorConceptoCp)Persistor).Recuperar(AIdInterno);
            }
        }

        /// <summary>
        /// Always throws, so concepts can only be read through this class.
        /// </summary>
        public override void Guardar()
        {
            throw new TmspException("No hay implementacion del Guardar para los conceptos.", 0, "BoConceptoCP");
        }
    }
}
