// Stand-in for the Excel object model on a machine without Excel (no COM here), backed by ClosedXML:
// drawing objects and charts. ClosedXML does not read charts, so these hold plain state only and a
// sheet's shape collection starts empty.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public class Shapes : IEnumerable
    {
        internal readonly List<Shape> list = new List<Shape>();
        internal Shapes() { }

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

    public class Shape
    {
        internal Shape() { }
        public string Name { get; set; }
        public MsoTriState HasChart => Chart != null ? MsoTriState.msoTrue : MsoTriState.msoFalse;
        public Chart Chart { get; internal set; }
    }

    public class Chart
    {
        private readonly SeriesCollection series = new SeriesCollection();
        internal Chart() { }

        public dynamic SeriesCollection(object Index = null) => Util.Given(Index) ? (object)series.Item(Index) : series;

        /// <summary>No chart content here: writes nothing.</summary>
        public void SaveChartTemplate(string Filename) { }
    }

    public class SeriesCollection : IEnumerable
    {
        internal readonly List<Series> list = new List<Series>();
        internal SeriesCollection() { }
        public int Count => list.Count;
        public Series Item(object Index) => list[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    public class Series
    {
        private readonly Points points = new Points();
        internal Series() { }
        public dynamic Points(object Index = null) => Util.Given(Index) ? (object)points.Item(Convert.ToInt32(Index)) : points;
    }

    public class Points : IEnumerable
    {
        internal readonly List<Point> list = new List<Point>();
        internal Points() { }
        public int Count => list.Count;
        public Point Item(int Index) => list[Index - 1];
        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    public class Point
    {
        internal Point() { }
    }
}
