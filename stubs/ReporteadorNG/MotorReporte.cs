// Stand-in for the custom report engine (outside code that can't be had: the renderer of the report
// definitions made in the report designer). It runs a definition's query on the company database with
// the parameter values, always bound as query parameters and never spliced into the SQL, keeps the rows
// the filtering parameters allow, and writes an HTML page: the definition's style in <style>, the rows
// in a table inside a div as wide as the definition says, and the definition's image, if it has one, as
// a file beside the page.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using FirebirdSql.Data.FirebirdClient;

namespace ReporteadorNG
{
    /// <summary>
    /// A parameter of a report. With Campo, it filters that column of the query's rows (unless Todos);
    /// without it, the query itself uses it as @Nombre (and @Nombre_2 for the second value). Operador is
    /// the definition's: =, &lt;&gt;, &gt;, &gt;=, &lt;, &lt;=, COMIENZA, NO COMIENZA, EN, NO EN, ENTRE, NO ENTRE, VACIO, NO VACIO.
    /// </summary>
    public class ParametroMotor
    {
        public string Nombre { get; set; }
        public string Campo { get; set; }
        public string Operador { get; set; }
        public bool Todos { get; set; }
        public object Valor { get; set; }
        public object Valor2 { get; set; }
        public List<object> Valores { get; set; }
    }

    public class MotorReporte
    {
        public string CadenaConexion { get; set; }
        public string Consulta { get; set; }
        public string Estilo { get; set; }
        public int Ancho { get; set; }
        public byte[] Imagen { get; set; }
        public List<ParametroMotor> Parametros { get; } = new List<ParametroMotor>();

        /// <summary>Runs the report and writes its HTML page (and its image) to AArchivo.</summary>
        public void ExportarHtml(string AArchivo)
        {
            var lHtml = new StringBuilder();
            lHtml.Append("<html><head><meta charset=\"utf-8\"/><style>\n").Append(Estilo).Append("\n</style></head><body>\n");
            lHtml.Append("<div class=\"ReporteNG\" style=\"width:").Append(Ancho).Append("px\">\n");
            if (Imagen != null && Imagen.Length > 0)
            {
                string lImagen = Path.GetFileNameWithoutExtension(AArchivo) + "_imagen.png";
                File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(AArchivo), lImagen), Imagen);
                lHtml.Append("<img src=\"").Append(lImagen).Append("\" alt=\"imagen\"/>\n");
            }
            using (var lConexion = new FbConnection(CadenaConexion))
            {
                lConexion.Open();
                using (var lComando = CrearComando(lConexion))
                using (var lLector = lComando.ExecuteReader())
                {
                    lHtml.Append("<table class=\"TablaReporte\"><tr>");
                    for (int i = 0; i < lLector.FieldCount; i++)
                        lHtml.Append("<th>").Append(WebUtility.HtmlEncode(lLector.GetName(i).Replace('_', ' '))).Append("</th>");
                    lHtml.Append("</tr>\n");
                    while (lLector.Read())
                    {
                        lHtml.Append("<tr>");
                        for (int i = 0; i < lLector.FieldCount; i++)
                            lHtml.Append(Celda(lLector.GetValue(i)));
                        lHtml.Append("</tr>\n");
                    }
                    lHtml.Append("</table>\n");
                }
            }
            lHtml.Append("</div>\n</body></html>");
            File.WriteAllText(AArchivo, lHtml.ToString(), Encoding.UTF8);
        }

        /// <summary>The query, wrapped in a filter of its rows when some parameter filters a column.</summary>
        private FbCommand CrearComando(FbConnection AConexion)
        {
            var lComando = new FbCommand { Connection = AConexion };
            var lCondiciones = new List<string>();
            for (int i = 0; i < Parametros.Count; i++)
            {
                ParametroMotor lParametro = Parametros[i];
                if (string.IsNullOrEmpty(lParametro.Campo))
                {
                    if (Usa(lParametro.Nombre)) lComando.Parameters.AddWithValue("@" + lParametro.Nombre, Valor(lParametro.Valor));
                    if (Usa(lParametro.Nombre + "_2")) lComando.Parameters.AddWithValue("@" + lParametro.Nombre + "_2", Valor(lParametro.Valor2));
                    continue;
                }
                if (lParametro.Todos)
                    continue;
                string lColumna = "R.\"" + lParametro.Campo + "\"", lMarcador = "@F" + i;
                switch (lParametro.Operador)
                {
                    case "VACIO": lCondiciones.Add("(" + lColumna + " IS NULL OR TRIM(CAST(" + lColumna + " AS VARCHAR(250))) = '')"); continue;
                    case "NO VACIO": lCondiciones.Add("TRIM(CAST(" + lColumna + " AS VARCHAR(250))) <> ''"); continue;
                    case "EN":
                    case "NO EN":
                        var lNombres = new List<string>();
                        foreach (object lValor in lParametro.Valores ?? new List<object>())
                        {
                            lNombres.Add(lMarcador + "_" + lNombres.Count);
                            lComando.Parameters.AddWithValue(lNombres[lNombres.Count - 1], Valor(lValor));
                        }
                        if (lNombres.Count > 0)
                            lCondiciones.Add(lColumna + (lParametro.Operador == "NO EN" ? " NOT IN (" : " IN (") + string.Join(", ", lNombres) + ")");
                        continue;
                    case "ENTRE": lCondiciones.Add(lColumna + " BETWEEN " + lMarcador + " AND " + lMarcador + "_2"); break;
                    case "NO ENTRE": lCondiciones.Add(lColumna + " NOT BETWEEN " + lMarcador + " AND " + lMarcador + "_2"); break;
                    case "COMIENZA": lCondiciones.Add(lColumna + " STARTING WITH " + lMarcador); break;
                    case "NO COMIENZA": lCondiciones.Add("NOT " + lColumna + " STARTING WITH " + lMarcador); break;
                    default: lCondiciones.Add(lColumna + " " + lParametro.Operador + " " + lMarcador); break;
                }
                lComando.Parameters.AddWithValue(lMarcador, Valor(lParametro.Valor));
                if (lParametro.Operador.EndsWith("ENTRE"))
                    lComando.Parameters.AddWithValue(lMarcador + "_2", Valor(lParametro.Valor2));
            }
            lComando.CommandText = lCondiciones.Count == 0 ? Consulta : "SELECT * FROM (" + Consulta + ") R WHERE " + string.Join(" AND ", lCondiciones);
            return lComando;
        }

        private bool Usa(string ANombre)
        {
            return Regex.IsMatch(Consulta, "@" + Regex.Escape(ANombre) + @"\b", RegexOptions.IgnoreCase);
        }

        /// <summary>Yes/no values are the database's 'S'/'N' flags.</summary>
        private static object Valor(object AValor)
        {
            if (AValor is bool)
                return (bool)AValor ? "S" : "N";
            return AValor ?? DBNull.Value;
        }

        private static string Celda(object AValor)
        {
            string lTexto;
            bool lNumero = AValor is decimal || AValor is double || AValor is float || AValor is int || AValor is long || AValor is short;
            if (AValor is decimal || AValor is double || AValor is float)
                lTexto = Convert.ToDecimal(AValor).ToString("N2", CultureInfo.CurrentCulture);
            else if (AValor is DateTime)
                lTexto = ((DateTime)AValor).ToString(((DateTime)AValor).TimeOfDay == TimeSpan.Zero ? "dd/MM/yyyy" : "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            else if (AValor is TimeSpan)
                lTexto = ((TimeSpan)AValor).ToString(@"hh\:mm\:ss");
            else
                lTexto = Convert.ToString(AValor, CultureInfo.CurrentCulture);
            return (lNumero ? "<td style=\"text-align:right\">" : "<td>") + WebUtility.HtmlEncode(lTexto) + "</td>";
        }
    }
}
