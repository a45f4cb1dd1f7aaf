// Stand-in for the financial-statement generator, an outside program that can't be had. Started by
// BrilalinContabilidad.TmspProcEdoFin from exe\ under the web root (under Mono here):
//   GeneradorEdoFin.exe servidor=.. puerto=.. bd=.. usuario=.. rol=.. estado=ID
//     (corte1=yyyy-MM-dd [corte2=..] | inicial1=.. final1=.. [inicial2=.. final2=..]) salida=FILE
// with the password in the environment variable EDOFIN_PASSWORD. It reads the statement's lines and
// the journal entries of the company database (db/empresa/60_contabilidad.sql), computes one column
// of amounts per cut-off date or period and writes an HTML page (styles in <style>, the width as
// width:NNNpx on the table). Exit code 0 when written; 1 with the error on stderr.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using FirebirdSql.Data.FirebirdClient;

namespace GeneradorEdoFin
{
  public static class Program
  {
    private const string cEstilo =
      ".EdoFin { font-family: sans-serif; font-size: 13px; border-collapse: collapse; }\n" +
      ".EdoFin th, .EdoFin td { padding: 2px 6px; text-align: left; }\n" +
      ".EdoFin .Importe { text-align: right; }\n" +
      ".EdoFin .Encabezado td { font-weight: bold; padding-top: 10px; }\n" +
      ".EdoFin .Suma td { font-weight: bold; border-top: 1px solid #333; }\n";

    public static int Main(string[] AArgs)
    {
      try
      {
        var lParams = AArgs.Select(a => a.Split(new[] { '=' }, 2)).ToDictionary(a => a[0], a => a.Length > 1 ? a[1] : string.Empty);
        var lCadena = new FbConnectionStringBuilder
        {
          DataSource = lParams["servidor"],
          Port = int.Parse(lParams["puerto"]),
          Database = lParams["bd"],
          UserID = lParams["usuario"],
          Password = Environment.GetEnvironmentVariable("EDOFIN_PASSWORD"),
          Role = lParams.ContainsKey("rol") ? lParams["rol"] : string.Empty,
          Charset = "UTF8",
          Pooling = false
        };
        using (var lConexion = new FbConnection(lCadena.ToString()))
        {
          lConexion.Open();
          File.WriteAllText(lParams["salida"], Generar(lConexion, lParams), Encoding.UTF8);
        }
        return 0;
      }
      catch (Exception ex)
      {
        Console.Error.WriteLine(ex.Message);
        return 1;
      }
    }

    private static string Generar(FbConnection AConexion, Dictionary<string, string> AParams)
    {
      int lEstadoId = int.Parse(AParams["estado"]);
      var lNombre = Consultar(AConexion, "SELECT NOMBRE FROM ESTADOS_FIN WHERE ESTADO_FIN_ID = @ID", ("ID", lEstadoId)).FirstOrDefault();
      if (lNombre == null)
        throw new InvalidOperationException("El estado financiero " + lEstadoId + " no está definido.");

      // Una columna por fecha de corte (todas las pólizas hasta ella) o por período.
      var lColumnas = new List<(DateTime Desde, DateTime Hasta, string Titulo)>();
      for (int n = 1; n <= 2; n++)
      {
        if (AParams.ContainsKey("corte" + n))
          lColumnas.Add((new DateTime(1900, 1, 1), Fecha(AParams["corte" + n]), "Al " + Fecha(AParams["corte" + n]).ToString("dd/MM/yyyy")));
        else if (AParams.ContainsKey("inicial" + n))
          lColumnas.Add((Fecha(AParams["inicial" + n]), Fecha(AParams["final" + n]),
            "Del " + Fecha(AParams["inicial" + n]).ToString("dd/MM/yyyy") + " al " + Fecha(AParams["final" + n]).ToString("dd/MM/yyyy")));
      }

      var lRenglones = Consultar(AConexion,
        "SELECT R.RENGLON, R.TIPO, R.TEXTO, R.CUENTA_ID, C.NATURALEZA FROM ESTADOS_FIN_RENGLONES R " +
        "LEFT JOIN CUENTAS_CO C ON C.CUENTA_ID = R.CUENTA_ID WHERE R.ESTADO_FIN_ID = @ID ORDER BY R.RENGLON", ("ID", lEstadoId));

      var lHtml = new StringBuilder();
      lHtml.Append("<html><head><meta charset=\"utf-8\"/><title>").Append(WebUtility.HtmlEncode(lNombre[0].ToString())).Append("</title>");
      lHtml.Append("<style>\n").Append(cEstilo).Append("</style></head><body>\n");
      lHtml.Append("<table class=\"EdoFin\" style=\"width:").Append(400 + 150 * lColumnas.Count).Append("px\">\n<tr><th></th>");
      for (int c = 0; c < lColumnas.Count; c++)
        lHtml.Append("<th class=\"Importe\" id=\"EdoFinC").Append(c + 1).Append("\">").Append(lColumnas[c].Titulo).Append("</th>");
      lHtml.Append("</tr>\n");

      var lSumas = new decimal[lColumnas.Count];
      var lResultados = new decimal[lColumnas.Count];
      foreach (object[] lRenglon in lRenglones)
      {
        string lTipo = lRenglon[1].ToString();
        string lTexto = WebUtility.HtmlEncode(lRenglon[2].ToString());
        if (lTipo == "E")
        {
          lHtml.Append("<tr class=\"Encabezado\"><td colspan=\"").Append(lColumnas.Count + 1).Append("\">").Append(lTexto).Append("</td></tr>\n");
          continue;
        }
        lHtml.Append(lTipo == "C" ? "<tr>" : "<tr class=\"Suma\">").Append("<td>").Append(lTexto).Append("</td>");
        for (int c = 0; c < lColumnas.Count; c++)
        {
          decimal lImporte;
          if (lTipo == "C")
          {
            // Cargos menos abonos; una cuenta acreedora se muestra con abonos menos cargos.
            decimal lCargosMenosAbonos = lRenglon[3] is DBNull ? 0m : Convert.ToDecimal(Consultar(AConexion,
              "SELECT COALESCE(SUM(D.CARGO - D.ABONO), 0) FROM POLIZAS_DET D JOIN POLIZAS P ON P.POLIZA_ID = D.POLIZA_ID " +
              "WHERE D.CUENTA_ID = @CUENTA AND P.FECHA BETWEEN @DESDE AND @HASTA",
              ("CUENTA", lRenglon[3]), ("DESDE", lColumnas[c].Desde), ("HASTA", lColumnas[c].Hasta)).First()[0]);
            lImporte = lRenglon[4].ToString() == "A" ? -lCargosMenosAbonos : lCargosMenosAbonos;
            lSumas[c] += lImporte;
            lResultados[c] -= lCargosMenosAbonos;
          }
          else if (lTipo == "S")
          {
            lImporte = lSumas[c];
            lSumas[c] = 0m;
          }
          else
            lImporte = lResultados[c];
          lHtml.Append("<td class=\"Importe\" id=\"EdoFinR").Append(lRenglon[0]).Append('C').Append(c + 1).Append("\">")
            .Append(lImporte.ToString("#,##0.00", CultureInfo.InvariantCulture)).Append("</td>");
        }
        lHtml.Append("</tr>\n");
      }
      lHtml.Append("</table>\n</body></html>\n");
      return lHtml.ToString();
    }

    private static DateTime Fecha(string AValor)
    {
      return DateTime.ParseExact(AValor, "yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    private static List<object[]> Consultar(FbConnection AConexion, string ASql, params (string Nombre, object Valor)[] AParams)
    {
      using (var lComando = new FbCommand(ASql, AConexion))
      {
        foreach (var lParam in AParams)
          lComando.Parameters.AddWithValue("@" + lParam.Nombre, lParam.Valor);
        var lRenglones = new List<object[]>();
        using (var lLector = lComando.ExecuteReader())
          while (lLector.Read())
          {
            var lValores = new object[lLector.FieldCount];
            lLector.GetValues(lValores);
            lRenglones.Add(lValores);
          }
        return lRenglones;
      }
    }
  }
}
