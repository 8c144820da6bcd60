// Stand-in for the Excel object model on a machine without Excel (no COM here), backed by ClosedXML:
// the application, its workbook and window collections, defined names and WorksheetFunction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ClosedXML.Excel;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public partial class _Application
    {
        internal readonly List<Workbook> books = new List<Workbook>();
        internal Workbook active;
        internal int newBookCounter;
        internal readonly Dictionary<string, int> templateCounters = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        internal FindSettings lastFind;
        internal Range clipboard;
        internal readonly Dictionary<string, string> onKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private object statusBar = false;
        private Workbooks workbooks;
        private CommandBars commandBars;

        internal _Application()
        {
            Range = new Indexer<Range>((a, b) => ResolveRange(a, b));
        }

        public bool DisplayAlerts { get; set; } = true;
        public bool ScreenUpdating { get; set; } = true;
        public bool Visible { get; set; }
        public bool EnableEvents { get; set; } = true;
        public int SheetsInNewWorkbook { get; set; } = 1;
        /// <summary>No window exists here: the handle is the active workbook window's made-up one (0 with none).</summary>
        public int Hwnd => active?.Window.Hwnd ?? 0;

        public Workbooks Workbooks => workbooks ?? (workbooks = new Workbooks((Application)this));
        public Workbook ActiveWorkbook => active;
        public dynamic ActiveSheet => active?.ActiveSheet;
        public Window ActiveWindow => active?.Window;
        public Range ActiveCell => active?.Window.ActiveCell;
        public Windows Windows => new Windows(books.Select(b => b.Window).ToList());
        public Names Names => active?.Names;
        public Sheets Worksheets => active?.Worksheets;
        public CommandBars CommandBars => commandBars ?? (commandBars = new CommandBars(this));
        public WorksheetFunction WorksheetFunction => new WorksheetFunction();
        public Application Application => (Application)this;
        public XlReferenceStyle ReferenceStyle { get; set; } = XlReferenceStyle.xlA1;

        /// <summary>Formulas are computed by ClosedXML when read; the mode is only kept.</summary>
        public XlCalculation Calculation { get; set; } = XlCalculation.xlCalculationAutomatic;

        /// <summary>The status bar text; false while Excel shows its own (set false to give it back).</summary>
        public dynamic StatusBar
        {
            get => statusBar;
            set => statusBar = value is bool b && !b ? (object)false : Convert.ToString(value);
        }

        /// <summary>xlCopy (1) while a range copied without destination waits to be pasted, else 0;
        /// set 0 (or false) to clear it.</summary>
        public dynamic CutCopyMode
        {
            get => clipboard == null ? 0 : (int)XlCutCopyMode.xlCopy;
            set
            {
                if (value is bool b ? !b : Convert.ToInt32(value) == 0) clipboard = null;
            }
        }

        /// <summary>The selection of the active window: the selected cells of its active sheet, or
        /// its active cell.</summary>
        public dynamic Selection => active?.Window.Selection;

        /// <summary>Key assignments: Procedure names the macro to run, "" disables the key, and
        /// leaving it out gives the key back to Excel. No keyboard reaches the stand-in, so they are kept only.</summary>
        public void OnKey(string Key, object Procedure = null)
        {
            if (Util.Given(Procedure)) onKeys[Key] = Convert.ToString(Procedure);
            else onKeys.Remove(Key);
        }

        /// <summary>No keyboard here: the keys are not sent anywhere.</summary>
        public void SendKeys(object Keys, object Wait = null) { }

        /// <summary>Runs a VBA macro: no VBA here, so no macro can be found, as Excel reports for a
        /// book without it.</summary>
        public dynamic Run(object Macro, params object[] Args)
        {
            throw new COMException("Cannot run the macro '" + Macro + "'. The macro may not be available in this workbook or all macros may be disabled.");
        }

        /// <summary>International[Index]: the separators and settings of the current culture.</summary>
        public Indexer<dynamic> International => new Indexer<dynamic>((i, _) => GetInternational(i));
        public dynamic get_International(object Index = null) => GetInternational(Index);

        private static object GetInternational(object index)
        {
            var c = System.Globalization.CultureInfo.CurrentCulture;
            switch ((XlApplicationInternational)Convert.ToInt32(index))
            {
                case XlApplicationInternational.xlDecimalSeparator: return c.NumberFormat.NumberDecimalSeparator;
                case XlApplicationInternational.xlThousandsSeparator: return c.NumberFormat.NumberGroupSeparator;
                case XlApplicationInternational.xlListSeparator: return c.TextInfo.ListSeparator;
                case XlApplicationInternational.xlDateSeparator: return c.DateTimeFormat.DateSeparator;
                case XlApplicationInternational.xlTimeSeparator: return c.DateTimeFormat.TimeSeparator;
                case XlApplicationInternational.xlLeftBracket: return "[";
                case XlApplicationInternational.xlRightBracket: return "]";
                case XlApplicationInternational.xlLeftBrace: return "{";
                case XlApplicationInternational.xlRightBrace: return "}";
                case XlApplicationInternational.xlUpperCaseRowLetter: return "R";
                case XlApplicationInternational.xlUpperCaseColumnLetter: return "C";
                case XlApplicationInternational.xlLowerCaseRowLetter: return "r";
                case XlApplicationInternational.xlLowerCaseColumnLetter: return "c";
                case XlApplicationInternational.xl24HourClock: return !c.DateTimeFormat.ShortTimePattern.Contains("t");
                case XlApplicationInternational.xl4DigitYears: return c.DateTimeFormat.ShortDatePattern.Contains("yyyy");
                case XlApplicationInternational.xlMetric: return new System.Globalization.RegionInfo(c.Name.Length > 0 ? c.Name : "en-US").IsMetric;
                case XlApplicationInternational.xlDateOrder:
                    string p = c.DateTimeFormat.ShortDatePattern.ToLowerInvariant();
                    int d = p.IndexOf('d'), m = p.IndexOf('m'), y = p.IndexOf('y');
                    return m < d && d < y ? 0 : d < m && m < y ? 1 : 2;
                default:
                    throw new COMException("International(" + index + ") is not available here");
            }
        }

        /// <summary>Range[address] on the active sheet, or on the sheet/book named in the address.</summary>
        public Indexer<Range> Range { get; }

        public Range Intersect(Range Arg1, Range Arg2, params Range[] More)
        {
            Range r = Arg1.IntersectWith(Arg2);
            foreach (var m in More ?? new Range[0])
            {
                if (r == null) break;
                if (m != null) r = r.IntersectWith(m);
            }
            return r;
        }

        public void Quit()
        {
            foreach (var b in books.ToList()) b.Close(false);
        }

        private Range ResolveRange(object cell1, object cell2)
        {
            if (cell1 is Range r1)
                return Util.Given(cell2) ? r1.Worksheet.Range[r1, cell2] : r1;
            string address = Convert.ToString(cell1);
            Worksheet sheet = Addr.SheetOf((Application)this, address, active?.ActiveSheet as Worksheet);
            if (sheet == null) throw new COMException("Exception from HRESULT: 0x800A03EC (no sheet for range '" + address + "')");
            return sheet.Range[cell1, cell2];
        }
    }

    public class Application : _Application
    {
        public Application() { }
    }

    public class Workbooks : IEnumerable
    {
        private readonly Application app;
        internal Workbooks(Application app) { this.app = app; }

        public int Count => app.books.Count;

        public Workbook this[object Index]
        {
            get
            {
                if (Index is string name)
                {
                    var wb = app.books.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase))
                          ?? app.books.FirstOrDefault(b => string.Equals(System.IO.Path.GetFileNameWithoutExtension(b.Name), name, StringComparison.OrdinalIgnoreCase));
                    if (wb == null) throw new COMException("Subscript out of range: " + name);
                    return wb;
                }
                int n = Convert.ToInt32(Index);
                if (n < 1 || n > app.books.Count) throw new COMException("Subscript out of range: " + n);
                return app.books[n - 1];
            }
        }

        /// <summary>Template: path of an .xltx/.xlsx file (a copy is loaded as a new unsaved book),
        /// or missing for an empty book with SheetsInNewWorkbook sheets.</summary>
        public Workbook Add(object Template = null)
        {
            Workbook wb;
            if (Template is string path && path.Length > 0)
            {
                string full = System.IO.Path.GetFullPath(path);
                string baseName = System.IO.Path.GetFileNameWithoutExtension(full);
                app.templateCounters.TryGetValue(baseName, out int n);
                app.templateCounters[baseName] = ++n;
                wb = new Workbook(app, Util.Load(full), null, baseName + n, false);
            }
            else
            {
                var xl = new XLWorkbook();
                for (int i = 1; i <= Math.Max(1, app.SheetsInNewWorkbook); i++) xl.AddWorksheet("Sheet" + i);
                wb = new Workbook(app, xl, null, "Book" + (++app.newBookCounter), false);
            }
            var previous = app.active;
            app.books.Add(wb);
            app.active = wb;
            app.OnWorkbookActivated(previous, wb);
            return wb;
        }

        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null,
            object Password = null, object WriteResPassword = null, object IgnoreReadOnlyRecommended = null,
            object Origin = null, object Delimiter = null, object Editable = null, object Notify = null,
            object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
        {
            string full = System.IO.Path.GetFullPath(Filename);
            var existing = app.books.FirstOrDefault(b => string.Equals(b.FullName, full, StringComparison.OrdinalIgnoreCase));
            var previous = app.active;
            if (existing != null)
            {
                app.active = existing;
                app.OnWorkbookActivated(previous, existing);
                return existing;
            }
            if (!System.IO.File.Exists(full)) throw new COMException("'" + Filename + "' could not be found.");
            var wb = new Workbook(app, Util.Load(full), full, System.IO.Path.GetFileName(full), Util.Given(ReadOnly) && Convert.ToBoolean(ReadOnly));
            app.books.Add(wb);
            app.active = wb;
            app.OnWorkbookOpened(previous, wb);
            return wb;
        }

        public IEnumerator GetEnumerator() => app.books.ToList().GetEnumerator();
    }

    public class Windows : IEnumerable
    {
        private readonly List<Window> list;
        internal Windows(List<Window> list) { this.list = list; }

        public int Count => list.Count;

        public Window this[object Index]
        {
            get
            {
                if (Index is string caption)
                {
                    var w = list.FirstOrDefault(x => string.Equals(x.Caption, caption, StringComparison.OrdinalIgnoreCase));
                    if (w == null) throw new COMException("Subscript out of range: " + caption);
                    return w;
                }
                int n = Convert.ToInt32(Index);
                if (n < 1 || n > list.Count) throw new COMException("Subscript out of range: " + n);
                return list[n - 1];
            }
        }

        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    /// <summary>One window per workbook; plain state, nothing is shown. Frozen panes are the active
    /// sheet's own (ClosedXML sheet view, saved with the book).</summary>
    public class Window
    {
        private readonly Workbook wb;
        private Pane pane;
        internal Window(Workbook wb) { this.wb = wb; }

        internal string Caption => wb.Name;
        public dynamic Parent => wb;
        public dynamic ActiveSheet => wb.ActiveSheet;
        public int ScrollRow { get; set; } = 1;
        public int ScrollColumn { get; set; } = 1;

        public void Activate() => wb.Activate();

        private IXLWorksheet Sheet => (wb.ActiveSheet as Worksheet)?.XL;

        /// <summary>Set true: freezes the rows above and the columns left of the active cell, as Excel does.</summary>
        public bool FreezePanes
        {
            get { var ws = Sheet; return ws != null && (ws.SheetView.SplitRow > 0 || ws.SheetView.SplitColumn > 0); }
            set
            {
                var ws = Sheet;
                if (ws == null) return;
                if (!value) { ws.SheetView.SplitRow = 0; ws.SheetView.SplitColumn = 0; }
                else
                {
                    var cell = ws.ActiveCell;
                    int r = cell?.Address.RowNumber ?? 1, c = cell?.Address.ColumnNumber ?? 1;
                    if (r > 1 || c > 1) ws.SheetView.Freeze(r - 1, c - 1);
                }
                wb.saved = false;
            }
        }

        public int SplitRow
        {
            get => Sheet?.SheetView.SplitRow ?? 0;
            set { var ws = Sheet; if (ws != null) ws.SheetView.SplitRow = value; }
        }

        public int SplitColumn
        {
            get => Sheet?.SheetView.SplitColumn ?? 0;
            set { var ws = Sheet; if (ws != null) ws.SheetView.SplitColumn = value; }
        }

        /// <summary>The selected cells of the active sheet, or its active cell.</summary>
        public dynamic Selection
        {
            get
            {
                var sheet = wb.ActiveSheet as Worksheet;
                if (sheet == null) return null;
                var ranges = sheet.XL.SelectedRanges.ToList();
                if (ranges.Count == 0) return ActiveCell;
                return new Range(sheet, ranges.Select(Area.Of).ToArray(), RangeKind.Normal);
            }
        }
        public bool Visible { get; set; } = true;
        /// <summary>Read by reflection; no native window exists here, so each window gets a made-up
        /// handle of its own, as Excel's windows have distinct ones.</summary>
        public int Hwnd { get; } = System.Threading.Interlocked.Increment(ref lastHwnd);
        private static int lastHwnd = 0x10000;
        public Pane ActivePane => pane ?? (pane = new Pane());

        public Range ActiveCell
        {
            get
            {
                var sheet = wb.ActiveSheet as Worksheet;
                if (sheet == null) return null;
                var cell = sheet.XL.ActiveCell;
                return cell != null ? new Range(sheet, cell.Address.RowNumber, cell.Address.ColumnNumber) : new Range(sheet, 1, 1);
            }
        }

        /// <summary>No screen here: the visible area is taken as A1:T40 of the active sheet.</summary>
        public Range VisibleRange
        {
            get
            {
                var sheet = wb.ActiveSheet as Worksheet;
                return sheet == null ? null : new Range(sheet, new Area(1, 1, 40, 20));
            }
        }

        /// <summary>No screen here: the mouse is on the cell the user last double- or right-clicked
        /// (none before), whatever the point.</summary>
        public object RangeFromPoint(int x, int y) => MouseCell;

        internal Range MouseCell;
    }

    /// <summary>No screen here: the window is taken to sit at the screen's top-left, at 96 dots per
    /// inch, scrolled to A1.</summary>
    public class Pane
    {
        internal Pane() { }

        public int PointsToScreenPixelsX(int Points) => (int)Math.Round(Points * 96 / 72.0);
        public int PointsToScreenPixelsY(int Points) => (int)Math.Round(Points * 96 / 72.0);
    }

    public class WorksheetFunction
    {
        internal WorksheetFunction() { }

        /// <summary>1-based position of Arg1 in the one-row or one-column range Arg2; Arg3 as in Excel
        /// (0 exact, 1 largest value not above, -1 smallest value not below). Throws when not found.</summary>
        public double Match(object Arg1, object Arg2, object Arg3 = null)
        {
            var range = Arg2 as Range;
            object[,] values = range != null ? Util.ToArray(range.Value) : Arg2 as object[,];
            if (values == null) throw new COMException("Unable to get the Match property of the WorksheetFunction class");
            var list = new List<object>();
            for (int r = values.GetLowerBound(0); r <= values.GetUpperBound(0); r++)
                for (int c = values.GetLowerBound(1); c <= values.GetUpperBound(1); c++)
                    list.Add(values[r, c]);
            int type = Util.Given(Arg3) ? Convert.ToInt32(Arg3) : 1;
            int found = -1;
            for (int i = 0; i < list.Count; i++)
            {
                int cmp = Util.CompareCells(list[i], Arg1);
                if (type == 0) { if (cmp == 0 && list[i] != null) { found = i; break; } }
                else if (list[i] == null) continue;
                else if (type > 0) { if (cmp <= 0) found = i; else break; }
                else { if (cmp >= 0) found = i; else break; }
            }
            if (found < 0) throw new COMException("Unable to get the Match property of the WorksheetFunction class");
            return found + 1;
        }
    }

    /// <summary>Workbook-defined names (workbook scope and sheet scope), sorted by name as Excel lists them.</summary>
    public class Names : IEnumerable
    {
        private readonly Workbook wb;
        internal Names(Workbook wb) { this.wb = wb; }

        private List<Name> All
        {
            get
            {
                var list = wb.XL.NamedRanges.Select(n => new Name(wb, n, null)).ToList();
                foreach (var ws in wb.XL.Worksheets)
                    list.AddRange(ws.NamedRanges.Select(n => new Name(wb, n, ws)));
                return list.OrderBy(n => n.Name, StringComparer.OrdinalIgnoreCase).ToList();
            }
        }

        public int Count => All.Count;

        public Name Item(object Index = null, object IndexLocal = null, object RefersTo = null)
        {
            object key = Util.Given(Index) ? Index : IndexLocal;
            var all = All;
            if (key is string s)
            {
                var n = all.FirstOrDefault(x => string.Equals(x.Name, s, StringComparison.OrdinalIgnoreCase))
                     ?? all.FirstOrDefault(x => x.sheet != null && string.Equals(x.xl.Name, s, StringComparison.OrdinalIgnoreCase));
                if (n == null) throw new COMException("Name not found: " + s);
                return n;
            }
            if (Util.Given(key))
            {
                int i = Convert.ToInt32(key);
                if (i < 1 || i > all.Count) throw new COMException("Subscript out of range: " + i);
                return all[i - 1];
            }
            if (RefersTo is string refersTo)
            {
                var n = all.FirstOrDefault(x => string.Equals(x.RefersTo, refersTo, StringComparison.OrdinalIgnoreCase));
                if (n != null) return n;
            }
            throw new COMException("Name not found");
        }

        public IEnumerator GetEnumerator() => All.GetEnumerator();
    }

    /// <summary>The members of a defined name; C# does not let class Name declare a member Name, so
    /// they sit in this base class and Name derives from it.</summary>
    public class _Name
    {
        private readonly Workbook wb;
        internal readonly IXLNamedRange xl;
        internal readonly IXLWorksheet sheet;
        internal _Name(Workbook wb, IXLNamedRange xl, IXLWorksheet sheet) { this.wb = wb; this.xl = xl; this.sheet = sheet; }

        /// <summary>Sheet-scoped names read "Sheet1!name", as in Excel.</summary>
        public string Name => sheet == null ? xl.Name : Addr.QuoteSheet(sheet.Name) + "!" + xl.Name;
        public string RefersTo
        {
            get => "=" + xl.RefersTo;
            set => xl.RefersTo = (value ?? string.Empty).TrimStart('=');
        }
        public bool Visible { get => xl.Visible; set => xl.Visible = value; }

        public Range RefersToRange
        {
            get
            {
                var r = xl.Ranges.FirstOrDefault();
                if (r == null) throw new COMException("Name does not refer to a range: " + Name);
                return new Range(wb.Wrap(r.Worksheet), Area.Of(r));
            }
        }

        public void Delete() => xl.Delete();
    }

    public class Name : _Name
    {
        internal Name(Workbook wb, IXLNamedRange xl, IXLWorksheet sheet) : base(wb, xl, sheet) { }
    }
}
