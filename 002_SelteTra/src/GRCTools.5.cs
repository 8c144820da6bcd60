/*
 * Works on Excel workbooks through Interop, using small classes whose fields carry state into
 * callbacks that ExcelHelper runs on a sheet, range or cell. Report code renames and lays out a
 * generated report sheet. It then writes the header entries whose keys don't start with "#" to a
 * details sheet and saves the workbook as a local report file; ih, ij and ik chain so that
 * ik.atv.att reaches the application, the source book and that header. Heatmap code turns the
 * impact and likelihood labels of risk rows into list positions and counts them into a 5x5 matrix.
 * Other classes copy a list entry's formatting to a drop-down cell, duplicate assessment rows as
 * new items and number control rows.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;

namespace SelteTra
{
    internal partial class GRCTools
    {
        private sealed partial class ik
        {
            /// <summary>
            /// Acts only on a sheet whose name begins with the report ID; other sheets pass through
            /// unchanged. Protection is lifted first because the rename, layout and chart steps all
            /// change the sheet, and it is not restored here.
            /// </summary>
            internal void PrepareReportSheet(_Worksheet sheet)
            {
                if (sheet.Name.StartsWith(this.reportItem.ID))
                {
                    if (sheet.ProtectContents)
                    {
                        sheet.Unprotect(Missing.Value);
                    }
                    sheet.Name = this.reportItem.Name;
                    string iD = this.reportItem.ID;
                    // These four report IDs get the risk-register layout built from the source
                    // book. Any other report only has the columns of its used range autofitted.
                    if (((iD == "riskregister") || (iD == "rcm_deficiency")) || ((iD == "diagreview_gap") || (iD == "controlscan_gap")))
                    {
                        GRCTools.CreateRiskRegister(this.atv.att.sourceBook, sheet);
                    }
                    else
                    {
                        ExcelHelper.GetUsedRange(sheet, c => { c.EntireColumn.AutoFit(); });
                    }
                    // Charts are drawn only when a non-empty list was collected; null and empty
                    // both skip this step.
                    if ((this.charts != null) && (this.charts.Count > 0))
                    {
                        GRCTools.ShowCharts(this.atv.att.xlApp, sheet, this.charts);
                    }
                    // Leaves B1 active and selected, so the sheet is shown from its top.
                    ExcelHelper.GetRange(sheet, "B1", delegate (Range cell) {
                        cell.Activate();
                        cell.Select();
                        return;
                    });
                }
            }
        }

        /// <summary>
        /// Fills the details sheet of the local report workbook and saves that workbook. parent
        /// supplies the workbook and, through att, the source book and the header dictionary.
        /// </summary>
        private sealed class DetailsSheetBuilder
        {
            public _Worksheet detailsSheet;
            public GRCTools.ij parent;

            /// <summary>
            /// Reads the mode from cell O9 of the source sheet, adds it to the header, writes the
            /// header to the details sheet and saves. The header is a Dictionary, so Add throws if
            /// a "Mode:" key is already there; FillDetails can run only once per header.
            /// </summary>
            internal void FillDetails(_Worksheet sourceSheet)
            {
                GRCTools.DetailsRangeFormatter formatter = new GRCTools.DetailsRangeFormatter {
                    builder = this
                };
                string str = ExcelHelper.GetCellValue<string>(sourceSheet, 9, ColumnIndex.FromLetter("O"));
                // A cell such as "Mode: Full" is stored as "Full"; an empty or null cell stores a
                // null value.
                this.parent.att.header.Add("Mode:", string.IsNullOrEmpty(str) ? null : str.Replace("Mode:", string.Empty).Trim());
                // Keys starting with "#" stay in the header but are not shown. The list is never
                // empty, because the "Mode:" entry just added passes this filter.
                List<KeyValuePair<string, string>> list = this.parent.att.header.Where<KeyValuePair<string, string>>(h => !h.Key.StartsWith("#")).ToList<KeyValuePair<string, string>>();
                // Lower bounds of 1 in both dimensions match the 1-based arrays Excel uses for
                // multi-cell values, so the array can be written straight to a range. With three
                // shown entries it is a 3x2 array indexed [1..3, 1..2].
                Array array = Array.CreateInstance(typeof(object), new int[] { list.Count, 2 }, new int[] { 1, 1 });
                formatter.values = (object[,])array;
                int num = 1;
                foreach (KeyValuePair<string, string> pair in list)
                {
                    // Each entry takes one array row, with its key in column 1 and its value in
                    // column 2.
                    formatter.values[num, 1] = pair.Key;
                    formatter.values[num, 2] = pair.Value;
                    num++;
                }
                // The target starts at B2 and takes the array's size, so three entries fill B2:C4;
                // the formatter writes and styles it.
                ExcelHelper.GetRange(this.detailsSheet, "B2", formatter.values.GetLength(0), formatter.values.GetLength(1), new Action<Range>(formatter.FormatRange));
                // Column A is a narrow margin, column B holds the keys and column C the values.
                ExcelHelper.GetColumn(this.detailsSheet, 1, delegate (Range col) {
                    col.ColumnWidth = 2;
                    return;
                });
                ExcelHelper.GetColumn(this.detailsSheet, 2, delegate (Range col) {
                    col.ColumnWidth = 20;
                    return;
                });
                ExcelHelper.GetColumn(this.detailsSheet, 3, delegate (Range col) {
                    col.ColumnWidth = 50;
                    return;
                });
                this.detailsSheet.Activate();
                ExcelHelper.ClearNames(this.parent.wb);
                // The name is built from the source book and the header, which now includes the
                // mode.
                string filename = GRCTools.GetLocalReportFileName(this.parent.att.sourceBook, this.parent.att.header, true);
                // An existing file is removed first. If deleting fails, the error is swallowed and
                // SaveAs still runs with the same name.
                if (File.Exists(filename))
                {
                    try
                    {
                        File.Delete(filename);
                    }
                    catch (Exception)
                    {
                    }
                }
                // xlNoChange keeps the access mode; every other argument is left to Excel's
                // default.
                this.parent.wb.SaveAs(filename, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, XlSaveAsAccessMode.xlNoChange, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
            }
        }

        /// <summary>
        /// Writes the header array into its target range and styles it. values must be set and
        /// builder must point at the sheet being filled before FormatRange runs.
        /// </summary>
        private sealed class DetailsRangeFormatter
        {
            public object[,] values;
            public GRCTools.DetailsSheetBuilder builder;

            internal void FormatRange(Range range)
            {
                // The 1-based array fills the whole range in one call, so its size must equal the
                // range's size.
                range.set_Value(Missing.Value, this.values);
                // Font size is applied to the entire rows the range spans, not just its two
                // columns.
                ExcelHelper.GetEntireRow(range, delegate (Range r) {
                    r.Font.Size = 10;
                    return;
                });
                range.Borders.LineStyle = XlLineStyle.xlContinuous;
                // The range's first column (the keys, column B) gets a fill color. The block is
                // one column wide and as tall as the array's row count, anchored at the range's
                // row and column.
                ExcelHelper.GetRange(this.builder.detailsSheet, range.Row, range.Column, this.values.GetLength(0), 1, delegate (Range r1) {
                    r1.Interior.Color = 0xccffff;
                    return;
                });
                // The next column (the values, column C) is set bold.
                ExcelHelper.GetRange(this.builder.detailsSheet, range.Row, range.Column + 1, this.values.GetLength(0), 1, delegate (Range r1) {
                    r1.Font.Bold = true;
                    return;
                });
            }
        }

        /// <summary>
        /// Gathers chart settings from cells, one ChartParams per cell passed in.
        /// </summary>
        private sealed class ChartParamsCollector
        {
            public List<ChartParams> result;

            /// <summary>
            /// The list is created on first use, so result stays null until a cell is seen. Each
            /// cell's formula is parsed and the cell's A1 address is stored with the result. Always
            /// returns true.
            /// </summary>
            internal bool CollectChart(Range cell)
            {
                if (this.result == null)
                {
                    this.result = new List<ChartParams>();
                }
                ChartParams chartParams = ChartParams.Parse((dynamic)cell.Formula);
                chartParams.CellAddress = cell.get_Address(Missing.Value, Missing.Value, XlReferenceStyle.xlA1, Missing.Value, Missing.Value);
                this.result.Add(chartParams);
                return true;
            }
        }

        /// <summary>
        /// Rebuilds the heatmap on a protected sheet from the risk rows in riskRange, with the
        /// Impact and Likelihood lists taken from wb's ProgramData sheet.
        /// </summary>
        private sealed class HeatmapUpdater
        {
            public Range riskRange;
            public _Workbook wb;

            /// <summary>
            /// The sheet is unprotected for the write and protected again afterwards with no
            /// password. D5:H9 is the 5x5 count matrix: five impact rows by five likelihood
            /// columns.
            /// </summary>
            internal void UpdateMatrix(_Worksheet sheet)
            {
                GRCTools.HeatmapCounter counter = new GRCTools.HeatmapCounter {
                    theEnd = false,
                    updater = this
                };
                sheet.Unprotect(Missing.Value);
                ExcelHelper.GetRange(sheet, "D5:H9", counter.CountRisks);
                sheet.Protect(Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
            }
        }

        /// <summary>
        /// theEnd turns true once a counted risk row has a label not found in its list. updater
        /// supplies the risk range and workbook that are read.
        /// </summary>
        private sealed class HeatmapCounter
        {
            public bool theEnd;
            public GRCTools.HeatmapUpdater updater;

            /// <summary>
            /// Clears the matrix, maps each counted row's labels to list positions, then counts
            /// those positions into the matrix. Column 1 of riskRange holds impact and column 2
            /// holds likelihood.
            /// </summary>
            internal void CountRisks(Range matrixRange)
            {
                object[,] _values = ExcelHelper.GetValues(this.updater.riskRange);
                object[,] array = ExcelHelper.GetValues(matrixRange);
                // The cleared matrix is written back at once, so if a label later fails to match
                // and counting stops, the heatmap is left empty rather than showing old counts.
                ExcelHelper.Clear(array);
                matrixRange.set_Value(Missing.Value, array);
                object[,] impactValues = null;
                object[,] likelihoodValues = null;
                // Impact and Likelihood are named ranges on the ProgramData sheet; their values
                // are the ordered label lists.
                ExcelHelper.GetWorkSheet(this.updater.wb, "ProgramData", delegate (_Worksheet pSheet) {
                    ExcelHelper.GetRange(pSheet, "Impact", delegate (Range range) {
                        impactValues = ExcelHelper.GetValues(range);
                        return;
                    });
                    ExcelHelper.GetRange(pSheet, "Likelihood", delegate (Range range) {
                        likelihoodValues = ExcelHelper.GetValues(range);
                        return;
                    });
                    return;
                });
                // Runs on the worksheet that contains riskRange, where the levels in column A give
                // the row structure.
                ExcelHelper.GetWorkSheet(this.updater.riskRange, delegate (_Worksheet activeSheet) {
                    LevelTree<int> levels = GRCTools.GetLevels(activeSheet, "A", Consts.StartRow);
                    for (int i = _values.GetLowerBound(0); i <= _values.GetUpperBound(0); i++)
                    {
                        // Array row i maps to sheet row riskRange.Row + i - 1. With riskRange
                        // starting at row 10, i = 1 is row 10 and i = 3 is row 12.
                        int row = i + (this.updater.riskRange.Row - 1);
                        LevelTree<int> node = (levels != null) ? levels.Find(row) : null;
                        // Only level-4 rows are counted, and only when their level-3 parent has
                        // "Yes" or "?" in column M, compared ignoring case. A missing parent gives
                        // null, which matches neither.
                        if ((node != null) && (node.Level == 4))
                        {
                            LevelTree<int> parentNode = node.ParentLevel(3);
                            string str = (parentNode != null) ? ExcelHelper.GetCellValue<string>(activeSheet, parentNode.Value, ColumnIndex.FromLetter("M")) : null;
                            if ((string.Compare(str, "Yes", true) == 0) || (string.Compare(str, "?", true) == 0))
                            {
                                // MatchItem gives the label's position in the Impact list, and
                                // that position replaces the label in place so the second pass can
                                // read a number. Any result not above 0 is treated as a failed
                                // match.
                                int num3 = ExcelHelper.MatchItem(impactValues, _values[i, 1]);
                                if (num3 > 0)
                                {
                                    _values[i, 1] = num3;
                                }
                                else
                                {
                                    this.theEnd = true;
                                }
                                // Likelihood is looked up only when impact matched.
                                if (!this.theEnd)
                                {
                                    num3 = ExcelHelper.MatchItem(likelihoodValues, _values[i, 2]);
                                    if (num3 > 0)
                                    {
                                        _values[i, 2] = num3;
                                    }
                                    else
                                    {
                                        this.theEnd = true;
                                    }
                                }
                                // The first unmatched row stops the pass: its sheet row is shown
                                // and the delegate returns before counting, so the matrix keeps
                                // the cleared values written earlier.
                                if (this.theEnd)
                                {
                                    MessageBox.Show(string.Format("You must first reset your Inherent Risk and Risk of Control Failure. See row = {0}", row), "Heatmap Display", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    return;
                                }
                            }
                        }
                    }
                    // The second pass repeats the same row filter, so it reads only the cells the
                    // first pass turned into positions.
                    for (int j = _values.GetLowerBound(0); j <= _values.GetUpperBound(0); j++)
                    {
                        int num5 = j + (this.updater.riskRange.Row - 1);
                        LevelTree<int> tree2 = (levels != null) ? levels.Find(num5) : null;
                        if ((tree2 != null) && (tree2.Level == 4))
                        {
                            LevelTree<int> tree3 = tree2.ParentLevel(3);
                            string str2 = (tree3 != null) ? ExcelHelper.GetCellValue<string>(activeSheet, tree3.Value, ColumnIndex.FromLetter("M")) : null;
                            if ((string.Compare(str2, "Yes", true) == 0) || (string.Compare(str2, "?", true) == 0))
                            {
                                int num3 = ExcelHelper.ConvertValue<int>(_values[j, 1], 0);
                                int num6;
                                // Position 6 is treated as 0 and not counted; 6 - 6 would be row
                                // 0, outside the 1-based matrix.
                                if (num3 == 6)
                                {
                                    num3 = 0;
                                }
                                if (num3 != 0)
                                {
                                    num6 = ExcelHelper.ConvertValue<int>(_values[j, 2], 0);
                                    if (num6 == 6)
                                    {
                                        num6 = 0;
                                    }
                                    if (num6 != 0)
                                    {
                                         // Impact is flipped so position 5 lands on the top row
                                         // and 1 on the bottom, while likelihood picks the column.
                                         // Impact 2 and likelihood 4 add one to array[4, 4], which
                                         // is cell G8 of D5:H9. An empty cell starts its count at
                                         // 1.
                                         array[6 - num3, num6] = (array[6 - num3, num6] != null) ? (ExcelHelper.ConvertValue<int>(array[6 - num3, num6], 0) + 1) : 1;
                                    }
                                }
                                num3 = 0;
                                num6 = 0;
                            }
                        }
                    }
                    return;
                });
                // Writes the counts, or the cleared matrix if the first pass stopped.
                matrixRange.set_Value(Missing.Value, array);
            }
        }

        /// <summary>
        /// Holds the same heatmap counting as HeatmapCounter.CountRisks, with the matrix, the risk
        /// values and both lists kept as fields. vArr is the count matrix and vArr2 the risk-row
        /// values. LoadLists must run before CountRisks so that impactValues and likelihoodValues
        /// are set, and counter must be set with an updater.
        /// </summary>
        private sealed class HeatmapCountState
        {
            public object[,] vArr;
            public object[,] vArr2;
            public object[,] impactValues;
            public object[,] likelihoodValues;
            public GRCTools.HeatmapCounter counter;
            public Action<Range> impactAction;
            public Action<Range> likelihoodAction;

            /// <summary>
            /// Reads the Impact and Likelihood named ranges from pSheet into the list fields. Both
            /// callbacks are built on first use and cached in their fields, so later calls reuse
            /// them.
            /// </summary>
            internal void LoadLists(_Worksheet pSheet)
            {
                Action<Range> action = this.impactAction;
                if (action == null)
                {
                    action = this.impactAction = new Action<Range>(this.SetImpactValues);
                }
                _Worksheet pSheet0 = pSheet;
                string pName = "Impact";
                Action<Range> pAction = action;
                ExcelHelper.GetRange(pSheet0, pName, pAction);
                Action<Range> action2 = this.likelihoodAction;
                if (action2 == null)
                {
                    action2 = this.likelihoodAction = new Action<Range>(this.SetLikelihoodValues);
                }
                _Worksheet pSheet1 = pSheet;
                string str2 = "Likelihood";
                Action<Range> pAction2 = action2;
                ExcelHelper.GetRange(pSheet1, str2, pAction2);
            }

            /// <summary>
            /// Runs the same two passes as HeatmapCounter.CountRisks: labels in vArr2 become list
            /// positions, then each row adds one to vArr[6 - impact, likelihood]. A failed match
            /// sets counter.theEnd, shows the row and returns, leaving vArr unchanged; this method
            /// does not clear vArr itself.
            /// </summary>
            internal void CountRisks(_Worksheet activeSheet)
            {
                LevelTree<int> levels = GRCTools.GetLevels(activeSheet, "A", Consts.StartRow);
                for (int i = this.vArr2.GetLowerBound(0); i <= this.vArr2.GetUpperBound(0); i++)
                {
                    // Rows are mapped through counter.updater.riskRange, so vArr2 must hold that
                    // range's values.
                    int row = i + (this.counter.updater.riskRange.Row - 1);
                    LevelTree<int> node = (levels != null) ? levels.Find(row) : null;
                    if ((node != null) && (node.Level == 4))
                    {
                        LevelTree<int> parentNode = node.ParentLevel(3);
                        string str = (parentNode != null) ? ExcelHelper.GetCellValue<string>(activeSheet, parentNode.Value, ColumnIndex.FromLetter("M")) : null;
                        if ((string.Compare(str, "Yes", true) == 0) || (string.Compare(str, "?", true) == 0))
                        {
                            int num3 = ExcelHelper.MatchItem(this.impactValues, this.vArr2[i, 1]);
                            if (num3 > 0)
                            {
                                this.vArr2[i, 1] = num3;
                            }
                            else
                            {
                                this.counter.theEnd = true;
                            }
                            // theEnd is never reset here, so a counter already marked true skips
                            // every likelihood lookup and stops at the first counted row.
                            if (!this.counter.theEnd)
                            {
                                num3 = ExcelHelper.MatchItem(this.likelihoodValues, this.vArr2[i, 2]);
                                if (num3 > 0)
                                {
                                    this.vArr2[i, 2] = num3;
                                }
                                else
                                {
                                    this.counter.theEnd = true;
                                }
                            }
                            if (this.counter.theEnd)
                            {
                                MessageBox.Show(string.Format("You must first reset your Inherent Risk and Risk of Control Failure. See row = {0}", row), "Heatmap Display", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                return;
                            }
                        }
                    }
                }
                for (int j = this.vArr2.GetLowerBound(0); j <= this.vArr2.GetUpperBound(0); j++)
                {
                    int num5 = j + (this.counter.updater.riskRange.Row - 1);
                    LevelTree<int> tree2 = (levels != null) ? levels.Find(num5) : null;
                    if ((tree2 != null) && (tree2.Level == 4))
                    {
                        LevelTree<int> tree3 = tree2.ParentLevel(3);
                        string str2 = (tree3 != null) ? ExcelHelper.GetCellValue<string>(activeSheet, tree3.Value, ColumnIndex.FromLetter("M")) : null;
                        if ((string.Compare(str2, "Yes", true) == 0) || (string.Compare(str2, "?", true) == 0))
                        {
                            int num3 = ExcelHelper.ConvertValue<int>(this.vArr2[j, 1], 0);
                            int num6;
                            if (num3 == 6)
                            {
                                num3 = 0;
                            }
                            if (num3 != 0)
                            {
                                num6 = ExcelHelper.ConvertValue<int>(this.vArr2[j, 2], 0);
                                if (num6 == 6)
                                {
                                    num6 = 0;
                                }
                                if (num6 != 0)
                                {
                                     // An existing count is converted and incremented; a null cell
                                     // starts at 1.
                                     this.vArr[6 - num3, num6] = (this.vArr[6 - num3, num6] != null) ? (ExcelHelper.ConvertValue<int>(this.vArr[6 - num3, num6], 0) + 1) : 1;
                                }
                            }
                            num3 = 0;
                            num6 = 0;
                        }
                    }
                }
            }

            internal void SetImpactValues(Range range)
            {
                this.impactValues = ExcelHelper.GetValues(range);
            }

            internal void SetLikelihoodValues(Range range)
            {
                this.likelihoodValues = ExcelHelper.GetValues(range);
            }
        }

        /// <summary>
        /// Copies a matching list entry's formatting onto a drop-down cell. findString is searched
        /// for in column listColumn of the list sheet, and the styled cell is on sheet, in
        /// findCell's row and column dropDownColumn.
        /// </summary>
        private sealed class DropDownFormatter
        {
            public string findString;
            public _Worksheet sheet;
            public Range findCell;
            public int dropDownColumn;
            public int listColumn;
            public Action<Range> columnAction;

            internal void FormatFromList(_Worksheet sheetChoise)
            {
                // The column callback is built once and cached in columnAction. It reads the
                // fields when it runs, so changing them between calls takes effect.
                ExcelHelper.GetColumn(sheetChoise, this.listColumn, this.columnAction ?? (this.columnAction = delegate (Range column) {
                    // Matches whole cell values, ignoring case, searching by rows. No match
                    // returns null and nothing is changed.
                    Range found = column.Find(this.findString, Missing.Value, XlFindLookIn.xlValues, XlLookAt.xlWhole, XlSearchOrder.xlByRows, XlSearchDirection.xlNext, false, Missing.Value, Missing.Value);
                    if (found != null)
                    {
                        ExcelHelper.GetCell(this.sheet, this.findCell.Row, this.dropDownColumn, delegate (Range cell) {
                            object color = found.Interior.Color;
                            Interior interior = cell.Interior;
                            bool isUnknown = this.findString.Trim() == "?";
                            object newColor;
                            // A "?" entry, or a list cell whose fill color is 16777215, leaves the
                            // target with no fill; any other color is copied. Font color, style
                            // and size are copied whenever a match is found.
                            if (isUnknown || (dynamic)color == 16777215)
                            {
                                newColor = XlColorIndex.xlColorIndexNone;
                            }
                            else
                            {
                                newColor = color;
                            }
                            interior.Color = newColor;
                            cell.Font.Color = found.Font.Color;
                            cell.Font.FontStyle = found.Font.FontStyle;
                            cell.Font.Size = found.Font.Size;
                            return;
                        });
                        // The found cell's COM reference is released once its formatting has been
                        // copied.
                        Marshal.ReleaseComObject(found);
                    }
                    return;
                }));
            }
        }

        /// <summary>
        /// Duplicates an item at level 3 to 5 on the Assessment sheet, inserting the copy at the
        /// item's row or below all of its rows.
        /// </summary>
        private sealed class RowCopier
        {
            public _Application xlApp;
            public int rowToInsert;
            public Action<string> warrning;
            public bool below;
            public Action<Range, _Worksheet> activeCellAction;

            /// <summary>
            /// Works on the active cell. When below is false the copy is inserted at the active
            /// row, pushing the original down; when true it goes after the last row under the item.
            /// warrning, when set, receives each refusal message.
            /// </summary>
            internal void CopyRows()
            {
                ExcelHelper.GetActiveCell(this.xlApp, this.activeCellAction ?? (this.activeCellAction = delegate (Range activeCell, _Worksheet sheet) {
                    GRCTools.CopiedRows copiedRows = new GRCTools.CopiedRows {
                        sheet = sheet,
                        copier = this
                    };
                    // Any sheet not named Assessment (ignoring case) is refused, returning before
                    // renumbering.
                    if (string.Compare(copiedRows.sheet.Name, "Assessment", true) != 0)
                    {
                        if (this.warrning != null)
                        {
                            this.warrning("Copy row objects applies to Assessment Worksheets only.\r\nInvalid Worksheet.");
                        }
                        return;
                    }
                    // Column A of the active row gives its level, which is kept on copiedRows for
                    // ResetCopiedValues.
                    copiedRows.cellA = ExcelHelper.GetCellValue<int>(copiedRows.sheet, activeCell.Row, 1);
                    if ((copiedRows.cellA >= 3) && (copiedRows.cellA <= 5))
                    {
                        LevelTree<int> tree = GRCTools.GetLevels(copiedRows.sheet, "A", Consts.StartRow).Find(activeCell.Row);
                        if (tree != null)
                        {
                            // num is the row that ends the node's first-child line (its first child,
                            // that child's first child); the rows from the active row to it are
                            // copied, a new item with the same first rows.
                            int num = tree.FirstOf(true).Value;
                            // Example: a level-3 item on row 20 with its first child on row 21,
                            // that child's first child on row 22 and its last row at 30. num is
                            // 22, three rows are copied, and rowToInsert is 20, or 31 when below
                            // is set.
                            this.rowToInsert = this.below ? (tree.LastOf(true).Value + 1) : activeCell.Row;
                            // If the first-child row lies above the active row, nothing is copied.
                            if (num >= activeCell.Row)
                            {
                                GRCTools.RowInserter inserter = new GRCTools.RowInserter {
                                    copiedRows = copiedRows,
                                    insertCount = (num - activeCell.Row) + 1
                                };
                                ExcelHelper.GetEntireRow(inserter.copiedRows.sheet, activeCell.Row, inserter.insertCount, new Action<Range>(inserter.InsertRows));
                                string toColumn = "CW";
                                // The inserted block spans columns A to CW from rowToInsert; in
                                // the example that is A20:CW22, or A31:CW33. Its values are reset
                                // so the copy reads as a new item.
                                ExcelHelper.GetRange(inserter.copiedRows.sheet, string.Format("A{0}:{1}{2}", this.rowToInsert, toColumn, (this.rowToInsert + inserter.insertCount) - 1), new Action<Range>(inserter.copiedRows.ResetCopiedValues));
                                // Setting CutCopyMode to 0 ends the copy mode that InsertRows
                                // started.
                                this.xlApp.CutCopyMode = 0;
                            }
                        }
                    }
                    else if (this.warrning != null)
                    {
                        this.warrning("You may only copy Process, Sub-process and Control rows.\r\nInvalid Row.");
                    }
                    // Reference numbers in column H are rebuilt after every attempt on the
                    // Assessment sheet, including a refused row.
                    GRCTools.RefNumbers(copiedRows.sheet, "H");
                    return;
                }));
            }
        }

        /// <summary>
        /// State for one copy: the copied item's level, the sheet, and the copier that chose the
        /// insert row.
        /// </summary>
        private sealed class CopiedRows
        {
            public int cellA;
            public _Worksheet sheet;
            public GRCTools.RowCopier copier;

            internal void ResetCopiedValues(Range range)
            {
                object[,] _values = ExcelHelper.GetValues(range);
                // The copy is the item with its first child and grandchild; an item without them
                // gives fewer rows, and only the rows copied are named.
                int rows = _values.GetLength(0);
                if (this.cellA == 5)
                {
                    _values[1, ColumnIndex.FromLetter("I")] = "<New Item>";
                }
                if (this.cellA == 4)
                {
                    _values[1, ColumnIndex.FromLetter("H")] = "<New Item>";
                    if (rows > 1) _values[2, ColumnIndex.FromLetter("I")] = "<New Item>";
                }
                if (this.cellA == 3)
                {
                    _values[1, ColumnIndex.FromLetter("G")] = "<New Item>";
                    if (rows > 1) _values[2, ColumnIndex.FromLetter("H")] = "<New Item>";
                    if (rows > 2) _values[3, ColumnIndex.FromLetter("I")] = "<New Item>";
                }
                // Every listed column is emptied on all copied rows, and the array is then written
                // back in one call.
                ColumnChain chain = new ColumnChain("O").Add("P").Add("AR").Add("BL").Add("BN").Add("BO").Add("BR").Add("BS").Add("BT").Add("BV").Add("CA").Add("CB").Add("CC").Add("CI").Add("CJ");
                for (int i = 1; i <= _values.GetLength(1); i++)
                {
                    if (chain.Contains(i))
                    {
                        for (int j = 1; j <= _values.GetLength(0); j++)
                        {
                            _values[j, i] = null;
                        }
                    }
                }
                range.set_Value(Missing.Value, _values);
            }
        }

        /// <summary>
        /// Performs the insert for one copy: the source rows go to the clipboard and are inserted
        /// at the copier's rowToInsert.
        /// </summary>
        private sealed class RowInserter
        {
            public int insertCount;
            public GRCTools.CopiedRows copiedRows;
            public Action<Range> insertAction;

            internal void InsertRows(Range sourceRows)
            {
                // The copy must come before the insert. Insert on a row while rows are on the
                // clipboard inserts the copied rows, shifting existing rows down.
                sourceRows.Copy(Missing.Value);
                // The insert callback is built once and cached in insertAction.
                ExcelHelper.GetEntireRow(copiedRows.sheet, copiedRows.copier.rowToInsert, 1, this.insertAction ?? (this.insertAction = delegate (Range destRow) {
                    destRow.Insert(XlInsertShiftDirection.xlShiftDown, Missing.Value);
                    // All insertCount new rows, starting at rowToInsert, are set to height 15.
                    ExcelHelper.GetEntireRow(copiedRows.sheet, copiedRows.copier.rowToInsert, this.insertCount, delegate (Range row) {
                        row.RowHeight = 15;
                        return;
                    });
                    return;
                }));
            }
        }

        /// <summary>
        /// Numbers the level-5 nodes of the levels tree in a column whose first array row is sheet
        /// row startRow.
        /// </summary>
        private sealed class ControlNumberer
        {
            public LevelTree<int> levels;
            public int startRow;

            /// <summary>
            /// Numbers run 1, 2, 3 in the order EnumNodes visits nodes and go into the range's
            /// first column; other cells are written back unchanged. A node on sheet row 9 with
            /// startRow 6 lands in array row 4, so the range must start at startRow and reach the
            /// last level-5 row.
            /// </summary>
            internal void NumberControls(Range range)
            {
                int index = 1;
                object[,] _values = ExcelHelper.GetValues(range);
                this.levels.EnumNodes(delegate (LevelTree<int> node) {
                    if (node.Level == 5)
                    {
                        _values[node.Value - this.startRow + 1, 1] = index++;
                    }
                    return true;
                });
                range.set_Value(Missing.Value, _values);
            }
        }

        /// <summary>
        /// Does the same numbering as ControlNumberer.NumberControls, with the array and counter as
        /// fields. index is the next number and is incremented after each use; it starts at 0
        /// unless the caller sets it. numberer supplies startRow.
        /// </summary>
        private sealed class ControlNumberState
        {
            public object[,] values;
            public int index;
            public GRCTools.ControlNumberer numberer;

            /// <summary>
            /// Returns true for every node.
            /// </summary>
            internal bool NumberNode(LevelTree<int> node)
            {
                if (node.Level == 5)
                {
                    this.values[node.Value - this.numberer.startRow + 1, 1] = this.index++;
                }
                return true;
            }
        }

        /// <summary>
        /// Writes a prepared array into a range in one call; the array's size must match the range.
        /// </summary>
        private sealed class RangeValueSetter
        {
            public object[,] _values;

            internal void SetValues(Range r5)
            {
                r5.set_Value(Missing.Value, this._values);
            }
        }

        /// <summary>
        /// The state that PrepareReportSheet shares with its callers: the report, its charts and
        /// the local report being built.
        /// </summary>
        private sealed partial class ik
        {
            /// <summary>
            /// The report whose ID selects the sheet and layout, and whose Name becomes the sheet
            /// name.
            /// </summary>
            public ReportItem reportItem;
            /// <summary>
            /// Charts to draw; null or empty means none.
            /// </summary>
            public List<ChartParams> charts;
            /// <summary>
            /// Link to the local report build; its att gives the Excel application and the source
            /// book.
            /// </summary>
            public GRCTools.ij atv;
        }

        /// <summary>
        /// The local report workbook being built and what it is built from.
        /// </summary>
        private sealed partial class ij
        {
            /// <summary>
            /// The application, source book and header that the report is built from.
            /// </summary>
            public GRCTools.ih att;
            /// <summary>
            /// The workbook that FillDetails saves as the local report file.
            /// </summary>
            public _Workbook wb;
        }

        private sealed class ih
        {
            public _Application xlApp;
            /// <summary>
            /// The workbook the risk register is built from; it also feeds the local report file
            /// name.
            /// </summary>
            public _Workbook sourceBook;
            /// <summary>
            /// Report header entries. Keys beginning with "#" are kept off the details sheet, and
            /// FillDetails adds "Mode:".
            /// </summary>
            public Dictionary<string, string> header;
        }
    }
}
