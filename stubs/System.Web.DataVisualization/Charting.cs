// Stand-in for System.Web.UI.DataVisualization.Charting (Microsoft's System.Web.DataVisualization, not served here).
// Only the members the application touches: a chart model of series, points, areas and titles.
// SaveImage draws the chart with System.Drawing (see ChartRenderer.cs).
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace System.Web.UI.DataVisualization.Charting
{
    public enum SeriesChartType { Column, Bar, Line, Pie }
    public enum ChartImageFormat { Png, Jpeg, Gif, Bmp }

    public class Chart
    {
        public SeriesCollection Series { get; } = new SeriesCollection();
        public ChartAreaCollection ChartAreas { get; } = new ChartAreaCollection();
        public TitleCollection Titles { get; } = new TitleCollection();
        public int Width { get; set; } = 400;
        public int Height { get; set; } = 300;

        public void SaveImage(Stream AStream, ChartImageFormat AFormat)
        {
            ImageFormat lFormato = AFormat == ChartImageFormat.Jpeg ? ImageFormat.Jpeg
                : AFormat == ChartImageFormat.Gif ? ImageFormat.Gif : AFormat == ChartImageFormat.Bmp ? ImageFormat.Bmp : ImageFormat.Png;
            using (Bitmap lImagen = ChartRenderer.Render(this))
                lImagen.Save(AStream, lFormato);
        }

        public void SaveImage(string APath) { using (FileStream lArchivo = File.Create(APath)) SaveImage(lArchivo, ChartImageFormat.Png); }
    }

    public class SeriesCollection
    {
        internal SeriesCollection() { }
        internal readonly List<Series> Items = new List<Series>();
        public int Count => Items.Count;
        public Series this[int AIndex] => Items[AIndex];
        public Series this[string AName] => Items.Find(s => s.Name == AName) ?? throw new ArgumentException("Series '" + AName + "' not found.");
        public Series Add(string AName) { var lSerie = new Series(AName); Items.Add(lSerie); return lSerie; }
    }

    public class Series
    {
        internal Series(string AName) { Name = AName; }
        public string Name { get; }
        public SeriesChartType ChartType { get; set; } = SeriesChartType.Column;
        public DataPointCollection Points { get; } = new DataPointCollection();
        public string LegendText { get; set; }
        public bool IsVisibleInLegend { get; set; } = true;
        public Color Color { get; set; } = Color.Empty; // Empty: the renderer takes one from its palette.
    }

    public class DataPointCollection
    {
        internal DataPointCollection() { }
        internal readonly List<DataPoint> Items = new List<DataPoint>();
        public int Count => Items.Count;
        public DataPoint this[int AIndex] => Items[AIndex];

        public DataPoint AddXY(object AXValue, params object[] AYValues)
        {
            var lValores = new double[AYValues == null ? 0 : AYValues.Length];
            for (int i = 0; i < lValores.Length; i++)
                lValores[i] = AYValues[i] is DBNull ? 0 : Convert.ToDouble(AYValues[i]); // an empty database value counts as 0
            var lPunto = new DataPoint { AxisLabel = AXValue?.ToString() ?? "", YValues = lValores };
            Items.Add(lPunto);
            return lPunto;
        }
    }

    public class DataPoint
    {
        internal DataPoint() { }
        public string AxisLabel { get; set; } = "";
        public double[] YValues { get; set; } = new double[0];
        public string Label { get; set; } = "";
        public Color Color { get; set; } = Color.Empty;
    }

    public class ChartAreaCollection
    {
        internal ChartAreaCollection() { }
        internal readonly List<ChartArea> Items = new List<ChartArea>();
        public int Count => Items.Count;
        public ChartArea this[string AName] => Items.Find(a => a.Name == AName) ?? throw new ArgumentException("ChartArea '" + AName + "' not found.");
        public ChartArea Add(string AName) { var lArea = new ChartArea(AName); Items.Add(lArea); return lArea; }
    }

    public class ChartArea
    {
        internal ChartArea(string AName) { Name = AName; }
        public string Name { get; }
        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
    }

    public class Axis
    {
        internal Axis() { }
        public LabelStyle LabelStyle { get; } = new LabelStyle();
        public string Title { get; set; } = "";
    }

    public class LabelStyle
    {
        internal LabelStyle() { }
        public string Format { get; set; } = ""; // .NET numeric format such as "#,##0"; empty: general format
    }

    public class TitleCollection
    {
        internal TitleCollection() { }
        internal readonly List<string> Items = new List<string>();
        public int Count => Items.Count;
        public void Add(string AText) { Items.Add(AText ?? ""); }
    }
}
