// Stand-in for the drawing of System.Web.UI.DataVisualization.Charting (Microsoft's library is not served here).
// Plain rendering with System.Drawing: white background, titles on top, legend at the bottom, then either
// column/bar/line series over a category axis (AxisX) and a value axis (AxisY), or a pie of the first series.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;

namespace System.Web.UI.DataVisualization.Charting
{
    internal sealed class ChartRenderer : IDisposable
    {
        private static readonly Color[] FPaleta =
        {
            Color.FromArgb(65, 140, 240), Color.FromArgb(252, 180, 65), Color.FromArgb(224, 64, 10),
            Color.FromArgb(5, 100, 146), Color.FromArgb(191, 191, 191), Color.FromArgb(26, 59, 105),
            Color.FromArgb(255, 227, 130), Color.FromArgb(18, 156, 221), Color.FromArgb(202, 107, 75),
            Color.FromArgb(0, 92, 219), Color.FromArgb(243, 210, 136), Color.FromArgb(80, 99, 129)
        };

        private readonly Graphics G;
        private readonly Font Fuente = new Font(FontFamily.GenericSansSerif, 8f);
        private readonly Font FuenteTitulo = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold);
        private readonly StringFormat Izquierda = Formato(StringAlignment.Near), Centro = Formato(StringAlignment.Center), Derecha = Formato(StringAlignment.Far);
        private readonly float FH;

        private ChartRenderer(Graphics AG) { G = AG; FH = Fuente.GetHeight(AG); }

        public void Dispose() { Fuente.Dispose(); FuenteTitulo.Dispose(); Izquierda.Dispose(); Centro.Dispose(); Derecha.Dispose(); }

        internal static Bitmap Render(Chart AChart)
        {
            var lImagen = new Bitmap(Math.Max(1, AChart.Width), Math.Max(1, AChart.Height));
            using (Graphics lG = Graphics.FromImage(lImagen))
            using (var lR = new ChartRenderer(lG))
            {
                lG.Clear(Color.White);
                lG.SmoothingMode = SmoothingMode.AntiAlias;
                lG.TextRenderingHint = TextRenderingHint.AntiAlias;
                lR.Dibujar(AChart, new RectangleF(6, 6, lImagen.Width - 12, lImagen.Height - 12));
            }
            return lImagen;
        }

        private static StringFormat Formato(StringAlignment AAlineacion) => new StringFormat
        {
            Alignment = AAlineacion, LineAlignment = StringAlignment.Center,
            FormatFlags = StringFormatFlags.NoWrap, Trimming = StringTrimming.EllipsisCharacter
        };

        // First Y value; a missing or non-finite one counts as 0.
        private static double Valor(DataPoint AP) =>
            AP.YValues != null && AP.YValues.Length > 0 && !double.IsNaN(AP.YValues[0]) && !double.IsInfinity(AP.YValues[0]) ? AP.YValues[0] : 0;

        private static Color ColorSerie(Series AS, int AIndice) => AS.Color.IsEmpty ? FPaleta[AIndice % FPaleta.Length] : AS.Color;

        private static Color ColorPunto(DataPoint AP, Color AColorSerie) => AP.Color.IsEmpty ? AColorSerie : AP.Color;

        private void Texto(string ATexto, RectangleF ARect, StringFormat AFormato) => G.DrawString(ATexto, Fuente, Brushes.Black, ARect, AFormato);

        private void Rellenar(Color AColor, Action<Brush> ADibujo) { using (var lBrocha = new SolidBrush(AColor)) ADibujo(lBrocha); }

        private void Dibujar(Chart AChart, RectangleF AArea)
        {
            foreach (string lTitulo in AChart.Titles.Items)
            {
                float lAlto = FuenteTitulo.GetHeight(G);
                G.DrawString(lTitulo, FuenteTitulo, Brushes.Black, new RectangleF(AArea.X, AArea.Y, AArea.Width, lAlto), Centro);
                AArea.Y += lAlto + 2; AArea.Height -= lAlto + 2;
            }
            List<Series> lSeries = AChart.Series.Items;
            if (!lSeries.Any(s => s.Points.Count > 0)) return;
            if (lSeries[0].ChartType == SeriesChartType.Pie) DibujarPastel(lSeries[0], AArea);
            else DibujarEjes(AChart, lSeries, AArea);
        }

        // Slices for the positive points; labels and percentages go in the legend.
        private void DibujarPastel(Series ASerie, RectangleF AArea)
        {
            List<DataPoint> lPuntos = ASerie.Points.Items;
            double lTotal = lPuntos.Sum(p => Math.Max(0, Valor(p)));
            if (lTotal <= 0) return;
            var lEntradas = lPuntos.Select((p, i) => (
                (p.AxisLabel != "" ? p.AxisLabel : p.Label) + " (" + (Math.Max(0, Valor(p)) / lTotal).ToString("0.0%") + ")",
                ColorPunto(p, FPaleta[i % FPaleta.Length]))).ToList();
            DibujarLeyenda(lEntradas, ref AArea);
            float lD = Math.Min(AArea.Width, AArea.Height) - 4, lAngulo = -90;
            if (lD < 4) return;
            var r = new RectangleF(AArea.X + (AArea.Width - lD) / 2, AArea.Y + (AArea.Height - lD) / 2, lD, lD);
            using (var lBorde = new Pen(Color.White, 1.5f))
                for (int i = 0; i < lPuntos.Count; i++)
                {
                    float lBarrido = (float)(Math.Max(0, Valor(lPuntos[i])) / lTotal * 360);
                    if (lBarrido <= 0) continue;
                    Rellenar(lEntradas[i].Item2, b => G.FillPie(b, r.X, r.Y, r.Width, r.Height, lAngulo, lBarrido));
                    if (lBarrido < 360) G.DrawPie(lBorde, r.X, r.Y, r.Width, r.Height, lAngulo, lBarrido);
                    lAngulo += lBarrido;
                }
        }

        // Legend in centred rows at the bottom of AArea (at most half of it); AArea shrinks by its height.
        private void DibujarLeyenda(List<(string Texto, Color Color)> AEntradas, ref RectangleF AArea)
        {
            float lAltoFila = FH + 4, lAnchoFila = 0;
            var lFilas = new List<List<(string Texto, Color Color, float Ancho)>>();
            foreach (var (lTexto, lColor) in AEntradas)
            {
                float lAncho = Math.Min(AArea.Width, 24 + G.MeasureString(lTexto, Fuente).Width);
                if (lFilas.Count == 0 || lAnchoFila + lAncho > AArea.Width) { lFilas.Add(new List<(string, Color, float)>()); lAnchoFila = 0; }
                lFilas[lFilas.Count - 1].Add((lTexto, lColor, lAncho));
                lAnchoFila += lAncho;
            }
            int lNumFilas = Math.Min(lFilas.Count, (int)(AArea.Height / 2 / lAltoFila));
            float lY = AArea.Bottom - lNumFilas * lAltoFila;
            AArea.Height -= lNumFilas * lAltoFila + 4;
            for (int f = 0; f < lNumFilas; f++, lY += lAltoFila)
            {
                float lX = AArea.X + (AArea.Width - lFilas[f].Sum(e => e.Ancho)) / 2;
                foreach (var e in lFilas[f])
                {
                    Rellenar(e.Color, b => G.FillRectangle(b, lX, lY + (lAltoFila - 10) / 2, 10, 10));
                    Texto(e.Texto, new RectangleF(lX + 14, lY, e.Ancho - 14, lAltoFila), Izquierda);
                    lX += e.Ancho;
                }
            }
        }

        // Step of 1, 2 or 5 times a power of ten, at least AValor.
        private static double PasoRedondo(double AValor)
        {
            double lPotencia = Math.Pow(10, Math.Floor(Math.Log10(AValor))), lF = AValor / lPotencia;
            return (lF <= 1 ? 1 : lF <= 2 ? 2 : lF <= 5 ? 5 : 10) * lPotencia;
        }

        // Column, bar and line series; a first series of type Bar makes the chart horizontal (categories top to bottom).
        private void DibujarEjes(Chart AChart, List<Series> ASeries, RectangleF AArea)
        {
            bool lHoriz = ASeries[0].ChartType == SeriesChartType.Bar;
            ChartArea lZona = AChart.ChartAreas.Items.FirstOrDefault();
            string lFormato = lZona?.AxisY.LabelStyle.Format ?? "", lTituloCat = lZona?.AxisX.Title ?? "", lTituloVal = lZona?.AxisY.Title ?? "";
            DibujarLeyenda(ASeries.Select((s, i) => (s, i)).Where(t => t.s.IsVisibleInLegend)
                .Select(t => (string.IsNullOrEmpty(t.s.LegendText) ? t.s.Name : t.s.LegendText, ColorSerie(t.s, t.i))).ToList(), ref AArea);

            // Value axis from 0 (or the negative minimum) to the maximum, rounded out to ~5 steps.
            int n = ASeries.Max(s => s.Points.Count);
            string[] lCategorias = Enumerable.Range(0, n).Select(i => ASeries.First(s => s.Points.Count > i).Points[i].AxisLabel).ToArray();
            List<double> lValores = ASeries.SelectMany(s => s.Points.Items).Select(Valor).ToList();
            double lMin = Math.Min(0, lValores.Min()), lMax = Math.Max(0, lValores.Max());
            if (lMax == lMin) lMax = lMin + 1;
            double lPaso = PasoRedondo((lMax - lMin) / 5);
            lMin = Math.Floor(lMin / lPaso) * lPaso; lMax = Math.Ceiling(lMax / lPaso) * lPaso;
            double[] lTicks = Enumerable.Range(0, (int)Math.Round((lMax - lMin) / lPaso) + 1).Select(k => lMin + k * lPaso).ToArray();
            float lAnchoVal = lTicks.Max(t => G.MeasureString(t.ToString(lFormato), Fuente).Width);
            float lAnchoCat = lCategorias.Max(c => G.MeasureString(c, Fuente).Width);
            float lEspIzq = (lHoriz ? lTituloCat : lTituloVal) != "" ? FH + 2 : 0, lEspAbajo = (lHoriz ? lTituloVal : lTituloCat) != "" ? FH + 2 : 0;

            // Plot rectangle, leaving room for tick, category (rotated when too wide) and value labels and axis titles.
            RectangleF p;
            bool lRotar = false;
            if (lHoriz)
            {
                lAnchoCat = Math.Min(lAnchoCat, AArea.Width / 3);
                p = RectangleF.FromLTRB(AArea.X + lEspIzq + lAnchoCat + 4, AArea.Y + 2, AArea.Right - lAnchoVal - 4, AArea.Bottom - lEspAbajo - FH - 4);
            }
            else
            {
                float lIzq = AArea.X + lEspIzq + lAnchoVal + 4;
                lRotar = lAnchoCat > (AArea.Right - lIzq) / n - 2;
                lAnchoCat = lRotar ? Math.Min(lAnchoCat, AArea.Height / 3) : FH; // height of the category labels
                p = RectangleF.FromLTRB(lIzq, AArea.Y + FH + 4, AArea.Right - 2, AArea.Bottom - lEspAbajo - lAnchoCat - 4);
            }
            if (p.Width < 10 || p.Height < 10) return;
            double lMinV = lMin, lRango = lMax - lMin;
            float V(double AV) => lHoriz ? p.Left + (float)((AV - lMinV) / lRango) * p.Width : p.Bottom - (float)((AV - lMinV) / lRango) * p.Height;
            float lSlot = (lHoriz ? p.Height : p.Width) / n, lC0 = lHoriz ? p.Top : p.Left, lCero = V(0);

            using (var lGris = new Pen(Color.Gainsboro))
                foreach (double t in lTicks)
                {
                    float v = V(t);
                    if (lHoriz) G.DrawLine(lGris, v, p.Top, v, p.Bottom); else G.DrawLine(lGris, p.Left, v, p.Right, v);
                    if (lHoriz) Texto(t.ToString(lFormato), new RectangleF(v - lAnchoVal, p.Bottom + 2, 2 * lAnchoVal, FH), Centro);
                    else Texto(t.ToString(lFormato), new RectangleF(p.Left - 4 - lAnchoVal, v - FH / 2, lAnchoVal, FH), Derecha);
                }
            G.DrawLines(Pens.Gray, new[] { new PointF(p.Left, p.Top), new PointF(p.Left, p.Bottom), new PointF(p.Right, p.Bottom) });
            if (lMin < 0 && lHoriz) G.DrawLine(Pens.Gray, lCero, p.Top, lCero, p.Bottom);
            if (lMin < 0 && !lHoriz) G.DrawLine(Pens.Gray, p.Left, lCero, p.Right, lCero);
            for (int i = 0; i < n; i++)
            {
                float c = lC0 + (i + 0.5f) * lSlot;
                if (lHoriz) Texto(lCategorias[i], new RectangleF(p.Left - 4 - lAnchoCat, c - FH / 2, lAnchoCat, FH), Derecha);
                else if (!lRotar) Texto(lCategorias[i], new RectangleF(c - lSlot / 2, p.Bottom + 2, lSlot, FH), Centro);
                else TextoVertical(lCategorias[i], c, p.Bottom + 2 + lAnchoCat / 2, lAnchoCat, Derecha);
            }
            TextoVertical(lHoriz ? lTituloCat : lTituloVal, AArea.X + FH / 2, p.Top + p.Height / 2, p.Height, Centro);
            Texto(lHoriz ? lTituloVal : lTituloCat, new RectangleF(p.Left, AArea.Bottom - FH, p.Width, FH), Centro);

            // Columns (bars) side by side within each category; lines through the category centres.
            List<Series> lBarras = ASeries.Where(s => s.ChartType != SeriesChartType.Line).ToList();
            float lGrosor = lSlot * 0.8f / Math.Max(1, lBarras.Count);
            for (int si = 0; si < ASeries.Count; si++)
            {
                Series s = ASeries[si];
                Color lColor = ColorSerie(s, si);
                List<DataPoint> lPuntos = s.Points.Items;
                if (s.ChartType == SeriesChartType.Line)
                {
                    PointF[] lPts = lPuntos.Select((pt, i) => lHoriz ? new PointF(V(Valor(pt)), lC0 + (i + 0.5f) * lSlot) : new PointF(lC0 + (i + 0.5f) * lSlot, V(Valor(pt)))).ToArray();
                    using (var lPluma = new Pen(lColor, 2))
                        if (lPts.Length > 1) G.DrawLines(lPluma, lPts);
                    for (int i = 0; i < lPts.Length; i++)
                    {
                        PointF q = lPts[i];
                        Rellenar(ColorPunto(lPuntos[i], lColor), b => G.FillEllipse(b, q.X - 3, q.Y - 3, 6, 6));
                        EtiquetaValor(lPuntos[i], lFormato, lHoriz, lC0 + (i + 0.5f) * lSlot, lHoriz ? q.X : q.Y, lSlot, AArea);
                    }
                    continue;
                }
                int lB = lBarras.IndexOf(s);
                for (int i = 0; i < lPuntos.Count; i++)
                {
                    float c = lC0 + i * lSlot + lSlot * 0.1f + lB * lGrosor, v = V(Valor(lPuntos[i]));
                    RectangleF r = lHoriz ? RectangleF.FromLTRB(Math.Min(lCero, v), c, Math.Max(lCero, v), c + lGrosor)
                                          : RectangleF.FromLTRB(c, Math.Min(lCero, v), c + lGrosor, Math.Max(lCero, v));
                    Rellenar(ColorPunto(lPuntos[i], lColor), b => G.FillRectangle(b, r));
                    EtiquetaValor(lPuntos[i], lFormato, lHoriz, c + lGrosor / 2, v, lGrosor, AArea);
                }
            }
        }

        // The point's Label (else its formatted value) beyond its end; drawn only when it fits the
        // point's thickness and the chart area.
        private void EtiquetaValor(DataPoint AP, string AFormato, bool AHoriz, float ACat, float AVal, float AGrosor, RectangleF AArea)
        {
            string lTexto = string.IsNullOrEmpty(AP.Label) ? Valor(AP).ToString(AFormato) : AP.Label;
            SizeF t = G.MeasureString(lTexto, Fuente);
            bool lPositivo = Valor(AP) >= 0;
            RectangleF r = AHoriz ? new RectangleF(lPositivo ? AVal + 2 : AVal - 2 - t.Width, ACat - t.Height / 2, t.Width, t.Height)
                                  : new RectangleF(ACat - t.Width / 2, lPositivo ? AVal - 2 - t.Height : AVal + 2, t.Width, t.Height);
            if ((AHoriz ? t.Height : t.Width) <= AGrosor + 2 && AArea.Contains(r))
                G.DrawString(lTexto, Fuente, Brushes.Black, r.Location);
        }

        // Text reading upwards, centred on (AX, AY), laid along ALargo pixels.
        private void TextoVertical(string ATexto, float AX, float AY, float ALargo, StringFormat AFormato)
        {
            if (string.IsNullOrEmpty(ATexto)) return;
            G.TranslateTransform(AX, AY);
            G.RotateTransform(-90);
            Texto(ATexto, new RectangleF(-ALargo / 2, -FH / 2, ALargo, FH), AFormato);
            G.ResetTransform();
        }
    }
}
