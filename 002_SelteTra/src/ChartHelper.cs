using System;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;

namespace SelteTra
{
    /// <summary>
    /// Reaches the parts of a chart that ShowCharts formats. Each method hands the part to the
    /// action only when it exists and releases it afterwards; a part the chart lacks (no title, no
    /// leader lines) or one the host refuses is skipped without an error.
    /// </summary>
    static class ChartHelper
    {
        public static void GetChartTitle(Chart chart, Action<ChartTitle> action)
        {
            if (chart != null && chart.HasTitle) use(() => chart.ChartTitle, action);
        }

        public static void GetTitleFormat(ChartTitle title, Action<ChartFormat> action)
        {
            if (title != null) use(() => title.Format, action);
        }

        public static void GetLegend(Chart chart, Action<Legend> action)
        {
            if (chart != null && chart.HasLegend) use(() => chart.Legend, action);
        }

        public static void GetLegendFormat(Legend legend, Action<ChartFormat> action)
        {
            if (legend != null) use(() => legend.Format, action);
        }

        public static void GetSeriesFormat(Series series, Action<ChartFormat> action)
        {
            if (series != null) use(() => series.Format, action);
        }

        public static void GetLeaderLines(Series series, Action<LeaderLines> action)
        {
            if (series != null && series.HasLeaderLines) use(() => series.LeaderLines, action);
        }

        public static void GetLeaderLinesFormat(LeaderLines leaderLines, Action<ChartFormat> action)
        {
            if (leaderLines != null) use(() => leaderLines.Format, action);
        }

        public static void GetDataLabelsFormat(DataLabels dataLabels, Action<ChartFormat> action)
        {
            if (dataLabels != null) use(() => dataLabels.Format, action);
        }

        public static void GetPointFormat(Point point, Action<ChartFormat> action)
        {
            if (point != null) use(() => point.Format, action);
        }

        /// <summary>
        /// The text of a format: its text frame, the frame's whole text and that text's font.
        /// </summary>
        public static void GetFormatAppearance(ChartFormat format, Action<TextFrame2, TextRange2, Font2> action)
        {
            if (format == null) return;
            use(() => format.TextFrame2, textFrame =>
                use(() => textFrame.TextRange, range =>
                    use(() => range.Font, font => action(textFrame, range, font))));
        }

        private static void use<T>(Func<T> get, Action<T> action) where T : class
        {
            T part = null;
            try
            {
                part = get();
            }
            catch (Exception)
            {
            }
            if (part != null)
            {
                try
                {
                    action(part);
                }
                finally
                {
                    Marshal.ReleaseComObject(part);
                }
            }
        }
    }
}
