namespace AllaVo
{
    /// <summary>
    /// Clase que contiene los tipos comunes para el módulo de Cuentas por Pagar
    /// </summary>
    public class TmspTiposComunesCxp
    {

        /// <summary>
        /// Enumera los tipos de compras netas y bruta.
        /// </summary>
        public enum TmspTipoCompra
        {
            /// <summary>
            /// Any value other than tpcmprBruta is sent to the purchases query as "N".
            /// </summary>
            tpcmprNeta,
            tpcmprBruta,
            tcComprasFac
        };
    }
}
