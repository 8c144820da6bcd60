// Stand-in for the Excel object model on a machine without Excel (no COM here), backed by ClosedXML:
// drawing objects and charts. ClosedXML does not read or write charts, so these are in-memory objects
// of the sheet holding plain state: a sheet's shape collection starts empty, charts added in the
// session live until it ends, and nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Keeps a sheet's charts as plain objects that link to one another. Shapes owns the list of
    /// shapes, and each chart shape points back to it so that Delete can remove it. Each Chart
    /// holds the sheet it was made on. AddChart names the shape "Chart n" with the smallest free n
    /// and gives it one series. Setting that series' Formula resolves its values reference on the
    /// chart's sheet and grows or trims the series' Points to that many cells. It leaves no points
    /// when there is no sheet, when the formula cannot be read, or when resolving the reference
    /// throws a COMException.
    /// </summary>
    public class Shapes : IEnumerable
    {
        internal readonly List<Shape> list = new List<Shape>();
        private readonly _Worksheet sheet;
        internal Shapes(_Worksheet sheet = null) { this.sheet = sheet; }

        /// <summary>A chart object at Left/Top (points), 360 x 216 points unless given, as Excel makes
        /// it. Excel plots the selection into it; here it starts with one empty series that the caller
        /// sets through Series.Formula.</summary>
        public Shape AddChart(object XlChartType = null, object Left = null, object Top = null, object Width = null, object Height = null)
        {
            int n = 1;
            while (list.Exists(x => x.Name == "Chart " + n)) n++;
            var shape = new Shape
            {
                Name = "Chart " + n,
                Left = Util.Given(Left) ? Convert.ToSingle(Left) : 0f,
                Top = Util.Given(Top) ? Convert.ToSingle(Top) : 0f,
                Width = Util.Given(Width) ? Convert.ToSingle(Width) : 360f,
                Height = Util.Given(Height) ? Convert.ToSingle(Height) : 216f,
            };
            shape.shapes = this;
            var type = Util.Given(XlChartType) ? (XlChartType)Convert.ToInt32(XlChartType) : Microsoft.Office.Interop.Excel.XlChartType.xlColumnClustered;
            shape.Chart = new Chart(sheet, type);
            shape.Chart.SeriesCollection().NewSeries();
            list.Add(shape);
            return shape;
        }

        public int Count => list.Count;

        public Shape Item(object Index)
        {
            if (Index is string name)
                return list.Find(s => s.Name == name) ?? throw new COMException("The item with the specified name wasn't found.");
            int n = Convert.ToInt32(Index);
            if (n < 1 || n > list.Count) throw new COMException("The index into the specified collection is out of bounds.");
            return list[n - 1];
        }

        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    /// <summary>Position and size in points; plain state.</summary>
    public class Shape
    {
        internal Shapes shapes;
        internal Shape() { }
        public string Name { get; set; }
        public MsoTriState HasChart => Chart != null ? MsoTriState.msoTrue : MsoTriState.msoFalse;
        public Chart Chart { get; internal set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;
        public bool Locked { get; set; } = true;
        public MsoTriState LockAspectRatio { get; set; } = MsoTriState.msoFalse;
        public LineFormat Line { get; } = new LineFormat();
        public FillFormat Fill { get; } = new FillFormat();

        public void Delete() => shapes?.list.Remove(this);
    }

    public class Chart
    {
        private readonly SeriesCollection series;
        private readonly List<ChartGroup> groups = new List<ChartGroup> { new ChartGroup() };
        internal readonly _Worksheet sheet;

        internal Chart(_Worksheet sheet = null, XlChartType type = XlChartType.xlColumnClustered)
        {
            this.sheet = sheet;
            ChartType = type;
            series = new SeriesCollection(this);
        }

        public XlChartType ChartType { get; set; }
        public bool HasLegend { get; set; }
        public bool HasTitle { get; set; }
        public ChartTitle ChartTitle { get; } = new ChartTitle();
        public Legend Legend { get; } = new Legend();

        public dynamic SeriesCollection(object Index = null) => Util.Given(Index) ? (object)series.Item(Index) : series;

        /// <summary>ChartGroups(n): the n-th group; without an index, all of them.</summary>
        public dynamic ChartGroups(object Index = null)
        {
            if (!Util.Given(Index)) return groups;
            int n = Convert.ToInt32(Index);
            if (n < 1 || n > groups.Count) throw new COMException("The index into the specified collection is out of bounds.");
            return groups[n - 1];
        }

        /// <summary>No chart content here: writes nothing.</summary>
        public void SaveChartTemplate(string Filename) { }
    }

    public class ChartGroup
    {
        internal ChartGroup() { }
        public int FirstSliceAngle { get; set; }
        public int DoughnutHoleSize { get; set; } = 50;
        public int GapWidth { get; set; } = 150;
        public int Overlap { get; set; }
        public bool VaryByCategories { get; set; } = true;
    }

    public class SeriesCollection : IEnumerable
    {
        internal readonly List<Series> list = new List<Series>();
        private readonly Chart chart;
        internal SeriesCollection(Chart chart = null) { this.chart = chart; }
        public int Count => list.Count;

        /// <summary>
        /// Excel also accepts a series name as the index. This stub converts the index to a number,
        /// so a name that is not numeric throws a FormatException from Convert.ToInt32 instead of
        /// finding the series.
        /// </summary>
        public Series Item(object Index)
        {
            int n = Convert.ToInt32(Index);
            if (n < 1 || n > list.Count) throw new COMException("The index into the specified collection is out of bounds.");
            return list[n - 1];
        }

        public Series NewSeries()
        {
            var s = new Series(chart);
            list.Add(s);
            return s;
        }

        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    /// <summary>A series keeps its SERIES formula; its points follow the number of cells of the
    /// values reference where the reference can be read.</summary>
    public class Series
    {
        private readonly Points points = new Points();
        private readonly Chart chart;
        private DataLabels dataLabels;
        private string formula = string.Empty;

        internal Series(Chart chart = null) { this.chart = chart; }

        public dynamic Points(object Index = null) => Util.Given(Index) ? (object)points.Item(Convert.ToInt32(Index)) : points;

        /// <summary>"=SERIES(name, categories, values, order)".</summary>
        public string Formula
        {
            get => formula;
            set
            {
                formula = value ?? string.Empty;
                int count = ValuesCount(formula);
                while (points.list.Count < count) points.list.Add(new Point());
                if (points.list.Count > count) points.list.RemoveRange(count, points.list.Count - count);
            }
        }

        private int ValuesCount(string f)
        {
            var m = System.Text.RegularExpressions.Regex.Match(f, @"^=SERIES\((.*)\)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (!m.Success || chart?.sheet == null) return 0;
            var parts = Addr.SplitUnion(m.Groups[1].Value);
            if (parts.Count < 3 || parts[2].Trim().Length == 0) return 0;
            try
            {
                var app = chart.sheet.Book.app;
                var sheet = Addr.SheetOf(app, parts[2], (Worksheet)chart.sheet) ?? (Worksheet)chart.sheet;
                var r = Addr.Resolve(sheet, parts[2]);
                return (int)Math.Min(int.MaxValue, r.CountLarge);
            }
            catch (COMException) { return 0; }
        }

        public string Name { get; set; } = string.Empty;
        public int Explosion { get; set; }
        public bool HasDataLabels { get; set; }
        public bool HasLeaderLines { get; set; }
        public LeaderLines LeaderLines { get; } = new LeaderLines();
        public ChartFormat Format { get; } = new ChartFormat();

        /// <summary>Read by the add-in through Type.InvokeMember, so it is a real public method.</summary>
        public DataLabels DataLabels()
        {
            HasDataLabels = true;
            return dataLabels ?? (dataLabels = new DataLabels());
        }

        public DataLabels DataLabels(object Index) => DataLabels();

        /// <summary>Shows the labels of the kind given (value, percent, label, label and percent).</summary>
        public dynamic ApplyDataLabels(XlDataLabelsType Type = XlDataLabelsType.xlDataLabelsShowValue, object LegendKey = null, object AutoText = null,
            object HasLeaderLines = null, object ShowSeriesName = null, object ShowCategoryName = null, object ShowValue = null,
            object ShowPercentage = null, object ShowBubbleSize = null, object Separator = null)
        {
            if (Type == XlDataLabelsType.xlDataLabelsShowNone)
            {
                HasDataLabels = false;
                return true;
            }
            // Of the optional arguments, only HasLeaderLines is read. LegendKey, AutoText,
            // ShowSeriesName, ShowCategoryName, ShowValue, ShowPercentage, ShowBubbleSize and
            // Separator are ignored here, whereas Excel applies them. The Show flags below follow
            // from Type alone.
            var d = DataLabels();
            d.ShowValue = Type == XlDataLabelsType.xlDataLabelsShowValue;
            d.ShowPercentage = Type == XlDataLabelsType.xlDataLabelsShowPercent || Type == XlDataLabelsType.xlDataLabelsShowLabelAndPercent;
            d.ShowCategoryName = Type == XlDataLabelsType.xlDataLabelsShowLabel || Type == XlDataLabelsType.xlDataLabelsShowLabelAndPercent;
            if (Util.Given(HasLeaderLines)) this.HasLeaderLines = Convert.ToBoolean(HasLeaderLines);
            return true;
        }
    }

    public class Points : IEnumerable
    {
        internal readonly List<Point> list = new List<Point>();
        internal Points() { }
        public int Count => list.Count;
        /// <summary>
        /// There is no bounds check here. An index outside 1..Count throws an
        /// ArgumentOutOfRangeException from the List, where Excel raises a COM error.
        /// </summary>
        public Point Item(int Index) => list[Index - 1];
        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    public class Point
    {
        internal Point() { }
        public int Explosion { get; set; }
        public bool HasDataLabel { get; set; }
        public ChartFormat Format { get; } = new ChartFormat();
    }

    public class DataLabels
    {
        internal DataLabels() { }
        public bool AutoText { get; set; } = true;
        public XlDataLabelPosition Position { get; set; } = XlDataLabelPosition.xlLabelPositionBestFit;
        public bool ShowValue { get; set; } = true;
        public bool ShowPercentage { get; set; }
        public bool ShowCategoryName { get; set; }
        public bool ShowSeriesName { get; set; }
        public ChartFormat Format { get; } = new ChartFormat();
    }

    public class ChartTitle
    {
        internal ChartTitle() { }
        public string Text { get; set; } = string.Empty;
        public ChartFormat Format { get; } = new ChartFormat();
    }

    public class Legend
    {
        internal Legend() { }
        public ChartFormat Format { get; } = new ChartFormat();
    }

    public class LeaderLines
    {
        internal LeaderLines() { }
        public ChartFormat Format { get; } = new ChartFormat();
    }

    /// <summary>The formatting of a chart element: fill, line, 3-D and text.</summary>
    public class ChartFormat
    {
        internal ChartFormat() { }
        public FillFormat Fill { get; } = new FillFormat();
        public LineFormat Line { get; } = new LineFormat();
        public ThreeDFormat ThreeD { get; } = new ThreeDFormat();
        public TextFrame2 TextFrame2 { get; } = new TextFrame2();
    }

    public class FillFormat
    {
        internal FillFormat() { }
        public ColorFormat ForeColor { get; } = new ColorFormat();
        public ColorFormat BackColor { get; } = new ColorFormat();
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;
        public float Transparency { get; set; }
        public void Solid() { Visible = MsoTriState.msoTrue; }
    }

    /// <summary>RGB is the default member, so reading the object itself gives the colour value.</summary>
    [System.Reflection.DefaultMember("RGB")]
    public class ColorFormat
    {
        internal ColorFormat() { }
        public int RGB { get; set; }
    }

    public class LineFormat
    {
        internal LineFormat() { }
        public float Weight { get; set; } = 0.75f;
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;
        public ColorFormat ForeColor { get; } = new ColorFormat();
    }

    public class ThreeDFormat
    {
        internal ThreeDFormat() { }
        public MsoBevelType BevelTopType { get; set; } = MsoBevelType.msoBevelNone;
        public float BevelTopInset { get; set; }
        public float BevelTopDepth { get; set; }
        public MsoBevelType BevelBottomType { get; set; } = MsoBevelType.msoBevelNone;
    }
}
