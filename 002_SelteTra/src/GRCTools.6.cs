/*
 * Appends assessment rows from a revision's source workbook to an already open workbook, and
 * builds a filtered, formatted report block on a report sheet from the assessment's level
 * hierarchy. ProcessRevision opens the source and reads its report list from "Choice Lists". It
 * then pastes the source "Assessment" data rows under the target's last row and renumbers column
 * H. It can also import reports, and it deletes the local report file derived from the target's
 * header. IntegrityCheck tests the first row and then the first column of a sheet's used range,
 * and lets a callback decide the outcome. CreateReport reads row templates, collects matching
 * assessment rows in one bulk read, writes them in one block, then applies template formats row by
 * row through a marker column.
 */
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Excel.Application;
using Exception = System.Exception;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace SelteTra
{
    internal partial class GRCTools
    {

        /// <summary>
        /// Returns the first target row that received pasted data, or 0 when nothing was copied.
        /// For example, if the target's column A ends at row 50, the rows are pasted from row 51
        /// and the method returns 51.
        /// </summary>
        public static int ProcessRevision(Microsoft.Office.Interop.Excel._Application xlApp, Revision revision, string updatedBookName, IProgressInfo progress)
        {
            int result = 0;
            ExcelHelper.OpenWorkbook(xlApp, revision.SourceFile, false, "WORKBOOK_PASSWORD", delegate (_Workbook source_wb)
            {
                // Filled before the Assessment step because the ImportReports progress callback
                // looks up descriptions in this list by index.
                List<ReportItem> reportsList = null;
                ExcelHelper.GetWorkSheet(source_wb, "Choice Lists", delegate (_Worksheet sheet)
                {
                    reportsList = GRCTools.GetReportsList(sheet);
                });
                ExcelHelper.GetWorkSheet(source_wb, "Assessment", delegate (_Worksheet source_sheet)
                {
                    ExcelHelper.GetWorkbook(xlApp, updatedBookName, delegate (_Workbook wb)
                    {
                        ExcelHelper.GetWorkSheet(wb, "Assessment", delegate (_Worksheet sheet)
                        {
                            int num = ExcelHelper.GetLastRow2(sheet, "A");
                            // Source data starts two rows below Consts.StartRow; rows above that
                            // are never copied.
                            int num2 = Consts.StartRow + 2;
                            int lastRow = ExcelHelper.GetLastRow2(source_sheet, "A");
                            if (lastRow >= num2)
                            {
                                // The row count is lastRow - num2 + 1; with num2 = 7 and lastRow =
                                // 20 that is 14 rows. Copying to the single row under the target's
                                // last row lets Excel paste the whole block from there downward.
                                ExcelHelper.GetEntireRow(source_sheet, num2, lastRow - num2 + 1, delegate (Range source_rows)
                                {
                                    ExcelHelper.GetEntireRow(sheet, num + 1, 1, delegate (Range row)
                                    {
                                        source_rows.Copy(row);
                                    });
                                });
                                result = num + 1;
                                // Renumbering runs after the paste so the new rows are included in
                                // column H.
                                GRCTools.RefNumbers(sheet, "H");
                            }
                        });
                        if (revision.UpdateReports)
                        {
                            GRCTools.ImportReports(source_wb, wb, true, reportsList, delegate (int max, int index)
                            {
                                // DoEvents lets the form repaint the progress message while the
                                // import runs on the UI thread.
                                progress.SetMessage("Update report: " + reportsList[index].Description);
                                System.Windows.Forms.Application.DoEvents();
                            });
                        }
                        // The header values choose the local report file name; an existing file at
                        // that path is removed, and a failed delete is ignored.
                        Dictionary<string, string> header = GRCTools.GetHeader(wb);
                        string localReportFileName = GRCTools.GetLocalReportFileName(wb, header, false);
                        if (File.Exists(localReportFileName))
                        {
                            try
                            {
                                File.Delete(localReportFileName);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    });
                });
                // The source workbook is closed without saving its changes.
                source_wb.Close(false, Missing.Value, Missing.Value);
            }, false);
            return result;
        }
        
        /// <summary>
        /// Returns true only when both checks pass. Columns are tested first; rows are tested only
        /// if columns pass. On a failure, action receives 1 for a column fault or 2 for a row
        /// fault, and its return value becomes the result. With no action the result is false.
        /// </summary>
        private static bool IntegrityCheck(_Worksheet sheet, Func<int, bool> action)
        {
            bool result = true;
            ExcelHelper.GetUsedRange(sheet, delegate (Range usedRange)
            {
                // Keeps the used range's width but cuts it to its first row.
                Range range = usedRange.Resize[1, Type.Missing];
                if (GRCTools.CheckColumnsIntegrity(sheet, range))
                {
                    Range range2 = usedRange.Resize[Type.Missing, 1];
                    if (!GRCTools.CheckRowsIntegrity(sheet, range2))
                    {
                        result = false;
                        if (action != null)
                        {
                            result = action(2);
                        }
                    }
                    // Released inside this branch because range2 is created only here.
                    Marshal.ReleaseComObject(range2);
                }
                else
                {
                    result = false;
                    if (action != null)
                    {
                        result = action(1);
                    }
                }
                Marshal.ReleaseComObject(range);
            });
            return result;
        }

        /// <summary>
        /// Builds report rows from the "Assessment" sheet and writes them below the report sheet's
        /// last used row. The templates on reportSheet are keyed by level and decide which rows are
        /// taken, which columns are used and how the rows are formatted.
        /// </summary>
        private static void CreateReport(_Application xlApp, _Workbook wb, _Worksheet reportSheet, string otherFile)
        {
            ExcelHelper.GetWorkSheet(wb, "Assessment", delegate (_Worksheet sheet)
            {
                Dictionary<int, RowTemplate> rowTemplates = GRCTools.GetRowTemplates(reportSheet);
                if (rowTemplates != null && rowTemplates.Count > 0)
                {
                    // Output arrays span startCol to the widest template end. With templates at
                    // column 2 with 4 cells and column 3 with 5 cells, startCol is 2 and colCount
                    // is 8.
                    int startCol = rowTemplates.Min((KeyValuePair<int, RowTemplate> p) => p.Value.StartColumn);
                    int colCount = rowTemplates.Max((KeyValuePair<int, RowTemplate> p) => p.Value.StartColumn + p.Value.CellsCount);
                    LevelTree<int> levels = GRCTools.GetLevels(sheet, "A", Consts.StartRow);
                    int sourceRow = levels.FirstOf(false).Value;
                    // Highest source column referenced by any template cell; it bounds the single
                    // bulk read below.
                    int lastColumn = 0;
                    foreach (KeyValuePair<int, RowTemplate> item in rowTemplates)
                    {
                        item.Value.EnumCells(delegate (int col, CellOptions cell)
                        {
                            if (cell.Column > lastColumn)
                            {
                                lastColumn = cell.Column;
                            }
                        });
                    }
                    object[,] sourceValues = null;
                    // Reads every row from the first tree node to the last node in one call,
                    // columns A through lastColumn. The array is indexed from 1, as the bounds
                    // checks in collect assume.
                    ExcelHelper.GetRange(sheet, string.Format("A{0}:{1}{2}", sourceRow, ColumnIndex.ToLetter(lastColumn), levels.LastOf(true).Value), delegate (Range range)
                    {
                        sourceValues = ExcelHelper.GetValues(range);
                    });
                    if (sourceValues != null)
                    {
                        foreach (KeyValuePair<int, RowTemplate> item2 in rowTemplates)
                        {
                            item2.Value.PresetOptions(wb, reportSheet);
                        }
                        List<Tuple<int, object[]>> result = new List<Tuple<int, object[]>>();
                        // Returns a row's trimmed values when its level has a template and the row
                        // passes that template's filter, otherwise null. Templates without a
                        // filter accept every row. With a filter, the row is accepted once any
                        // cell's IsFiltered returns true, and later cells are not tested. The
                        // array row is node.Value - sourceRow + 1, so with sourceRow 10 a node at
                        // row 12 reads index 3.
                        Func<LevelTree<int>, object[]> collect = delegate (LevelTree<int> node)
                        {
                            RowTemplate value = null;
                            object[] result2;
                            if (rowTemplates.TryGetValue(node.Level, out value))
                            {
                                bool allowed = !value.HasFilter;
                                result2 = new object[colCount];
                                value.EnumCells(delegate (int colIndex, CellOptions cell)
                                {
                                    int column = cell.Column;
                                    if (column > 0 && column <= sourceValues.GetLength(1))
                                    {
                                        int num3 = node.Value - sourceRow + 1;
                                        if (num3 > 0 && num3 <= sourceValues.GetLength(0))
                                        {
                                            object obj = sourceValues[num3, column];
                                            if (!allowed)
                                            {
                                                allowed = cell.IsFiltered(obj);
                                            }
                                            result2[colIndex - startCol] = ((obj is string) ? ((string)obj).Trim() : obj);
                                        }
                                    }
                                });
                                if (allowed)
                                {
                                    return result2;
                                }
                            }
                            return null;
                        };
                        // The highest template level is passed to fillLevels together with the
                        // first level-1 node and the collector.
                        int num = rowTemplates.Max((KeyValuePair<int, RowTemplate> rt) => rt.Key);
                        LevelTree<int> levelTree = levels.FirstLevel(1, false);
                        if (levelTree != null)
                        {
                            GRCTools.fillLevels(levelTree, num, result, collect);
                        }
                        if (result.Count > 0)
                        {
                            int num2 = ExcelHelper.GetLastRow(reportSheet) + 1;
                            // Built with lower bounds of 1 to match the array layout of an Excel
                            // Range.Value.
                            object[,] destValues = (object[,])Array.CreateInstance(typeof(object), new int[]
                            {
                        result.Count,
                        colCount
                            }, new int[]
                            {
                        1,
                        1
                            });
                            int num3 = 0;
                            foreach (Tuple<int, object[]> tuple in result)
                            {
                                object[] item2 = tuple.Item2;
                                for (int i = 0; i < item2.Length; i++)
                                {
                                    destValues[num3 + 1, i + 1] = item2[i];
                                }
                                num3++;
                            }
                            // The whole result is written in one assignment, starting at row num2
                            // and column startCol.
                            ExcelHelper.GetRange(reportSheet, num2, startCol, destValues.GetLength(0), destValues.GetLength(1), delegate (Range range)
                            {
                                range.Value = destValues;
                                // Shading and border cover everything from just below the lowest
                                // template row down to num2, starting at column 1.
                                int top = rowTemplates.Max((KeyValuePair<int, RowTemplate> item) => item.Value.Row) + 1;
                                ExcelHelper.GetRange(reportSheet, top, 1, num2 - top + 1, destValues.GetLength(1), delegate (Range left)
                                {
                                    left.Interior.Pattern = 1;
                                    left.Interior.Color = Consts.StartGroupColor;
                                    left.Interior.TintAndShade = 0.6;
                                    left.ClearOutline();
                                    left.BorderAround2(1, XlBorderWeight.xlThin, XlColorIndex.xlColorIndexAutomatic, Consts.ColorGrey, 1);
                                });
                                // Column A of the new rows serves as a marker column. For each
                                // template, it is cleared and refilled with 1 on rows of that
                                // template's level. SpecialCells then selects just those constant
                                // cells so the template row's formats can be pasted onto their
                                // entire rows.
                                ExcelHelper.GetRange(reportSheet, num2, 1, result.Count, 1, delegate (Range left)
                                {
                                    foreach (KeyValuePair<int, RowTemplate> tm in rowTemplates)
                                    {
                                        object[,] source = (object[,])Array.CreateInstance(typeof(object), new int[]
                                        {
                                    result.Count,
                                    1
                                        }, new int[]
                                        {
                                    1,
                                    1
                                        });
                                        for (int i = 0; i < result.Count; i++)
                                        {
                                            if (result[i].Item1 == tm.Value.Level)
                                            {
                                                source[i + 1, 1] = 1;
                                            }
                                        }
                                        left.Clear();
                                        left.Value = source;
                                        // Copies the template row to the clipboard so that
                                        // PasteSpecial below can paste only its formats.
                                        ExcelHelper.GetEntireRow(reportSheet, tm.Value.Row, 1, delegate (Range row)
                                        {
                                            row.Copy(Missing.Value);
                                        }); 
                                        ExcelHelper.GetSpecialCells(left, XlCellType.xlCellTypeConstants, cells => {
                                            ExcelHelper.GetEntireRow(cells, rows => {
                                                rows.PasteSpecial(XlPasteType.xlPasteFormats, XlPasteSpecialOperation.xlPasteSpecialOperationNone, Missing.Value, Missing.Value);
                                            });
                                            tm.Value.EnumCells((int icol, CellOptions opt) => {
                                                opt.EnumOptions(delegate (string key, string value)
                                                {
                                                    if (key == "cf")
                                                    {
                                                        // "cf" options apply conditional formatting in the
                                                        // matching column. The offset is the template column
                                                        // minus the marker column.
                                                        Range range2 = cells.Offset[0, icol - left.Column];
                                                        if (range2 != null)
                                                        {
                                                            GRCTools.applyFormatConditions(range2, opt.Style);
                                                            Marshal.ReleaseComObject(range2);
                                                        }
                                                    }
                                                });
                                            });
                                        });                                        
                                    }
                                });
                                // Row heights are fitted after the values and formats are in
                                // place.
                                ExcelHelper.GetEntireRow(range, delegate (Range rows)
                                {
                                    rows.AutoFit();
                                });
                            });
                            // Setting CutCopyMode to 0 clears Excel's copy mode that the template
                            // row copies left active.
                            reportSheet.Application.CutCopyMode = 0;
                            // Leaves the selection in column 3 on the first row after the new
                            // report rows.
                            ExcelHelper.GetCell(reportSheet, num2 + result.Count, 3, delegate (Range cell)
                            {
                                cell.Select();
                            });
                        }
                    }
                }
            });
        }
    }
}
