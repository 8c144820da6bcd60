/*
 * Static helpers that work on Excel workbooks through COM interop. They fit text in merged cells,
 * colour a drop-down cell from its entry on the "Choice Lists" sheet, and map impact and
 * likelihood to a risk rating. Others check and stamp dates, visit used cells, copy and delete
 * rows, and export the active sheet to a new workbook. Most steps hand work to ExcelHelper
 * callbacks that receive a resolved sheet, range or cell, and the row commands run inside
 * SetQuietMode. Row deletion and renumbering rely on the level tree that GetLevels builds from
 * column A starting at Consts.StartRow.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using System.Drawing;
using Excel = Microsoft.Office.Interop.Excel;
using System.IO;
using System.Windows.Forms;

namespace SelteTra
{
    partial class GRCTools
    {

        /// <summary>
        /// AutoFit ignores merged cells, so the height is measured on the unmerged first row with
        /// its column widened to the merged width, and then that width is restored.
        /// </summary>
        public static void MergeAndFit(Range range)
        {
            ExcelHelper.GetRowColumn(range, 1, 1, (row, column) =>
            {
                // The starting height of 15 is read back as originalRowHeight, so the final height
                // is never below 15: an autofit of 45 gives 45, and an autofit of 12 gives 15.
                range.RowHeight = 15;
                var originalWidth = Convert.ToSingle(range.Width);
                var originalColWidth = Convert.ToSingle(column.ColumnWidth);
                var originalRowHeight = Convert.ToSingle(row.RowHeight);

                // ColumnWidth is in characters and Width is in points, and the two are not
                // strictly proportional. Repeating the rescale lets the first column's point width
                // approach the merged width, for example 300 / 57 × 10 ≈ 52.6 characters on the
                // first pass.
                for (var i = 1; i <= 3; i++)
                {
                    column.ColumnWidth = originalWidth / column.Width * column.ColumnWidth;
                }

                range.WrapText = true;
                range.UnMerge();
                row.AutoFit();
                var autoFitRowHeight = Convert.ToSingle(row.RowHeight);
                // The merge comes back before the column width is restored, so the wrapped text
                // spans the original merged width again.
                range.Merge();

                column.ColumnWidth = originalColWidth;
                row.RowHeight = autoFitRowHeight > originalRowHeight ? autoFitRowHeight : originalRowHeight;
            });
        }

        public static void ReadWriteMatrix(_Workbook wb, Excel.Range riskRange)
        {
            // The Heatmap sheet's D5:H9 gets the count of the risks of riskRange (impact,
            // likelihood) per cell of the matrix (HeatmapUpdater, HeatmapCounter).
            HeatmapUpdater updater = new HeatmapUpdater { riskRange = riskRange, wb = wb };
            ExcelHelper.GetWorkSheet(wb, "Heatmap", updater.UpdateMatrix);
        }

        public static void SetBackColor(_Worksheet sheet, Range findCell, int listColumn, int dropDownColumn)
        {
            if (findCell == null) return;
            // A blank or whitespace-only value takes the fill off the drop-down cell in the same
            // row and skips the lookup.
            string findString = ExcelHelper.ConvertValue<string>(findCell.Value);
            if (findString == null || string.IsNullOrEmpty(findString.Trim()))
            {
                ExcelHelper.GetCell(sheet, findCell.Row,
              dropDownColumn, cell =>
              {
                  cell.Interior.ColorIndex = XlColorIndex.xlColorIndexNone;
              });
                return;
            }

            ExcelHelper.GetWorkSheet(sheet.Application, "Choice Lists", sheetChoise =>
            {
                ExcelHelper.GetColumn(sheetChoise, listColumn, column =>
                {
                    // The search matches whole values, ignores case (MatchCase false) and looks at
                    // displayed values in the list column. With no match the drop-down cell keeps
                    // its current formatting.
                    var found = column.Find(findString, Type.Missing, XlFindLookIn.xlValues, XlLookAt.xlWhole, XlSearchOrder.xlByRows, XlSearchDirection.xlNext, false, Type.Missing, Type.Missing);

                    if (found != null)
                    {
                        ExcelHelper.GetCell(sheet, findCell.Row,
                        dropDownColumn, cell =>
                        {
                            var color = found.Interior.Color;
                            // 16777215 is 0xFFFFFF, white, which is also what an unfilled cell
                            // reports, so white or "?" entries give no fill while font colour,
                            // style and size are still copied.
                            cell.Interior.Color = !findString.Trim().Equals("?") && color != 16777215 ? color : XlColorIndex.xlColorIndexNone;  // Dont applies color for "?"
                            cell.Font.Color = found.Font.Color;
                            cell.Font.FontStyle = found.Font.FontStyle;
                            cell.Font.Size = found.Font.Size;
                        });

                        // found is a COM range taken outside the ExcelHelper callbacks, so it is
                        // released here.
                        Marshal.ReleaseComObject(found);
                    }
                });
            });
        }

        /// <summary>
        /// The table is symmetric, so swapping impact and likelihood gives the same rating: 5/3 and
        /// 3/5 are both "High". Any value outside 1–5 falls through to null.
        /// </summary>
        public static string GetInherentRisk(int impact, int likelihood)
        {
            if (impact == 5 && likelihood == 5) return "Very High";
            if (impact == 5 && likelihood == 4) return "Very High";
            if (impact == 5 && likelihood == 3) return "High";
            if (impact == 5 && likelihood == 2) return "Moderate";
            if (impact == 5 && likelihood == 1) return "Low";

            if (impact == 4 && likelihood == 5) return "Very High";
            if (impact == 4 && likelihood == 4) return "High";
            if (impact == 4 && likelihood == 3) return "Moderate";
            if (impact == 4 && likelihood == 2) return "Moderate";
            if (impact == 4 && likelihood == 1) return "Low";

            if (impact == 3 && likelihood == 5) return "High";
            if (impact == 3 && likelihood == 4) return "Moderate";
            if (impact == 3 && likelihood == 3) return "Moderate";
            if (impact == 3 && likelihood == 2) return "Moderate";
            if (impact == 3 && likelihood == 1) return "Low";

            if (impact == 2 && likelihood == 5) return "Moderate";
            if (impact == 2 && likelihood == 4) return "Moderate";
            if (impact == 2 && likelihood == 3) return "Moderate";
            if (impact == 2 && likelihood == 2) return "Low";
            if (impact == 2 && likelihood == 1) return "Very Low";

            if (impact == 1 && likelihood == 5) return "Low";
            if (impact == 1 && likelihood == 4) return "Low";
            if (impact == 1 && likelihood == 3) return "Low";
            if (impact == 1 && likelihood == 2) return "Very Low";
            if (impact == 1 && likelihood == 1) return "Very Low";
            return null;
        }

        public static void CheckDate(_Worksheet sheet, string dateCellAddr)
        {
            // Resolves the address on the sheet and hands the cell to the range overload.
            ExcelHelper.GetRange(sheet, dateCellAddr, cell => CheckDate(sheet, cell));
        }

        public static void CheckDate(_Worksheet sheet, Range cell)
        {
            object value = cell.Value2;
            if (value != null)
            {
                var now = DateTime.Now;
                // A date that cannot be parsed, lies in the future, or is more than 1825 days
                // old (5 × 365) is replaced by today's date. An empty cell is left alone. A
                // date cell holds its serial number.
                DateTime date;
                // A cell formatted as a date yields a double from Value2, while text goes through
                // DateTime.TryParse with the current culture. A date equal to today parses to
                // midnight, which is not after now, so it is kept.
                bool isDate = value is double serial ? tryFromSerial(serial, out date) : DateTime.TryParse(ExcelHelper.ConvertValue<string>(value), out date);
                if (!isDate || date > now || date < (now - new TimeSpan(365 /*day*/*5/*year*/, 0, 0, 0, 0)))
                {
                    // The text is written into Value2, so Excel parses it like typed input.
                    cell.Value2 = now.ToString("M/d/yyyy");
                }
            }
        }

        private static bool tryFromSerial(double serial, out DateTime date)
        {
            date = DateTime.MinValue;
            // These bounds lie inside the range DateTime.FromOADate accepts, so an out-of-range
            // number counts as not a date instead of throwing.
            if (serial < -657434 || serial > 2958465) return false;
            date = DateTime.FromOADate(serial);
            return true;
        }

        /// <summary>
        /// The number format of the date cells the add-in stamps.
        /// </summary>
        public const string DateFormat = "m/d/yyyy";

        /// <summary>
        /// Writes today's date into cell in DateFormat.
        /// </summary>
        public static void WriteDate(_Worksheet sheet, Range cell)
        {
            if (cell == null) return;
            // The format is set first so that the stored DateTime shows as a date rather than as a
            // serial number.
            cell.NumberFormat = DateFormat;
            cell.Value = DateTime.Today;
        }

        /// <summary>
        /// Empties an answer cell: its value and its comments go, its format and fill stay.
        /// </summary>
        public static void ClearCell(Range cell)
        {
            if (cell == null) return;
            cell.ClearContents();
            cell.ClearComments();
        }

        /// <summary>
        /// Type.Missing leaves the value or the fill as it is; a null colour removes the fill.
        /// </summary>
        public static void SetCurrentCellColor(Range cell, object value, object color)
        {
            if (value != Type.Missing)
                cell.Value = value;
            // color is a palette index written to ColorIndex, not an RGB value.
            if (color != Type.Missing)
                cell.Interior.ColorIndex = color ?? XlColorIndex.xlColorIndexNone;
        }

        /// <summary>
        /// A key control whose row answers "Yes" in both BK and BC is highlighted red; otherwise its
        /// fill is removed.
        /// </summary>
        public static void ColorHighDietary(Range target)
        {
            ExcelHelper.GetWorkSheet(target, sheet =>
            {
                // Both comparisons ignore case. An empty or null cell compares unequal to "Yes",
                // so the row stays unhighlighted.
                bool high = string.Compare(ExcelHelper.GetCellValue<string>(sheet, target.Row, ColumnIndex.FromLetter("BK")), "Yes", true) == 0
                    && string.Compare(ExcelHelper.GetCellValue<string>(sheet, target.Row, ColumnIndex.FromLetter("BC")), "Yes", true) == 0;
                target.Interior.ColorIndex = high ? GRCColor.Red : (object)XlColorIndex.xlColorIndexNone;
            });
        }

        /// <summary>
        /// Visits every used cell of the areas of address (for example "AX:AX,BL:BL") and hands the
        /// action its address, its value and its 1-based position in the visit.
        /// </summary>
        public static void SetCellsValue(_Worksheet sheet, string address, Action<string, object, int> updateCells)
        {
            Range used = sheet.UsedRange;
            Range range = ExcelHelper.GetRange(sheet, address);
            if (used == null || range == null) return;
            int index = 0;
            foreach (Range area in range.Areas)
            {
                // Clipping each area to UsedRange stops a whole-column address from walking every
                // row of the sheet. An area with no overlap yields null and is skipped.
                Range part = sheet.Application.Intersect(area, used);
                if (part == null) continue;
                object[,] values = ExcelHelper.GetValues(part);
                // The value array is 1-based, and the index keeps counting across areas: "AX:AX"
                // used over rows 1–20 gives AX1..AX20 as 1–20, and the next area starts at 21.
                for (int r = 1; r <= values.GetLength(0); r++)
                    for (int c = 1; c <= values.GetLength(1); c++)
                        updateCells($"{ColumnIndex.ToLetter(part.Column + c - 1)}{part.Row + r - 1}", values[r, c], ++index);
                Marshal.ReleaseComObject(part);
            }
            Marshal.ReleaseComObject(range);
            Marshal.ReleaseComObject(used);
        }

        public static int CopyRows(_Application xlApp, Action<string> warrning, bool below = true)
        {
            // RowCopier inserts a copy of the active item row (with its first child rows) below
            // its block or above it and resets the copy; 0 when nothing was inserted.
            RowCopier copier = new RowCopier { xlApp = xlApp, warrning = warrning, below = below };
            // The copier writes the inserted row number into rowToInsert while it runs, so the
            // value is read only after SetQuietMode returns.
            SetQuietMode(xlApp, copier.CopyRows, true, true, false);
            return copier.rowToInsert;
        }

        public static void CopyActiveSheet(_Application xlApp, Func<_Worksheet, string> getWorkbookName)
        {
            SetQuietMode(xlApp, () =>
            {
                ExcelHelper.GetActiveSheet(xlApp, sourceSheet =>
                {
                    var path = getWorkbookName(sourceSheet);
                    // Excel cannot hold two open workbooks with the same file name, so the export
                    // stops with a message instead of failing at SaveAs.
                    if (ExcelHelper.IsWorkbookExists(xlApp, Path.GetFileName(path)))
                    {
                        MessageBox.Show("A workbook with the same name is already open. Please close or rename it and run Export again.",
                         "Assessment Runtime Engine", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }
                    // An existing file at the target path is deleted first, so SaveAs writes a new
                    // file at that path.
                    if (File.Exists(path)) { File.Delete(path); }

                    ExcelHelper.NewWorkbook(xlApp, wb =>
                    {
                        ExcelHelper.GetWorkSheet(wb, 1, destSheet =>
                        {
                            // Pasting values and then formats turns formulas into their results
                            // while keeping the look of the source sheet.
                            destSheet.Name = sourceSheet.Name;
                            ((Range)sourceSheet.Cells).Copy();
                            ((Range)destSheet.Cells).PasteSpecial(XlPasteType.xlPasteValues);
                            ((Range)destSheet.Cells).PasteSpecial(XlPasteType.xlPasteFormats);
                            ExcelHelper.GetCell(destSheet, 1, 1, cell => cell.Select());
                        });

                        wb.SaveAs(path, AccessMode: XlSaveAsAccessMode.xlNoChange);
                    }, true);
                });
            },true,true,true);
        }

        public static void DeleteRows(_Application xlApp, Action<string> warrning, Func<int, int, bool> actionCheck = null)
        {
            SetQuietMode(xlApp, () =>
            {
                ExcelHelper.GetActiveCell(xlApp, (cell, sheet) =>
                {
                    // Only a sheet named "Assessment" is accepted, compared without regard to
                    // case.
                    if (string.Compare(sheet.Name, "Assessment", true) != 0)
                    {
                        warrning?.Invoke("Delete row objects applies to KB/Asessment Worksheets only.\r\nInvalid Worksheet.");
                        return;
                    }

                    var levels = GetLevels(sheet, "A", Consts.StartRow);
                    var index = ExcelHelper.GetCellValue<int>(sheet, cell.Row, 1);
                    // Column A holds the row's level, and only levels 3–5 can be deleted, the rows
                    // the warning names as Process, Sub-process and Control.
                    if (index >= 3 && index <= 5)
                    {
                        var found = levels.Find(cell.Row);
                        if (found != null)
                        {
                                // The row is refused when its parent has at most one child, so a
                                // parent never loses its last child.
                                if (found.Parent != null && found.Parent.CountOf() <= 1)
                            {
                                warrning?.Invoke("You cannot delete the only remaining object in the data set structure.\r\nData Set Structure Integrity.");
                                return;
                            }
                            // The block runs from the active row to the last row of its node. With
                            // the active row at 20 and the block ending at row 24, the count is 5
                            // and rows 20–24 are deleted.
                            var count = found.LastOf(isLastNeighbor: true).Value - cell.Row + 1;
                            // actionCheck receives the start row and the count and can veto the
                            // deletion; passing null deletes without asking.
                            if ((actionCheck == null || actionCheck(cell.Row, count)) && count > 0)
                            {
                                ExcelHelper.GetEntireRow(sheet, cell.Row, count, rows => rows.Delete(XlDeleteShiftDirection.xlShiftUp));
                            }
                        }
                    }
                    else
                    {
                        warrning?.Invoke("You may only delete Process, Sub-process and Control rows.\r\nInvalid Row.");
                    }
                    
                    // Renumbering also runs after the invalid-level warning, but not after the
                    // wrong-sheet or last-child returns.
                    RefNumbers(sheet, "H");
                });
            },true,true,false);
        }

        public static void InsertIndent(Range source)
        {
            if (source.Insert(XlInsertShiftDirection.xlShiftDown))
            {
                // After the shift, source refers to the moved cells, so the row above it is the
                // inserted one, which becomes a cleared 7.2-point spacer.
                var rowAbove = source.get_Offset(-1);
                rowAbove.RowHeight = 7.2;
                rowAbove.Clear();
                Marshal.ReleaseComObject(rowAbove);
            }
        }

        public static void RefNumbers1(_Worksheet sheet, string columnID)
        {
            var startRow = Consts.StartRow;
            var levels = GetLevels(sheet, "A", startRow);
            var lastRow = levels.LastOf(isLastNeighbor: true).Value;
            ExcelHelper.GetRange(sheet, $"{columnID}{startRow}:{columnID}{lastRow}", cells =>
            {
                // Every row from StartRow to the last row of the level tree gets "P" plus its
                // position, whatever its level. Rows 10–14 become P1..P5, written with a single
                // Value assignment.
                object[,] arr = new object[cells.Rows.Count, 1];
                for (int i = 0; i < cells.Rows.Count; i++)
                {
                    arr[i, 0] = $"P{i + 1}";
                }
                cells.Value = arr;
            });
        }
    }
}
