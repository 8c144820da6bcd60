using System;
using System.Collections.Generic;
using System.Linq;

namespace SelteTra
{
    /// <summary>
    /// A span of worksheet columns, 1-based From to To (one column when both are the same), made
    /// from numbers or from letters such as "AU".
    /// </summary>
    public class ColumnIndex
    {
        public int From { get; private set; }
        public int To { get; private set; }

        public ColumnIndex(int from, int to)
        {
            From = Math.Min(from, to);
            To = Math.Max(from, to);
        }

        public ColumnIndex(int column) : this(column, column) { }

        public ColumnIndex(string letter) : this(FromLetter(letter)) { }

        public ColumnIndex(string from, string to) : this(FromLetter(from), FromLetter(to)) { }

        public bool Contains(int column)
        {
            return column >= From && column <= To;
        }

        /// <summary>
        /// "A" is 1, "Z" 26, "AA" 27; a leading "$" is ignored.
        /// </summary>
        public static int FromLetter(string letter)
        {
            int n = 0;
            foreach (char ch in letter.Trim().TrimStart('$').ToUpperInvariant())
                n = n * 26 + (ch - 'A' + 1);
            return n;
        }

        public static string ToLetter(int column)
        {
            return ExcelHelper.ColumnIndexToColumnLetter(column);
        }

        public override string ToString()
        {
            return From == To ? ToLetter(From) : ToLetter(From) + ":" + ToLetter(To);
        }
    }

    /// <summary>
    /// A list of column spans built with Add, e.g. new ColumnChain("CF").Add("CL", "CM").
    /// </summary>
    public class ColumnChain
    {
        private readonly List<ColumnIndex> columns = new List<ColumnIndex>();

        public ColumnChain(string letter)
        {
            Add(letter);
        }

        public ColumnChain(string from, string to)
        {
            Add(from, to);
        }

        public ColumnChain Add(string letter)
        {
            columns.Add(new ColumnIndex(letter));
            return this;
        }

        public ColumnChain Add(string from, string to)
        {
            columns.Add(new ColumnIndex(from, to));
            return this;
        }

        public bool Contains(int column)
        {
            return columns.Any(c => c.Contains(column));
        }
    }

    /// <summary>
    /// The separator columns between the sections of the Assessment sheet. Placed from what the
    /// callers say of their neighbours: the test-of-design result BP is S8.From - 1, the
    /// test-of-operating-effectiveness result BY is S9.From - 1, the remediation priority CE is
    /// S10.From - 1 (it takes "N/A" or the failed result), the overall statuses CQ and CV are
    /// S11.From + 3 and S12.From + 3, CR is S11.From + 4, and the overall status cells CU9:CV9 are
    /// S12.From + 2 and + 3. The key control, S2.From + 3, lies past the principles Z:AP and off
    /// the inherent risk AS:AT.
    /// </summary>
    static class Separator
    {
        public static readonly ColumnIndex S1 = new ColumnIndex("C");
        public static readonly ColumnIndex S2 = new ColumnIndex("AO");
        public static readonly ColumnIndex S3 = new ColumnIndex("AW");
        public static readonly ColumnIndex S4 = new ColumnIndex("AZ");
        public static readonly ColumnIndex S5 = new ColumnIndex("BD");
        public static readonly ColumnIndex S6 = new ColumnIndex("BK");
        public static readonly ColumnIndex S7 = new ColumnIndex("BM");
        public static readonly ColumnIndex S8 = new ColumnIndex("BQ");
        public static readonly ColumnIndex S9 = new ColumnIndex("BZ");
        public static readonly ColumnIndex S10 = new ColumnIndex("CF");
        public static readonly ColumnIndex S11 = new ColumnIndex("CN");
        public static readonly ColumnIndex S12 = new ColumnIndex("CS");
    }

    /// <summary>
    /// Excel colour index values (the workbook palette) that the sheet handlers fill cells with.
    /// </summary>
    static class GRCColor
    {
        public const int Black = 1;
        public const int Red = 3;
        public const int Green = 4;
        public const int Yellow = 6;
        public const int Grey = 15;
        public const int Grey1 = 15;
        public const int Grey2 = 48;
        public const int Grey3 = 16;
        public const int Orange = 45;
    }

    /// <summary>
    /// Column letters and values of the in-scope response columns of the Assessment sheet.
    /// </summary>
    static class _PlaybookConstants
    {
        public const string ConstColA = "A";
        public const string ConstColumnS = "S";
        public const string ConstColumnT = "T";
        public const string ConstColumnU = "U";
        public const string ConstColTOEDate = "BZ";
        public const string ConstColOEDate = "CW";
        public const string ConstTODorTODEff = TD.TOD;
    }

    /// <summary>
    /// Values of the on/off workbook properties (GroupMode, ToggleFreeze).
    /// </summary>
    static class Toggle
    {
        public const string On = "On";
        public const string Off = "Off";
    }
}
