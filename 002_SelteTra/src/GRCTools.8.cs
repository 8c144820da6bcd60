/*
 * Holds the types that turn Excel template rows and option text into settings for filling a
 * destination sheet. RowTemplate.Create reads a row whose first cell is '#' plus a level number
 * and parses each later cell's text into a CellOptions, which is a column letter plus bracketed
 * key=value options. PresetOptions then resolves those options against a source workbook and
 * destination sheet: it loads a 'data' range into the cell, copies a column width, builds a
 * ValueStyle colour map for 'cf' and a FilterInfo for 'fo'. IsFiltered depends on the Data and
 * Filter that PresetOptions sets, so PresetOptions must run first. ReportItem takes a column from
 * a '(Column X)' marker in its description, and Revision parses and orders 'type, id, date'
 * strings, with RevisionComparer giving matching equality for hashed collections.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

using Microsoft.Office.Interop.Excel;

namespace SelteTra
{
    /// <summary>
    /// Enabled starts true in both constructors; the single-argument one leaves ID at 0.
    /// </summary>
    internal class BarState
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }

        public BarState(string name)
        {
            this.Name = name;
            this.Enabled = true;
        }

        public BarState(string name, int id)
        {
            this.ID = id;
            this.Name = name;
            this.Enabled = true;
        }
    }

    internal class ReportItem
    {
        /// <summary>
        /// Captures the word inside a '(Column X)' marker, allowing whitespace after 'Column'; for
        /// example, 'Totals (Column F)' yields 'F'.
        /// </summary>
        static Regex rxColumnId = new Regex(@"\(Column\s+(\w+)\)");
        public readonly string ID;
        public readonly string Name;
        public readonly string Description;         
        /// <summary>
        /// Stays -1 when the description has no '(Column X)' marker.
        /// </summary>
        public readonly int Column = -1;
        public int Tag;
        public bool Enabled = true;
        /// <summary>
        /// The sheet name the same report has in the workbook being updated, when that differs
        /// from ID; null means the same ID.
        /// </summary>
        public string IDOld;

        public ReportItem(string id, string name, string description, int tag)
        {
            this.ID          = id;
            this.Name        = name;
            this.Description = description;
            this.Tag         = tag;

            // description must not be null, since Regex.Match throws ArgumentNullException on a
            // null input.
            var m = rxColumnId.Match(description);
            if (m != null && m.Success && m.Groups != null && m.Groups.Count > 1 )
            {
                var text = m.Groups[1].Value;
                if (!string.IsNullOrEmpty(text))
                {
                    this.Column = ColumnIndex.FromLetter(text);
                }
            }
        }
    }

    internal class ReportName
    {
        public string BookName;
        public string SheetName;

        public ReportName(string bookName, string sheetName)
        {
            this.BookName = bookName;
            this.SheetName = sheetName;
        }
    }

    /// <summary>
    /// Parsed form of one template cell's text, such as "C [width=D, fo='index:1,3']"; Style,
    /// Filter and Data stay null until RowTemplate.PresetOptions fills them.
    /// </summary>
    internal class CellOptions
    {
        /// <summary>
        /// Group 1 is the leading word, taken as the column id, and group 2 is the bracketed part
        /// including the brackets; the greedy .+ runs to the last ']' in the text.
        /// </summary>
        static Regex regex1 = new Regex(@"(\w+)\s*(\[(.+)\])*");
        /// <summary>
        /// Matches key=value where the value is a run of word characters or backticks, or
        /// single-quoted text kept with its quotes; a value containing ':' or ',' therefore has to
        /// be quoted, as in fo='index:1,3'.
        /// </summary>
        static Regex regex2 = new Regex(@"(\w+)\s*=\s*([\w\d`]+|'.+?')");
        public readonly string ColumnID;
        public readonly int Column;
        public ValueStyle Style { get; set; }
        public FilterInfo Filter { get; set; }
        public object[,] Data { get; set; }
        public int ColumnWidth { get; private set; }
        public Dictionary<string, string> Options { get; private set; }

        public CellOptions(string content)
        {
            if (!string.IsNullOrEmpty(content))
            {
                string parameters = null;
                var m = regex1.Match(content);
                if (m != null)
                {                    
                    var ga = m.Groups;
                    if (ga != null)
                    {
                        if (ga.Count > 1)
                        {
                            this.ColumnID = ga[1].Value;
                            this.Column = ColumnIndex.FromLetter(this.ColumnID);
                        }
                        if (ga.Count > 2)
                        {
                            parameters = ga[2].Value;
                        }
                    }                
                }
                if (!string.IsNullOrEmpty(parameters))
                {
                    // For "C [width=D, fo='index:1,3']" this yields width → D and fo →
                    // 'index:1,3', with the quotes included.
                    var mm = regex2.Matches(parameters);
                    if (mm != null)
                    {
                        foreach (Match m2 in mm)
                        {
                            var g = m2.Groups;
                            if (g != null && g.Count > 2)
                            {
                                // Add throws ArgumentException when the same key appears twice in
                                // one cell.
                                this.getOptions().Add(g[1].Value, g[2].Value);
                            }
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Creates the dictionary lazily, so Options stays null for a cell without parameters;
        /// GetOption and EnumOptions both check for that.
        /// </summary>
        Dictionary<string, string> getOptions()
        {
            if (this.Options == null)
            {
                this.Options = new Dictionary<string, string>();
            }
            return this.Options;
        }

        public string GetOption(string key)
        {
            string value = null;
            return this.Options != null && this.Options.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// True only when value equals the first-column entry of Data at a row whose 1-based
        /// position is in Filter.Indexes. For example, Indexes {2} with Data rows A, B, C makes
        /// IsFiltered("B") true and IsFiltered("A") false. Without a filter, indexes or Data it
        /// returns false.
        /// </summary>
        public bool IsFiltered(object value)
        {
            bool res = false;
            if (this.Filter != null && this.Filter.Indexes.Count > 0 && this.Data != null)
            {
                // The loop is 1-based to match the lower bound of arrays Excel returns for a
                // range; only column 1 is compared.
                for (int i = 1; i <= this.Data.GetLength(0); i++)
                {
                    if (this.Filter.Indexes.Contains(i) && object.Equals(this.Data[i, 1], value))
                    {
                        res = true;
                        break;
                    }
                }
            }                
            return res;
        }

        public void EnumOptions(Action<string, string> getOption)
        {
            if (this.Options != null)
            {
                foreach (var kv in this.Options)
                {
                    getOption(kv.Key, kv.Value);
                }
            }
        }
    }

    /// <summary>
    /// Built only through Create; cells holds one CellOptions per column, from the first to the
    /// last non-empty cell after the '#' marker.
    /// </summary>
    internal class RowTemplate
    {
        List<CellOptions> cells;

        public int Row { get; private set; }
        public int Level { get; private set; }
        public int StartColumn { get; private set; }
        public int CellsCount => this.cells != null ? this.cells.Count : 0;
        public object Tag { get; set; }
        public bool HasFilter { get; private set; }

        private RowTemplate()
        {

        }

        public void EnumCells(Action<int, CellOptions> action)
        {
            if (this.cells != null && this.cells.Count > 0)
            {
                for (int i = 0; i < this.cells.Count; i++)
                {
                    // Passes the sheet column number, StartColumn plus the offset, so the first
                    // cell maps to StartColumn itself.
                    action(i + this.StartColumn, this.cells[i]);
                }
            }
        }

        /// <summary>
        /// Works per cell in a fixed order: the 'data' address is read from sourceBook into
        /// opt.Data first, then the other options run, because 'cf' needs the range that first step
        /// fetched.
        /// </summary>
        public void PresetOptions(_Workbook sourceBook, _Worksheet destSheet)
        {
            this.HasFilter = false;
            this.EnumCells((icol, opt) => {
                Microsoft.Office.Interop.Excel.Range dataRange = null;
                // Only the sheet name and address are used; the book part is ignored and the sheet
                // is looked up in sourceBook.
                ExcelHelper.ParseAddress(opt.GetOption("data"), (bookName, sheetName, addr) => {
                    ExcelHelper.GetWorkSheet(sourceBook, sheetName, clSheet => {
                        dataRange = ExcelHelper.GetRange(clSheet, addr);
                    });
                    if (dataRange != null)
                    {
                        opt.Data = ExcelHelper.GetValues(dataRange);
                    }                    
                });

                opt.EnumOptions((key, value) => {
                    // Copies the width of the cell in this template row at the column named by the
                    // option onto destination column icol, then restores Hidden to its value from
                    // before the width was set.
                    if (key == "width")
                    {
                        var columnId = (string)value;
                        if (columnId != null)
                        {
                            ExcelHelper.GetCell(destSheet, this.Row, ColumnIndex.FromLetter(columnId), cell =>
                            {
                                var w = ExcelHelper.GetColumnWidth(cell);
                                ExcelHelper.GetColumn(destSheet, icol, column => {
                                    var hidden = column.Hidden;
                                    ExcelHelper.SetColumnWidth(column, w);
                                    column.Hidden = hidden;
                                });
                            });
                        }
                    }
                    else if (key == "cf")
                    {
                        // A style map is built only for the value 'data', in any case, and only if
                        // the data range was found; ValueStyle reads the range's cell colours
                        // immediately.
                        if (string.Compare(value, "data", true) == 0 && dataRange != null)
                        {
                            opt.Style = new ValueStyle((string)value, dataRange);
                        }                       
                    }
                    else if (key == "fo")
                    {
                        opt.Filter = FilterInfo.Parse(value);
                        // HasFilter becomes true when any cell carries a 'fo' option that parses;
                        // it is reset at the start so a rerun reflects the current options.
                        if (!this.HasFilter && opt.Filter != null)
                        {
                            this.HasFilter = true;
                        }
                    }
                });

                // The COM range is released once the options have run, which is why ValueStyle
                // copies the colours in its constructor rather than keeping the range.
                if (dataRange != null)
                {
                    Marshal.ReleaseComObject(dataRange);
                    dataRange = null;
                }
            });
        }

        /// <summary>
        /// Returns null unless the first cell reads '#' followed by an integer level and at least
        /// one later cell is non-empty.
        /// </summary>
        public static RowTemplate Create(Microsoft.Office.Interop.Excel.Range range)
        {
            RowTemplate res = null;
            int startIndex = 0;
            int count = 0;

            var rowValues = ExcelHelper.GetValues(range);

            if (rowValues != null && rowValues.GetLength(1) >= startIndex)
            {
                var firstCellValue = ExcelHelper.ConvertValue<string>(rowValues[1, 1], null);
                if (firstCellValue != null && firstCellValue.StartsWith("#"))
                {
                    int level = 0;
                    if (int.TryParse(firstCellValue.Substring(1), out level))
                    {
                        // startIndex ends up as the first non-empty cell after the marker and count
                        // as the last, both positions in the row. Blank cells in between still get
                        // a CellOptions with empty content.
                        for (int i = 2; i <= rowValues.GetLength(1); i++)
                        {
                            // The cast requires every cell after the marker to be text or empty; a
                            // numeric cell makes it throw.
                            if (!string.IsNullOrEmpty((string)rowValues[1, i]))
                            {
                                if (startIndex <= 0)
                                {
                                    startIndex = i;
                                }
                                count = i;
                            }
                        }
                        if (startIndex > 0 && count >= startIndex)
                        {
                            res = new RowTemplate();
                            res.Row = range.Row;
                            // Turns the position within the range into a sheet column; for
                            // example, a range starting at column 3 whose first option cell is at
                            // position 3 gives StartColumn 5.
                            res.StartColumn = range.Column + startIndex - 1;
                            res.Level = level;
                            List<CellOptions> temp = new List<CellOptions>();
                            for (int i = startIndex; i <= count; i++)
                            {
                                temp.Add(new CellOptions((string)rowValues[1, i]));
                            }
                            res.cells = temp;
                        }
                    }
                }
            }
            return res;
        }
    }

    internal class StyleInfo
    {
        public int FontColor;
        public int BackColor = 16777215;        
    }

    /// <summary>
    /// Maps each text value in a range to the background and font colours of its cell, looked up
    /// through GetStyle.
    /// </summary>
    internal class ValueStyle
    {
        public readonly string Address;
        private Dictionary<string, StyleInfo> styles;

        public ValueStyle(string addr, Microsoft.Office.Interop.Excel.Range range)
        {
            this.Address = addr;
            this.styles = new Dictionary<string, StyleInfo>();
            ExcelHelper.EnumCells(range, cell =>
            {
                var value = (string)cell.Value2;
                if (value != null)
                {
                    // Empty cells are skipped; Add throws ArgumentException if two cells hold the
                    // same text.
                    this.styles.Add((string)value, new StyleInfo { BackColor = Convert.ToInt32(cell.Interior.Color), FontColor = Convert.ToInt32(cell.Font.Color) });
                }
            });
        }

        public StyleInfo GetStyle(string value)
        {
            StyleInfo res = null;
            // Returns null for an unknown value rather than throwing.
            return this.styles != null && this.styles.TryGetValue(value, out res) ? res : null;
        }

        public void EnumStyles(Action<string, StyleInfo> action)
        {
            if (this.styles != null)
            {
                foreach (var kv in this.styles)
                {
                    action(kv.Key, kv.Value);
                }
            }
        }
    }

    internal class FilterInfo
    {
        /// <summary>
        /// Group 1 is the operator word and group 2 the list after the colon, made of word
        /// characters, digits, spaces and commas.
        /// </summary>
        static Regex regex1 = new Regex(@"(\w+):([\w\d ,]+)");

        public FilterOperator Operator { get; private set; }
        public readonly List<int> Indexes = new List<int>();

        /// <summary>
        /// Returns null when value has no 'word:list' part; for an operator other than 'index' it
        /// returns a FilterInfo with an empty Indexes list. For example, "'index:1, 3'" gives
        /// Indexes [1, 3]; non-numeric items are skipped, and int.TryParse accepts the space before
        /// 3.
        /// </summary>
        public static FilterInfo Parse(string value)
        {
            FilterInfo res = null;
            var m = regex1.Match(value);
            if (m != null && m.Success)
            {
                string op = null;
                string param = null;
                var ga = m.Groups;
                if (ga != null && ga.Count > 1)
                {
                    op = ga.Count > 1 ? ga[1].Value : null;
                    param = ga.Count > 2 ? ga[2].Value : null;
                }
                if (op != null && param != null)
                {
                    res = new FilterInfo();
                    if (op == "index")
                    {
                        var arr = param.Split(new char[] { ',', ';' });
                        foreach (var s in arr)
                        {
                            int val = 0;
                            if (int.TryParse(s, out val))
                            {
                                res.Indexes.Add(val);
                            }
                        }
                    }
                }
            }
            return res;
        }
    }

    internal class Revision : IComparable<Revision>
    {
        static Regex regex = new Regex(@"[,;]");

        public string BookType { get; private set; }
        public string SourceFile { get; set; }
        public string ID { get; private set; }
        public DateTime Date { get; private set; } = DateTime.MinValue;
        public bool UpdateReports { get; set; }

        private Revision()
        {
            
        }

        public Revision(string bookName, string id, DateTime date)
        {
            this.BookType = bookName;
            this.ID = id;
            this.Date = date;
            this.UpdateReports = false;
        }

        /// <summary>
        /// Needs at least three parts split on ',' or ';': book type, id and a yyyyMMdd date. Extra
        /// parts are ignored and fewer give null. A third part in any other form makes ParseExact
        /// throw FormatException. UpdateReports stays false.
        /// </summary>
        public static Revision Parse(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                var cnt = regex.Split(data);
                if (cnt != null && cnt.Length > 2)
                {
                    return new Revision
                    {
                        BookType = cnt[0],
                        ID = cnt[1],
                        Date = DateTime.ParseExact(cnt[2], "yyyyMMdd", CultureInfo.InvariantCulture)
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Orders by BookType ignoring case, then by ID with case, then by Date; a null argument
        /// sorts before this instance.
        /// </summary>
        public int CompareTo(Revision obj)
        {
            if (obj == null)
                return 1;
            var result = string.Compare(this.BookType, obj.BookType, true);
            if (result == 0)
            {
                result = string.Compare(this.ID, obj.ID);
            }
            if (result == 0)
            {
                result = this.Date.CompareTo(obj.Date);
            }
            return result;
        }
    }

    internal class RevisionComparer : IEqualityComparer<Revision>
    {
        public bool Equals(Revision x, Revision y)
        {
            // One or two null arguments always count as unequal.
            if(x == null || y == null)
                return false;
            return x.CompareTo(y) == 0;
        }

        public int GetHashCode(Revision obj)
        {
            if (obj.BookType != null && obj.ID != null)
            {
                // Upper-casing BookType matches the case-insensitive BookType comparison in
                // CompareTo, so revisions that are equal here share a hash when both fields are
                // set. Leaving Date out is consistent, since equal revisions also share a Date.
                return string.Format("{0}_{1}", obj.ID, obj.BookType.ToUpperInvariant()).GetHashCode();
            }                
            // Without both fields this falls back to Revision's own GetHashCode, which Revision
            // does not override, so the hash is per instance.
            return obj.GetHashCode();
        }
    }
}
