// Stand-in for the Excel object model on a machine without Excel (no COM here), backed by ClosedXML:
// Range (one or more rectangular areas of a worksheet) and the small objects it hands out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>How Count and the default indexer read the range: cells, rows or columns.</summary>
    internal enum RangeKind { Normal, Cells, Rows, Columns }

    internal sealed class FindSettings
    {
        public object What;
        public XlFindLookIn LookIn;
        public XlLookAt LookAt;
        public XlSearchOrder Order;
        public bool MatchCase;
    }

    public class Range : IEnumerable
    {
        internal readonly Worksheet sheet;
        private Area[] areasNow;
        private int shiftsSeen;
        internal readonly RangeKind kind;

        /// <summary>The range's cells now: they follow rows and columns inserted or deleted since.</summary>
        internal Area[] areas
        {
            get
            {
                if (shiftsSeen < sheet.Shifts.Count)
                {
                    areasNow = sheet.Follow(areasNow, shiftsSeen);
                    shiftsSeen = sheet.Shifts.Count;
                }
                return areasNow;
            }
        }

        internal Range(Worksheet sheet, int row, int column) : this(sheet, new Area(row, column, row, column)) { }
        internal Range(Worksheet sheet, Area area, RangeKind kind = RangeKind.Normal) : this(sheet, new[] { area }, kind) { }
        internal Range(Worksheet sheet, Area[] areas, RangeKind kind)
        {
            this.sheet = sheet;
            this.areasNow = areas;
            this.shiftsSeen = sheet.Shifts.Count;
            this.kind = kind;
            Offset = new Indexer<Range>(GetOffset);
            Resize = new Indexer<Range>(GetResize);
            End = new Indexer<Range>((d, _) => GetEnd((XlDirection)Convert.ToInt32(d)));
            Address = new AddressIndexer(this);
        }

        internal Area A => areas[0];
        private IXLWorksheet WS => sheet.XL;
        internal Area Bounds => new Area(areas.Min(a => a.R1), areas.Min(a => a.C1), areas.Max(a => a.R2), areas.Max(a => a.C2));

        public Application Application => sheet.Book.app;
        public dynamic Parent => sheet;
        public Worksheet Worksheet => sheet;

        public int Row => A.R1;
        public int Column => A.C1;

        public int Count
        {
            get
            {
                if (kind == RangeKind.Rows) return A.Rows;
                if (kind == RangeKind.Columns) return A.Cols;
                // The cast cuts a count larger than an int can hold, whereas Excel's Count raises
                // an overflow error for such a range. CountLarge keeps the full count.
                return (int)areas.Sum(a => (long)a.Rows * a.Cols);
            }
        }

        public Range Cells => new Range(sheet, areas, RangeKind.Cells);
        public Range Rows => new Range(sheet, areas, RangeKind.Rows);
        public Range Columns => new Range(sheet, areas, RangeKind.Columns);
        public Range EntireRow => new Range(sheet, areas.Select(a => new Area(a.R1, 1, a.R2, Area.MaxCols)).ToArray(), RangeKind.Rows);
        public Range EntireColumn => new Range(sheet, areas.Select(a => new Area(1, a.C1, Area.MaxRows, a.C2)).ToArray(), RangeKind.Columns);
        public Areas Areas => new Areas(areas.Select(a => new Range(sheet, a)).ToList());

        /// <summary>Item(row, column) relative to the top-left cell; with one argument the n-th cell
        /// (row by row), or the n-th row/column of a Rows/Columns range.</summary>
        public dynamic this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                Area a = A;
                if (!Util.Given(RowIndex) && !Util.Given(ColumnIndex)) return this;
                if (!Util.Given(ColumnIndex))
                {
                    if (kind == RangeKind.Rows)
                    {
                        int r = a.R1 + Convert.ToInt32(RowIndex) - 1;
                        return new Range(sheet, new Area(r, a.C1, r, a.C2), RangeKind.Rows);
                    }
                    if (kind == RangeKind.Columns)
                    {
                        int c = a.C1 + ColumnIndexOf(RowIndex) - 1;
                        return new Range(sheet, new Area(a.R1, c, a.R2, c), RangeKind.Columns);
                    }
                    long n = Convert.ToInt64(RowIndex) - 1;
                    return new Range(sheet, a.R1 + (int)(n / a.Cols), a.C1 + (int)(n % a.Cols));
                }
                return new Range(sheet, a.R1 + Convert.ToInt32(RowIndex) - 1, a.C1 + ColumnIndexOf(ColumnIndex) - 1);
            }
        }

        private static int ColumnIndexOf(object o) => o is string s ? Addr.ColumnNumber(s.Trim().Trim('$')) : Convert.ToInt32(o);

        public Indexer<Range> Offset { get; }
        public Indexer<Range> Resize { get; }
        public Indexer<Range> End { get; }
        public AddressIndexer Address { get; }

        public Range get_Offset(object RowOffset = null, object ColumnOffset = null) => GetOffset(RowOffset, ColumnOffset);
        public Range get_Resize(object RowSize = null, object ColumnSize = null) => GetResize(RowSize, ColumnSize);

        /// <summary>Range[Cell1, Cell2] relative to this range: addresses count from its top-left
        /// cell; ranges given as such span the box between them.</summary>
        public Range get_Range(object Cell1, object Cell2 = null)
        {
            Range Part(object o)
            {
                if (o is Range r) return r;
                Range rel = Addr.Resolve(sheet, Convert.ToString(o));
                return new Range(sheet, rel.areas.Select(x => new Area(x.R1 + A.R1 - 1, x.C1 + A.C1 - 1, x.R2 + A.R1 - 1, x.C2 + A.C1 - 1)).ToArray(), RangeKind.Normal);
            }
            Range first = Part(Cell1);
            if (!Util.Given(Cell2)) return first;
            Area a = first.Bounds, b = Part(Cell2).Bounds;
            return new Range(sheet, new Area(Math.Min(a.R1, b.R1), Math.Min(a.C1, b.C1), Math.Max(a.R2, b.R2), Math.Max(a.C2, b.C2)));
        }

        private Range GetOffset(object rows, object cols)
        {
            int dr = Util.Given(rows) ? Convert.ToInt32(rows) : 0, dc = Util.Given(cols) ? Convert.ToInt32(cols) : 0;
            return new Range(sheet, areas.Select(a => new Area(a.R1 + dr, a.C1 + dc, a.R2 + dr, a.C2 + dc)).ToArray(), kind);
        }

        private Range GetResize(object rows, object cols)
        {
            Area a = A;
            int nr = Util.Given(rows) ? Convert.ToInt32(rows) : a.Rows, nc = Util.Given(cols) ? Convert.ToInt32(cols) : a.Cols;
            return new Range(sheet, new Area(a.R1, a.C1, a.R1 + nr - 1, a.C1 + nc - 1), kind);
        }

        /// <summary>Ctrl+arrow from the top-left cell: to the end of a filled run, else to the next
        /// filled cell, else to the edge of the sheet.</summary>
        private Range GetEnd(XlDirection dir)
        {
            int r = A.R1, c = A.C1;
            bool vertical = dir == XlDirection.xlUp || dir == XlDirection.xlDown;
            int step = dir == XlDirection.xlDown || dir == XlDirection.xlToRight ? 1 : -1;
            var cells = vertical ? WS.Column(c).CellsUsed(XLCellsUsedOptions.Contents).Select(x => x.Address.RowNumber)
                                 : WS.Row(r).CellsUsed(XLCellsUsedOptions.Contents).Select(x => x.Address.ColumnNumber);
            var filled = new HashSet<int>(cells);
            int pos = vertical ? r : c, max = vertical ? Area.MaxRows : Area.MaxCols;
            if (filled.Contains(pos) && filled.Contains(pos + step))
            {
                while (filled.Contains(pos + step)) pos += step;
            }
            else
            {
                var beyond = filled.Where(p => step > 0 ? p > pos : p < pos).ToList();
                pos = beyond.Count == 0 ? (step > 0 ? max : 1) : (step > 0 ? beyond.Min() : beyond.Max());
            }
            return vertical ? new Range(sheet, pos, c) : new Range(sheet, r, pos);
        }

        public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, object ReferenceStyle = null, object External = null, object RelativeTo = null)
        {
            bool rowAbs = !Util.Given(RowAbsolute) || Convert.ToBoolean(RowAbsolute);
            bool colAbs = !Util.Given(ColumnAbsolute) || Convert.ToBoolean(ColumnAbsolute);
            bool r1c1 = Util.Given(ReferenceStyle) && Convert.ToInt32(ReferenceStyle) == -4150;
            bool external = Util.Given(External) && Convert.ToBoolean(External);
            var rel = RelativeTo as Range;
            string prefix = string.Empty;
            if (external)
            {
                string book = sheet.Book.Name, name = sheet.Name;
                bool quote = (book + name).Any(ch => !char.IsLetterOrDigit(ch) && ch != '_' && ch != '.');
                prefix = quote ? "'[" + book.Replace("'", "''") + "]" + name.Replace("'", "''") + "'!" : "[" + book + "]" + name + "!";
            }
            return string.Join(",", areas.Select(a => prefix + Addr.Format(a, rowAbs, colAbs, r1c1, rel?.Row ?? 1, rel?.Column ?? 1)));
        }

        #region values
        /// <summary>
        /// In this stub, Value differs from Value2 only for dates and times. Excel's Value also
        /// returns currency-formatted numbers as Currency (a decimal), but they come back here as
        /// double, as with Value2.
        /// </summary>
        public dynamic Value { get => GetValues(true, false); set => SetValues(value, false); }
        public dynamic Value2 { get => GetValues(false, false); set => SetValues(value, false); }
        public dynamic Formula { get => GetValues(true, true); set => SetValues(value, true); }

        public object get_Value(object RangeValueDataType = null) => GetValues(true, false);
        public void set_Value(object RangeValueDataType, object value) => SetValues(value, false);

        /// <summary>The first cell's value as displayed (its number format applied).</summary>
        public dynamic Text
        {
            get
            {
                // Only the top-left cell is read here. For several cells, Excel's Text gives null
                // unless they all show the same text. Excel also shows number signs where the
                // column is too narrow, which this stub never does.
                var cell = WS.Cell(A.R1, A.C1);
                try { return cell.GetFormattedString(); } catch (Exception) { return Convert.ToString(CellValue(cell, true)); }
            }
        }

        /// <summary>True when every cell holds a formula, false when none does, null when mixed.</summary>
        public dynamic HasFormula
        {
            get
            {
                bool any = false, all = true;
                foreach (var a in areas)
                {
                    if (a.Rows == 1 && a.Cols == 1)
                    {
                        bool f = WS.Cell(a.R1, a.C1).HasFormula;
                        any |= f; all &= f;
                        continue;
                    }
                    long filled = 0;
                    foreach (var cell in a.On(WS).CellsUsed(XLCellsUsedOptions.Contents))
                    {
                        filled++;
                        bool f = cell.HasFormula;
                        any |= f; all &= f;
                    }
                    if (filled < (long)a.Rows * a.Cols) all = false;
                }
                return all ? (object)true : any ? null : (object)false;
            }
        }

        private object GetValues(bool dates, bool formulas)
        {
            Area a = A;
            if (a.Rows == 1 && a.Cols == 1)
            {
                var cell = WS.Cell(a.R1, a.C1);
                return formulas ? FormulaOf(cell) : CellValue(cell, dates);
            }
            if ((long)a.Rows * a.Cols > 50000000) throw new COMException("Not enough memory for the values of " + get_Address());
            var result = (object[,])Array.CreateInstance(typeof(object), new[] { a.Rows, a.Cols }, new[] { 1, 1 });
            if (formulas)
                for (int i = 1; i <= a.Rows; i++)
                    for (int j = 1; j <= a.Cols; j++) result[i, j] = string.Empty;
            foreach (var cell in a.On(WS).CellsUsed(XLCellsUsedOptions.Contents))
            {
                int i = cell.Address.RowNumber - a.R1 + 1, j = cell.Address.ColumnNumber - a.C1 + 1;
                result[i, j] = formulas ? FormulaOf(cell) : CellValue(cell, dates);
            }
            return result;
        }

        internal static object CellValue(IXLCell cell, bool dates)
        {
            object v;
            if (cell.HasFormula)
            {
                try { v = RowFunction(cell) ?? cell.Value; } catch (Exception) { v = cell.CachedValue; }
            }
            else
            {
                if (cell.IsEmpty(XLCellsUsedOptions.Contents)) return null;
                switch (cell.DataType)
                {
                    case XLDataType.Number: return cell.GetDouble();
                    case XLDataType.Boolean: return cell.GetBoolean();
                    case XLDataType.DateTime: v = cell.GetDateTime(); break;
                    case XLDataType.TimeSpan: v = cell.GetTimeSpan(); break;
                    default: v = cell.GetString(); break;
                }
            }
            switch (v)
            {
                case null: return null;
                case DateTime d: return dates ? (object)d : d.ToOADate();
                case TimeSpan t: return dates ? (object)new DateTime(1899, 12, 30).Add(t) : t.TotalDays;
                case string s: return s;
                case bool b: return b;
                case IConvertible n when !(v is char): return Convert.ToDouble(n, CultureInfo.InvariantCulture);
                default: return v.ToString();
            }
        }

        /// <summary>ClosedXML does not compute ROW: a formula "=ROW(reference)" gives the reference's
        /// first row (a lost reference "#REF!"); other formulas null.</summary>
        private static object RowFunction(IXLCell cell)
        {
            var m = Regex.Match(cell.FormulaA1, @"^\s*ROW\((.+)\)\s*$", RegexOptions.IgnoreCase);
            if (!m.Success) return null;
            Addr.SplitQualified(m.Groups[1].Value, out _, out _, out var reference);
            var area = Addr.ParseArea(reference);
            return area.HasValue ? (object)(double)area.Value.R1 : "#REF!";
        }

        private static string FormulaOf(IXLCell cell)
        {
            if (cell.HasFormula) return "=" + cell.FormulaA1;
            object v = CellValue(cell, true);
            switch (v)
            {
                case null: return string.Empty;
                case bool b: return b ? "TRUE" : "FALSE";
                // Numbers and dates are written in the current culture here. Excel's Formula gives
                // constants in US English form (a point as decimal separator, month/day/year);
                // only FormulaLocal follows the user's settings.
                case double d: return d.ToString("R", CultureInfo.CurrentCulture);
                case DateTime dt: return dt.TimeOfDay == TimeSpan.Zero ? dt.ToShortDateString() : dt.ToString(CultureInfo.CurrentCulture);
                default: return v.ToString();
            }
        }

        /// <summary>A 2-D array (any lower bounds; one row or column is repeated across the range,
        /// cells beyond it get #N/A), a 1-D array (one row), or one value for every cell.</summary>
        private void SetValues(object value, bool formula)
        {
            Changed();
            if (value is Array arr && (arr.Rank == 2 || arr.Rank == 1))
            {
                bool twoD = arr.Rank == 2;
                int n0 = twoD ? arr.GetLength(0) : 1, n1 = twoD ? arr.GetLength(1) : arr.GetLength(0);
                int b0 = arr.GetLowerBound(0), b1 = twoD ? arr.GetLowerBound(1) : 0;
                foreach (var a in areas)
                    for (int i = 0; i < a.Rows; i++)
                        for (int j = 0; j < a.Cols; j++)
                        {
                            int si = n0 == 1 ? 0 : i, sj = n1 == 1 ? 0 : j;
                            object v = si < n0 && sj < n1 ? (twoD ? arr.GetValue(b0 + si, b1 + sj) : arr.GetValue(b1 + sj)) : "#N/A";
                            SetCell(WS.Cell(a.R1 + i, a.C1 + j), v);
                        }
                return;
            }
            foreach (var a in areas)
            {
                if (!Util.Given(value) || (value is string s0 && s0.Length == 0))
                {
                    a.On(WS).Clear(XLClearOptions.Contents);
                    continue;
                }
                for (int r = a.R1; r <= a.R2; r++)
                    for (int c = a.C1; c <= a.C2; c++) SetCell(WS.Cell(r, c), value);
            }
        }

        /// <summary>As Excel takes a typed-in value: "=..." is a formula, other text is read as a number,
        /// date or boolean where it looks like one unless the cell is formatted as text.</summary>
        internal static void SetCell(IXLCell cell, object v)
        {
            if (!Util.Given(v)) { cell.Clear(XLClearOptions.Contents); return; }
            switch (v)
            {
                case string s:
                    if (s.Length == 0) { cell.Clear(XLClearOptions.Contents); return; }
                    if (s.Length > 1 && s[0] == '=') { cell.FormulaA1 = s.Substring(1); return; }
                    if (cell.HasFormula) cell.FormulaA1 = null;
                    if (cell.Style.NumberFormat.NumberFormatId == 49 || cell.Style.NumberFormat.Format == "@") cell.SetValue(s);
                    else cell.Value = s;
                    return;
                case bool b: Plain(cell); cell.Value = b; return;
                case DateTime d: Plain(cell); cell.Value = d; return;
                case TimeSpan t: Plain(cell); cell.Value = t; return;
                case char ch: SetCell(cell, ch.ToString()); return;
                case IConvertible n: Plain(cell); cell.Value = Convert.ToDouble(n, CultureInfo.InvariantCulture); return;
                default: SetCell(cell, v.ToString()); return;
            }
        }

        private static void Plain(IXLCell cell)
        {
            if (cell.HasFormula) cell.FormulaA1 = null;
        }

        public dynamic NumberFormat
        {
            get
            {
                string first = null;
                foreach (var a in areas)
                {
                    // Only cells that exist are compared; other cells carry the sheet's default style.
                    var cells = a.Rows == 1 && a.Cols == 1 ? new[] { WS.Cell(a.R1, a.C1) }.AsEnumerable()
                                                          : a.On(WS).CellsUsed(XLCellsUsedOptions.All).DefaultIfEmpty(WS.Cell(a.R1, a.C1));
                    foreach (var cell in cells)
                    {
                        string f = FormatOf(cell.Style.NumberFormat);
                        if (first == null) first = f;
                        else if (first != f) return null;
                    }
                }
                return first;
            }
            set
            {
                string f = Convert.ToString(value);
                foreach (var a in areas)
                {
                    var r = a.On(WS);
                    if (string.IsNullOrEmpty(f) || f.Equals("General", StringComparison.OrdinalIgnoreCase)) r.Style.NumberFormat.NumberFormatId = 0;
                    else r.Style.NumberFormat.Format = f;
                }
            }
        }

        private static string FormatOf(IXLNumberFormat nf)
        {
            if (!string.IsNullOrEmpty(nf.Format)) return nf.Format;
            switch (nf.NumberFormatId)
            {
                case 1: return "0";
                case 2: return "0.00";
                case 3: return "#,##0";
                case 4: return "#,##0.00";
                case 9: return "0%";
                case 10: return "0.00%";
                case 11: return "0.00E+00";
                case 14: return "m/d/yyyy";
                case 15: return "d-mmm-yy";
                case 16: return "d-mmm";
                case 17: return "mmm-yy";
                case 18: return "h:mm AM/PM";
                case 20: return "h:mm";
                case 21: return "h:mm:ss";
                case 22: return "m/d/yyyy h:mm";
                case 49: return "@";
                default: return "General";
            }
        }
        #endregion

        #region rows and columns
        /// <summary>Whole rows or whole columns only, as in Excel; true/false, or null when mixed.</summary>
        public dynamic Hidden
        {
            get
            {
                Area a = A;
                if (a.WholeRows && !(kind == RangeKind.Columns))
                {
                    var hidden = new HashSet<int>(WS.Rows().Where(x => x.IsHidden).Select(x => x.RowNumber()));
                    int n = Enumerable.Range(a.R1, a.Rows).Count(hidden.Contains);
                    return n == 0 ? (object)false : n == a.Rows ? (object)true : null;
                }
                if (a.WholeCols)
                {
                    var hidden = new HashSet<int>(WS.Columns().Where(x => x.IsHidden).Select(x => x.ColumnNumber()));
                    int n = Enumerable.Range(a.C1, a.Cols).Count(hidden.Contains);
                    return n == 0 ? (object)false : n == a.Cols ? (object)true : null;
                }
                throw new COMException("Unable to get the Hidden property of the Range class");
            }
            set
            {
                bool hide = Convert.ToBoolean(value);
                foreach (var a in areas)
                {
                    if (a.WholeRows && !(kind == RangeKind.Columns && a.WholeCols))
                    {
                        if (hide) WS.Rows(a.R1, a.R2).Hide();
                        else foreach (var row in WS.Rows().Where(x => x.IsHidden && x.RowNumber() >= a.R1 && x.RowNumber() <= a.R2).ToList()) row.Unhide();
                    }
                    else if (a.WholeCols)
                    {
                        if (hide) WS.Columns(a.C1, a.C2).Hide();
                        else foreach (var col in WS.Columns().Where(x => x.IsHidden && x.ColumnNumber() >= a.C1 && x.ColumnNumber() <= a.C2).ToList()) col.Unhide();
                    }
                    else throw new COMException("Unable to set the Hidden property of the Range class");
                }
                Changed();
            }
        }

        /// <summary>Width in points (a character unit is taken as 7 pixels plus 5 pixels of padding).</summary>
        public dynamic Width
        {
            get
            {
                Area a = A;
                double sum = 0;
                for (int c = a.C1; c <= a.C2; c++)
                {
                    var col = WS.Column(c);
                    if (!col.IsHidden) sum += Math.Truncate(col.Width * 7 + 5) * 0.75;
                }
                return sum;
            }
        }

        public dynamic ColumnWidth
        {
            get
            {
                Area a = A;
                double first = WS.Column(a.C1).Width;
                for (int c = a.C1 + 1; c <= a.C2; c++)
                    if (WS.Column(c).Width != first) return null;
                return first;
            }
            set
            {
                double w = Convert.ToDouble(value);
                if (w < 0 || w > 255) throw new COMException("Unable to set the ColumnWidth property of the Range class");
                foreach (var a in areas) WS.Columns(a.C1, a.C2).Width = w;
                Changed();
            }
        }

        /// <summary>Merged block holding the top-left cell, or the cell itself.</summary>
        public Range MergeArea
        {
            get
            {
                var m = WS.MergedRanges.FirstOrDefault(x => Area.Of(x).Contains(A.R1, A.C1));
                return m != null ? new Range(sheet, Area.Of(m)) : new Range(sheet, A.R1, A.C1);
            }
        }

        public Interior Interior => new Interior(this);
        public Validation Validation => new Validation(this);

        /// <summary>Whole rows shift down, whole columns right; otherwise Shift (xlShiftDown -4121,
        /// xlShiftToRight -4161) or, when missing, down for a range at least as wide as it is tall.</summary>
        public dynamic Insert(object Shift = null, object CopyOrigin = null)
        {
            // CopyOrigin is ignored here. Excel uses it to take the inserted cells' formats from
            // above or left, or from below or right.
            Area a = A;
            var clip = sheet.Book.app.clipboard;
            // Excel inserts the copied cells whatever their shape while copy mode is on. This stub
            // does so only for whole rows copied onto whole rows; every other insert gets blank
            // cells even with something on the clipboard.
            if (clip != null && a.WholeRows && clip.A.WholeRows)
            {
                // With rows on the clipboard (CutCopyMode) Excel inserts the copied rows there.
                Area s = clip.A;
                var tmp = new XLWorkbook().AddWorksheet("copy");
                CopyBlock(clip.WS, s, tmp, s.R1, 1);
                WS.Row(a.R1).InsertRowsAbove(s.Rows);
                sheet.AddShift(true, a.R1, s.Rows, a.C1, a.C2);
                CopyBlock(tmp, s, WS, a.R1, 1);
                Changed();
                return true;
            }
            if (a.WholeRows) WS.Row(a.R1).InsertRowsAbove(a.Rows);
            else if (a.WholeCols) WS.Column(a.C1).InsertColumnsBefore(a.Cols);
            else
            {
                bool down = Util.Given(Shift) ? Convert.ToInt32(Shift) != -4161 : a.Cols >= a.Rows;
                if (down) a.On(WS).InsertRowsAbove(a.Rows);
                else a.On(WS).InsertColumnsBefore(a.Cols);
            }
            bool rows = a.WholeRows || !a.WholeCols && (Util.Given(Shift) ? Convert.ToInt32(Shift) != -4161 : a.Cols >= a.Rows);
            if (rows) sheet.AddShift(true, a.R1, a.Rows, a.C1, a.C2);
            else sheet.AddShift(false, a.C1, a.Cols, a.R1, a.R2);
            Changed();
            return true;
        }

        /// <summary>Copies values, formulas (references shifted), styles, merges and, for whole
        /// rows/columns, heights/widths to the destination's top-left, in any open workbook. Without
        /// a destination the range goes to the application's clipboard (CutCopyMode) for PasteSpecial.</summary>
        public dynamic Copy(object Destination = null)
        {
            if (!Util.Given(Destination))
            {
                sheet.Book.app.clipboard = this;
                return true;
            }
            var dest = Destination as Range ?? throw new COMException("Copy destination must be a Range");
            Area s = A;
            // Only the destination's top-left cell counts here. Excel repeats the source over a
            // larger destination that holds a whole number of copies of it.
            int dr = s.WholeCols ? 1 : dest.A.R1, dc = s.WholeRows ? 1 : dest.A.C1;
            var d = new Area(dr, dc, dr + s.Rows - 1, dc + s.Cols - 1);
            IXLWorksheet src = WS;
            if (dest.sheet == sheet && s.Intersect(d).HasValue)
            {
                var tmp = new XLWorkbook().AddWorksheet("copy");
                CopyBlock(WS, s, tmp, s.R1, s.C1);
                src = tmp;
            }
            CopyBlock(src, s, dest.WS, dr, dc);
            dest.Changed();
            return true;
        }

        private static void CopyBlock(IXLWorksheet src, Area s, IXLWorksheet dst, int dr, int dc)
        {
            var d = new Area(dr, dc, dr + s.Rows - 1, dc + s.Cols - 1);
            d.On(dst).Clear(XLClearOptions.All);
            var used = s.On(src).CellsUsed(XLCellsUsedOptions.Contents | XLCellsUsedOptions.NormalFormats | XLCellsUsedOptions.Comments).ToList();
            foreach (var cell in used)
                dst.Cell(cell.Address.RowNumber - s.R1 + dr, cell.Address.ColumnNumber - s.C1 + dc).CopyFrom(cell);
            foreach (var m in src.MergedRanges.Select(Area.Of).Where(m => m.Intersect(s).Equals(m)).ToList())
                dst.Range(m.R1 - s.R1 + dr, m.C1 - s.C1 + dc, m.R2 - s.R1 + dr, m.C2 - s.C1 + dc).Merge();
            if (s.WholeRows)
                foreach (var row in src.Rows(s.R1, s.R2).Where(x => x.Height != src.RowHeight || x.IsHidden).ToList())
                {
                    var to = dst.Row(row.RowNumber() - s.R1 + dr);
                    to.Height = row.Height;
                    if (row.IsHidden) to.Hide();
                }
            if (s.WholeCols)
                foreach (var col in src.Columns(s.C1, s.C2).Where(x => x.Width != src.ColumnWidth || x.IsHidden).ToList())
                {
                    var to = dst.Column(col.ColumnNumber() - s.C1 + dc);
                    to.Width = col.Width;
                    if (col.IsHidden) to.Hide();
                }
        }
        #endregion

        #region find
        /// <summary>As Excel: starts after After (default: the top-left cell) and wraps round; xlPrevious
        /// searches backwards, so from the top-left it wraps to the last match. "*" and "?" are
        /// wildcards ("~" escapes). LookIn, LookAt, SearchOrder and MatchCase are kept for FindNext.</summary>
        public Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null,
            object SearchDirection = null, object MatchCase = null, object MatchByte = null, object SearchFormat = null)
        {
            // MatchByte and SearchFormat are ignored here. Excel uses them for double-byte
            // matching and for finding cells by format.
            var app = sheet.Book.app;
            var prev = app.lastFind;
            var s = new FindSettings
            {
                What = What,
                LookIn = Util.Given(LookIn) ? (XlFindLookIn)Convert.ToInt32(LookIn) : prev?.LookIn ?? XlFindLookIn.xlFormulas,
                LookAt = Util.Given(LookAt) ? (XlLookAt)Convert.ToInt32(LookAt) : prev?.LookAt ?? XlLookAt.xlPart,
                Order = Util.Given(SearchOrder) ? (XlSearchOrder)Convert.ToInt32(SearchOrder) : prev?.Order ?? XlSearchOrder.xlByRows,
                MatchCase = Util.Given(MatchCase) ? Convert.ToBoolean(MatchCase) : prev?.MatchCase ?? false,
            };
            app.lastFind = s;
            bool previous = Util.Given(SearchDirection) && (XlSearchDirection)Convert.ToInt32(SearchDirection) == XlSearchDirection.xlPrevious;
            return Search(s, After, previous);
        }

        public Range FindNext(object After = null)
        {
            var s = sheet.Book.app.lastFind;
            return s == null ? null : Search(s, After, false);
        }

        public Range FindPrevious(object After = null)
        {
            var s = sheet.Book.app.lastFind;
            return s == null ? null : Search(s, After, true);
        }

        private Range Search(FindSettings s, object after, bool previous)
        {
            string what = Convert.ToString(s.What, CultureInfo.CurrentCulture);
            if (string.IsNullOrEmpty(what)) return null;
            var pattern = new StringBuilder();
            for (int i = 0; i < what.Length; i++)
            {
                char ch = what[i];
                if (ch == '~' && i + 1 < what.Length && "*?~".IndexOf(what[i + 1]) >= 0) pattern.Append(Regex.Escape(what[++i].ToString()));
                else if (ch == '*') pattern.Append(".*");
                else if (ch == '?') pattern.Append('.');
                else pattern.Append(Regex.Escape(ch.ToString()));
            }
            string p = s.LookAt == XlLookAt.xlWhole ? "^(?:" + pattern + ")$" : pattern.ToString();
            var rx = new Regex(p, RegexOptions.Singleline | RegexOptions.CultureInvariant | (s.MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase));

            bool byRows = s.Order != XlSearchOrder.xlByColumns;
            long Key(int r, int c) => byRows ? (long)r * (Area.MaxCols + 1) + c : (long)c * (Area.MaxRows + 1) + r;
            var ar = after as Range;
            long afterKey = ar != null ? Key(ar.Row, ar.Column) : Key(A.R1, A.C1);

            var seen = new HashSet<long>();
            long? best = null, wrap = null;
            int bestR = 0, bestC = 0, wrapR = 0, wrapC = 0;
            var opts = s.LookIn == XlFindLookIn.xlComments ? XLCellsUsedOptions.Comments : XLCellsUsedOptions.Contents;
            foreach (var a in areas)
                foreach (var cell in a.On(WS).CellsUsed(opts))
                {
                    int r = cell.Address.RowNumber, c = cell.Address.ColumnNumber;
                    long k = Key(r, c);
                    if (!seen.Add(k)) continue;
                    string text = TextFor(cell, s.LookIn);
                    if (text == null || !rx.IsMatch(text)) continue;
                    bool inDirection = previous ? k < afterKey : k > afterKey;
                    if (inDirection && (best == null || (previous ? k > best : k < best))) { best = k; bestR = r; bestC = c; }
                    if (wrap == null || (previous ? k > wrap : k < wrap)) { wrap = k; wrapR = r; wrapC = c; }
                }
            if (best != null) return new Range(sheet, bestR, bestC);
            return wrap != null ? new Range(sheet, wrapR, wrapC) : null;
        }

        private static string TextFor(IXLCell cell, XlFindLookIn lookIn)
        {
            if (lookIn == XlFindLookIn.xlComments) return cell.HasComment ? cell.Comment.Text : null;
            if (lookIn == XlFindLookIn.xlFormulas && cell.HasFormula) return "=" + cell.FormulaA1;
            if (lookIn == XlFindLookIn.xlFormulas) return FormulaOf(cell);
            try { return cell.GetFormattedString(); } catch (Exception) { return Convert.ToString(CellValue(cell, true)); }
        }
        #endregion

        #region special cells
        /// <summary>Constants (Value: xlNumbers 1, xlTextValues 2, xlLogical 4, xlErrors 16), formulas,
        /// blanks, visible cells, comments, the last cell. A single cell searches the used range, as in
        /// Excel. Throws when no cell qualifies.</summary>
        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            Area used = sheet.UsedRange.A;
            if (Type == XlCellType.xlCellTypeLastCell) return new Range(sheet, used.R2, used.C2);
            var bases = areas.Length == 1 && A.Rows == 1 && A.Cols == 1 ? new[] { used } : areas;
            var result = new List<Area>();
            if (Type == XlCellType.xlCellTypeVisible)
            {
                var hiddenRows = new HashSet<int>(WS.Rows().Where(x => x.IsHidden).Select(x => x.RowNumber()));
                var hiddenCols = new HashSet<int>(WS.Columns().Where(x => x.IsHidden).Select(x => x.ColumnNumber()));
                foreach (var a in bases)
                    foreach (var (r1, r2) in Runs(a.R1, a.R2, hiddenRows))
                        foreach (var (c1, c2) in Runs(a.C1, a.C2, hiddenCols))
                            result.Add(new Area(r1, c1, r2, c2));
            }
            else
            {
                int filter = Util.Given(Value) ? Convert.ToInt32(Value) : 23;
                var cells = new SortedSet<(int, int)>();
                foreach (var b in bases)
                {
                    Area? a = b.Intersect(used);
                    if (a == null) continue;
                    switch (Type)
                    {
                        case XlCellType.xlCellTypeConstants:
                        case XlCellType.xlCellTypeFormulas:
                            bool formulas = Type == XlCellType.xlCellTypeFormulas;
                            foreach (var cell in a.Value.On(WS).CellsUsed(XLCellsUsedOptions.Contents))
                                if (cell.HasFormula == formulas && (filter & ValueClass(cell)) != 0)
                                    cells.Add((cell.Address.RowNumber, cell.Address.ColumnNumber));
                            break;
                        case XlCellType.xlCellTypeBlanks:
                            var filled = new HashSet<(int, int)>(a.Value.On(WS).CellsUsed(XLCellsUsedOptions.Contents).Select(x => (x.Address.RowNumber, x.Address.ColumnNumber)));
                            for (int r = a.Value.R1; r <= a.Value.R2; r++)
                                for (int c = a.Value.C1; c <= a.Value.C2; c++)
                                    if (!filled.Contains((r, c))) cells.Add((r, c));
                            break;
                        case XlCellType.xlCellTypeComments:
                            foreach (var cell in a.Value.On(WS).CellsUsed(XLCellsUsedOptions.Comments))
                                if (cell.HasComment) cells.Add((cell.Address.RowNumber, cell.Address.ColumnNumber));
                            break;
                        default:
                            // Excel also accepts the conditional-format and data-validation cell
                            // types (all or same), but this stub throws for them.
                            throw new COMException("SpecialCells type " + Type + " is not supported here");
                    }
                }
                result.AddRange(ToAreas(cells));
            }
            if (result.Count == 0) throw new COMException("No cells were found.");
            return new Range(sheet, result.ToArray(), RangeKind.Normal);
        }

        private static int ValueClass(IXLCell cell)
        {
            object v = CellValue(cell, false);
            if (v is bool) return 4;
            if (v is double) return 1;
            // Here, text that merely looks like an error is classed as an error: it starts with #
            // and ends with ! or ?, or it is #N/A. In Excel only real error values count for
            // xlErrors, and such text is a text constant.
            if (v is string s && s.Length > 1 && s[0] == '#' && (s.EndsWith("!") || s.EndsWith("?") || s == "#N/A")) return 16;
            return 2;
        }

        private static IEnumerable<(int, int)> Runs(int from, int to, HashSet<int> skip)
        {
            int start = -1;
            for (int i = from; i <= to; i++)
            {
                if (!skip.Contains(i)) { if (start < 0) start = i; }
                else if (start >= 0) { yield return (start, i - 1); start = -1; }
                if (skip.Count == 0) { yield return (from, to); yield break; }
            }
            if (start >= 0) yield return (start, to);
        }

        /// <summary>Cells (sorted by row, column) into areas: runs within a row, merged down while equal.</summary>
        private static List<Area> ToAreas(SortedSet<(int r, int c)> cells)
        {
            var done = new List<Area>();
            var open = new Dictionary<(int, int), (int r1, int r2)>();
            foreach (var g in cells.GroupBy(x => x.r))
            {
                var runs = new List<(int, int)>();
                int s = -1, prev = -2;
                foreach (var (_, c) in g)
                {
                    if (c != prev + 1) { if (s >= 0) runs.Add((s, prev)); s = c; }
                    prev = c;
                }
                runs.Add((s, prev));
                var next = new Dictionary<(int, int), (int, int)>();
                foreach (var run in runs)
                    next[run] = open.TryGetValue(run, out var o) && o.r2 == g.Key - 1 ? (o.r1, g.Key) : (g.Key, g.Key);
                foreach (var kv in open)
                    if (!next.TryGetValue(kv.Key, out var n) || n.Item1 != kv.Value.r1)
                        done.Add(new Area(kv.Value.r1, kv.Key.Item1, kv.Value.r2, kv.Key.Item2));
                open = next.ToDictionary(x => x.Key, x => (x.Value.Item1, x.Value.Item2));
            }
            foreach (var kv in open) done.Add(new Area(kv.Value.r1, kv.Key.Item1, kv.Value.r2, kv.Key.Item2));
            return done.OrderBy(a => a.R1).ThenBy(a => a.C1).ToList();
        }
        #endregion

        #region formatting and commands
        /// <summary>The range's workbook has unsaved changes.</summary>
        internal void Changed() => sheet.Book.saved = false;

        /// <summary>The styles that a format set on the range goes to: whole rows and columns through
        /// the row and column styles (ClosedXML hands them on to their cells), other areas directly.</summary>
        private IEnumerable<IXLStyle> Styles()
        {
            foreach (var a in areas)
            {
                if (a.WholeRows && a.WholeCols) yield return WS.Style;
                else if (a.WholeRows) yield return WS.Rows(a.R1, a.R2).Style;
                else if (a.WholeCols) yield return WS.Columns(a.C1, a.C2).Style;
                else yield return a.On(WS).Style;
            }
        }

        /// <summary>
        /// HorizontalAlignment, VerticalAlignment, WrapText and Locked read only this top-left
        /// cell. Excel gives null when the range's cells differ.
        /// </summary>
        private IXLStyle FirstStyle => WS.Cell(A.R1, A.C1).Style;

        private void SetStyle(Action<IXLStyle> set)
        {
            foreach (var st in Styles().ToList()) set(st);
            Changed();
        }

        /// <summary>Read from the top-left cell; written to every cell of the range.</summary>
        public Font Font => new Font(() => new IXLFontBase[] { FirstStyle.Font }.Concat(Styles().Select(st => (IXLFontBase)st.Font)), Changed);
        public Borders Borders => new Borders(this);
        public FormatConditions FormatConditions => new FormatConditions(this);

        /// <summary>Characters[Start, Length] of the top-left cell.</summary>
        public Indexer<Characters> Characters => new Indexer<Characters>((s, l) => new Characters(this, s, l));
        public Characters get_Characters(object Start = null, object Length = null) => new Characters(this, Start, Length);

        public dynamic HorizontalAlignment
        {
            get
            {
                switch (FirstStyle.Alignment.Horizontal)
                {
                    case XLAlignmentHorizontalValues.Left: return (int)XlHAlign.xlHAlignLeft;
                    case XLAlignmentHorizontalValues.Center: return (int)XlHAlign.xlHAlignCenter;
                    case XLAlignmentHorizontalValues.Right: return (int)XlHAlign.xlHAlignRight;
                    case XLAlignmentHorizontalValues.Fill: return (int)XlHAlign.xlHAlignFill;
                    case XLAlignmentHorizontalValues.Justify: return (int)XlHAlign.xlHAlignJustify;
                    case XLAlignmentHorizontalValues.CenterContinuous: return (int)XlHAlign.xlHAlignCenterAcrossSelection;
                    case XLAlignmentHorizontalValues.Distributed: return (int)XlHAlign.xlHAlignDistributed;
                    default: return (int)XlHAlign.xlHAlignGeneral;
                }
            }
            set
            {
                XLAlignmentHorizontalValues h;
                switch ((XlHAlign)Convert.ToInt32(value))
                {
                    case XlHAlign.xlHAlignLeft: h = XLAlignmentHorizontalValues.Left; break;
                    case XlHAlign.xlHAlignCenter: h = XLAlignmentHorizontalValues.Center; break;
                    case XlHAlign.xlHAlignRight: h = XLAlignmentHorizontalValues.Right; break;
                    case XlHAlign.xlHAlignFill: h = XLAlignmentHorizontalValues.Fill; break;
                    case XlHAlign.xlHAlignJustify: h = XLAlignmentHorizontalValues.Justify; break;
                    case XlHAlign.xlHAlignCenterAcrossSelection: h = XLAlignmentHorizontalValues.CenterContinuous; break;
                    case XlHAlign.xlHAlignDistributed: h = XLAlignmentHorizontalValues.Distributed; break;
                    default: h = XLAlignmentHorizontalValues.General; break;
                }
                SetStyle(st => st.Alignment.Horizontal = h);
            }
        }

        public dynamic VerticalAlignment
        {
            get
            {
                switch (FirstStyle.Alignment.Vertical)
                {
                    case XLAlignmentVerticalValues.Top: return (int)XlVAlign.xlVAlignTop;
                    case XLAlignmentVerticalValues.Center: return (int)XlVAlign.xlVAlignCenter;
                    case XLAlignmentVerticalValues.Justify: return (int)XlVAlign.xlVAlignJustify;
                    case XLAlignmentVerticalValues.Distributed: return (int)XlVAlign.xlVAlignDistributed;
                    default: return (int)XlVAlign.xlVAlignBottom;
                }
            }
            set
            {
                XLAlignmentVerticalValues v;
                switch ((XlVAlign)Convert.ToInt32(value))
                {
                    case XlVAlign.xlVAlignTop: v = XLAlignmentVerticalValues.Top; break;
                    case XlVAlign.xlVAlignCenter: v = XLAlignmentVerticalValues.Center; break;
                    case XlVAlign.xlVAlignJustify: v = XLAlignmentVerticalValues.Justify; break;
                    case XlVAlign.xlVAlignDistributed: v = XLAlignmentVerticalValues.Distributed; break;
                    default: v = XLAlignmentVerticalValues.Bottom; break;
                }
                SetStyle(st => st.Alignment.Vertical = v);
            }
        }

        public dynamic WrapText { get => FirstStyle.Alignment.WrapText; set { bool w = Convert.ToBoolean(value); SetStyle(st => st.Alignment.WrapText = w); } }

        /// <summary>Whether the cells are locked when the sheet is protected.</summary>
        public dynamic Locked { get => FirstStyle.Protection.Locked; set { bool l = Convert.ToBoolean(value); SetStyle(st => st.Protection.Locked = l); } }

        private dynamic Clear(XLClearOptions what)
        {
            foreach (var a in areas) a.On(WS).Clear(what);
            Changed();
            return true;
        }

        public dynamic Clear() => Clear(XLClearOptions.All);
        public dynamic ClearContents() => Clear(XLClearOptions.Contents);
        public dynamic ClearFormats() => Clear(XLClearOptions.AllFormats);
        public void ClearComments() => Clear(XLClearOptions.Comments);

        /// <summary>Height in points of the visible rows from r1 to r2 (rows without a height of their
        /// own have the sheet's default height).</summary>
        private double RowsHeight(int r1, int r2)
        {
            if (r2 < r1) return 0;
            double def = WS.RowHeight, sum = (double)(r2 - r1 + 1) * def;
            foreach (var row in WS.Rows().Where(x => x.RowNumber() >= r1 && x.RowNumber() <= r2))
                sum += (row.IsHidden ? 0 : row.Height) - def;
            return sum;
        }

        /// <summary>Width in points of the visible columns from c1 to c2 (a character unit is taken as
        /// 7 pixels plus 5 pixels of padding, as Width does).</summary>
        private double ColumnsWidth(int c1, int c2)
        {
            if (c2 < c1) return 0;
            double Points(double w) => Math.Truncate(w * 7 + 5) * 0.75;
            double def = Points(WS.ColumnWidth), sum = (double)(c2 - c1 + 1) * def;
            foreach (var col in WS.Columns().Where(x => x.ColumnNumber() >= c1 && x.ColumnNumber() <= c2))
                sum += (col.IsHidden ? 0 : Points(col.Width)) - def;
            return sum;
        }

        public dynamic Top => RowsHeight(1, A.R1 - 1);
        public dynamic Left => ColumnsWidth(1, A.C1 - 1);
        public dynamic Height => RowsHeight(A.R1, A.R2);

        /// <summary>Points; null when the rows differ. Whole columns set the sheet's default height.</summary>
        public dynamic RowHeight
        {
            get
            {
                Area a = A;
                if (a.WholeCols) return WS.RowHeight;
                double first = WS.Row(a.R1).Height;
                for (int r = a.R1 + 1; r <= a.R2; r++)
                    if (WS.Row(r).Height != first) return null;
                return first;
            }
            set
            {
                double h = Convert.ToDouble(value);
                if (h < 0 || h > 409) throw new COMException("Unable to set the RowHeight property of the Range class");
                foreach (var a in areas)
                {
                    if (a.WholeCols) WS.RowHeight = h;
                    else WS.Rows(a.R1, a.R2).Height = h;
                }
                Changed();
            }
        }

        /// <summary>Rows (or columns) to fit their contents; other ranges cannot be fitted, as in Excel.
        /// ClosedXML measures the text; where it cannot (no fonts), rows get the default height. ClosedXML
        /// gives a cell one line a paragraph: a wrapped cell (not merged, as Excel leaves those) gets the
        /// lines its text needs at its column width, each a line of its font (the sheet's default row
        /// height for a line of the default font).</summary>
        public dynamic AutoFit()
        {
            foreach (var a in areas)
            {
                bool rows = kind == RangeKind.Rows || (a.WholeRows && kind != RangeKind.Columns);
                bool cols = kind == RangeKind.Columns || (a.WholeCols && !rows);
                if (rows)
                {
                    var list = WS.Rows(a.R1, a.R2);
                    try { list.AdjustToContents(); }
                    catch (Exception) { foreach (var row in list) row.ClearHeight(); }
                    foreach (var row in list)
                        foreach (var cell in row.CellsUsed(c => c.Style.Alignment.WrapText && !c.IsMerged()))
                        {
                            int lines = cell.GetFormattedString().Split('\n').Sum(p => Math.Max(1, (int)Math.Ceiling(p.Length / cell.WorksheetColumn().Width)));
                            row.Height = Math.Min(409, Math.Max(row.Height, lines * WS.RowHeight * cell.Style.Font.FontSize / WS.Style.Font.FontSize));
                        }
                }
                else if (cols)
                {
                    try { WS.Columns(a.C1, a.C2).AdjustToContents(); }
                    catch (Exception) { }
                }
                else throw new COMException("AutoFit method of Range class failed");
            }
            Changed();
            return true;
        }

        /// <summary>Merges each area into one cell (Across: each row of it), keeping the top-left value.</summary>
        public void Merge(object Across = null)
        {
            bool across = Util.Given(Across) && Convert.ToBoolean(Across);
            foreach (var a in areas)
            {
                if (across) for (int r = a.R1; r <= a.R2; r++) WS.Range(r, a.C1, r, a.C2).Merge();
                else a.On(WS).Merge();
            }
            Changed();
        }

        /// <summary>Splits every merged block that overlaps the range.</summary>
        public void UnMerge()
        {
            foreach (var m in WS.MergedRanges.Where(m => areas.Any(a => Area.Of(m).Intersect(a).HasValue)).ToList()) m.Unmerge();
            Changed();
        }

        /// <summary>True when the range lies in merged blocks, false when it overlaps none, null when mixed.</summary>
        public dynamic MergeCells
        {
            get
            {
                var merged = WS.MergedRanges.Select(Area.Of).ToList();
                bool any = merged.Any(m => areas.Any(a => m.Intersect(a).HasValue));
                if (!any) return false;
                bool all = areas.All(a => merged.Any(m => m.Intersect(a).Equals(a)));
                return all ? (object)true : null;
            }
            set
            {
                if (Convert.ToBoolean(value)) Merge(); else UnMerge();
            }
        }

        private bool IsRows(Area a) => kind == RangeKind.Rows || (a.WholeRows && kind != RangeKind.Columns);
        private bool IsColumns(Area a) => kind == RangeKind.Columns || a.WholeCols;

        /// <summary>Whole rows or columns go one outline level deeper (ClosedXML outline levels).</summary>
        public dynamic Group(object Start = null, object End = null, object By = null, object Periods = null)
        {
            // Start, End, By and Periods are ignored here. Excel uses them to group PivotTable
            // items.
            foreach (var a in areas)
            {
                if (IsRows(a)) WS.Rows(a.R1, a.R2).Group();
                else if (IsColumns(a)) WS.Columns(a.C1, a.C2).Group();
                else throw new COMException("Group method of Range class failed");
            }
            Changed();
            return true;
        }

        public dynamic Ungroup()
        {
            foreach (var a in areas)
            {
                if (IsRows(a)) WS.Rows(a.R1, a.R2).Ungroup();
                else if (IsColumns(a)) WS.Columns(a.C1, a.C2).Ungroup();
                else throw new COMException("Ungroup method of Range class failed");
            }
            Changed();
            return true;
        }

        /// <summary>Removes the outline of the range's rows and columns.</summary>
        public dynamic ClearOutline()
        {
            foreach (var a in areas)
            {
                foreach (var row in WS.Rows().Where(x => x.OutlineLevel > 0 && x.RowNumber() >= a.R1 && x.RowNumber() <= a.R2).ToList()) row.OutlineLevel = 0;
                foreach (var col in WS.Columns().Where(x => x.OutlineLevel > 0 && x.ColumnNumber() >= a.C1 && x.ColumnNumber() <= a.C2).ToList()) col.OutlineLevel = 0;
            }
            Changed();
            return true;
        }

        /// <summary>Excel's outline level of the first row (or column): 1 for one not grouped.</summary>
        public dynamic OutlineLevel
        {
            get
            {
                Area a = A;
                if (IsColumns(a) && !IsRows(a)) return WS.Column(a.C1).OutlineLevel + 1;
                return WS.Row(a.R1).OutlineLevel + 1;
            }
            set
            {
                int level = Math.Max(0, Convert.ToInt32(value) - 1);
                foreach (var a in areas)
                {
                    if (IsColumns(a) && !IsRows(a)) foreach (var col in WS.Columns(a.C1, a.C2)) col.OutlineLevel = level;
                    else foreach (var row in WS.Rows(a.R1, a.R2)) row.OutlineLevel = level;
                }
                Changed();
            }
        }

        public long CountLarge
        {
            get
            {
                if (kind == RangeKind.Rows) return A.Rows;
                if (kind == RangeKind.Columns) return A.Cols;
                return areas.Sum(a => (long)a.Rows * a.Cols);
            }
        }

        /// <summary>Makes the range the sheet's selection, its top-left cell the active cell.</summary>
        public dynamic Select(object Replace = null)
        {
            // Nothing here checks that the sheet is the active one. Excel's Select fails on a
            // range of a sheet that is not active.
            WS.SelectedRanges.RemoveAll();
            foreach (var a in areas) WS.SelectedRanges.Add(a.On(WS));
            WS.ActiveCell = WS.Cell(A.R1, A.C1);
            return true;
        }

        /// <summary>A cell inside the selection becomes the active cell; otherwise the range is selected.</summary>
        public dynamic Activate()
        {
            bool inside = WS.SelectedRanges.Any(r => Area.Of(r).Contains(A.R1, A.C1));
            if (!inside) return Select();
            WS.ActiveCell = WS.Cell(A.R1, A.C1);
            return true;
        }

        /// <summary>Pastes what Copy put on the application's clipboard at this range's top-left:
        /// everything, values, formulas, formats or column widths.</summary>
        public dynamic PasteSpecial(object Paste = null, object Operation = null, object SkipBlanks = null, object Transpose = null)
        {
            // Operation, SkipBlanks and Transpose are ignored here. Values are never combined with
            // the target's, blanks are never skipped and nothing is transposed, all of which Excel
            // does when asked.
            var src = sheet.Book.app.clipboard ?? throw new COMException("PasteSpecial method of Range class failed");
            var what = Util.Given(Paste) ? (XlPasteType)Convert.ToInt32(Paste) : XlPasteType.xlPasteAll;
            Area s = src.A;
            int dr = s.WholeCols ? 1 : A.R1, dc = s.WholeRows ? 1 : A.C1;
            IXLWorksheet from = src.WS;
            switch (what)
            {
                case XlPasteType.xlPasteColumnWidths:
                    for (int c = s.C1; c <= Math.Min(s.C2, Area.MaxCols - dc + s.C1); c++)
                        WS.Column(c - s.C1 + dc).Width = from.Column(c).Width;
                    break;
                case XlPasteType.xlPasteValues:
                case XlPasteType.xlPasteValuesAndNumberFormats:
                case XlPasteType.xlPasteFormulas:
                case XlPasteType.xlPasteFormulasAndNumberFormats:
                    bool formulas = what == XlPasteType.xlPasteFormulas || what == XlPasteType.xlPasteFormulasAndNumberFormats;
                    bool numberFormats = what == XlPasteType.xlPasteValuesAndNumberFormats || what == XlPasteType.xlPasteFormulasAndNumberFormats;
                    // Only source cells with content are written. Excel's value and formula pastes
                    // also clear the target cells under blank source cells unless SkipBlanks is
                    // set.
                    foreach (var cell in s.On(from).CellsUsed(XLCellsUsedOptions.Contents).ToList())
                    {
                        var to = WS.Cell(cell.Address.RowNumber - s.R1 + dr, cell.Address.ColumnNumber - s.C1 + dc);
                        if (formulas && cell.HasFormula) to.FormulaR1C1 = cell.FormulaR1C1;
                        else SetCell(to, CellValue(cell, true));
                        if (numberFormats) to.Style.NumberFormat = cell.Style.NumberFormat;
                    }
                    break;
                case XlPasteType.xlPasteFormats:
                    // Only source cells that carry formats are copied. Target cells under
                    // unformatted source cells keep their own format here, where Excel gives them
                    // the source's default format.
                    foreach (var cell in s.On(from).CellsUsed(XLCellsUsedOptions.AllFormats).ToList())
                        WS.Cell(cell.Address.RowNumber - s.R1 + dr, cell.Address.ColumnNumber - s.C1 + dc).Style = cell.Style;
                    foreach (var m in from.MergedRanges.Select(Area.Of).Where(m => m.Intersect(s).Equals(m)).ToList())
                        WS.Range(m.R1 - s.R1 + dr, m.C1 - s.C1 + dc, m.R2 - s.R1 + dr, m.C2 - s.C1 + dc).Merge();
                    if (s.WholeRows)
                        foreach (var row in from.Rows().Where(x => x.RowNumber() >= s.R1 && x.RowNumber() <= s.R2 && x.Height != from.RowHeight).ToList())
                            WS.Row(row.RowNumber() - s.R1 + dr).Height = row.Height;
                    break;
                case XlPasteType.xlPasteComments:
                    // The source comment's text is added to whatever comment the target cell
                    // already has. Excel replaces the target's comment instead.
                    foreach (var cell in s.On(from).CellsUsed(XLCellsUsedOptions.Comments).Where(x => x.HasComment).ToList())
                        WS.Cell(cell.Address.RowNumber - s.R1 + dr, cell.Address.ColumnNumber - s.C1 + dc).Comment.AddText(cell.Comment.Text);
                    break;
                default:
                    // Paste types not named above, such as all except borders or validation, paste
                    // everything here, as xlPasteAll does.
                    if (src.WS == WS && s.Intersect(new Area(dr, dc, Math.Min(Area.MaxRows, dr + s.Rows - 1), Math.Min(Area.MaxCols, dc + s.Cols - 1))).HasValue)
                    {
                        var tmp = new XLWorkbook().AddWorksheet("copy");
                        CopyBlock(from, s, tmp, s.R1, s.C1);
                        from = tmp;
                    }
                    CopyBlock(from, s, WS, dr, dc);
                    break;
            }
            Changed();
            return true;
        }

        /// <summary>Deletes whole rows or columns, or the cells with the others shifted up (xlShiftUp,
        /// the default) or left (xlShiftToLeft).</summary>
        public dynamic Delete(object Shift = null)
        {
            foreach (var a in areas.OrderByDescending(x => x.R1).ThenByDescending(x => x.C1))
            {
                if (a.WholeRows) WS.Rows(a.R1, a.R2).Delete();
                else if (a.WholeCols) WS.Columns(a.C1, a.C2).Delete();
                else
                {
                    bool left = Util.Given(Shift) ? Convert.ToInt32(Shift) == (int)XlDeleteShiftDirection.xlShiftToLeft : a.Rows > a.Cols;
                    a.On(WS).Delete(left ? XLShiftDeletedCells.ShiftCellsLeft : XLShiftDeletedCells.ShiftCellsUp);
                }
                bool up = a.WholeRows || !a.WholeCols && !(Util.Given(Shift) ? Convert.ToInt32(Shift) == (int)XlDeleteShiftDirection.xlShiftToLeft : a.Rows > a.Cols);
                if (up) sheet.AddShift(true, a.R1, -a.Rows, a.C1, a.C2);
                else sheet.AddShift(false, a.C1, -a.Cols, a.R1, a.R2);
            }
            Changed();
            return true;
        }

        /// <summary>Fills the cells of Destination outside this range with this range's cells, repeated
        /// down (or across) as Excel copies them; a series is not extended here, it is copied.</summary>
        public dynamic AutoFill(Range Destination, XlAutoFillType Type = XlAutoFillType.xlFillDefault)
        {
            // Excel requires Destination to include this range and fails otherwise. This method
            // makes no such check.
            Area s = A, d = Destination.A;
            var tmp = new XLWorkbook().AddWorksheet("fill");
            CopyBlock(WS, s, tmp, s.R1, s.C1);
            bool down = d.Cols == s.Cols || d.Rows != s.Rows;
            for (int r = d.R1; r <= d.R2; r++)
                for (int c = d.C1; c <= d.C2; c++)
                {
                    if (s.Contains(r, c)) continue;
                    int sr = down ? s.R1 + Mod(r - s.R1, s.Rows) : s.R1 + (r - d.R1) % s.Rows;
                    int sc = down ? s.C1 + (c - d.C1) % s.Cols : s.C1 + Mod(c - s.C1, s.Cols);
                    var source = tmp.Cell(sr, sc);
                    var target = WS.Cell(r, c);
                    target.Clear(XLClearOptions.All);
                    if (Type == XlAutoFillType.xlFillValues) SetCell(target, CellValue(source, true));
                    else if (Type == XlAutoFillType.xlFillFormats) target.Style = source.Style;
                    else target.CopyFrom(source);
                }
            Changed();
            return true;
        }

        private static int Mod(int a, int n) => ((a % n) + n) % n;

        /// <summary>A line round the outside of each area.</summary>
        public dynamic BorderAround(object LineStyle = null, XlBorderWeight Weight = XlBorderWeight.xlThin, XlColorIndex ColorIndex = XlColorIndex.xlColorIndexAutomatic, object Color = null)
            => BorderAround2(LineStyle, Weight, ColorIndex, Color);

        public dynamic BorderAround2(object LineStyle = null, XlBorderWeight Weight = XlBorderWeight.xlThin, XlColorIndex ColorIndex = XlColorIndex.xlColorIndexAutomatic, object Color = null, object ThemeColor = null)
        {
            var edges = new Border(this, new[] { XlBordersIndex.xlEdgeLeft, XlBordersIndex.xlEdgeTop, XlBordersIndex.xlEdgeBottom, XlBordersIndex.xlEdgeRight });
            edges.LineStyle = Util.Given(LineStyle) ? LineStyle : (object)XlLineStyle.xlContinuous;
            edges.Weight = Weight;
            if (Util.Given(Color)) edges.Color = Color;
            else if ((int)ColorIndex > 0) edges.ColorIndex = (int)ColorIndex;
            return true;
        }

        /// <summary>The cells of the range (its rows or columns for Rows / Columns), row by row.</summary>
        public IEnumerator GetEnumerator()
        {
            foreach (var a in areas)
            {
                if (kind == RangeKind.Rows)
                    for (int r = a.R1; r <= a.R2; r++) yield return new Range(sheet, new Area(r, a.C1, r, a.C2), RangeKind.Rows);
                else if (kind == RangeKind.Columns)
                    for (int c = a.C1; c <= a.C2; c++) yield return new Range(sheet, new Area(a.R1, c, a.R2, c), RangeKind.Columns);
                else
                    for (int r = a.R1; r <= a.R2; r++)
                        for (int c = a.C1; c <= a.C2; c++) yield return new Range(sheet, r, c);
            }
        }
        #endregion

        internal Range IntersectWith(Range other)
        {
            if (other == null) return null;
            if (other.sheet != sheet) throw new COMException("Intersect of ranges on different sheets");
            var list = new List<Area>();
            foreach (var a in areas)
                foreach (var b in other.areas)
                {
                    var i = a.Intersect(b);
                    if (i.HasValue) list.Add(i.Value);
                }
            return list.Count == 0 ? null : new Range(sheet, list.ToArray(), RangeKind.Normal);
        }
    }

    /// <summary>The Address[RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo] property;
    /// read without arguments it converts to the absolute A1 address string.</summary>
    public sealed class AddressIndexer
    {
        private readonly Range range;
        internal AddressIndexer(Range range) { this.range = range; }

        public string this[object RowAbsolute = null, object ColumnAbsolute = null, object ReferenceStyle = null, object External = null, object RelativeTo = null]
            => range.get_Address(RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo);

        public static implicit operator string(AddressIndexer a) => a?.range.get_Address();
        public override string ToString() => range.get_Address();
        public override bool Equals(object obj) => obj is AddressIndexer a ? a.ToString() == ToString() : obj is string s && s == ToString();
        public override int GetHashCode() => ToString().GetHashCode();
    }

    public class Areas : IEnumerable
    {
        private readonly List<Range> list;
        internal Areas(List<Range> list) { this.list = list; }
        public int Count => list.Count;
        public Range Item(int Index) => list[Index - 1];
        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    /// <summary>Fill colour of the cells (Excel colour value: red + green*256 + blue*65536); a
    /// negative value (xlNone, xlColorIndexNone) removes the fill.</summary>
    public class Interior
    {
        private readonly Range range;
        internal Interior(Range range) { this.range = range; }

        private IXLFill First => range.sheet.XL.Cell(range.Row, range.Column).Style.Fill;

        private void SetFill(Action<IXLFill> set)
        {
            foreach (var a in range.areas) set(a.On(range.sheet.XL).Style.Fill);
            range.Changed();
        }

        /// <summary>Palette index of the fill (Excel's 56 colours); xlColorIndexNone (-4142) for none.</summary>
        public dynamic ColorIndex
        {
            get
            {
                var fill = First;
                if (fill.PatternType == XLFillPatternValues.None) return (int)XlColorIndex.xlColorIndexNone;
                return XlColors.IndexOf(XlColors.FromXL(fill.BackgroundColor, XlColors.White));
            }
            set
            {
                int i = Convert.ToInt32(value);
                if (i < 1) SetFill(f => f.PatternType = XLFillPatternValues.None);
                else
                {
                    var c = XlColors.ToXL(XlColors.FromIndex(i));
                    SetFill(f => { f.PatternType = XLFillPatternValues.Solid; f.BackgroundColor = c; });
                }
            }
        }

        /// <summary>xlPatternSolid (1) or xlPatternNone (-4142); other patterns read as solid.</summary>
        public dynamic Pattern
        {
            get => First.PatternType == XLFillPatternValues.None ? (int)XlPattern.xlPatternNone : (int)XlPattern.xlPatternSolid;
            set
            {
                int p = Convert.ToInt32(value);
                SetFill(f => f.PatternType = p == (int)XlPattern.xlPatternNone ? XLFillPatternValues.None : XLFillPatternValues.Solid);
            }
        }

        /// <summary>Lightens (positive, towards white) or darkens (negative) the fill colour by the
        /// given fraction; the cells keep the resulting colour, so it reads back as 0.</summary>
        public dynamic TintAndShade
        {
            get => 0.0;
            set
            {
                double t = Math.Max(-1, Math.Min(1, Convert.ToDouble(value)));
                int Tint(int c) => (int)Math.Round(t >= 0 ? c + (255 - c) * t : c * (1 + t));
                foreach (var a in range.areas)
                {
                    var fill = range.sheet.XL.Cell(a.R1, a.C1).Style.Fill;
                    if (fill.PatternType == XLFillPatternValues.None) continue;
                    int v = XlColors.FromXL(fill.BackgroundColor, XlColors.White);
                    a.On(range.sheet.XL).Style.Fill.BackgroundColor = XLColor.FromArgb(Tint(v & 0xFF), Tint((v >> 8) & 0xFF), Tint((v >> 16) & 0xFF));
                }
                range.Changed();
            }
        }

        public dynamic Color
        {
            get
            {
                var fill = range.sheet.XL.Cell(range.Row, range.Column).Style.Fill;
                // A theme or indexed fill colour reads as white here. Excel gives the RGB value of
                // the colour the cell shows.
                if (fill.PatternType == XLFillPatternValues.None || fill.BackgroundColor.ColorType != XLColorType.Color) return 16777215.0;
                var c = fill.BackgroundColor.Color;
                return (double)(c.R + c.G * 256 + c.B * 65536);
            }
            set
            {
                int v = XlColors.ToInt(value);
                if (v < 0) { SetFill(f => f.PatternType = XLFillPatternValues.None); return; }
                foreach (var a in range.areas)
                    a.On(range.sheet.XL).Style.Fill.BackgroundColor = XLColor.FromArgb(v & 0xFF, (v >> 8) & 0xFF, (v >> 16) & 0xFF);
                range.Changed();
            }
        }
    }

    /// <summary>Data validation of the top-left cell (ClosedXML data validations of the sheet);
    /// reading it throws when the cell has none, as in Excel. Add, Modify and Delete act on every cell
    /// of the range.</summary>
    public class Validation
    {
        private readonly Range range;
        internal Validation(Range range) { this.range = range; }

        private IXLDataValidation Existing
        {
            get
            {
                var cell = range.sheet.XL.Cell(range.Row, range.Column);
                if (!cell.HasDataValidation) throw new COMException("Application-defined or object-defined error");
                return cell.DataValidation;
            }
        }

        public XlDVType Type
        {
            get
            {
                switch (Existing.AllowedValues)
                {
                    case XLAllowedValues.WholeNumber: return XlDVType.xlValidateWholeNumber;
                    case XLAllowedValues.Decimal: return XlDVType.xlValidateDecimal;
                    case XLAllowedValues.List: return XlDVType.xlValidateList;
                    case XLAllowedValues.Date: return XlDVType.xlValidateDate;
                    case XLAllowedValues.Time: return XlDVType.xlValidateTime;
                    case XLAllowedValues.TextLength: return XlDVType.xlValidateTextLength;
                    case XLAllowedValues.Custom: return XlDVType.xlValidateCustom;
                    default: return XlDVType.xlValidateInputOnly;
                }
            }
        }

        /// <summary>A list reads as its items ("a,b,c") or as its source formula ("=Sheet!$A$1:$A$9",
        /// "=Name"); other types read their first value. Set: the same forms.</summary>
        public string Formula1
        {
            get
            {
                var dv = Existing;
                string v = dv.AllowedValues == XLAllowedValues.List || dv.AllowedValues == XLAllowedValues.Custom ? dv.Value : dv.MinValue;
                return ToFormula(v);
            }
            set
            {
                var dv = Existing;
                if (dv.AllowedValues == XLAllowedValues.List || dv.AllowedValues == XLAllowedValues.Custom) dv.Value = FromFormula(value, dv.AllowedValues == XLAllowedValues.List);
                else dv.MinValue = FromFormula(value, false);
                range.Changed();
            }
        }

        public string Formula2 => ToFormula(Existing.MaxValue);

        public bool InCellDropdown { get => Existing.InCellDropdown; set => Existing.InCellDropdown = value; }
        public bool IgnoreBlank { get => Existing.IgnoreBlanks; set => Existing.IgnoreBlanks = value; }

        private static string ToFormula(string v)
        {
            if (string.IsNullOrEmpty(v)) return v ?? string.Empty;
            if (v.Length >= 2 && v[0] == '"' && v[v.Length - 1] == '"') return v.Substring(1, v.Length - 2).Replace("\"\"", "\"");
            if (double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out _)) return v;
            return "=" + v;
        }

        private static string FromFormula(object f, bool list)
        {
            string s = Convert.ToString(f, CultureInfo.InvariantCulture) ?? string.Empty;
            if (s.StartsWith("=")) return s.Substring(1);
            return list ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
        }

        /// <summary>Adds a validation to the cells (they must have none, as in Excel).</summary>
        public void Add(XlDVType Type, object AlertStyle = null, object Operator = null, object Formula1 = null, object Formula2 = null)
        {
            foreach (var a in range.areas)
            {
                var r = a.On(range.sheet.XL);
                if (r.Cells().Any(c => c.HasDataValidation)) throw new COMException("Application-defined or object-defined error");
                var dv = r.SetDataValidation();
                Fill(dv, Type, AlertStyle, Operator, Formula1, Formula2);
            }
            range.Changed();
        }

        /// <summary>Changes the validation of the cells; arguments left out keep their value.</summary>
        public void Modify(object Type = null, object AlertStyle = null, object Operator = null, object Formula1 = null, object Formula2 = null)
        {
            var dv = Existing;
            var type = Util.Given(Type) ? (XlDVType)Convert.ToInt32(Type) : this.Type;
            Fill(dv, type, AlertStyle, Operator, Util.Given(Formula1) ? Formula1 : this.Formula1, Formula2);
            range.Changed();
        }

        private static void Fill(IXLDataValidation dv, XlDVType type, object alertStyle, object op, object formula1, object formula2)
        {
            switch (type)
            {
                case XlDVType.xlValidateWholeNumber: dv.AllowedValues = XLAllowedValues.WholeNumber; break;
                case XlDVType.xlValidateDecimal: dv.AllowedValues = XLAllowedValues.Decimal; break;
                case XlDVType.xlValidateList: dv.AllowedValues = XLAllowedValues.List; break;
                case XlDVType.xlValidateDate: dv.AllowedValues = XLAllowedValues.Date; break;
                case XlDVType.xlValidateTime: dv.AllowedValues = XLAllowedValues.Time; break;
                case XlDVType.xlValidateTextLength: dv.AllowedValues = XLAllowedValues.TextLength; break;
                case XlDVType.xlValidateCustom: dv.AllowedValues = XLAllowedValues.Custom; break;
                default: dv.AllowedValues = XLAllowedValues.AnyValue; break;
            }
            if (Util.Given(alertStyle))
                switch ((XlDVAlertStyle)Convert.ToInt32(alertStyle))
                {
                    case XlDVAlertStyle.xlValidAlertWarning: dv.ErrorStyle = XLErrorStyle.Warning; break;
                    case XlDVAlertStyle.xlValidAlertInformation: dv.ErrorStyle = XLErrorStyle.Information; break;
                    default: dv.ErrorStyle = XLErrorStyle.Stop; break;
                }
            if (Util.Given(op))
            {
                var ops = new[] { XLOperator.Between, XLOperator.NotBetween, XLOperator.EqualTo, XLOperator.NotEqualTo, XLOperator.GreaterThan,
                                  XLOperator.LessThan, XLOperator.EqualOrGreaterThan, XLOperator.EqualOrLessThan };
                int n = Convert.ToInt32(op);
                if (n >= 1 && n <= 8) dv.Operator = ops[n - 1];
            }
            bool listOrCustom = type == XlDVType.xlValidateList || type == XlDVType.xlValidateCustom;
            if (Util.Given(formula1))
            {
                if (listOrCustom) dv.Value = FromFormula(formula1, type == XlDVType.xlValidateList);
                else dv.MinValue = FromFormula(formula1, false);
            }
            if (Util.Given(formula2) && !listOrCustom) dv.MaxValue = FromFormula(formula2, false);
        }

        /// <summary>Removes validation from the range's cells; validations reaching beyond it keep the rest.</summary>
        public void Delete()
        {
            var ws = range.sheet.XL;
            foreach (var a in range.areas)
                foreach (var dv in ws.DataValidations.ToList())
                    foreach (var r in dv.Ranges.ToList())
                    {
                        Area b = Area.Of(r);
                        Area? i = b.Intersect(a);
                        if (!i.HasValue) continue;
                        dv.RemoveRange(r);
                        Area x = i.Value;
                        if (b.R1 < x.R1) dv.AddRange(ws.Range(b.R1, b.C1, x.R1 - 1, b.C2));
                        if (b.R2 > x.R2) dv.AddRange(ws.Range(x.R2 + 1, b.C1, b.R2, b.C2));
                        if (b.C1 < x.C1) dv.AddRange(ws.Range(x.R1, b.C1, x.R2, x.C1 - 1));
                        if (b.C2 > x.C2) dv.AddRange(ws.Range(x.R1, x.C2 + 1, x.R2, b.C2));
                    }
            range.Changed();
        }

        public int Operator
        {
            get
            {
                var cell = range.sheet.XL.Cell(range.Row, range.Column);
                if (!cell.HasDataValidation) throw new COMException("Application-defined or object-defined error");
                switch (cell.DataValidation.Operator)
                {
                    case XLOperator.NotBetween: return 2;
                    case XLOperator.EqualTo: return 3;
                    case XLOperator.NotEqualTo: return 4;
                    case XLOperator.GreaterThan: return 5;
                    case XLOperator.LessThan: return 6;
                    case XLOperator.EqualOrGreaterThan: return 7;
                    case XLOperator.EqualOrLessThan: return 8;
                    default: return 1;
                }
            }
        }
    }
}
