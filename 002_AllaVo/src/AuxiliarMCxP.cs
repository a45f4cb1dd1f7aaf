/*
 * Provides the supplier searcher and a holder for one supplier's accounts-payable portfolio. The
 * searcher only wires in its persistor, which does the querying, and reports its own name. The
 * portfolio keeps one data object per part: detail charges, aging analysis, advance balance,
 * balance and available credit. CargarCartera fills each of these through its own persistor, keyed
 * by Proveedor.Id, and the accessors only read the loaded objects. Proveedor must be set, and the
 * period lengths adjusted, before loading; reading an accessor before the matching load
 * dereferences a null field.
 */
using System.Data;
using BrilalinComun;

namespace AllaVo
{
    /// <summary>
    /// CLASE QUE REPRESENTA EL BUSCADOR DE PROVEEDOR REGISTRADOS EN EL SISTEMA
    /// </summary>
    public class TmspBuscadorProveedores
        : TmspBuscador
    {
        /// <summary>
        /// Constructor del Objeto
        /// </summary>
        public TmspBuscadorProveedores()
            : base()
        {
            // Inicializa el persistor del buscador
            FPersitor = new TmspPersBuscadorProveedores(this);

            // Se crean los objetos embedidos.
            CrearObjetosEmbebidos();

            // Inicialización de variables
            FBusquedaEfectuada = false;
        }

        /// <summary>
        /// Overrides the base hook with this searcher's fixed name.
        /// </summary>
        protected override string GetNombreBuscador()
        {
            return "PROVEEDORES";
        }
    }

    /// <summary>
    /// CLASE USADA PARA CONTENER LA CARTERA DE UN PROVEEDOR
    /// </summary>
    public class TmspCarteraProveedor
    {

        #region Miembros

        /// <summary>
        /// Each of these is created on the first load and reused afterwards, only retargeted to the
        /// current supplier id.
        /// </summary>
        private TmspProveedorCargos FProveedorCargos;
        private TmspProveedorAnalisisSaldos FProveedorAnalisisSaldos;
        private TmspProveedorSaldoAnticipo FProveedorSaldoAnticipo;
        private TmspProveedorSaldo FProveedorSaldo;
        private TmspProveedorCreditoDisponible FProveedorCreditoDisponible;

        #endregion Miembros

        #region Atributos

        /// <summary>
        /// Proveedor cuya cartera se desea calcular
        /// </summary>
        public TmspBoProveedor Proveedor { get; set; }

        /// <summary>
        /// Length in days of each not-yet-due bucket; it is copied into the aging analysis only
        /// when CargarAnalisisSaldos runs.
        /// </summary>
        public int DiasPeriodoxVencer { get; set; }

        /// <summary>
        /// Length in days of each overdue bucket, passed on the same way as DiasPeriodoxVencer.
        /// </summary>
        public int DiasPeriodoVencido { get; set; }

        #endregion Atributos

        #region Accesores

        /// <summary>
        /// Detail charges table read from the loaded charges object; valid only after
        /// CargarCartera.
        /// </summary>
        public DataTable CargosProveedor
        {
            get { return FProveedorCargos.Cargos; }
        }

        public decimal SaldoVencido1
        {
            get { return FProveedorAnalisisSaldos.SaldoVencido1; }
        }

        public decimal SaldoVencido2
        {
            get { return FProveedorAnalisisSaldos.SaldoVencido2; }
        }

        public decimal SaldoVencido3
        {
            get { return FProveedorAnalisisSaldos.SaldoVencido3; }
        }

        public decimal SaldoxVencer1
        {
            get { return FProveedorAnalisisSaldos.SaldoxVencer1; }
        }

        public decimal SaldoxVencer2
        {
            get { return FProveedorAnalisisSaldos.SaldoxVencer2; }
        }

        public decimal SaldoxVencer3
        {
            get { return FProveedorAnalisisSaldos.SaldoxVencer3; }
        }

        public decimal TotalSaldoVencido
        {
            // Sum of the three overdue buckets, e.g. 100 + 50 + 0 gives 150.
            get { return SaldoVencido1 + SaldoVencido2 + SaldoVencido3; }
        }

        public decimal TotalSaldoxVencer
        {
            // Same sum for the three not-yet-due buckets.
            get { return SaldoxVencer1 + SaldoxVencer2 + SaldoxVencer3; }
        }

        public decimal ProveedorSaldoAnticipo
        {
            get { return FProveedorSaldoAnticipo.Monto; }
        }

        public decimal ProveedorCreditoDisponible
        {
            get { return FProveedorCreditoDisponible.Monto; }
        }

        public decimal ProveedorSaldo
        {
            get { return FProveedorSaldo.Monto; }
        }

        #endregion Accesores

        #region Métodos

        /// <summary>
        /// Inicializar clears Proveedor, so the assignment has to come after it.
        /// </summary>
        public TmspCarteraProveedor(TmspBoProveedor AProveedor)
        {
            Inicializar();
            Proveedor = AProveedor;
        }

        /// <summary>
        /// Restores 30-day periods and clears Proveedor, but it does not drop loaded data objects,
        /// so the accessors keep returning the previous load.
        /// </summary>
        public void Inicializar()
        {
            DiasPeriodoVencido = 30;
            DiasPeriodoxVencer = 30;
            Proveedor = null;
        }

        /// <summary>
        /// Carga la cartera completa del proveedor en la instancia de la clase
        /// </summary>
        public void CargarCartera()
        {
            // Para cargar los CARGOS de detalle
            if (FProveedorCargos == null)
            {
                // A null Proveedor raises a NullReferenceException here before anything is loaded.
                FProveedorCargos = new TmspProveedorCargos(Proveedor.Id);
            }
            else
            {
                // Retargets the existing object so the following Recuperar reads the current
                // supplier.
                FProveedorCargos.ProveedorId = Proveedor.Id;
            }
            TmspPersProveedorCargos persCargos = new TmspPersProveedorCargos(FProveedorCargos);
            // Each part is retrieved by its own persistor in turn; if one throws, earlier parts
            // already hold the new supplier's data and later ones keep whatever they held before.
            persCargos.Recuperar();

            // Para cargar los analisis de cartera
            CargarAnalisisSaldos();

            // Para cargar el saldo de anticipo
            if (FProveedorSaldoAnticipo == null)
            {
                FProveedorSaldoAnticipo = new TmspProveedorSaldoAnticipo(Proveedor.Id);
            }
            else
            {
                FProveedorSaldoAnticipo.ProveedorId = Proveedor.Id;
            }
            TmspPersProveedorSaldoAnticipo persAnticipos = new TmspPersProveedorSaldoAnticipo(FProveedorSaldoAnticipo);
            persAnticipos.Recuperar();

            // Para cargar el saldo
            if (FProveedorSaldo == null)
            {
                FProveedorSaldo = new TmspProveedorSaldo(Proveedor.Id);
            }
            else
            {
                FProveedorSaldo.ProveedorId = Proveedor.Id;
            }
            TmspPersProveedorSaldo persSaldo = new TmspPersProveedorSaldo(FProveedorSaldo);
            persSaldo.Recuperar();

            // Para cargar el crédito disponible
            if (FProveedorCreditoDisponible == null)
            {
                FProveedorCreditoDisponible = new TmspProveedorCreditoDisponible(Proveedor.Id);
            }
            else
            {
                FProveedorCreditoDisponible.ProveedorId = Proveedor.Id;
            }
            TmspPersProveedorCreditoDisponible persCredito = new TmspPersProveedorCreditoDisponible(FProveedorCreditoDisponible);
            persCredito.Recuperar();
        }

        /// <summary>
        /// Also public, so the aging analysis can be reloaded on its own after changing the period
        /// lengths; CargarCartera calls it as its second step.
        /// </summary>
        public void CargarAnalisisSaldos()
        {
            // Para cargar el analisis de cartera del proveedor
            if (FProveedorAnalisisSaldos == null)
            {
                FProveedorAnalisisSaldos = new TmspProveedorAnalisisSaldos(Proveedor.Id);
            }
            else
            {
                FProveedorAnalisisSaldos.ProveedorId = Proveedor.Id;
            }
            // The period lengths are copied on every call, so changes to DiasPeriodoxVencer or
            // DiasPeriodoVencido take effect on the next load.
            FProveedorAnalisisSaldos.DiasPeriodoxVencer = DiasPeriodoxVencer;
            FProveedorAnalisisSaldos.DiasPeriodoVencido = DiasPeriodoVencido;
            TmspPersProveedorAnalisisSaldos persAnalisis = new TmspPersProveedorAnalisisSaldos(FProveedorAnalisisSaldos);
            persAnalisis.Recuperar();
        }

        #endregion Métodos
    }
}
