// Stand-in for the Excel object model on a machine without Excel (no COM here), backed by ClosedXML:
// the formatting objects a range hands out (font, borders, characters of a cell, conditional
// formats), a sheet's outline and page setup, and Excel's colour values and 56-colour palette.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>Excel colour values (red + green*256 + blue*65536) and ColorIndex (Excel's default
    /// palette of 56 colours) to and from ClosedXML colours.</summary>
    internal static class XlColors
    {
        public const int White = 16777215;

        private static readonly int[] paletteRgb =
        {
            0x000000, 0xFFFFFF, 0xFF0000, 0x00FF00, 0x0000FF, 0xFFFF00, 0xFF00FF, 0x00FFFF,
            0x800000, 0x008000, 0x000080, 0x808000, 0x800080, 0x008080, 0xC0C0C0, 0x808080,
            0x9999FF, 0x993366, 0xFFFFCC, 0xCCFFFF, 0x660066, 0xFF8080, 0x0066CC, 0xCCCCFF,
            0x000080, 0xFF00FF, 0xFFFF00, 0x00FFFF, 0x800080, 0x800000, 0x008080, 0x0000FF,
            0x00CCFF, 0xCCFFFF, 0xCCFFCC, 0xFFFF99, 0x99CCFF, 0xFF99CC, 0xCC99FF, 0xFFCC99,
            0x3366FF, 0x33CCCC, 0x99CC00, 0xFFCC00, 0xFF9900, 0xFF6600, 0x666699, 0x969696,
            0x003366, 0x339966, 0x003300, 0x333300, 0x993300, 0x993366, 0x333399, 0x333333,
        };

        /// <summary>ColorIndex 1..56 to an Excel colour value.</summary>
        public static int FromIndex(int index)
        {
            if (index < 1 || index > 56) throw new COMException("Unable to set the ColorIndex property: " + index);
            int rgb = paletteRgb[index - 1];
            return ((rgb >> 16) & 0xFF) + (rgb & 0xFF00) + ((rgb & 0xFF) << 16);
        }

        /// <summary>The palette entry nearest to an Excel colour value, as Excel reports ColorIndex.</summary>
        public static int IndexOf(int color)
        {
            int best = 1;
            long bestDistance = long.MaxValue;
            for (int i = 1; i <= 56; i++)
            {
                int p = FromIndex(i);
                long dr = (p & 0xFF) - (color & 0xFF), dg = ((p >> 8) & 0xFF) - ((color >> 8) & 0xFF), db = ((p >> 16) & 0xFF) - ((color >> 16) & 0xFF);
                long d = dr * dr + dg * dg + db * db;
                if (d < bestDistance) { best = i; bestDistance = d; }
                if (d == 0) break;
            }
            return best;
        }

        public static XLColor ToXL(int color) => XLColor.FromArgb(color & 0xFF, (color >> 8) & 0xFF, (color >> 16) & 0xFF);

        /// <summary>An Excel colour value; automatic (theme, system) colours read as fallback.</summary>
        public static int FromXL(XLColor c, int fallback)
        {
            if (c == null) return fallback;
            if (c.ColorType == XLColorType.Color)
            {
                var d = c.Color;
                return d.A == 0 && d.R == 0 && d.G == 0 && d.B == 0 ? fallback : d.R + d.G * 256 + d.B * 65536;
            }
            if (c.ColorType == XLColorType.Indexed && c.Indexed >= 8 && c.Indexed < 64) return FromIndex(c.Indexed - 7);
            // Theme and system colours, and indexed ones outside 8..63, end here as the fallback.
            // Excel resolves a theme colour to its RGB value instead, so in this stub a font in a
            // theme colour reads 0 (black) through Font.Color, while Excel gives the theme's
            // colour.
            return fallback;
        }

        /// <summary>A colour given as an Excel value, an XlColorIndex/ColorIndex or a System.Drawing.Color.</summary>
        public static int ToInt(object value)
        {
            if (value is System.Drawing.Color d) return d.R + d.G * 256 + d.B * 65536;
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The font of a range (its cells' styles) or of some characters of a cell (rich text).
    /// Read from the first cell or run; written to all of them.</summary>
    public class Font
    {
        private readonly Func<IEnumerable<IXLFontBase>> fonts;
        private readonly Action onChange;

        internal Font(Func<IEnumerable<IXLFontBase>> fonts, Action onChange = null)
        {
            this.fonts = fonts;
            this.onChange = onChange;
        }

        /// <summary>
        /// Only the first cell or run is read. For a range whose cells differ, Bold, Italic, Name,
        /// Size and the rest give the first cell's value in this stub. Excel gives a null variant
        /// there, which arrives in .NET as DBNull.
        /// </summary>
        private IXLFontBase First => fonts().FirstOrDefault();

        private void Set(Action<IXLFontBase> set)
        {
            foreach (var f in fonts()) set(f);
            onChange?.Invoke();
        }

        public dynamic Bold { get => First?.Bold ?? false; set => Set(f => f.Bold = Convert.ToBoolean(value)); }
        public dynamic Italic { get => First?.Italic ?? false; set => Set(f => f.Italic = Convert.ToBoolean(value)); }
        public dynamic Strikethrough { get => First?.Strikethrough ?? false; set => Set(f => f.Strikethrough = Convert.ToBoolean(value)); }
        public dynamic Size { get => First?.FontSize ?? 11.0; set => Set(f => f.FontSize = Convert.ToDouble(value)); }
        public dynamic Name { get => First?.FontName; set => Set(f => f.FontName = Convert.ToString(value)); }

        /// <summary>xlUnderlineStyleNone (-4142), Single (2), Double (-4119), SingleAccounting (4), DoubleAccounting (5).</summary>
        public dynamic Underline
        {
            get
            {
                switch (First?.Underline ?? XLFontUnderlineValues.None)
                {
                    case XLFontUnderlineValues.Single: return (int)XlUnderlineStyle.xlUnderlineStyleSingle;
                    case XLFontUnderlineValues.Double: return (int)XlUnderlineStyle.xlUnderlineStyleDouble;
                    case XLFontUnderlineValues.SingleAccounting: return (int)XlUnderlineStyle.xlUnderlineStyleSingleAccounting;
                    case XLFontUnderlineValues.DoubleAccounting: return (int)XlUnderlineStyle.xlUnderlineStyleDoubleAccounting;
                    default: return (int)XlUnderlineStyle.xlUnderlineStyleNone;
                }
            }
            set
            {
                XLFontUnderlineValues u;
                switch (value is bool b ? (b ? 2 : -4142) : Convert.ToInt32(value))
                {
                    case 2: u = XLFontUnderlineValues.Single; break;
                    case -4119: u = XLFontUnderlineValues.Double; break;
                    case 4: u = XLFontUnderlineValues.SingleAccounting; break;
                    case 5: u = XLFontUnderlineValues.DoubleAccounting; break;
                    default: u = XLFontUnderlineValues.None; break;
                }
                Set(f => f.Underline = u);
            }
        }

        /// <summary>Excel colour value; an automatic font colour reads as black.</summary>
        public dynamic Color
        {
            get => (double)XlColors.FromXL(First?.FontColor, 0);
            set { var c = XlColors.ToXL(XlColors.ToInt(value)); Set(f => f.FontColor = c); }
        }

        /// <summary>Palette index; xlColorIndexAutomatic (-4105) for the automatic colour.</summary>
        public dynamic ColorIndex
        {
            get
            {
                var c = First?.FontColor;
                if (c == null || c.ColorType == XLColorType.Theme || (c.ColorType == XLColorType.Indexed && c.Indexed == 64)) return (int)XlColorIndex.xlColorIndexAutomatic;
                return XlColors.IndexOf(XlColors.FromXL(c, 0));
            }
            set
            {
                int i = Convert.ToInt32(value);
                var c = i < 1 ? XLColor.FromIndex(64) : XlColors.ToXL(XlColors.FromIndex(i));
                Set(f => f.FontColor = c);
            }
        }

        /// <summary>"Regular", "Bold", "Italic" or "Bold Italic".</summary>
        public dynamic FontStyle
        {
            get
            {
                var f = First;
                bool b = f?.Bold ?? false, i = f?.Italic ?? false;
                return b && i ? "Bold Italic" : b ? "Bold" : i ? "Italic" : "Regular";
            }
            set
            {
                string s = Convert.ToString(value) ?? string.Empty;
                bool b = s.IndexOf("Bold", StringComparison.OrdinalIgnoreCase) >= 0;
                bool i = s.IndexOf("Italic", StringComparison.OrdinalIgnoreCase) >= 0 || s.IndexOf("Oblique", StringComparison.OrdinalIgnoreCase) >= 0;
                Set(f => { f.Bold = b; f.Italic = i; });
            }
        }
    }

    /// <summary>The borders of a range; set through the collection, every edge and inside line
    /// of the range takes the value, as in Excel.</summary>
    public class Borders : IEnumerable
    {
        private static readonly XlBordersIndex[] all =
        {
            XlBordersIndex.xlEdgeLeft, XlBordersIndex.xlEdgeTop, XlBordersIndex.xlEdgeBottom, XlBordersIndex.xlEdgeRight,
            XlBordersIndex.xlInsideVertical, XlBordersIndex.xlInsideHorizontal,
        };

        private readonly Range range;
        internal Borders(Range range) { this.range = range; }

        public Border this[XlBordersIndex Index] => new Border(range, new[] { Index });
        public int Count => all.Length;

        private Border All => new Border(range, all);

        public dynamic LineStyle { get => All.LineStyle; set => All.LineStyle = value; }
        public dynamic Weight { get => All.Weight; set => All.Weight = value; }
        public dynamic Color { get => All.Color; set => All.Color = value; }
        public dynamic ColorIndex { get => All.ColorIndex; set => All.ColorIndex = value; }

        public IEnumerator GetEnumerator() => all.Select(i => this[i]).ToList().GetEnumerator();
    }

    /// <summary>One border line (or several, set together) of every area of a range; a line keeps
    /// its style (LineStyle with Weight) and colour in the cells' ClosedXML styles.</summary>
    public class Border
    {
        private readonly Range range;
        private readonly XlBordersIndex[] edges;
        internal Border(Range range, XlBordersIndex[] edges) { this.range = range; this.edges = edges; }

        private IXLWorksheet WS => range.sheet.XL;

        /// <summary>Each cell border that makes up the edge, with the side of the cell it is on.</summary>
        private IEnumerable<(IXLBorder border, XlBordersIndex side)> Lines()
        {
            foreach (var a in range.areas)
                foreach (var edge in edges)
                {
                    switch (edge)
                    {
                        case XlBordersIndex.xlEdgeLeft: yield return (WS.Range(a.R1, a.C1, a.R2, a.C1).Style.Border, edge); break;
                        case XlBordersIndex.xlEdgeRight: yield return (WS.Range(a.R1, a.C2, a.R2, a.C2).Style.Border, edge); break;
                        case XlBordersIndex.xlEdgeTop: yield return (WS.Range(a.R1, a.C1, a.R1, a.C2).Style.Border, edge); break;
                        case XlBordersIndex.xlEdgeBottom: yield return (WS.Range(a.R2, a.C1, a.R2, a.C2).Style.Border, edge); break;
                        case XlBordersIndex.xlInsideVertical:
                            if (a.Cols > 1) yield return (WS.Range(a.R1, a.C1, a.R2, a.C2 - 1).Style.Border, XlBordersIndex.xlEdgeRight);
                            break;
                        case XlBordersIndex.xlInsideHorizontal:
                            if (a.Rows > 1) yield return (WS.Range(a.R1, a.C1, a.R2 - 1, a.C2).Style.Border, XlBordersIndex.xlEdgeBottom);
                            break;
                        case XlBordersIndex.xlDiagonalDown:
                        case XlBordersIndex.xlDiagonalUp:
                            yield return (a.On(WS).Style.Border, edge);
                            break;
                    }
                }
        }

        private static XLBorderStyleValues GetStyle(IXLBorder b, XlBordersIndex side)
        {
            switch (side)
            {
                case XlBordersIndex.xlEdgeLeft: return b.LeftBorder;
                case XlBordersIndex.xlEdgeRight: return b.RightBorder;
                case XlBordersIndex.xlEdgeTop: return b.TopBorder;
                case XlBordersIndex.xlEdgeBottom: return b.BottomBorder;
                default: return b.DiagonalBorder;
            }
        }

        private static XLColor GetColor(IXLBorder b, XlBordersIndex side)
        {
            switch (side)
            {
                case XlBordersIndex.xlEdgeLeft: return b.LeftBorderColor;
                case XlBordersIndex.xlEdgeRight: return b.RightBorderColor;
                case XlBordersIndex.xlEdgeTop: return b.TopBorderColor;
                case XlBordersIndex.xlEdgeBottom: return b.BottomBorderColor;
                default: return b.DiagonalBorderColor;
            }
        }

        private void SetStyle(XLBorderStyleValues style)
        {
            foreach (var (b, side) in Lines().ToList())
                switch (side)
                {
                    case XlBordersIndex.xlEdgeLeft: b.LeftBorder = style; break;
                    case XlBordersIndex.xlEdgeRight: b.RightBorder = style; break;
                    case XlBordersIndex.xlEdgeTop: b.TopBorder = style; break;
                    case XlBordersIndex.xlEdgeBottom: b.BottomBorder = style; break;
                    case XlBordersIndex.xlDiagonalDown: b.DiagonalDown = style != XLBorderStyleValues.None; b.DiagonalBorder = style; break;
                    case XlBordersIndex.xlDiagonalUp: b.DiagonalUp = style != XLBorderStyleValues.None; b.DiagonalBorder = style; break;
                }
            range.Changed();
        }

        private void SetColor(XLColor color)
        {
            foreach (var (b, side) in Lines().ToList())
                switch (side)
                {
                    case XlBordersIndex.xlEdgeLeft: b.LeftBorderColor = color; break;
                    case XlBordersIndex.xlEdgeRight: b.RightBorderColor = color; break;
                    case XlBordersIndex.xlEdgeTop: b.TopBorderColor = color; break;
                    case XlBordersIndex.xlEdgeBottom: b.BottomBorderColor = color; break;
                    default: b.DiagonalBorderColor = color; break;
                }
            // A colour given to a border without a line draws a thin continuous line, as in Excel.
            foreach (var (b, side) in Lines().ToList())
                if (GetStyle(b, side) == XLBorderStyleValues.None) SetStyleOne(b, side, XLBorderStyleValues.Thin);
            range.Changed();
        }

        private static void SetStyleOne(IXLBorder b, XlBordersIndex side, XLBorderStyleValues style)
        {
            switch (side)
            {
                case XlBordersIndex.xlEdgeLeft: b.LeftBorder = style; break;
                case XlBordersIndex.xlEdgeRight: b.RightBorder = style; break;
                case XlBordersIndex.xlEdgeTop: b.TopBorder = style; break;
                case XlBordersIndex.xlEdgeBottom: b.BottomBorder = style; break;
                default: b.DiagonalBorder = style; break;
            }
        }

        /// <summary>
        /// Only the first line is read (first area, first listed edge). So Borders.LineStyle,
        /// Weight and Color over edges that differ give that one line's value in this stub, where
        /// Excel returns a null variant.
        /// </summary>
        private XLBorderStyleValues Current
        {
            get
            {
                var first = Lines().FirstOrDefault();
                return first.border == null ? XLBorderStyleValues.None : GetStyle(first.border, first.side);
            }
        }

        /// <summary>XlLineStyle; xlLineStyleNone (-4142) removes the line.</summary>
        public dynamic LineStyle
        {
            get
            {
                switch (Current)
                {
                    case XLBorderStyleValues.None: return (int)XlLineStyle.xlLineStyleNone;
                    case XLBorderStyleValues.Dashed:
                    case XLBorderStyleValues.MediumDashed: return (int)XlLineStyle.xlDash;
                    case XLBorderStyleValues.DashDot:
                    case XLBorderStyleValues.MediumDashDot: return (int)XlLineStyle.xlDashDot;
                    case XLBorderStyleValues.DashDotDot:
                    case XLBorderStyleValues.MediumDashDotDot: return (int)XlLineStyle.xlDashDotDot;
                    case XLBorderStyleValues.Dotted: return (int)XlLineStyle.xlDot;
                    case XLBorderStyleValues.Double: return (int)XlLineStyle.xlDouble;
                    case XLBorderStyleValues.SlantDashDot: return (int)XlLineStyle.xlSlantDashDot;
                    default: return (int)XlLineStyle.xlContinuous;
                }
            }
            set
            {
                XLBorderStyleValues s;
                switch ((XlLineStyle)Convert.ToInt32(value))
                {
                    case XlLineStyle.xlContinuous: s = Weighted(XLBorderStyleValues.Thin); break;
                    case XlLineStyle.xlDash: s = XLBorderStyleValues.Dashed; break;
                    case XlLineStyle.xlDashDot: s = XLBorderStyleValues.DashDot; break;
                    case XlLineStyle.xlDashDotDot: s = XLBorderStyleValues.DashDotDot; break;
                    case XlLineStyle.xlDot: s = XLBorderStyleValues.Dotted; break;
                    case XlLineStyle.xlDouble: s = XLBorderStyleValues.Double; break;
                    case XlLineStyle.xlSlantDashDot: s = XLBorderStyleValues.SlantDashDot; break;
                    default: s = XLBorderStyleValues.None; break;
                }
                SetStyle(s);
            }
        }

        /// <summary>A continuous line keeps the weight it has (thin for a cell without one).</summary>
        private XLBorderStyleValues Weighted(XLBorderStyleValues fallback)
        {
            var c = Current;
            return c == XLBorderStyleValues.Hair || c == XLBorderStyleValues.Medium || c == XLBorderStyleValues.Thick ? c : fallback;
        }

        /// <summary>XlBorderWeight: xlHairline 1, xlThin 2, xlMedium -4138, xlThick 4.</summary>
        public dynamic Weight
        {
            get
            {
                switch (Current)
                {
                    case XLBorderStyleValues.Hair: return (int)XlBorderWeight.xlHairline;
                    case XLBorderStyleValues.Medium:
                    case XLBorderStyleValues.MediumDashDot:
                    case XLBorderStyleValues.MediumDashDotDot:
                    case XLBorderStyleValues.MediumDashed: return (int)XlBorderWeight.xlMedium;
                    case XLBorderStyleValues.Thick: return (int)XlBorderWeight.xlThick;
                    default: return (int)XlBorderWeight.xlThin;
                }
            }
            set
            {
                var c = Current;
                bool continuous = c == XLBorderStyleValues.None || c == XLBorderStyleValues.Thin || c == XLBorderStyleValues.Hair
                               || c == XLBorderStyleValues.Medium || c == XLBorderStyleValues.Thick;
                // A dashed, dotted, double or slant line ignores Weight in this stub. Excel
                // applies it: for example, xlMedium on an xlDash line gives a medium dashed line.
                if (!continuous) return;
                switch ((XlBorderWeight)Convert.ToInt32(value))
                {
                    case XlBorderWeight.xlHairline: SetStyle(XLBorderStyleValues.Hair); break;
                    case XlBorderWeight.xlMedium: SetStyle(XLBorderStyleValues.Medium); break;
                    case XlBorderWeight.xlThick: SetStyle(XLBorderStyleValues.Thick); break;
                    default: SetStyle(XLBorderStyleValues.Thin); break;
                }
            }
        }

        public dynamic Color
        {
            get
            {
                var first = Lines().FirstOrDefault();
                return (double)(first.border == null ? 0 : XlColors.FromXL(GetColor(first.border, first.side), 0));
            }
            set => SetColor(XlColors.ToXL(XlColors.ToInt(value)));
        }

        public dynamic ColorIndex
        {
            get => XlColors.IndexOf((int)Color);
            set
            {
                int i = Convert.ToInt32(value);
                SetColor(i < 1 ? XLColor.FromIndex(64) : XlColors.ToXL(XlColors.FromIndex(i)));
            }
        }
    }

    /// <summary>Characters[Start, Length] of one cell's text; Font formats that part as rich text.</summary>
    public class Characters
    {
        private readonly Range cell;
        private readonly object start, length;
        internal Characters(Range cell, object start, object length) { this.cell = cell; this.start = start; this.length = length; }

        private IEnumerable<IXLFontBase> Runs()
        {
            var c = cell.sheet.XL.Cell(cell.Row, cell.Column);
            if (c.HasFormula) return Enumerable.Empty<IXLFontBase>();
            string text = c.GetString();
            if (text.Length == 0) return Enumerable.Empty<IXLFontBase>();
            int s = Util.Given(start) ? Math.Max(1, Convert.ToInt32(start)) : 1;
            if (s > text.Length) return Enumerable.Empty<IXLFontBase>();
            int n = Util.Given(length) ? Math.Min(Convert.ToInt32(length), text.Length - s + 1) : text.Length - s + 1;
            if (n <= 0) return Enumerable.Empty<IXLFontBase>();
            var rich = c.RichText;
            return rich.Substring(s - 1, n).Cast<IXLFontBase>().ToList();
        }

        public Font Font => new Font(Runs, cell.Changed);

        public string Text
        {
            get
            {
                string text = cell.sheet.XL.Cell(cell.Row, cell.Column).GetString();
                int s = Util.Given(start) ? Math.Max(1, Convert.ToInt32(start)) : 1;
                if (s > text.Length) return string.Empty;
                int n = Util.Given(length) ? Math.Min(Convert.ToInt32(length), text.Length - s + 1) : text.Length - s + 1;
                return text.Substring(s - 1, Math.Max(0, n));
            }
        }

        public int Count => Text.Length;
    }

    /// <summary>Conditional formats of a range, kept as ClosedXML conditional formats of its sheet.</summary>
    public class FormatConditions : IEnumerable
    {
        private readonly Range range;
        internal FormatConditions(Range range) { this.range = range; }

        private List<IXLConditionalFormat> Mine()
        {
            return range.sheet.XL.ConditionalFormats
                .Where(cf => cf.Ranges.Any(r => range.areas.Any(a => Area.Of(r).Intersect(a).HasValue)))
                .ToList();
        }

        public int Count => Mine().Count;

        public FormatCondition Item(object Index)
        {
            var list = Mine();
            int n = Convert.ToInt32(Index);
            if (n < 1 || n > list.Count) throw new COMException("The index into the specified collection is out of bounds.");
            return new FormatCondition(range, list[n - 1]);
        }

        /// <summary>xlCellValue with an operator and Formula1 (Formula2 for between), or xlExpression
        /// with a formula; other types are not kept here. The new condition is returned to be formatted.</summary>
        public dynamic Add(XlFormatConditionType Type, object Operator = null, object Formula1 = null, object Formula2 = null,
            object String = null, object TextOperator = null, object DateOperator = null, object ScopeType = null)
        {
            IXLConditionalFormat cf = null;
            foreach (var a in range.areas)
            {
                // Each area gets its own ClosedXML conditional format, and only the first is
                // returned. For a multi-area range, formatting or deleting the returned condition
                // touches just the first area in this stub, while Excel makes one condition
                // covering all the areas.
                var f = a.On(range.sheet.XL).AddConditionalFormat();
                string f1 = FormulaText(Formula1), f2 = FormulaText(Formula2);
                switch (Type)
                {
                    case XlFormatConditionType.xlCellValue:
                        switch (Util.Given(Operator) ? (XlFormatConditionOperator)Convert.ToInt32(Operator) : XlFormatConditionOperator.xlBetween)
                        {
                            case XlFormatConditionOperator.xlBetween: f.WhenBetween(f1, f2); break;
                            case XlFormatConditionOperator.xlNotBetween: f.WhenNotBetween(f1, f2); break;
                            case XlFormatConditionOperator.xlEqual: f.WhenEquals(f1); break;
                            case XlFormatConditionOperator.xlNotEqual: f.WhenNotEquals(f1); break;
                            case XlFormatConditionOperator.xlGreater: f.WhenGreaterThan(f1); break;
                            case XlFormatConditionOperator.xlLess: f.WhenLessThan(f1); break;
                            case XlFormatConditionOperator.xlGreaterEqual: f.WhenEqualOrGreaterThan(f1); break;
                            case XlFormatConditionOperator.xlLessEqual: f.WhenEqualOrLessThan(f1); break;
                        }
                        break;
                    case XlFormatConditionType.xlExpression:
                        f.WhenIsTrue(f1);
                        break;
                    // Types other than xlCellValue and xlExpression throw here, and String,
                    // TextOperator, DateOperator and ScopeType are ignored. Excel uses those
                    // arguments to add xlTextString, xlTimePeriod and xlBlanksCondition
                    // conditions.
                    default:
                        throw new COMException("Conditional format type " + Type + " is not supported here");
                }
                cf = cf ?? f;
            }
            range.Changed();
            return new FormatCondition(range, cf);
        }

        /// <summary>A formula ("=...") stays a formula; other text becomes a quoted string, numbers stay numbers.</summary>
        private static string FormulaText(object v)
        {
            if (!Util.Given(v)) return string.Empty;
            if (v is string s)
            {
                if (s.StartsWith("=")) return s.Substring(1);
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _)) return s;
                return "\"" + s.Replace("\"", "\"\"") + "\"";
            }
            if (v is bool b) return b ? "TRUE" : "FALSE";
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        public void Delete()
        {
            foreach (var cf in Mine()) range.sheet.XL.ConditionalFormats.Remove(x => x == cf);
            range.Changed();
        }

        public IEnumerator GetEnumerator() => Mine().Select(cf => new FormatCondition(range, cf)).ToList().GetEnumerator();
    }

    /// <summary>One conditional format; its Interior and Font write the format's own style.</summary>
    public class FormatCondition
    {
        private readonly Range range;
        internal readonly IXLConditionalFormat cf;
        internal FormatCondition(Range range, IXLConditionalFormat cf) { this.range = range; this.cf = cf; }

        public Font Font => new Font(() => new IXLFontBase[] { cf.Style.Font }, range.Changed);
        public ConditionInterior Interior => new ConditionInterior(this);

        public void Delete()
        {
            range.sheet.XL.ConditionalFormats.Remove(x => x == cf);
            range.Changed();
        }
    }

    /// <summary>The fill of a conditional format.</summary>
    public class ConditionInterior
    {
        private readonly FormatCondition condition;
        internal ConditionInterior(FormatCondition condition) { this.condition = condition; }

        public dynamic Color
        {
            get => (double)XlColors.FromXL(condition.cf.Style.Fill.BackgroundColor, XlColors.White);
            set
            {
                var fill = condition.cf.Style.Fill;
                fill.PatternType = XLFillPatternValues.Solid;
                fill.BackgroundColor = XlColors.ToXL(XlColors.ToInt(value));
            }
        }
    }

    /// <summary>Where the summary rows and columns of the sheet's outline sit.</summary>
    public class Outline
    {
        private readonly IXLWorksheet ws;
        internal Outline(IXLWorksheet ws) { this.ws = ws; }

        public XlSummaryRow SummaryRow
        {
            get => ws.Outline.SummaryVLocation == XLOutlineSummaryVLocation.Top ? XlSummaryRow.xlSummaryAbove : XlSummaryRow.xlSummaryBelow;
            set => ws.Outline.SummaryVLocation = value == XlSummaryRow.xlSummaryAbove ? XLOutlineSummaryVLocation.Top : XLOutlineSummaryVLocation.Bottom;
        }

        public XlSummaryColumn SummaryColumn
        {
            get => ws.Outline.SummaryHLocation == XLOutlineSummaryHLocation.Left ? XlSummaryColumn.xlSummaryOnLeft : XlSummaryColumn.xlSummaryOnRight;
            set => ws.Outline.SummaryHLocation = value == XlSummaryColumn.xlSummaryOnLeft ? XLOutlineSummaryHLocation.Left : XLOutlineSummaryHLocation.Right;
        }

        /// <summary>Shows the outline down to RowLevels / ColumnLevels: deeper rows and columns are
        /// hidden, the others shown.</summary>
        public dynamic ShowLevels(object RowLevels = null, object ColumnLevels = null)
        {
            if (Util.Given(RowLevels))
            {
                int n = Convert.ToInt32(RowLevels);
                foreach (var row in ws.Rows().Where(r => r.OutlineLevel > 0).ToList())
                    if (row.OutlineLevel >= n) row.Hide(); else row.Unhide();
            }
            if (Util.Given(ColumnLevels))
            {
                int n = Convert.ToInt32(ColumnLevels);
                foreach (var col in ws.Columns().Where(c => c.OutlineLevel > 0).ToList())
                    if (col.OutlineLevel >= n) col.Hide(); else col.Unhide();
            }
            return true;
        }
    }

    /// <summary>Headers and footers are the sheet's own (ClosedXML, saved with the book); the other
    /// print settings that the callers name are plain state, there is no printer here.</summary>
    public class PageSetup
    {
        private readonly IXLWorksheet ws;
        internal PageSetup(IXLWorksheet ws) { this.ws = ws; }

        private static string Get(IXLHFItem item) => item.GetText(XLHFOccurrence.OddPages);

        private static void Set(IXLHFItem item, string text)
        {
            // Odd, even and first-page texts are cleared and written alike. Excel's LeftHeader,
            // CenterFooter and the like change only the default (odd-page) text and keep the
            // EvenPage and FirstPage headers and footers as they were.
            item.Clear(XLHFOccurrence.AllPages);
            if (!string.IsNullOrEmpty(text)) item.AddText(text, XLHFOccurrence.AllPages);
        }

        public string LeftHeader { get => Get(ws.PageSetup.Header.Left); set => Set(ws.PageSetup.Header.Left, value); }
        public string CenterHeader { get => Get(ws.PageSetup.Header.Center); set => Set(ws.PageSetup.Header.Center, value); }
        public string RightHeader { get => Get(ws.PageSetup.Header.Right); set => Set(ws.PageSetup.Header.Right, value); }
        public string LeftFooter { get => Get(ws.PageSetup.Footer.Left); set => Set(ws.PageSetup.Footer.Left, value); }
        public string CenterFooter { get => Get(ws.PageSetup.Footer.Center); set => Set(ws.PageSetup.Footer.Center, value); }
        public string RightFooter { get => Get(ws.PageSetup.Footer.Right); set => Set(ws.PageSetup.Footer.Right, value); }
    }
}
