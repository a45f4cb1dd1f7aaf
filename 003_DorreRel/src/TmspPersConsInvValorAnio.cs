using System.Data;
using BrilalinComun;

namespace DorreRel
{
    /// <summary>
    /// Persists and runs the yearly inventory-value comparison; the injected strategy decides which
    /// data is queried and also supplies the registry key used to store the serialized query.
    /// </summary>
    public class TmspPersConsInvValorAnio : TmspPersConsulta
    {
        private readonly ImspStrtgyConsInvValorAnio FStrategyPersistor;
        /// <summary>
        /// Constructor del Persistente de Consulta de Inventarios, usando por default la estrategia todos.
        /// </summary>
        public TmspPersConsInvValorAnio()
        {
            this.FStrategyPersistor = new TmspStrtgyConsInvValorAnioTodos();
            // The serialized-value persistor must share the strategy's registry key, so saved
            // parameters are read back under the same key the strategy uses.
            this.FPersValorSerializado.LlaveRegistry = this.FStrategyPersistor.LlaveRegistry;
        }

        /// <summary>
        /// Constructor que recibe la estrategia para ser implementada en la consulta
        /// </summary>
        /// <param name="AStrtgyConsInvValorAnio">Strategia de Consulta</param>
        public TmspPersConsInvValorAnio(ImspStrtgyConsInvValorAnio AStrtgyConsInvValorAnio)
        {
            this.FStrategyPersistor = AStrtgyConsInvValorAnio;
            this.FPersValorSerializado.LlaveRegistry = this.FStrategyPersistor.LlaveRegistry;
        }

        protected override ImspConsulta Recuperar()
        {
            return FPersValorSerializado.Recuperar<TmspConsInvValorAnio>();
        }

        protected override void GuardarSerializado(ImspConsulta AConsulta)
        {
            var lConsulta = AConsulta as TmspConsInvValorAnio;
            FPersValorSerializado.Guardar(lConsulta);
        }


        public override void ObtenerDatos(ImspConsulta AConsInvValorAnio)
        {
            var lConsInvValorAnio = AConsInvValorAnio as TmspConsInvValorAnio;
            // Both result tables are cleared first so a failed run never leaves results from an
            // earlier run on the query object.
            lConsInvValorAnio.TblDesglose = null;
            lConsInvValorAnio.TblTotales = null;

            try
            {
                FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.None, false);
                FSesionBD.StartTransaction(this);

                // The strategy fills its own TblTotales and TblDesglose; they are read from the
                // strategy after commit, not from the query object.
                FStrategyPersistor.EjecutarConsulta(lConsInvValorAnio, FSesionBD);

                FSesionBD.CommitTransaction(this);
            }
            catch (TmspException e)
            {
                FSesionBD.RollbackTransaction(this);
                // Only TmspException is rolled back here; any other exception type leaves the
                // transaction open and propagates unchanged.
                RedactarError(e, "generar");
                throw;
            }

            // Post-processing runs outside the transaction because it only touches the in-memory
            // tables.
            ProcesarDataTables(FStrategyPersistor.TblTotales, FStrategyPersistor.TblDesglose, lConsInvValorAnio);
        }

        /// <summary>
        /// ATablaTotales, calcula el porcentaje de variación de los valores totales, si no existen datos
        /// elimina las columnas de la tabla.
        /// 
        /// ATablaDetalle, calcula el porcentaje de variación por mes y elimina los meses posteriores al final del periodo actual
        /// </summary>
        /// <param name="ATablaTotales">Totales</param>
        /// <param name="ATablaDetalle">Desglose por mes</param>
        /// <param name="AConsInvValorAnio">Consulta de Valores de Inventario por Mes</param>
        private void ProcesarDataTables(DataTable ATablaTotales, DataTable ATablaDetalle, TmspConsInvValorAnio AConsInvValorAnio)
        {
            #region Totales
            // Assumes the totals table always has at least one row; an empty table throws here.
            var lValorActual = TmspOpcion.OpcStrToDecimal(ATablaTotales.Rows[0]["VALOR_TOTAL_ACTUAL"].ToString());
            var lValorAnterior = TmspOpcion.OpcStrToDecimal(ATablaTotales.Rows[0]["VALOR_TOTAL_ANTERIOR"].ToString());

            // When both totals are zero and no month shows value, the totals table is replaced by
            // an empty one so the caller gets no columns at all.
            if (lValorActual == 0 && lValorAnterior == 0 && !ExisteInventarioAlgunMes(ATablaDetalle, AConsInvValorAnio))
            {
                // Eliminar Columnas, porque no existe inventario en los últimos 12 meses
                ATablaTotales = new DataTable();
            }
            else if (lValorActual == 0 && lValorAnterior == 0)
            {
                // Both totals are zero but some month has value, so the percentage is forced to 0
                // instead of computing it from two zeros.
                ATablaTotales.Rows[0]["PERC"] = 0;
            }
            else
            {
                ATablaTotales.Rows[0]["PERC"] = TmspNumFuncs.GetPorcentaje(lValorActual, lValorAnterior);
            }

            AConsInvValorAnio.TblTotales = ATablaTotales;
            #endregion Totales

            #region Meses
            var lFinalPeriodoActual = AConsInvValorAnio.FechaFinalPeriodoActual;

            // Month of the period end, 1 to 12; rows with index at or above it are after that
            // month and get trimmed.
            var lMes = lFinalPeriodoActual.Month;

            // Recorrer los 12 meses de la tabla para calcular los porcentajes
            for (var lIdx = 11; lIdx >= 0; lIdx--)
            {
                // Requires exactly twelve rows or more; fewer rows throw on the first index.
                lValorActual = TmspOpcion.OpcStrToDecimal(ATablaDetalle.Rows[lIdx]["VALOR_ACTUAL"].ToString());
                lValorAnterior = TmspOpcion.OpcStrToDecimal(ATablaDetalle.Rows[lIdx]["VALOR_ANTERIOR"].ToString());

                ATablaDetalle.Rows[lIdx]["PERC"] = TmspNumFuncs.GetPorcentaje(lValorActual, lValorAnterior);

                if (lIdx >= lMes)
                {
                    // Eliminar los meses posteriores al mes final del periodo actual
                    ATablaDetalle.Rows.RemoveAt(ATablaDetalle.Rows.Count - 1);
                }
            }

            AConsInvValorAnio.TblDesglose = ATablaDetalle;
            #endregion Meses
        }

        /// <summary>
        /// True as soon as any month has a nonzero current value, or a nonzero previous value when
        /// the comparison with the previous year is on; unparsable values count as zero.
        /// </summary>
        private bool ExisteInventarioAlgunMes(DataTable ATablaDetalles, TmspConsInvValorAnio AConsulta)
        {
            for (var lIdx = 0; lIdx < ATablaDetalles.Rows.Count; lIdx++)
            {
                var lValorActual = 0M;

                decimal.TryParse(ATablaDetalles.Rows[lIdx]["VALOR_ACTUAL"].ToString(), out lValorActual);

                if (lValorActual != 0)
                {
                    //Si el valor actual es diferente de 0, existe movimiento
                    return true;
                }

                if (AConsulta.CompararAnioAnterior)
                {
                    //Si se hace comparación con el periodo anterior
                    var lValorAnterior = 0M;

                    decimal.TryParse(ATablaDetalles.Rows[lIdx]["VALOR_ANTERIOR"].ToString(), out lValorAnterior);

                    if (lValorAnterior != 0)
                    {
                        //Si el valor anterior es diferente de 0, existe movimiento
                        return true;
                    }
                }
            }

            return false;

        }

        public override string GetLlaveRegistry()
        {
            if (FStrategyPersistor != null)
            {
                return FStrategyPersistor.LlaveRegistry;
            }

            // Without a strategy there is no key, so an empty key is returned.
            return string.Empty;
        }

        protected override string GetNombreValorRegistry()
        {
            return "default";
        }
    }
}
