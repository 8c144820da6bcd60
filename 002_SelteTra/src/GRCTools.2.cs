/*
 * Builds parts of an Excel report through COM interop. ShowCharts places one 3D pie chart for each
 * ChartParams entry, binds its series to ranges on the report sheet by formula, styles it, and
 * copies fill colours from the label cells onto the slices. GetHeader reads the Assessment block
 * into a label-to-value dictionary. validateHeader checks that dictionary and
 * GetLocalReportFileName builds a path from it. SetQuietMode runs an action with screen updating,
 * events and, if asked, alerts turned off, and restores them afterwards.
 */
using AddinExpress.XL;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace SelteTra
{
    internal partial class GRCTools
    {
        /// <summary>
        /// Each entry is built on its own inside ForEach, so a return in the lambda moves on to the
        /// next entry. An exception from the series formula or sizing steps is not caught here; it
        /// leaves the loop and stops the remaining charts.
        /// </summary>
        internal static void ShowCharts(_Application xlApp, _Worksheet reportSheet, List<ChartParams> charts)
        {
            if (charts == null || charts.Count <= 0) return;
            // Clears any pending cut or copy mode before shapes are added. The finally block
            // clears it again even when a chart throws.
            xlApp.CutCopyMode = 0;

            try
            {
                charts.ForEach(chartParam =>
                {
                    var newShapeRange = ExcelHelper.GetRange(reportSheet, chartParam.CellAddress);
                    // The chart is anchored at the target cell's top-left before that cell is
                    // cleared; a chart whose cell cannot be resolved is skipped and the next built.
                    if (newShapeRange == null) return;
                    Microsoft.Office.Interop.Excel.Shape newShape = reportSheet.Shapes.AddChart(XlChartType.xl3DPie, newShapeRange.Left, newShapeRange.Top);
                    if (newShapeRange != null)
                    {
                        newShapeRange.Clear();
                        Marshal.ReleaseComObject(newShapeRange);
                    }
                    ExcelHelper.GetChart(newShape, chart =>
                    {
                        ExcelHelper.EnumChartSeries(chart, series =>
                        {
                            // Title, LabelsRange and ValuesRange are cell addresses on the report
                            // sheet, each qualified with the quoted sheet name. For sheet Report
                            // with Title B2, labels A3:A6 and values B3:B6, the formula is
                            // =SERIES('Report'!B2,'Report'!A3:A6,'Report'!B3:B6,1).
                            String chartTitleRef = String.Format("'{0}'!{1}", reportSheet.Name, chartParam.Title);
                            String labelsRef = String.Format("'{0}'!{1}", reportSheet.Name, chartParam.LabelsRange);
                            String valuesRef = String.Format("'{0}'!{1}", reportSheet.Name, chartParam.ValuesRange);
                            series.Formula = String.Format("=SERIES({0},{1},{2},1)", chartTitleRef, labelsRef, valuesRef);

                            // Every styling step below shares this one try. The first failure logs
                            // its message and skips the rest of the styling, but slice colouring
                            // and sizing still run.
                            try
                            {
                                // The ratio is unlocked only when both sizes are given, so the
                                // width and height set later can differ. With one or neither size
                                // given it stays locked, and setting one side scales the other.
                                newShape.LockAspectRatio = (chartParam.Width > 0 && chartParam.Height > 0) ? MsoTriState.msoFalse : MsoTriState.msoTrue;
                                Microsoft.Office.Interop.Excel.LineFormat lineFormat = newShape.Line;
                                lineFormat.Weight = 0.5f;
                                Marshal.ReleaseComObject(lineFormat);
                                ChartHelper.GetChartTitle(chart, title => ChartHelper.GetTitleFormat(title, format => ChartHelper.GetFormatAppearance(format, (textFrame, range, font) =>
                                     {
                                         font.Bold = MsoTriState.msoFalse; font.Size = 16; font.Bold = MsoTriState.msoTrue; font.Fill.ForeColor.RGB = 5855577;
                                     })));
                                chart.HasLegend = true;
                                ChartHelper.GetLegend(chart, legend => ChartHelper.GetLegendFormat(legend, format => ChartHelper.GetFormatAppearance(format, (textFrame, range, font) => font.Size = 11)));

                                // The chart has a single pie group, so group 1 is the one whose
                                // first slice is turned to 30 degrees.
                                ChartGroup chartGroup = chart.ChartGroups(1);
                                if (chartGroup != null)
                                {
                                    chartGroup.FirstSliceAngle = 30;
                                    Marshal.ReleaseComObject(chartGroup);
                                }
                                ChartHelper.GetSeriesFormat(series, format =>
                                {
                                    Microsoft.Office.Interop.Excel.ThreeDFormat threeFormat = format.ThreeD;
                                    threeFormat.BevelTopType = MsoBevelType.msoBevelCircle;
                                    threeFormat.BevelTopInset = 6;
                                    threeFormat.BevelTopDepth = 6;
                                    Marshal.ReleaseComObject(threeFormat);
                                });
                                ChartHelper.GetLeaderLines(series, leaderlines =>
                                    ChartHelper.GetLeaderLinesFormat(leaderlines, format =>
                                    {
                                        Microsoft.Office.Interop.Excel.LineFormat leaderlineFormat = format.Line;
                                        leaderlineFormat.Weight = 0.5f;
                                        Marshal.ReleaseComObject(leaderlineFormat);
                                    })
                                );
                                series.ApplyDataLabels(XlDataLabelsType.xlDataLabelsShowLabelAndPercent);
                                series.Explosion = 9;
                                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod;
                                // Fetches the series' DataLabels collection by late-bound
                                // invocation. A result that isn't a DataLabels skips the label
                                // formatting.
                                DataLabels dataLabels = series.GetType().InvokeMember("DataLabels", flags, null, series, null) as DataLabels;
                                if (dataLabels != null)
                                {
                                    dataLabels.AutoText = true;
                                    dataLabels.Position = XlDataLabelPosition.xlLabelPositionOutsideEnd;
                                    ChartHelper.GetDataLabelsFormat(dataLabels, format => ChartHelper.GetFormatAppearance(format, (textFrame, range, font) =>
                                    {
                                        // Adds a field tied to the labels range to the label text,
                                        // with the 7 passed through as given. The font size is
                                        // then applied to the same text range.
                                        range.GetType().InvokeMember("InsertChartField", flags, null, range, new object[] { 7, labelsRef });
                                        font.Size = 12;
                                    }));
                                    Marshal.ReleaseComObject(dataLabels);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.AddMessage("Get Chart.DataLabels error: " + ex.Message, false);
                            }

                            // Colours are read from the first column of the labels range, one per
                            // row. colored becomes true if any of those cells has a fill other
                            // than none. With no fill anywhere, the default slice colours stay.
                            int[] colors = null;
                            bool colored = false;
                            ExcelHelper.GetRange(reportSheet, chartParam.LabelsRange, range =>
                            {
                                int rows = range.Rows.Count;
                                colors = new int[rows];
                                for (var rw = 1; rw <= rows; rw++)
                                {
                                    ExcelHelper.GetCellInterior(range, rw, 1, interior =>
                                    {
                                        colors[rw - 1] = Convert.ToInt32(interior.Color);
                                        if ((int)interior.ColorIndex != (int)XlColorIndex.xlColorIndexNone) colored = true;
                                    });
                                }
                            });

                            if (colored)
                            {
                                // Points are matched to rows by position: point 1 takes the first
                                // label row's colour, point 3 the third. With labels A3:A6, the
                                // third slice gets A5's fill colour.
                                int index = 1;
                                ExcelHelper.EnumSeriesPoints(series, point =>
                                {
                                    ChartHelper.GetPointFormat(point, format =>
                                    {
                                        Microsoft.Office.Interop.Excel.FillFormat fillFormat = format.Fill;
                                        Microsoft.Office.Interop.Excel.ColorFormat color = fillFormat.ForeColor;
                                        color.RGB = colors[index - 1];
                                        Marshal.ReleaseComObject(color);
                                        Marshal.ReleaseComObject(fillFormat);
                                    });
                                    index++;
                                });
                            }
                        });

                        // Sizing runs after the series callback, and only positive values are
                        // applied. The shape is released here, so nothing may use it after this
                        // point.
                        if (chartParam.Width > 0) newShape.Width = chartParam.Width;
                        if (chartParam.Height > 0) newShape.Height = chartParam.Height;
                        Marshal.ReleaseComObject(newShape);
                    });
                });
            }
            finally
            {
                xlApp.CutCopyMode = 0;
            }
        }

        /// <summary>
        /// Reads C2:I8 on the Assessment sheet, which is 7 rows by 7 columns. Each row's key comes
        /// from column C and its value from column I, the last column. A row with an empty label
        /// gets the key "#" plus its row number, so an empty C8 gives "#7". Add throws on a
        /// repeated label, which ends the read with an exception.
        /// </summary>
        internal static Dictionary<string, string> GetHeader(_Workbook wb)
        {
            Dictionary<string, string> header = new Dictionary<string, string>();
            ExcelHelper.GetWorkSheet(wb, "Assessment", delegate (_Worksheet sheet)
            {
                string _value = null;
                object[,] data = null;
                ExcelHelper.GetRange(sheet, "C2:I8", delegate (Microsoft.Office.Interop.Excel.Range range)
                {
                    data = ExcelHelper.GetValues(range);
                });
                if (data != null)
                {
                    // The value array is indexed from 1, as the bounds of the loop show.
                    for (int rw = 1; rw <= data.GetLength(0); rw++)
                    {
                        string _key = ExcelHelper.ConvertValue<String>(data[rw, 1], null);
                        _value = ExcelHelper.ConvertValue<String>(data[rw, data.GetLength(1)], null);
                        header.Add(string.IsNullOrEmpty(_key) ? "#" + rw.ToString() : _key.Trim(), _value);
                    }
                }
            });
            return header;
        }
        /// <summary>
        /// Only keys containing "entity" or "location" (in any case) are checked, and all other
        /// rows pass. A key containing both words is checked as an entity. The message is shown
        /// once, and false is returned at the first failing row.
        /// </summary>
        internal static bool validateHeader(Dictionary<string, string> header)
        {
            foreach (KeyValuePair<string, string> pair in header)
            {
                bool _validate = true;
                string _data = pair.Value != null ? pair.Value.Trim() : null;
                if (pair.Key.IndexOf("entity", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    _validate = !string.IsNullOrEmpty(_data);

                }
                else if (pair.Key.IndexOf("location", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // Parts are counted, not their content: "US, New York" gives 2 and fails,
                    // while "a,,b" gives 3 and passes.
                    var arr = string.IsNullOrEmpty(_data) ? null : _data.Split(',');
                    // The message asks for three parts, e.g. "US, New York, Manhattan Branch".
                    _validate = arr != null && arr.Length > 2;
                }

                if (_validate == false)
                {
                    MessageBox.Show("The Assessment fields Entity and Location must be completed. Please note that the Location field requires three (3) pieces of information separated by a comma (e.g., US, New York, Manhattan Branch).", "ASSESSMENT AGGREGATION IDENTIFICATION", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return _validate;
                }
            }
            return true;
        }

        internal static string GetLocalReportFileName(_Workbook wb, Dictionary<string, string> header, bool createFolder)
        {
            // The Local Reports folder sits beside the workbook. It is created only when
            // createFolder is set, so with false the returned path may point into a folder that
            // doesn't exist.
            string localReportPath = Path.Combine(wb.Path, "Local Reports");
            if (createFolder && !Directory.Exists(localReportPath)) Directory.CreateDirectory(localReportPath);

            // First throws when no key contains the word, so the header must hold Entity and
            // Location rows, found by case-insensitive match.
            String entity = header.First(item => item.Key.IndexOf("Entity", StringComparison.OrdinalIgnoreCase) >= 0).Value;
            String location = header.First(item => item.Key.IndexOf("Location", StringComparison.OrdinalIgnoreCase) >= 0).Value;
            // "#7" is the key GetHeader gives the seventh header row when its label cell is empty.
            // Its value becomes the name prefix, and it falls back to PB_T0 when that value is
            // empty.
            string PBSNumber = (header.Count > 0) ? header["#7"] : null;
            // Example: PB_T0_Acme_US, New York, Manhattan Branch.xlsx. Entity and location keep
            // their commas and spaces; a character that a file name cannot hold (a slash, say)
            // becomes "-", so the report stays in Local Reports.
            var reportName = string.Format("{0}_{1}_{2}", string.IsNullOrEmpty(PBSNumber) ? "PB_T0" : PBSNumber, entity, location);
            foreach (char c in Path.GetInvalidFileNameChars()) reportName = reportName.Replace(c, '-');
            return Path.Combine(localReportPath, string.Format("{0}.{1}", reportName, "xlsx"));
        }

        /// <summary>
        /// By default screen updating and events are off and alerts are left alone. Each setting is
        /// saved and restored only if this call changed it. The finally block restores them in
        /// reverse order even when the action throws.
        /// </summary>
        public static void SetQuietMode(_Application xlApp, Action action, bool noScreenUpdating = true, bool noEvents = true, bool noDisplayAlerts = false)
        {
            // The saved value matters when calls nest. An inner call saves the outer call's false
            // and puts it back, so the outer call still sees updating off until it finishes.
            bool oldScreenUpdating = true;
            if (noScreenUpdating)
            {
                oldScreenUpdating = xlApp.ScreenUpdating;
                xlApp.ScreenUpdating = false;
            }

            bool oldEnableEvents = true;
            if (noEvents)
            {
                oldEnableEvents = xlApp.EnableEvents;
                xlApp.EnableEvents = false;
            }


            bool oldDisplayAlerts = true;
            if (noDisplayAlerts)
            {
                oldDisplayAlerts = xlApp.DisplayAlerts;
                xlApp.DisplayAlerts = false;
            }


            try
            {
                action();
            }
            finally
            {
                if (noDisplayAlerts) xlApp.DisplayAlerts = oldDisplayAlerts;
                if (noEvents) xlApp.EnableEvents = oldEnableEvents;
                if (noScreenUpdating) xlApp.ScreenUpdating = oldScreenUpdating;
            }

        }
    }

}
