// Stand-in for the Excel object model on a machine without Excel (no COM here), backed by ClosedXML:
// workbooks (an XLWorkbook inside), their sheet collections and worksheets (an IXLWorksheet inside).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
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
        internal bool saved = true;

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
            var before = activeSheet;
            activeSheet = ws;
            foreach (var w in XL.Worksheets) w.TabActive = w == ws;
            if (before != ws) app.OnSheetActivated(before != null && XL.Worksheets.Contains(before.Name) ? Wrap(before) : null, Wrap(ws));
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

        /// <summary>False once the book has changed since it was opened or saved; the caller may set it.</summary>
        public bool Saved { get => saved; set => saved = value; }

        /// <summary>Makes the book the active one (its window and active sheet).</summary>
        public void Activate()
        {
            if (app.active == this) return;
            var previous = app.active;
            app.active = (Workbook)this;
            app.OnWorkbookActivated(previous, (Workbook)this);
        }

        public void Save()
        {
            if (app.CancelSave((Workbook)this, false)) return;
            if (fullName == null) throw new COMException("The workbook '" + name + "' has no file yet: use SaveAs.");
            if (readOnly) throw new COMException("'" + name + "' is read-only. To save a copy, use SaveAs.");
            Util.Save(XL, fullName);
            saved = true;
        }

        public void SaveAs(object Filename = null, object FileFormat = null, object Password = null, object WriteResPassword = null,
            object ReadOnlyRecommended = null, object CreateBackup = null, object AccessMode = null, object ConflictResolution = null,
            object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null)
        {
            if (app.CancelSave((Workbook)this, false)) return;
            string file = Util.Given(Filename) ? Convert.ToString(Filename) : FullName;
            if (string.IsNullOrEmpty(System.IO.Path.GetExtension(file))) file += ".xlsx";
            file = System.IO.Path.GetFullPath(file);
            Util.Save(XL, file);
            fullName = file;
            name = System.IO.Path.GetFileName(file);
            saved = true;
        }

        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            if (app.CancelClose((Workbook)this)) return;
            bool wasActive = app.active == this;
            if (Util.Given(SaveChanges) && Convert.ToBoolean(SaveChanges))
            {
                if (Util.Given(Filename)) SaveAs(Filename); else Save();
            }
            app.books.Remove((Workbook)this);
            if (app.active == this) app.active = app.books.LastOrDefault();
            if (wasActive) app.OnWorkbookActivated((Workbook)this, app.active);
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
            wb.saved = false;
            wb.SetActive(added);
            return wb.Wrap(added);
        }

        public IEnumerator GetEnumerator() => wb.XL.Worksheets.Select(w => wb.Wrap(w)).ToList().GetEnumerator();
    }

    public class Worksheets : Sheets
    {
        internal Worksheets(Workbook wb) : base(wb) { }
    }

    public partial class _Worksheet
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

        public string Name { get => XL.Name; set { XL.Name = value; Book.saved = false; } }
        public dynamic Parent => Book;
        public Application Application => Book.app;

        /// <summary>1-based position among the book's sheets.</summary>
        public int Index => XL.Position;

        public dynamic Next => XL.Position < Book.XL.Worksheets.Count ? Book.Wrap(Book.XL.Worksheet(XL.Position + 1)) : null;
        public dynamic Previous => XL.Position > 1 ? Book.Wrap(Book.XL.Worksheet(XL.Position - 1)) : null;

        /// <summary>Makes the sheet its book's active sheet and the book the active one.</summary>
        public void Activate()
        {
            Book.Activate();
            if (!ReferenceEquals(Book.ActiveSheet, this)) Book.SetActive(XL);
        }

        public void Select(object Replace = null) => Activate();

        #region protection
        private bool userInterfaceOnly;
        private string password;

        /// <summary>Protects the sheet (ClosedXML sheet protection, saved with the book) with the
        /// Allow* permissions given; UserInterfaceOnly is remembered for this session only, as in Excel.
        /// Protecting a protected sheet again with its password changes its settings.</summary>
        public void Protect(object Password = null, object DrawingObjects = null, object Contents = null, object Scenarios = null,
            object UserInterfaceOnly = null, object AllowFormattingCells = null, object AllowFormattingColumns = null,
            object AllowFormattingRows = null, object AllowInsertingColumns = null, object AllowInsertingRows = null,
            object AllowInsertingHyperlinks = null, object AllowDeletingColumns = null, object AllowDeletingRows = null,
            object AllowSorting = null, object AllowFiltering = null, object AllowUsingPivotTables = null)
        {
            string pw = Util.Given(Password) ? Convert.ToString(Password) : null;
            if (XL.Protection.IsProtected)
            {
                // The password is checked against the sheet's own, also for a sheet protected in the file.
                try { if (XL.Protection.IsPasswordProtected) XL.Unprotect(pw ?? string.Empty); else XL.Unprotect(); }
                catch (ArgumentException) { throw new COMException("The password you supplied is not correct."); }
            }
            var p = string.IsNullOrEmpty(pw) ? XL.Protect() : XL.Protect(pw);
            bool Allow(object o) => Util.Given(o) && Convert.ToBoolean(o);
            p.AllowElement(XLSheetProtectionElements.SelectEverything, true);
            p.AllowElement(XLSheetProtectionElements.FormatCells, Allow(AllowFormattingCells));
            p.AllowElement(XLSheetProtectionElements.FormatColumns, Allow(AllowFormattingColumns));
            p.AllowElement(XLSheetProtectionElements.FormatRows, Allow(AllowFormattingRows));
            p.AllowElement(XLSheetProtectionElements.InsertColumns, Allow(AllowInsertingColumns));
            p.AllowElement(XLSheetProtectionElements.InsertRows, Allow(AllowInsertingRows));
            p.AllowElement(XLSheetProtectionElements.InsertHyperlinks, Allow(AllowInsertingHyperlinks));
            p.AllowElement(XLSheetProtectionElements.DeleteColumns, Allow(AllowDeletingColumns));
            p.AllowElement(XLSheetProtectionElements.DeleteRows, Allow(AllowDeletingRows));
            p.AllowElement(XLSheetProtectionElements.Sort, Allow(AllowSorting));
            p.AllowElement(XLSheetProtectionElements.AutoFilter, Allow(AllowFiltering));
            p.AllowElement(XLSheetProtectionElements.PivotTables, Allow(AllowUsingPivotTables));
            p.AllowElement(XLSheetProtectionElements.EditObjects, Util.Given(DrawingObjects) && !Convert.ToBoolean(DrawingObjects));
            p.AllowElement(XLSheetProtectionElements.EditScenarios, Util.Given(Scenarios) && !Convert.ToBoolean(Scenarios));
            password = pw;
            userInterfaceOnly = Allow(UserInterfaceOnly);
            Book.saved = false;
        }

        /// <summary>A wrong password throws, as in Excel. A sheet protected in the file with a password
        /// it does not know here is opened with the password given.</summary>
        public void Unprotect(object Password = null)
        {
            if (!XL.Protection.IsProtected) return;
            string pw = Util.Given(Password) ? Convert.ToString(Password) : null;
            try
            {
                if (XL.Protection.IsPasswordProtected) XL.Unprotect(pw ?? string.Empty);
                else XL.Unprotect();
            }
            catch (Exception e) when (!(e is COMException))
            {
                throw new COMException("The password you supplied is not correct. Verify that the CAPS LOCK key is off and be sure to use the correct capitalization.");
            }
            password = null;
            userInterfaceOnly = false;
            Book.saved = false;
        }

        public bool ProtectContents => XL.Protection.IsProtected;
        public bool ProtectDrawingObjects => XL.Protection.IsProtected && !XL.Protection.AllowedElements.HasFlag(XLSheetProtectionElements.EditObjects);
        public bool ProtectScenarios => XL.Protection.IsProtected && !XL.Protection.AllowedElements.HasFlag(XLSheetProtectionElements.EditScenarios);

        /// <summary>Protected with UserInterfaceOnly: macros may change the sheet, the user may not.</summary>
        public bool ProtectionMode => XL.Protection.IsProtected && userInterfaceOnly;
        #endregion

        /// <summary>Copies the sheet (cells, styles, names of the sheet, validation) before or after
        /// another sheet of any open book; without either, into a new book, as in Excel. The copy is
        /// named "Name (2)" and becomes the active sheet. In another book, a formula that refers to a
        /// sheet that book lacks keeps the value it had (Excel points it at this book).</summary>
        public void Copy(object Before = null, object After = null)
        {
            var target = Before as _Worksheet ?? After as _Worksheet;
            Workbook wb;
            IXLWorksheet copy;
            if (target == null)
            {
                wb = Book.app.Workbooks.Add();
                var blank = wb.XL.Worksheets.First();
                copy = XL.CopyTo(wb.XL, UniqueName(wb, XL.Name), 1);
                blank.Delete();
            }
            else
            {
                wb = target.Book;
                int position = Before is _Worksheet b ? b.XL.Position : target.XL.Position + 1;
                copy = XL.CopyTo(wb.XL, UniqueName(wb, XL.Name), position);
            }
            if (wb != Book)
                foreach (var cell in copy.CellsUsed(c => c.HasFormula && SheetReference.Matches(c.FormulaA1).Cast<System.Text.RegularExpressions.Match>()
                    .Any(m => m.Value[0] != '"' && !wb.XL.Worksheets.Contains(m.Groups[1].Success ? m.Groups[1].Value.Replace("''", "'") : m.Groups[2].Value))).ToList())
                {
                    object value = Microsoft.Office.Interop.Excel.Range.CellValue(XL.Cell(cell.Address.RowNumber, cell.Address.ColumnNumber), true);
                    cell.FormulaA1 = null;
                    cell.Value = value;
                }
            wb.saved = false;
            wb.Activate();
            wb.SetActive(copy);
        }

        /// <summary>A sheet named in a formula ('quoted' or plain, before "!"), or a text in quotes.</summary>
        private static readonly System.Text.RegularExpressions.Regex SheetReference =
            new System.Text.RegularExpressions.Regex(@"""[^""]*""|'((?:[^']|'')+)'!|([\w.]+)!");

        private static string UniqueName(Workbook wb, string name)
        {
            if (!wb.XL.Worksheets.Contains(name)) return name;
            string stem = System.Text.RegularExpressions.Regex.Replace(name, @" \(\d+\)$", string.Empty);
            for (int n = 2; ; n++)
            {
                string suffix = " (" + n + ")";
                string candidate = (stem.Length + suffix.Length > 31 ? stem.Substring(0, 31 - suffix.Length) : stem) + suffix;
                if (!wb.XL.Worksheets.Contains(candidate)) return candidate;
            }
        }

        /// <summary>Deletes the sheet (no prompt here); the last visible sheet cannot be deleted.</summary>
        public void Delete()
        {
            if (XL.Visibility == XLWorksheetVisibility.Visible && Book.XL.Worksheets.Count(w => w.Visibility == XLWorksheetVisibility.Visible) <= 1)
                throw new COMException("Delete method of Worksheet class failed: a workbook must contain at least one visible worksheet.");
            bool wasActive = ReferenceEquals(Book.ActiveSheet, this);
            int position = XL.Position;
            XL.Delete();
            Book.saved = false;
            if (wasActive)
            {
                var next = Book.XL.Worksheets.Where(w => w.Visibility == XLWorksheetVisibility.Visible)
                               .OrderBy(w => Math.Abs(w.Position - position)).FirstOrDefault();
                Book.SetActive(next);
            }
        }

        /// <summary>Formulas are computed by ClosedXML when read; these only keep the switch.</summary>
        public bool EnableCalculation { get; set; } = true;
        public void Calculate() { }

        public Outline Outline => new Outline(XL);
        public PageSetup PageSetup => new PageSetup(XL);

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

        /// <summary>No drawing objects are read here; the collection starts empty and holds the
        /// charts added in this session.</summary>
        public Shapes Shapes => shapes ?? (shapes = new Shapes(this));

        public Range get_Range(object Cell1, object Cell2 = null) => GetRange(Cell1, Cell2);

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

        /// <summary>Loads a copy in memory, so the file stays free and a template becomes a new book.
        /// As Excel does and ClosedXML does not, a fill without a pattern type is read as none and
        /// whole-number (vt:i4) custom properties are kept as numbers.</summary>
        public static XLWorkbook Load(string path)
        {
            var stream = new MemoryStream();
            byte[] bytes = File.ReadAllBytes(path);
            stream.Write(bytes, 0, bytes.Length);
            var whole = new Dictionary<string, int>();
            using (var doc = SpreadsheetDocument.Open(stream, true))
            {
                var fills = doc.WorkbookPart.WorkbookStylesPart?.Stylesheet?.Fills;
                if (fills != null)
                    foreach (var fill in fills.Descendants<DocumentFormat.OpenXml.Spreadsheet.PatternFill>().Where(f => f.PatternType == null))
                        fill.PatternType = DocumentFormat.OpenXml.Spreadsheet.PatternValues.None;
                var props = doc.CustomFilePropertiesPart?.Properties;
                if (props != null)
                    foreach (var prop in props.Elements<DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty>().Where(p => p.Name?.Value != null && p.VTInt32 != null))
                        whole[prop.Name.Value] = int.Parse(prop.VTInt32.Text, System.Globalization.CultureInfo.InvariantCulture);
            }
            var xl = new XLWorkbook(stream);
            foreach (var p in whole) xl.CustomProperties.Add(p.Key, p.Value);
            return xl;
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
            bool fromTemplate;
            using (var doc = SpreadsheetDocument.Open(file, true))
            {
                // ChangeDocumentType moves the workbook part (to xl/workbook2.xml); a workbook made from
                // a template keeps xl/workbook.xml, as Excel saves it, and only its content type changes.
                fromTemplate = doc.DocumentType == SpreadsheetDocumentType.Template && want == SpreadsheetDocumentType.Workbook;
                if (doc.DocumentType != want && !fromTemplate) doc.ChangeDocumentType(want);
                FixCustomProperties(xl, doc);
                FixOutlineLevels(xl, doc);
            }
            if (fromTemplate)
                using (var zip = ZipFile.Open(file, ZipArchiveMode.Update))
                {
                    var types = zip.GetEntry("[Content_Types].xml");
                    string text;
                    using (var reader = new StreamReader(types.Open())) text = reader.ReadToEnd();
                    using (var writer = new StreamWriter(types.Open(), System.Text.Encoding.UTF8))
                    {
                        writer.BaseStream.SetLength(0);
                        writer.Write(text.Replace("spreadsheetml.template.main+xml", "spreadsheetml.sheet.main+xml"));
                    }
                }
        }

        /// <summary>ClosedXML keeps the outline level a row had in the file it was loaded from: a row
        /// ungrouped since is saved without one, as Excel saves it.</summary>
        private static void FixOutlineLevels(XLWorkbook xl, SpreadsheetDocument doc)
        {
            foreach (var sheet in doc.WorkbookPart.Workbook.Sheets.Elements<DocumentFormat.OpenXml.Spreadsheet.Sheet>())
            {
                if (!(doc.WorkbookPart.GetPartById(sheet.Id) is WorksheetPart part)) continue;
                var ws = xl.Worksheet(sheet.Name);
                foreach (var row in part.Worksheet.Elements<DocumentFormat.OpenXml.Spreadsheet.SheetData>().SelectMany(d => d.Elements<DocumentFormat.OpenXml.Spreadsheet.Row>()))
                    if (row.OutlineLevel != null && ws.Row((int)row.RowIndex.Value).OutlineLevel == 0) row.OutlineLevel = null;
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
