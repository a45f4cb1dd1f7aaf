// Stand-in for the drawing of System.Web.UI.DataVisualization.Charting (Microsoft's library is not served here).
// Plain rendering with System.Drawing of a 400 x 300 image: white background, titles on top, legend at the bottom,
// then the column series side by side over a category axis and a value axis (AxisY's format), each column's value
// above it when it fits.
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

        private readonly Graphics FG;
        private readonly Font FFuente = new Font(FontFamily.GenericSansSerif, 8f);
        private readonly Font FFuenteTitulo = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold);
        private readonly StringFormat FIzquierda = Formato(StringAlignment.Near), FCentro = Formato(StringAlignment.Center), FDerecha = Formato(StringAlignment.Far);
        private readonly float FH;

        private ChartRenderer(Graphics AG) { FG = AG; FH = FFuente.GetHeight(AG); }

        public void Dispose() { FFuente.Dispose(); FFuenteTitulo.Dispose(); FIzquierda.Dispose(); FCentro.Dispose(); FDerecha.Dispose(); }

        internal static Bitmap Render(Chart AChart)
        {
            // The image is always 400 x 300 pixels in this stub, whatever size the chart is given,
            // while the library's Chart draws its image at the chart's own Width and Height.
            var lImagen = new Bitmap(400, 300);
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

        private void Texto(string ATexto, RectangleF ARect, StringFormat AFormato) => FG.DrawString(ATexto, FFuente, Brushes.Black, ARect, AFormato);

        private void Rellenar(Color AColor, Action<Brush> ADibujo) { using (var lBrocha = new SolidBrush(AColor)) ADibujo(lBrocha); }

        private void Dibujar(Chart AChart, RectangleF AArea)
        {
            foreach (string lTitulo in AChart.Titles.FItems)
            {
                float lAlto = FFuenteTitulo.GetHeight(FG);
                FG.DrawString(lTitulo, FFuenteTitulo, Brushes.Black, new RectangleF(AArea.X, AArea.Y, AArea.Width, lAlto), FCentro);
                AArea.Y += lAlto + 2; AArea.Height -= lAlto + 2;
            }
            List<Series> lSeries = AChart.Series.FItems;
            // This stub draws every series as columns, whatever its chart type, unlike the
            // library, which draws each series by its ChartType.
            if (lSeries.Any(s => s.Points.FItems.Count > 0)) DibujarColumnas(AChart, lSeries, AArea);
        }

        // Legend in centred rows at the bottom of AArea (at most half of it); AArea shrinks by its height.
        private void DibujarLeyenda(List<(string Texto, Color Color)> AEntradas, ref RectangleF AArea)
        {
            float lAltoFila = FH + 4, lAnchoFila = 0;
            var lFilas = new List<List<(string Texto, Color Color, float Ancho)>>();
            foreach (var (lTexto, lColor) in AEntradas)
            {
                float lAncho = Math.Min(AArea.Width, 24 + FG.MeasureString(lTexto, FFuente).Width);
                if (lFilas.Count == 0 || lAnchoFila + lAncho > AArea.Width) { lFilas.Add(new List<(string, Color, float)>()); lAnchoFila = 0; }
                lFilas[lFilas.Count - 1].Add((lTexto, lColor, lAncho));
                lAnchoFila += lAncho;
            }
            int lNumFilas = Math.Min(lFilas.Count, (int)(AArea.Height / 2 / lAltoFila));
            float lY = AArea.Bottom - lNumFilas * lAltoFila;
            AArea.Height -= lNumFilas * lAltoFila + 4;
            for (int lFila = 0; lFila < lNumFilas; lFila++, lY += lAltoFila)
            {
                float lX = AArea.X + (AArea.Width - lFilas[lFila].Sum(e => e.Ancho)) / 2;
                foreach (var lEntrada in lFilas[lFila])
                {
                    Rellenar(lEntrada.Color, b => FG.FillRectangle(b, lX, lY + (lAltoFila - 10) / 2, 10, 10));
                    Texto(lEntrada.Texto, new RectangleF(lX + 14, lY, lEntrada.Ancho - 14, lAltoFila), FIzquierda);
                    lX += lEntrada.Ancho;
                }
            }
        }

        // Step of 1, 2 or 5 times a power of ten, at least AValor.
        private static double PasoRedondo(double AValor)
        {
            double lPotencia = Math.Pow(10, Math.Floor(Math.Log10(AValor))), lF = AValor / lPotencia;
            return (lF <= 1 ? 1 : lF <= 2 ? 2 : lF <= 5 ? 5 : 10) * lPotencia;
        }

        private void DibujarColumnas(Chart AChart, List<Series> ASeries, RectangleF AArea)
        {
            ChartArea lZona = AChart.ChartAreas.FItems.FirstOrDefault();
            string lFormato = lZona?.AxisY.LabelStyle.Format ?? "";
            // This stub draws the legend at the bottom with no Legend object needed, whereas the
            // library draws a legend only for each Legend in the chart's Legends collection,
            // docked at the right by default.
            DibujarLeyenda(ASeries.Select((s, i) => (s, i)).Where(t => t.s.IsVisibleInLegend)
                .Select(t => (string.IsNullOrEmpty(t.s.LegendText) ? t.s.Name : t.s.LegendText, FPaleta[t.i % FPaleta.Length])).ToList(), ref AArea);

            // Value axis from 0 (or the negative minimum) to the maximum, rounded out to ~5 steps.
            int lN = ASeries.Max(s => s.Points.FItems.Count);
            string[] lCategorias = Enumerable.Range(0, lN).Select(i => ASeries.First(s => s.Points.FItems.Count > i).Points.FItems[i].Etiqueta).ToArray();
            List<double> lValores = ASeries.SelectMany(s => s.Points.FItems).Select(p => p.Valor).ToList();
            double lMin = Math.Min(0, lValores.Min()), lMax = Math.Max(0, lValores.Max());
            if (lMax == lMin) lMax = lMin + 1;
            double lPaso = PasoRedondo((lMax - lMin) / 5);
            lMin = Math.Floor(lMin / lPaso) * lPaso; lMax = Math.Ceiling(lMax / lPaso) * lPaso;
            double[] lTicks = Enumerable.Range(0, (int)Math.Round((lMax - lMin) / lPaso) + 1).Select(k => lMin + k * lPaso).ToArray();
            float lAnchoVal = lTicks.Max(t => FG.MeasureString(t.ToString(lFormato), FFuente).Width);
            float lAnchoCat = lCategorias.Max(c => FG.MeasureString(c, FFuente).Width);

            // Plot rectangle, leaving room for tick, category (rotated when too wide) and value labels.
            float lIzq = AArea.X + lAnchoVal + 4;
            bool lRotar = lAnchoCat > (AArea.Right - lIzq) / lN - 2;
            lAnchoCat = lRotar ? Math.Min(lAnchoCat, AArea.Height / 3) : FH; // height of the category labels
            RectangleF lP = RectangleF.FromLTRB(lIzq, AArea.Y + FH + 4, AArea.Right - 2, AArea.Bottom - lAnchoCat - 4);
            if (lP.Width < 10 || lP.Height < 10) return;
            double lMinV = lMin, lRango = lMax - lMin;
            float PosY(double AV) => lP.Bottom - (float)((AV - lMinV) / lRango) * lP.Height;
            float lSlot = lP.Width / lN, lC0 = lP.Left, lCero = PosY(0);

            using (var lGris = new Pen(Color.Gainsboro))
                foreach (double lTick in lTicks)
                {
                    float lV = PosY(lTick);
                    FG.DrawLine(lGris, lP.Left, lV, lP.Right, lV);
                    Texto(lTick.ToString(lFormato), new RectangleF(lP.Left - 4 - lAnchoVal, lV - FH / 2, lAnchoVal, FH), FDerecha);
                }
            FG.DrawLines(Pens.Gray, new[] { new PointF(lP.Left, lP.Top), new PointF(lP.Left, lP.Bottom), new PointF(lP.Right, lP.Bottom) });
            if (lMin < 0) FG.DrawLine(Pens.Gray, lP.Left, lCero, lP.Right, lCero);
            for (int i = 0; i < lN; i++)
            {
                float lC = lC0 + (i + 0.5f) * lSlot;
                if (!lRotar) Texto(lCategorias[i], new RectangleF(lC - lSlot / 2, lP.Bottom + 2, lSlot, FH), FCentro);
                else TextoVertical(lCategorias[i], lC, lP.Bottom + 2 + lAnchoCat / 2, lAnchoCat);
            }

            // Columns side by side within each category.
            float lGrosor = lSlot * 0.8f / ASeries.Count;
            for (int lB = 0; lB < ASeries.Count; lB++)
            {
                Color lColor = FPaleta[lB % FPaleta.Length];
                List<(string Etiqueta, double Valor)> lPuntos = ASeries[lB].Points.FItems;
                for (int i = 0; i < lPuntos.Count; i++)
                {
                    float lC = lC0 + i * lSlot + lSlot * 0.1f + lB * lGrosor, lV = PosY(lPuntos[i].Valor);
                    RectangleF lR = RectangleF.FromLTRB(lC, Math.Min(lCero, lV), lC + lGrosor, Math.Max(lCero, lV));
                    Rellenar(lColor, b => FG.FillRectangle(b, lR));
                    // This stub writes each value above its column whenever it fits, while the
                    // library shows point values only for series that have IsValueShownAsLabel
                    // set.
                    EtiquetaValor(lPuntos[i].Valor, lFormato, lC + lGrosor / 2, lV, lGrosor, AArea);
                }
            }
        }

        // The formatted value beyond the column's end; drawn only when it fits the column's width and the chart area.
        private void EtiquetaValor(double AValor, string AFormato, float ACat, float AVal, float AGrosor, RectangleF AArea)
        {
            string lTexto = AValor.ToString(AFormato);
            SizeF lT = FG.MeasureString(lTexto, FFuente);
            RectangleF lR = new RectangleF(ACat - lT.Width / 2, AValor >= 0 ? AVal - 2 - lT.Height : AVal + 2, lT.Width, lT.Height);
            if (lT.Width <= AGrosor + 2 && AArea.Contains(lR))
                FG.DrawString(lTexto, FFuente, Brushes.Black, lR.Location);
        }

        // Text reading upwards, centred on (AX, AY), laid along ALargo pixels and aligned to its end.
        private void TextoVertical(string ATexto, float AX, float AY, float ALargo)
        {
            if (string.IsNullOrEmpty(ATexto)) return;
            FG.TranslateTransform(AX, AY);
            FG.RotateTransform(-90);
            Texto(ATexto, new RectangleF(-ALargo / 2, -FH / 2, ALargo, FH), FDerecha);
            FG.ResetTransform();
        }
    }
}
