// Stand-in for the Excel object model on a machine without Excel (no COM here), backed by ClosedXML:
// workbooks (an XLWorkbook inside), their sheet collections and worksheets (an IXLWorksheet inside).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ClosedXML.Excel;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public class _Workbook
    {
        internal readonly XLWorkbook XL;
        internal readonly Application app;
        private readonly Dictionary<IXLWorksheet, Worksheet> sheets = new Dictionary<IXLWorksheet, Worksheet>();
        private string fullName;   // null until the book has a file
        private string name;
        private readonly bool readOnly;
        private IXLWorksheet activeSheet;
        internal readonly Window Window;

        internal _Workbook(Application app, XLWorkbook xl, string fullName, string name, bool readOnly)
        {
            this.app = app;
            XL = xl;
            this.fullName = fullName;
            this.name = name;
            this.readOnly = readOnly;
            Window = new Window((Workbook)this);
            activeSheet = xl.Worksheets.FirstOrDefault(w => w.TabActive && w.Visibility == XLWorksheetVisibility.Visible)
                       ?? xl.Worksheets.FirstOrDefault(w => w.Visibility == XLWorksheetVisibility.Visible)
                       ?? xl.Worksheets.FirstOrDefault();
        }

        internal Worksheet Wrap(IXLWorksheet ws)
        {
            if (ws == null) return null;
            if (!sheets.TryGetValue(ws, out Worksheet w)) sheets[ws] = w = new Worksheet((Workbook)this, ws);
            return w;
        }

        internal void SetActive(IXLWorksheet ws)
        {
            activeSheet = ws;
            foreach (var w in XL.Worksheets) w.TabActive = w == ws;
        }

        public string Name => name;
        public string FullName => fullName ?? name;
        public string Path => fullName == null ? string.Empty : System.IO.Path.GetDirectoryName(fullName);
        public Application Application => app;
        public dynamic Parent => app;

        public dynamic ActiveSheet
        {
            get
            {
                if (activeSheet == null || !XL.Worksheets.Contains(activeSheet.Name) || XL.Worksheet(activeSheet.Name) != activeSheet)
                    activeSheet = XL.Worksheets.FirstOrDefault();
                return Wrap(activeSheet);
            }
        }

        public Worksheets Worksheets => new Worksheets((Workbook)this);
        public Sheets Sheets => new Sheets((Workbook)this);
        public Names Names => new Names((Workbook)this);
        public Windows Windows => new Windows(new List<Window> { Window });
        public dynamic CustomDocumentProperties => new DocumentProperties(XL);

        public void Save()
        {
            if (fullName == null) throw new COMException("The workbook '" + name + "' has no file yet: use SaveAs.");
            if (readOnly) throw new COMException("'" + name + "' is read-only. To save a copy, use SaveAs.");
            Util.Save(XL, fullName);
        }

        public void SaveAs(object Filename = null, object FileFormat = null, object Password = null, object WriteResPassword = null,
            object ReadOnlyRecommended = null, object CreateBackup = null, object AccessMode = null, object ConflictResolution = null,
            object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null)
        {
            string file = Util.Given(Filename) ? Convert.ToString(Filename) : FullName;
            if (string.IsNullOrEmpty(System.IO.Path.GetExtension(file))) file += ".xlsx";
            file = System.IO.Path.GetFullPath(file);
            Util.Save(XL, file);
            fullName = file;
            name = System.IO.Path.GetFileName(file);
        }

        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            if (Util.Given(SaveChanges) && Convert.ToBoolean(SaveChanges))
            {
                if (Util.Given(Filename)) SaveAs(Filename); else Save();
            }
            app.books.Remove((Workbook)this);
            if (app.active == this) app.active = app.books.LastOrDefault();
            XL.Dispose();
        }
    }

    public class Workbook : _Workbook
    {
        internal Workbook(Application app, XLWorkbook xl, string fullName, string name, bool readOnly)
            : base(app, xl, fullName, name, readOnly) { }
    }

    /// <summary>The worksheets of a workbook (ClosedXML has no chart sheets, so Sheets holds the same).</summary>
    public class Sheets : IEnumerable
    {
        internal readonly Workbook wb;
        internal Sheets(Workbook wb) { this.wb = wb; }

        public int Count => wb.XL.Worksheets.Count;

        /// <summary>By 1-based position or by name (case-insensitive); throws when there is none.</summary>
        public dynamic this[object Index]
        {
            get
            {
                if (Index is string name)
                {
                    if (!wb.XL.Worksheets.TryGetWorksheet(name, out IXLWorksheet ws))
                        throw new COMException("Subscript out of range: no sheet '" + name + "'");
                    return wb.Wrap(ws);
                }
                int n = Convert.ToInt32(Index);
                if (n < 1 || n > Count) throw new COMException("Subscript out of range: " + n);
                return wb.Wrap(wb.XL.Worksheet(n));
            }
        }

        /// <summary>New sheet(s) before Before, after After, or before the active sheet; the last one
        /// added becomes active and is returned.</summary>
        public dynamic Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            int position;
            if (Before is _Worksheet b) position = b.XL.Position;
            else if (After is _Worksheet a) position = a.XL.Position + 1;
            else position = (wb.ActiveSheet as Worksheet)?.XL.Position ?? this.Count + 1;
            int count = Util.Given(Count) ? Math.Max(1, Convert.ToInt32(Count)) : 1;
            IXLWorksheet added = null;
            for (int i = 0; i < count; i++)
            {
                int n = 1;
                while (wb.XL.Worksheets.Contains("Sheet" + n)) n++;
                added = wb.XL.Worksheets.Add("Sheet" + n, position + i);
            }
            wb.SetActive(added);
            return wb.Wrap(added);
        }

        public IEnumerator GetEnumerator() => wb.XL.Worksheets.Select(w => wb.Wrap(w)).ToList().GetEnumerator();
    }

    public class Worksheets : Sheets
    {
        internal Worksheets(Workbook wb) : base(wb) { }
    }

    public class _Worksheet
    {
        internal readonly IXLWorksheet XL;
        internal readonly Workbook Book;
        private Shapes shapes;

        internal _Worksheet(Workbook wb, IXLWorksheet ws)
        {
            Book = wb;
            XL = ws;
            Range = new Indexer<Range>((a, b) => GetRange(a, b));
        }

        public string Name { get => XL.Name; set => XL.Name = value; }
        public dynamic Parent => Book;
        public Application Application => Book.app;

        public XlSheetVisibility Visible
        {
            get
            {
                switch (XL.Visibility)
                {
                    case XLWorksheetVisibility.Hidden: return XlSheetVisibility.xlSheetHidden;
                    case XLWorksheetVisibility.VeryHidden: return XlSheetVisibility.xlSheetVeryHidden;
                    default: return XlSheetVisibility.xlSheetVisible;
                }
            }
            set
            {
                switch (value)
                {
                    case XlSheetVisibility.xlSheetHidden: XL.Visibility = XLWorksheetVisibility.Hidden; break;
                    case XlSheetVisibility.xlSheetVeryHidden: XL.Visibility = XLWorksheetVisibility.VeryHidden; break;
                    default: XL.Visibility = XLWorksheetVisibility.Visible; break;
                }
            }
        }

        public Range Cells => new Range((Worksheet)this, Area.Sheet, RangeKind.Cells);
        public Range Rows => new Range((Worksheet)this, Area.Sheet, RangeKind.Rows);
        public Range Columns => new Range((Worksheet)this, Area.Sheet, RangeKind.Columns);

        /// <summary>Bounding box of the cells with content or formatting; A1 for an empty sheet.</summary>
        public Range UsedRange
        {
            get
            {
                var used = XL.RangeUsed(XLCellsUsedOptions.Contents | XLCellsUsedOptions.NormalFormats | XLCellsUsedOptions.MergedRanges);
                return used == null ? new Range((Worksheet)this, 1, 1) : new Range((Worksheet)this, Area.Of(used));
            }
        }

        /// <summary>Range[Cell1, Cell2]: an address (A1 style, union with commas, sheet-qualified,
        /// or a defined name), or the box spanning two cells/ranges.</summary>
        public Indexer<Range> Range { get; }

        /// <summary>No drawing objects are read here; the collection starts empty.</summary>
        public Shapes Shapes => shapes ?? (shapes = new Shapes());

        private Range GetRange(object cell1, object cell2)
        {
            Range first = ToRange(cell1);
            if (!Util.Given(cell2)) return first;
            Range second = ToRange(cell2);
            Area a = first.Bounds, b = second.Bounds;
            return new Range((Worksheet)this, new Area(Math.Min(a.R1, b.R1), Math.Min(a.C1, b.C1), Math.Max(a.R2, b.R2), Math.Max(a.C2, b.C2)));
        }

        private Range ToRange(object o)
        {
            if (o is Range r)
            {
                if (r.Worksheet != this) throw new COMException("Range belongs to another sheet");
                return r;
            }
            string address = Convert.ToString(o);
            if (string.IsNullOrWhiteSpace(address)) throw new COMException("Empty range address");
            return Addr.Resolve((Worksheet)this, address);
        }
    }

    public class Worksheet : _Worksheet
    {
        internal Worksheet(Workbook wb, IXLWorksheet ws) : base(wb, ws) { }
    }

    /// <summary>A COM indexed property (Range[a, b], Offset[r, c], Resize[r, c], End[dir]) as a
    /// property returning this object; parameters left out are null.</summary>
    public sealed class Indexer<T>
    {
        private readonly Func<object, object, T> get;
        internal Indexer(Func<object, object, T> get) { this.get = get; }
        public T this[object Index1, object Index2 = null] => get(Index1, Index2);
    }

    internal static class Util
    {
        public static bool Given(object o) => o != null && !(o is System.Reflection.Missing);

        /// <summary>Loads a copy in memory, so the file stays free and a template becomes a new book.</summary>
        public static XLWorkbook Load(string path)
        {
            return new XLWorkbook(new MemoryStream(File.ReadAllBytes(path)));
        }

        /// <summary>Writes with ClosedXML, then makes the package type agree with the extension
        /// (a book loaded from an .xltx keeps the template type otherwise).</summary>
        public static void Save(XLWorkbook xl, string file)
        {
            string ext = System.IO.Path.GetExtension(file).ToLowerInvariant();
            xl.SaveAs(file);
            SpreadsheetDocumentType want = ext == ".xltx" ? SpreadsheetDocumentType.Template
                : ext == ".xltm" ? SpreadsheetDocumentType.MacroEnabledTemplate
                : ext == ".xlsm" ? SpreadsheetDocumentType.MacroEnabledWorkbook
                : SpreadsheetDocumentType.Workbook;
            using (var doc = SpreadsheetDocument.Open(file, true))
            {
                if (doc.DocumentType != want) doc.ChangeDocumentType(want);
                FixCustomProperties(xl, doc);
            }
        }

        /// <summary>ClosedXML writes every numeric-looking text property as a number and every number
        /// as a double: text goes back to vt:lpwstr and whole numbers added as such to vt:i4, as Excel keeps them.</summary>
        private static void FixCustomProperties(XLWorkbook xl, SpreadsheetDocument doc)
        {
            var part = doc.CustomFilePropertiesPart;
            if (part?.Properties == null) return;
            var values = xl.CustomProperties.ToDictionary(p => p.Name, p => p.Value);
            bool changed = false;
            foreach (var prop in part.Properties.Elements<DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty>())
            {
                if (prop.Name?.Value == null || !values.TryGetValue(prop.Name.Value, out object v)) continue;
                if (v is string s && prop.VTLPWSTR == null)
                {
                    prop.RemoveAllChildren();
                    prop.VTLPWSTR = new DocumentFormat.OpenXml.VariantTypes.VTLPWSTR(s);
                    changed = true;
                }
                else if (v is int i && prop.VTInt32 == null)
                {
                    prop.RemoveAllChildren();
                    prop.VTInt32 = new DocumentFormat.OpenXml.VariantTypes.VTInt32(i.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    changed = true;
                }
            }
            if (changed) part.Properties.Save();
        }

        public static object[,] ToArray(object value)
        {
            if (value is object[,] a) return a;
            var r = (object[,])Array.CreateInstance(typeof(object), new[] { 1, 1 }, new[] { 1, 1 });
            r[1, 1] = value;
            return r;
        }

        /// <summary>Excel-like ordering: numbers before text before booleans; text case-insensitive.</summary>
        public static int CompareCells(object a, object b)
        {
            int Rank(object o) => o == null ? 3 : o is string ? 1 : o is bool ? 2 : 0;
            if (a is DateTime da) a = da.ToOADate();
            if (b is DateTime db) b = db.ToOADate();
            int ra = Rank(a), rb = Rank(b);
            if (ra != rb) return ra.CompareTo(rb);
            if (ra == 0) return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            if (ra == 1) return string.Compare((string)a, (string)b, StringComparison.OrdinalIgnoreCase);
            if (ra == 2) return ((bool)a).CompareTo((bool)b);
            return 0;
        }
    }
}
