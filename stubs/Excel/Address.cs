// Stand-in for the Excel object model on a machine without Excel (no COM here), backed by ClosedXML:
// rectangular areas and A1-style address parsing/formatting shared by the range members.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    internal struct Area
    {
        public const int MaxRows = 1048576, MaxCols = 16384;
        public readonly int R1, C1, R2, C2;
        public static readonly Area Sheet = new Area(1, 1, MaxRows, MaxCols);

        public Area(int r1, int c1, int r2, int c2)
        {
            if (r1 < 1 || c1 < 1 || r2 > MaxRows || c2 > MaxCols || r2 < r1 || c2 < c1)
                throw new COMException("Exception from HRESULT: 0x800A03EC (range outside the sheet)");
            R1 = r1; C1 = c1; R2 = r2; C2 = c2;
        }

        public static Area Of(IXLRangeBase r) => new Area(r.RangeAddress.FirstAddress.RowNumber, r.RangeAddress.FirstAddress.ColumnNumber,
                                                          r.RangeAddress.LastAddress.RowNumber, r.RangeAddress.LastAddress.ColumnNumber);

        public int Rows => R2 - R1 + 1;
        public int Cols => C2 - C1 + 1;
        public bool WholeRows => C1 == 1 && C2 == MaxCols;
        public bool WholeCols => R1 == 1 && R2 == MaxRows;
        public bool Contains(int r, int c) => r >= R1 && r <= R2 && c >= C1 && c <= C2;

        public Area? Intersect(Area o)
        {
            int r1 = Math.Max(R1, o.R1), c1 = Math.Max(C1, o.C1), r2 = Math.Min(R2, o.R2), c2 = Math.Min(C2, o.C2);
            return r1 <= r2 && c1 <= c2 ? new Area(r1, c1, r2, c2) : (Area?)null;
        }

        public IXLRange On(IXLWorksheet ws) => ws.Range(R1, C1, R2, C2);
    }

    internal static class Addr
    {
        private static readonly Regex rxEnd = new Regex(@"^(\$?)([A-Za-z]{1,3})?(\$?)(\d{1,7})?$");

        public static int ColumnNumber(string letters)
        {
            int n = 0;
            foreach (char ch in letters.ToUpperInvariant()) n = n * 26 + (ch - 'A' + 1);
            return n;
        }

        public static string ColumnLetters(int col)
        {
            var sb = new StringBuilder();
            for (; col > 0; col = (col - 1) / 26) sb.Insert(0, (char)('A' + (col - 1) % 26));
            return sb.ToString();
        }

        /// <summary>"A1", "$A$1", "A1:C3", "A:C", "1:3" (no sheet part) to an area, or null.</summary>
        public static Area? ParseArea(string s)
        {
            s = s.Trim();
            string[] parts = s.Split(':');
            if (parts.Length > 2 || parts[0].Length == 0) return null;
            var ends = new List<(int? r, int? c)>();
            foreach (var p in parts)
            {
                var m = rxEnd.Match(p.Trim());
                if (!m.Success || (!m.Groups[2].Success && !m.Groups[4].Success)) return null;
                int? c = m.Groups[2].Success ? ColumnNumber(m.Groups[2].Value) : (int?)null;
                int? r = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : (int?)null;
                if (c > Area.MaxCols || r > Area.MaxRows || r == 0) return null;
                ends.Add((r, c));
            }
            var a = ends[0];
            var b = ends.Count > 1 ? ends[1] : ends[0];
            if (a.r.HasValue && a.c.HasValue && b.r.HasValue && b.c.HasValue)
                return new Area(Math.Min(a.r.Value, b.r.Value), Math.Min(a.c.Value, b.c.Value), Math.Max(a.r.Value, b.r.Value), Math.Max(a.c.Value, b.c.Value));
            if (ends.Count == 2 && !a.c.HasValue && !b.c.HasValue)   // 1:3
                return new Area(Math.Min(a.r.Value, b.r.Value), 1, Math.Max(a.r.Value, b.r.Value), Area.MaxCols);
            if (ends.Count == 2 && !a.r.HasValue && !b.r.HasValue)   // A:C
                return new Area(1, Math.Min(a.c.Value, b.c.Value), Area.MaxRows, Math.Max(a.c.Value, b.c.Value));
            return null;
        }

        /// <summary>Splits at commas outside quotes.</summary>
        public static List<string> SplitUnion(string address)
        {
            var list = new List<string>();
            bool quoted = false;
            int start = 0;
            for (int i = 0; i < address.Length; i++)
            {
                if (address[i] == '\'') quoted = !quoted;
                else if (address[i] == ',' && !quoted) { list.Add(address.Substring(start, i - start)); start = i + 1; }
            }
            list.Add(address.Substring(start));
            return list;
        }

        /// <summary>"[Book]Sheet!A1" or "'Sheet 1'!A1" into book, sheet and reference (null when absent).</summary>
        public static void SplitQualified(string part, out string book, out string sheet, out string reference)
        {
            book = sheet = null;
            part = part.Trim();
            int bang = -1;
            bool quoted = false;
            for (int i = 0; i < part.Length; i++)
            {
                if (part[i] == '\'') quoted = !quoted;
                else if (part[i] == '!' && !quoted) bang = i;
            }
            reference = bang < 0 ? part : part.Substring(bang + 1);
            if (bang < 0) return;
            string prefix = part.Substring(0, bang);
            if (prefix.Length >= 2 && prefix[0] == '\'' && prefix[prefix.Length - 1] == '\'')
                prefix = prefix.Substring(1, prefix.Length - 2).Replace("''", "'");
            int lb = prefix.IndexOf('['), rb = prefix.IndexOf(']');
            if (lb >= 0 && rb > lb)
            {
                book = prefix.Substring(lb + 1, rb - lb - 1);
                prefix = prefix.Substring(rb + 1);
            }
            sheet = prefix;
        }

        /// <summary>The sheet that an application-level address names, or the default sheet.</summary>
        public static Worksheet SheetOf(Application app, string address, Worksheet fallback)
        {
            address = address.TrimStart('=');
            SplitQualified(SplitUnion(address)[0], out string book, out string sheet, out string reference);
            Workbook wb = book != null ? app.Workbooks[book] : fallback?.Book;
            if (wb == null) return fallback;
            if (sheet != null) return (Worksheet)wb.Worksheets[sheet];
            // A workbook-level defined name resolves on the sheet it refers to.
            if (ParseArea(reference) == null && (fallback == null || !fallback.XL.NamedRanges.Contains(reference.Trim()))
                && wb.XL.NamedRanges.TryGetValue(reference.Trim(), out IXLNamedRange nr) && nr.Ranges.Any())
                return wb.Wrap(nr.Ranges.First().Worksheet);
            return fallback;
        }

        /// <summary>An address on this sheet: A1 references, unions, sheet-qualified parts (which must
        /// name this sheet), or a defined name of the workbook.</summary>
        public static Range Resolve(Worksheet ws, string address)
        {
            address = address.Trim().TrimStart('=');
            var areas = new List<Area>();
            foreach (string part in SplitUnion(address))
            {
                SplitQualified(part, out string book, out string sheet, out string reference);
                if (sheet != null && !string.Equals(sheet, ws.Name, StringComparison.OrdinalIgnoreCase))
                    throw new COMException("Exception from HRESULT: 0x800A03EC (address on another sheet: " + part + ")");
                Area? a = ParseArea(reference);
                if (a.HasValue) { areas.Add(a.Value); continue; }
                var named = FindName(ws, reference.Trim());
                if (named == null) throw new COMException("Exception from HRESULT: 0x800A03EC (bad address '" + part + "')");
                areas.AddRange(named.areas);
            }
            return new Range(ws, areas.ToArray(), RangeKind.Normal);
        }

        private static Range FindName(Worksheet ws, string name)
        {
            IXLNamedRange nr = null;
            if (!ws.XL.NamedRanges.TryGetValue(name, out nr) && !ws.Book.XL.NamedRanges.TryGetValue(name, out nr)) return null;
            var ranges = nr.Ranges.ToList();
            if (ranges.Count == 0) return null;
            var sheet = ws.Book.Wrap(ranges[0].Worksheet);
            if (sheet != ws) throw new COMException("Exception from HRESULT: 0x800A03EC (name '" + name + "' is on another sheet)");
            return new Range(ws, ranges.Select(Area.Of).ToArray(), RangeKind.Normal);
        }

        public static string QuoteSheet(string name)
        {
            bool plain = Regex.IsMatch(name, @"^[A-Za-z_][A-Za-z0-9_.]*$") && ParseArea(name) == null;
            return plain ? name : "'" + name.Replace("'", "''") + "'";
        }

        public static string Format(Area a, bool rowAbs, bool colAbs, bool r1c1, int baseRow, int baseCol)
        {
            if (r1c1)
            {
                string R(int r) => rowAbs ? "R" + r : (r == baseRow ? "R" : "R[" + (r - baseRow) + "]");
                string C(int c) => colAbs ? "C" + c : (c == baseCol ? "C" : "C[" + (c - baseCol) + "]");
                if (a.WholeRows) return a.Rows == 1 ? R(a.R1) : R(a.R1) + ":" + R(a.R2);
                if (a.WholeCols) return a.Cols == 1 ? C(a.C1) : C(a.C1) + ":" + C(a.C2);
                string first = R(a.R1) + C(a.C1);
                return a.Rows == 1 && a.Cols == 1 ? first : first + ":" + R(a.R2) + C(a.C2);
            }
            string rp = rowAbs ? "$" : "", cp = colAbs ? "$" : "";
            if (a.WholeRows) return rp + a.R1 + ":" + rp + a.R2;
            if (a.WholeCols) return cp + ColumnLetters(a.C1) + ":" + cp + ColumnLetters(a.C2);
            string tl = cp + ColumnLetters(a.C1) + rp + a.R1;
            return a.Rows == 1 && a.Cols == 1 ? tl : tl + ":" + cp + ColumnLetters(a.C2) + rp + a.R2;
        }
    }
}
