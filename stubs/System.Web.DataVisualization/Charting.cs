// Stand-in for System.Web.UI.DataVisualization.Charting (Microsoft's System.Web.DataVisualization, not served here).
// Only the members the application touches: a chart model of column series, their points, the value axis
// format of an area and titles. SaveImage writes a PNG drawn with System.Drawing (see ChartRenderer.cs).
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace System.Web.UI.DataVisualization.Charting
{
    public enum SeriesChartType { Column }
    public enum ChartImageFormat { Png }

    public class Chart
    {
        public SeriesCollection Series { get; } = new SeriesCollection();
        public ChartAreaCollection ChartAreas { get; } = new ChartAreaCollection();
        public TitleCollection Titles { get; } = new TitleCollection();

        /// <summary>
        /// AFormat is not read, so the image is always saved as PNG; the library's Chart writes the
        /// format it is given.
        /// </summary>
        public void SaveImage(Stream AStream, ChartImageFormat AFormat)
        {
            using (Bitmap lImagen = ChartRenderer.Render(this))
                lImagen.Save(AStream, ImageFormat.Png);
        }

        public void SaveImage(string APath) { using (FileStream lArchivo = File.Create(APath)) SaveImage(lArchivo, ChartImageFormat.Png); }
    }

    public class SeriesCollection
    {
        internal SeriesCollection() { }
        internal readonly List<Series> FItems = new List<Series>();
        public int Count => FItems.Count;
        public Series this[string AName] => FItems.Find(s => s.Name == AName) ?? throw new ArgumentException("Series '" + AName + "' not found.");
        /// <summary>
        /// Add returns nothing here, while the library's SeriesCollection.Add(string) returns the
        /// Series it creates.
        /// </summary>
        public void Add(string AName) { FItems.Add(new Series(AName)); }
    }

    public class Series
    {
        internal Series(string AName) { Name = AName; }
        internal string Name { get; }
        public SeriesChartType ChartType { get; set; } = SeriesChartType.Column;
        public DataPointCollection Points { get; } = new DataPointCollection();
        public string LegendText { get; set; }
        public bool IsVisibleInLegend { get; set; } = true;
    }

    public class DataPointCollection
    {
        internal DataPointCollection() { }
        internal readonly List<(string Etiqueta, double Valor)> FItems = new List<(string, double)>();

        public void AddXY(object AXValue, object AYValue)
        {
            double lValor = AYValue is DBNull ? 0 : Convert.ToDouble(AYValue); // an empty database value counts as 0
            FItems.Add((AXValue?.ToString() ?? "", double.IsNaN(lValor) || double.IsInfinity(lValor) ? 0 : lValor));
        }
    }

    public class ChartAreaCollection
    {
        internal ChartAreaCollection() { }
        internal readonly List<ChartArea> FItems = new List<ChartArea>();
        public int Count => FItems.Count;
        public ChartArea this[string AName] => FItems.Find(a => a.Name == AName) ?? throw new ArgumentException("ChartArea '" + AName + "' not found.");
        /// <summary>
        /// Add returns nothing here, while the library's ChartAreaCollection.Add(string) returns
        /// the new ChartArea.
        /// </summary>
        public void Add(string AName) { FItems.Add(new ChartArea(AName)); }
    }

    public class ChartArea
    {
        internal ChartArea(string AName) { Name = AName; }
        internal string Name { get; }
        public Axis AxisY { get; } = new Axis();
    }

    public class Axis
    {
        internal Axis() { }
        public LabelStyle LabelStyle { get; } = new LabelStyle();
    }

    public class LabelStyle
    {
        internal LabelStyle() { }
        public string Format { get; set; } = ""; // .NET numeric format such as "#,##0"; empty: general format
    }

    public class TitleCollection
    {
        internal TitleCollection() { }
        internal readonly List<string> FItems = new List<string>();
        public void Add(string AText) { FItems.Add(AText ?? ""); }
    }
}
