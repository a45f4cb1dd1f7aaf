/*
 * Persists the accounts-payable aging query's settings and produces its data. Recuperar and
 * GuardarSerializado read and write a TmspConsCxPAnalisis through FPersValorSerializado, under the
 * key from GetLlaveRegistry and the value name "default". ObtenerDatos builds a one-row totals
 * table and a one-row detail table of three overdue and three not-yet-due buckets. It fills them
 * by running the aging query once, or twice when the two period lengths differ, then turns amounts
 * into percentages of the payable balance. It ends by replacing TblTotales and TblDesglose on the
 * query object with these tables.
 */
using BrilalinComun;
using System;
using System.Data;

namespace AllaVo
{
    /// <summary>
    /// Clase que interactua con el registry para guardar los valores del formulario o alguna consulta favorita
    /// </summary>
    public class TmspPersConsCxPAnalisis : TmspPersConsulta
    {
        #region Métodos

        // Recuperar los valores guardados en el registry
        protected override ImspConsulta Recuperar()
        {
            // Loads the saved settings from the value FPersValorSerializado names (the predefined
            // query's or a favourite's) under GetLlaveRegistry.
            return FPersValorSerializado.Recuperar<TmspConsCxPAnalisis>();
        }


        #endregion Métodos

        #region Métodos heredados

        /// <summary>
        /// Saves the settings through FPersValorSerializado, the counterpart of Recuperar.
        /// </summary>
        protected override void GuardarSerializado(ImspConsulta AConsulta)
        {
            TmspConsCxPAnalisis Consulta = AConsulta as TmspConsCxPAnalisis;
            FPersValorSerializado.Guardar(Consulta);
        }

        // Para obtener los datos de cartera de proveedores agrupados
        public override void ObtenerDatos(ImspConsulta AConsCxPAnalisis)
        {
            // Earlier results are dropped first, so nothing from a previous call survives a new
            // one.
            TmspConsCxPAnalisis ConsCxPAnalisis = AConsCxPAnalisis as TmspConsCxPAnalisis;
            ConsCxPAnalisis.TblDesglose = null;
            ConsCxPAnalisis.TblTotales = null;
            // Working tables: TblTotales gets one row of overall balances and their percentages,
            // TblAcumuladoDet one row of per-bucket amounts and percentages. Both start at zero so
            // Acumular can add into row 0.
            DataTable TblTotales = new DataTable();
            DataTable TblAcumuladoDet = new DataTable();

            // Definir la tabla de donde donde se mostrará
            DataColumn DataCol;
            DataCol = new DataColumn("SALDO_CXP", typeof(decimal));
            TblTotales.Columns.Add(DataCol);
            DataCol = new DataColumn("SALDO_ANTICIPOS", typeof(decimal));
            TblTotales.Columns.Add(DataCol);
            DataCol = new DataColumn("SALDO_VENCIDO", typeof(decimal));
            TblTotales.Columns.Add(DataCol);
            DataCol = new DataColumn("SALDO_X_VENCER", typeof(decimal));
            TblTotales.Columns.Add(DataCol);
            DataCol = new DataColumn("PERC_SALDO_VENCIDO", typeof(decimal));
            TblTotales.Columns.Add(DataCol);
            DataCol = new DataColumn("PERC_SALDO_POR_VENCER", typeof(decimal));
            TblTotales.Columns.Add(DataCol);
            // The zero row must exist before Acumular runs, because Acumular writes only to
            // Rows[0].
            TblTotales.Rows.Add(0M, 0M, 0M, 0M, 0M, 0M);

            DataCol = new DataColumn("SALDO_VENCIDO_PER1", typeof(decimal));
            TblAcumuladoDet.Columns.Add(DataCol);
            DataCol = new DataColumn("PERC_SALDO_VENCIDO_PER1", typeof(decimal));
            TblAcumuladoDet.Columns.Add(DataCol);
            DataCol = new DataColumn("SALDO_VENCIDO_PER2", typeof(decimal));
            TblAcumuladoDet.Columns.Add(DataCol);
            DataCol = new DataColumn("PERC_SALDO_VENCIDO_PER2", typeof(decimal));
            TblAcumuladoDet.Columns.Add(DataCol);
            DataCol = new DataColumn("SALDO_VENCIDO_PER3", typeof(decimal));
            TblAcumuladoDet.Columns.Add(DataCol);
            DataCol = new DataColumn("PERC_SALDO_VENCIDO_PER3", typeof(decimal));
            TblAcumuladoDet.Columns.Add(DataCol);

            DataCol = new DataColumn("SALDO_X_VENCER_PER1", typeof(decimal));
            TblAcumuladoDet.Columns.Add(DataCol);
            DataCol = new DataColumn("PERC_SALDO_X_VENCER_PER1", typeof(decimal));
            TblAcumuladoDet.Columns.Add(DataCol);
            DataCol = new DataColumn("SALDO_X_VENCER_PER2", typeof(decimal));
            TblAcumuladoDet.Columns.Add(DataCol);
            DataCol = new DataColumn("PERC_SALDO_X_VENCER_PER2", typeof(decimal));
            TblAcumuladoDet.Columns.Add(DataCol);
            DataCol = new DataColumn("SALDO_X_VENCER_PER3", typeof(decimal));
            TblAcumuladoDet.Columns.Add(DataCol);
            DataCol = new DataColumn("PERC_SALDO_X_VENCER_PER3", typeof(decimal));
            TblAcumuladoDet.Columns.Add(DataCol);
            // Same for the twelve detail columns, in the order they were added.
            TblAcumuladoDet.Rows.Add(0M, 0M, 0M, 0M, 0M, 0M, 0M, 0M, 0M, 0M, 0M, 0M);

            // The SUMs have no GROUP BY, so the query returns a single row covering every supplier
            // of the chosen currency, and COALESCE turns an empty sum into 0. The start date is
            // fixed at 01/01/1900, V_PER_DIAS sets the bucket length and V_DESGLOSE_MESES is
            // always 'N' here.
            const string strQuery = @"SELECT 
COALESCE(SUM(SALDO_CXP),0) AS SALDO_CXP, 
COALESCE(SUM(SALDO_ANTICIPOS),0) AS SALDO_ANTICIPOS, 
COALESCE(SUM(SALDO_VENCIDO),0) AS SALDO_VENCIDO, 
COALESCE(SUM(SALDO_VENCIDO_PER1),0) AS SALDO_VENCIDO_PER1, 
COALESCE(SUM(SALDO_VENCIDO_PER2),0) AS SALDO_VENCIDO_PER2, 
COALESCE(SUM(SALDO_VENCIDO_PER3),0) AS SALDO_VENCIDO_PER3, 
COALESCE(SUM(SALDO_X_VENCER),0) AS SALDO_X_VENCER, 
COALESCE(SUM(SALDO_X_VENCER_PER1),0) AS SALDO_X_VENCER_PER1, 
COALESCE(SUM(SALDO_X_VENCER_PER2),0) AS SALDO_X_VENCER_PER2, 
COALESCE(SUM(SALDO_X_VENCER_PER3),0) AS SALDO_X_VENCER_PER3 
FROM PROVEEDORES A 
LEFT JOIN 
ORSP_CP_ANTSAL_PROV(A.PROVEEDOR_ID,'01/01/1900',@V_FECHA_FIN,@V_PER_DIAS, 
@V_DESGLOSE_MESES) B 
ON A.PROVEEDOR_ID = B.PROVEEDOR_ID 
WHERE A.MONEDA_ID = @V_MONEDA_ID";

            try
            {
                // Iniciar la transacción
                FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.TABLE_STABILITY, false);
                FSesionBD.StartTransaction(this);
                
                
                // Datos de consulta
                string stQuery = strQuery;
                
                // The supplier-type filter is appended only when FiltrarConsulta is set, and its
                // parameter is bound only then, which keeps the text and the parameters in step.
                if (ConsCxPAnalisis.FiltrarConsulta)
                    stQuery += Environment.NewLine + "AND A.TIPO_PROV_ID = @V_ELEMENTO";
                FSesionBD.SetQuery(stQuery);
                FSesionBD.SetQueryParam("V_FECHA_FIN", ConsCxPAnalisis.FechaFinal);
                // The first run uses the overdue period length for the buckets.
                FSesionBD.SetQueryParam("V_PER_DIAS", ConsCxPAnalisis.DiasPeriodoVencido);
                FSesionBD.SetQueryParam("V_DESGLOSE_MESES", "N");
                FSesionBD.SetQueryParam("V_MONEDA_ID", ConsCxPAnalisis.MonedaId);
                if (ConsCxPAnalisis.FiltrarConsulta)
                    FSesionBD.SetQueryParam("V_ELEMENTO", ConsCxPAnalisis.IdFiltro);
                ConsCxPAnalisis.TblDesglose = FSesionBD.EjecutarQueryVista();
                // With equal lengths, one run gives both the overdue and the not-yet-due buckets
                // ("Iguales"); otherwise this run supplies only the overdue buckets.
                if (ConsCxPAnalisis.DiasPeriodoVencido == ConsCxPAnalisis.DiasPeriodoPorVencer)
                {
                    Acumular(TblAcumuladoDet, TblTotales, ConsCxPAnalisis.TblDesglose, "Iguales");
                }
                else
                {
                    Acumular(TblAcumuladoDet, TblTotales, ConsCxPAnalisis.TblDesglose, "Vencido");
                }

                // A second run with DiasPeriodoPorVencer fills the not-yet-due buckets; e.g. 30
                // days overdue and 15 days to come needs two runs.
                if (ConsCxPAnalisis.DiasPeriodoPorVencer != ConsCxPAnalisis.DiasPeriodoVencido)
                {
                    // Datos de consulta
                    FSesionBD.SetQuery(stQuery);
                    FSesionBD.SetQueryParam("V_FECHA_FIN", ConsCxPAnalisis.FechaFinal);
                    FSesionBD.SetQueryParam("V_PER_DIAS", ConsCxPAnalisis.DiasPeriodoPorVencer);
                    FSesionBD.SetQueryParam("V_DESGLOSE_MESES", "N");
                    FSesionBD.SetQueryParam("V_MONEDA_ID", ConsCxPAnalisis.MonedaId);

                    if (ConsCxPAnalisis.FiltrarConsulta)
                        FSesionBD.SetQueryParam("V_ELEMENTO", ConsCxPAnalisis.IdFiltro);
                    // The raw second result replaces the first in TblDesglose for the moment; it
                    // is swapped for the detail table at the end.
                    ConsCxPAnalisis.TblDesglose = FSesionBD.EjecutarQueryVista();
                    // Acumular also rewrites the overall totals from this second result.
                    Acumular(TblAcumuladoDet, TblTotales, ConsCxPAnalisis.TblDesglose, "Por vencer");
                }

                // Calcular los porcentajes
                decimal SaldoCxP = TmspOpcion.OpcStrToDecimal(TblTotales.Rows[0]["SALDO_CXP"].ToString());
                decimal SaldoAnticipos = TmspOpcion.OpcStrToDecimal(TblTotales.Rows[0]["SALDO_ANTICIPOS"].ToString());
                // When neither the payable nor the advance balance is positive, the totals become
                // an empty table with no columns or rows, and that is what the caller receives.
                if ((SaldoCxP <= 0) && (SaldoAnticipos <= 0))
                    TblTotales = new DataTable();
                else
                {
                    // Percentages need a non-zero payable balance; e.g. 250 overdue out of 1000
                    // payable gives 25, and 750 not yet due gives 75. When the balance is zero,
                    // the percentage columns keep their initial 0.
                    if (SaldoCxP != 0)
                    {
                        TblTotales.Rows[0]["PERC_SALDO_VENCIDO"] =
                            TmspOpcion.OpcStrToDecimal(TblTotales.Rows[0]["SALDO_VENCIDO"].ToString()) * 100 / SaldoCxP;
                        TblTotales.Rows[0]["PERC_SALDO_POR_VENCER"] =
                            TmspOpcion.OpcStrToDecimal(TblTotales.Rows[0]["SALDO_X_VENCER"].ToString()) * 100 / SaldoCxP;
                    }
                }

                ConsCxPAnalisis.TblTotales = TblTotales;

                // The detail row always exists here, since it was added above.
                if (TblAcumuladoDet.Rows.Count > 0)
                {
                    // Each bucket is divided by the overall payable balance, not by the overdue or
                    // not-yet-due subtotal; e.g. 100 in the first overdue bucket out of 1000
                    // payable gives 10.
                    if (SaldoCxP != 0)
                    {
                        TblAcumuladoDet.Rows[0]["PERC_SALDO_VENCIDO_PER1"] =
                            TmspOpcion.OpcStrToDecimal(TblAcumuladoDet.Rows[0]["SALDO_VENCIDO_PER1"].ToString())*100/
                            SaldoCxP;
                        TblAcumuladoDet.Rows[0]["PERC_SALDO_VENCIDO_PER2"] =
                            TmspOpcion.OpcStrToDecimal(TblAcumuladoDet.Rows[0]["SALDO_VENCIDO_PER2"].ToString())*100/
                            SaldoCxP;
                        TblAcumuladoDet.Rows[0]["PERC_SALDO_VENCIDO_PER3"] =
                            TmspOpcion.OpcStrToDecimal(TblAcumuladoDet.Rows[0]["SALDO_VENCIDO_PER3"].ToString())*100/
                            SaldoCxP;
                        TblAcumuladoDet.Rows[0]["PERC_SALDO_X_VENCER_PER1"] =
                            TmspOpcion.OpcStrToDecimal(TblAcumuladoDet.Rows[0]["SALDO_X_VENCER_PER1"].ToString())*100/
                            SaldoCxP;
                        TblAcumuladoDet.Rows[0]["PERC_SALDO_X_VENCER_PER2"] =
                            TmspOpcion.OpcStrToDecimal(TblAcumuladoDet.Rows[0]["SALDO_X_VENCER_PER2"].ToString())*100/
                            SaldoCxP;
                        TblAcumuladoDet.Rows[0]["PERC_SALDO_X_VENCER_PER3"] =
                            TmspOpcion.OpcStrToDecimal(TblAcumuladoDet.Rows[0]["SALDO_X_VENCER_PER3"].ToString())*100/
                            SaldoCxP;
                    }
                    else
                        TblAcumuladoDet = new DataTable();
                }
                // When SaldoCxP is 0 the detail became an empty table, so TblDesglose ends up as
                // either the one-row detail or an empty table, never the raw query result.
                ConsCxPAnalisis.TblDesglose = TblAcumuladoDet;
                FSesionBD.CommitTransaction(this);
            }
            catch (TmspException ex)
            {
                // Only TmspException is handled: the transaction is rolled back, the error goes to
                // RedactarError with "generar", and the exception is rethrown.
                FSesionBD.RollbackTransaction(this);
                RedactarError(ex, "generar");
                throw;
            }
        }

        /// <summary>
        /// Adds each result row's bucket amounts into row 0 of AAcumuladoDet, with APeriodo
        /// choosing the buckets: "Iguales" takes all six, "Vencido" only the three overdue ones and
        /// "Por vencer" only the three not-yet-due ones. The four overall balances are assigned
        /// rather than added, so the last row read sets them. With the single aggregate row from
        /// ObtenerDatos, that row is the total.
        /// </summary>
        private void Acumular(DataTable AAcumuladoDet, DataTable AAcumuladoTot, DataTable ATablaDatos, string APeriodo)
        {
            foreach (DataRow Row in ATablaDatos.Rows)
            {
                if ((APeriodo == "Iguales") || (APeriodo == "Vencido"))
                {
                    AAcumuladoDet.Rows[0]["SALDO_VENCIDO_PER1"] =
                        TmspOpcion.OpcStrToDecimal(AAcumuladoDet.Rows[0]["SALDO_VENCIDO_PER1"].ToString()) +
                        TmspOpcion.OpcStrToDecimal(Row["SALDO_VENCIDO_PER1"].ToString());
                    AAcumuladoDet.Rows[0]["SALDO_VENCIDO_PER2"] =
                        TmspOpcion.OpcStrToDecimal(AAcumuladoDet.Rows[0]["SALDO_VENCIDO_PER2"].ToString()) +
                        TmspOpcion.OpcStrToDecimal(Row["SALDO_VENCIDO_PER2"].ToString());
                    AAcumuladoDet.Rows[0]["SALDO_VENCIDO_PER3"] =
                        TmspOpcion.OpcStrToDecimal(AAcumuladoDet.Rows[0]["SALDO_VENCIDO_PER3"].ToString()) +
                        TmspOpcion.OpcStrToDecimal(Row["SALDO_VENCIDO_PER3"].ToString());
                }
                if ((APeriodo == "Iguales") || (APeriodo == "Por vencer"))
                {
                    AAcumuladoDet.Rows[0]["SALDO_X_VENCER_PER1"] =
                        TmspOpcion.OpcStrToDecimal(AAcumuladoDet.Rows[0]["SALDO_X_VENCER_PER1"].ToString()) +
                        TmspOpcion.OpcStrToDecimal(Row["SALDO_X_VENCER_PER1"].ToString());
                    AAcumuladoDet.Rows[0]["SALDO_X_VENCER_PER2"] =
                        TmspOpcion.OpcStrToDecimal(AAcumuladoDet.Rows[0]["SALDO_X_VENCER_PER2"].ToString()) +
                        TmspOpcion.OpcStrToDecimal(Row["SALDO_X_VENCER_PER2"].ToString());
                    AAcumuladoDet.Rows[0]["SALDO_X_VENCER_PER3"] =
                        TmspOpcion.OpcStrToDecimal(AAcumuladoDet.Rows[0]["SALDO_X_VENCER_PER3"].ToString()) +
                        TmspOpcion.OpcStrToDecimal(Row["SALDO_X_VENCER_PER3"].ToString());
                }
                AAcumuladoTot.Rows[0]["SALDO_CXP"] = TmspOpcion.OpcStrToDecimal(Row["SALDO_CXP"].ToString());
                AAcumuladoTot.Rows[0]["SALDO_ANTICIPOS"] = TmspOpcion.OpcStrToDecimal(Row["SALDO_ANTICIPOS"].ToString());
                AAcumuladoTot.Rows[0]["SALDO_VENCIDO"] = TmspOpcion.OpcStrToDecimal(Row["SALDO_VENCIDO"].ToString());
                AAcumuladoTot.Rows[0]["SALDO_X_VENCER"] = TmspOpcion.OpcStrToDecimal(Row["SALDO_X_VENCER"].ToString());
            }
        }

        /// <summary>
        /// Registry path built from the system name and the current user's name, e.g.
        /// \Sistema\Usuario\Consultas\CxPAnalisis, so each user keeps separate settings.
        /// </summary>
        public override string GetLlaveRegistry()
        {
            return @"\" + TmspStrgyVarGlobales.GetInstancia().Sistema + @"\" +
                TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + @"\Consultas\CxPAnalisis";
        }

        /// <summary>
        /// Fixed value name for the settings stored under that key.
        /// </summary>
        protected override string GetNombreValorRegistry()
        {
            return "default";
        }

        #endregion Métodos heredados
    }
}
