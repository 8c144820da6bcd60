/*
 * Handles Excel events for one playbook worksheet and keeps a row's test-result cells in step with
 * the value chosen in it. Double-click and right-click events go through a chain of row and column
 * checks, where the first match wins. Selection changes show or hide a calendar for date cells,
 * and cell changes are passed on to the module. The private helpers act only on rows whose column
 * 1 holds 5. They stamp today's date in BZ, colour and copy the chosen TOE value into the section
 * S10 and S12 cells, and rebuild the overall status in row 9. The column positions come from the
 * shared Separator section starts and the two ColumnChain fields.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Linq;
using System.Windows.Forms;
using _Excel = Microsoft.Office.Interop.Excel;

namespace SelteTra
{
    public partial class Playbook1_WorksheetEvents : Playbook_WorksheetEvents
    {
        /// <summary>
        /// ProcessBeforeRightClick tests the clicked column against this chain. A right-click here
        /// is cancelled whenever column 1 of the row is non-null, whether or not the row is in
        /// scope.
        /// </summary>
        ColumnChain disableRightClickColumns = (new ColumnChain("BQ"))
            .Add("BZ")
            .Add("CF")
            .Add("CL", "CM")
            .Add("CR")
            .Add("CW");

        /// <summary>
        /// ProcessSelectionChange tests single-cell selections against this chain. The calendar
        /// opens only when the cell also carries one of the Consts.DateFormats number formats.
        /// </summary>
        ColumnChain showCalendarColumns = (new ColumnChain("CF"))
            .Add("CL", "CM")
            .Add("CR")
            .Add("CW")
            .Add("BZ");

        /// <summary>
        /// Applies the TOE choice found just left of section S9 on the target row. Rows past 12 are
        /// first checked for a TOD result of 4, 5 or 6, which blocks the update. Otherwise the TOE
        /// list position picks how BZ and the S9, S10 and S12 cells are dated, filled and filled
        /// in.
        /// </summary>
        private void assessingOperatingEffectiveness(Range target)
        {
            ExcelHelper.GetWorkSheet(target, sheet =>
            {
                // The value is compared as text, so any column 1 value other than "5" leaves the
                // sheet untouched.
                string RCMStatus = ExcelHelper.GetCellValue<string>(sheet, target.Row, 1);
                if (RCMStatus == "5")
                {
                    // Rows 1 to 12 skip the TOD check and go straight to the TOE handling.
                    if (target.Row > 12)
                    {
                        // The TOD result sits just left of section S8. MatchItem returns its
                        // position in the TOD list, and positions 4, 5 and 6 block
                        // operating-effectiveness testing.
                        object druti = ExcelHelper.GetCellValue(sheet, target.Row, Separator.S8.From - 1);
                        int codeDruti = ExcelHelper.MatchItem(ExcelApp, "TOD", druti);
                        if (codeDruti == 4 || codeDruti == 5 || codeDruti == 6)
                        {
                            MessageBox.Show(@"Until the Design and Implementation of this control has been effectively remediated and retested, Operational Effectiveness testing (Columns BR to BY) is futile.",
                                "Remediate Design and Implementation",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
                            // Validation is removed from the TOE cell and from S12.From+3 before
                            // returning. The date, fills and copied values are then left exactly
                            // as they were.
                            ExcelHelper.GetCell(sheet, target.Row, Separator.S9.From - 1, cell => ExcelHelper.SetDataValidation(cell, null));
                            ExcelHelper.GetCell(sheet, target.Row, Separator.S12.From + 3, cell => ExcelHelper.SetDataValidation(cell, null));
                            return;
                        }
                    }

                    // NumberFormat is set before Value2 so the date that FormatDate returns
                    // displays in GRCTools.DateFormat.
                    Action<int, int, DateTime> set_date = (row, col, date) =>
                        ExcelHelper.GetCell(sheet, row, col, cell =>
                        {
                            cell.NumberFormat = GRCTools.DateFormat;
                            cell.Value2 = ExcelHelper.FormatDate(date);
                        });

                    // Each call hands SetCurrentCellColor a value and a colour. Most calls pass
                    // Type.Missing in one of the two slots, and the clear case passes null as the
                    // value.
                    Action<int, int, object, object> set_color = (row, col, value, color) =>
                        ExcelHelper.GetCell(sheet, row, col, cell => GRCTools.SetCurrentCellColor(cell, value, color));

                    object what = null;
                    // This validation is removed on every pass before the switch runs, even when
                    // the TOE value matches no case.
                    ExcelHelper.GetCell(sheet, target.Row, Separator.S12.From + 4, cell => ExcelHelper.SetDataValidation(cell, null));

                    object cellValue = ExcelHelper.GetCellValue(sheet, target.Row, Separator.S9.From - 1);
                    // Only positions 1 to 7 write anything. An unmatched value falls through with
                    // no writes, and the CW11 date check below still runs.
                    switch (ExcelHelper.MatchItem(sheet.Application, "TOE", cellValue))
                    {
                        // Cases 1 and 2 differ only in fill: case 1 colours the TOE cell and
                        // S12.From+3 green, and case 2 removes the fill. Both clear S9.From+2,
                        // write "N/A" to S10.From-1 and copy the TOE value into S12.From+2 and
                        // S12.From+3.
                        case 1:
                            set_date(target.Row, ColumnIndex.FromLetter("BZ"), DateTime.Today);
                            set_color(target.Row, Separator.S9.From - 1, Type.Missing, GRCColor.Green);
                            set_color(target.Row, Separator.S9.From + 2, null, Type.Missing);
                            set_color(target.Row, Separator.S10.From - 1, "N/A", XlColorIndex.xlColorIndexNone);
                            // The value is read back after the TOE cell's fill changed, with its
                            // value slot left as Type.Missing, so what holds the chosen TOE entry.
                            what = ExcelHelper.GetCellValue(sheet, target.Row, Separator.S9.From - 1);
                            set_color(target.Row, Separator.S12.From + 2, what, Type.Missing);
                            set_color(target.Row, Separator.S12.From + 3, what, GRCColor.Green);
                            break;
                        case 2:
                            set_date(target.Row, ColumnIndex.FromLetter("BZ"), DateTime.Today);
                            set_color(target.Row, Separator.S9.From - 1, Type.Missing, XlColorIndex.xlColorIndexNone);
                            set_color(target.Row, Separator.S9.From + 2, null, Type.Missing);
                            set_color(target.Row, Separator.S10.From - 1, "N/A", XlColorIndex.xlColorIndexNone);
                            what = ExcelHelper.GetCellValue(sheet, target.Row, Separator.S9.From - 1);
                            set_color(target.Row, Separator.S12.From + 2, what, Type.Missing);
                            set_color(target.Row, Separator.S12.From + 3, what, XlColorIndex.xlColorIndexNone);
                            break;
                        // Cases 3 to 6 are identical apart from the fill (Grey3, Yellow, Orange,
                        // Red). Each writes "TOE" to S9.From+2 and "Ineffective" to S12.From+2,
                        // and copies the TOE value with the same fill into S10.From-1 and
                        // S12.From+3.
                        case 3:
                            set_date(target.Row, ColumnIndex.FromLetter("BZ"), DateTime.Today);
                            set_color(target.Row, Separator.S9.From - 1, Type.Missing, GRCColor.Grey3);
                            set_color(target.Row, Separator.S9.From + 2, "TOE", Type.Missing);
                            what = ExcelHelper.GetCellValue(sheet, target.Row, Separator.S9.From - 1);
                            set_color(target.Row, Separator.S10.From - 1, what, GRCColor.Grey3);
                            set_color(target.Row, Separator.S12.From + 2, "Ineffective", Type.Missing);
                            set_color(target.Row, Separator.S12.From + 3, what, GRCColor.Grey3);
                            break;
                        case 4:
                            set_date(target.Row, ColumnIndex.FromLetter("BZ"), DateTime.Today);
                            set_color(target.Row, Separator.S9.From - 1, Type.Missing, GRCColor.Yellow);
                            set_color(target.Row, Separator.S9.From + 2, "TOE", Type.Missing);
                            what = ExcelHelper.GetCellValue(sheet, target.Row, Separator.S9.From - 1);
                            set_color(target.Row, Separator.S10.From - 1, what, GRCColor.Yellow);
                            set_color(target.Row, Separator.S12.From + 2, "Ineffective", Type.Missing);
                            set_color(target.Row, Separator.S12.From + 3, what, GRCColor.Yellow);
                            break;
                        case 5:
                            set_date(target.Row, ColumnIndex.FromLetter("BZ"), DateTime.Today);
                            set_color(target.Row, Separator.S9.From - 1, Type.Missing, GRCColor.Orange);
                            set_color(target.Row, Separator.S9.From + 2, "TOE", Type.Missing);
                            what = ExcelHelper.GetCellValue(sheet, target.Row, Separator.S9.From - 1);
                            set_color(target.Row, Separator.S10.From - 1, what, GRCColor.Orange);
                            set_color(target.Row, Separator.S12.From + 2, "Ineffective", Type.Missing);
                            set_color(target.Row, Separator.S12.From + 3, what, GRCColor.Orange);
                            break;
                        case 6:
                            set_date(target.Row, ColumnIndex.FromLetter("BZ"), DateTime.Today);
                            set_color(target.Row, Separator.S9.From - 1, Type.Missing, GRCColor.Red);
                            set_color(target.Row, Separator.S9.From + 2, "TOE", Type.Missing);
                            what = ExcelHelper.GetCellValue(sheet, target.Row, Separator.S9.From - 1);
                            set_color(target.Row, Separator.S10.From - 1, what, GRCColor.Red);
                            set_color(target.Row, Separator.S12.From + 2, "Ineffective", Type.Missing);
                            set_color(target.Row, Separator.S12.From + 3, what, GRCColor.Red);
                            break;
                        // Besides clearing the BZ date, this case empties the values and fills the
                        // other cases set, and also empties S12.From+4.
                        case 7: // clear
                            ExcelHelper.GetCell(sheet, target.Row, ColumnIndex.FromLetter("BZ"), cell => cell.ClearContents());
                            set_color(target.Row, Separator.S9.From - 1, Type.Missing, XlColorIndex.xlColorIndexNone);
                            set_color(target.Row, Separator.S9.From + 2, null, Type.Missing);
                            set_color(target.Row, Separator.S10.From - 1, null, XlColorIndex.xlColorIndexNone);
                            set_color(target.Row, Separator.S12.From + 2, null, Type.Missing);
                            set_color(target.Row, Separator.S12.From + 3, null, XlColorIndex.xlColorIndexNone);
                            set_color(target.Row, Separator.S12.From + 4, null, Type.Missing);
                            break;
                    }
                    // Runs after whichever case was taken, including no case at all.
                    GRCTools.CheckDate(sheet, "CW11");
                }
            });
        }

        /// <summary>
        /// Rebuilds the overall status shown in row 9 at S12.From+2 and S12.From+3, for in-scope
        /// rows only. It scans column S9.From+1 over rows 1 to 989 for an interior ColorIndex of
        /// 36. A hit writes the fixed non-adherence text; with no hit, the target row's own TOE
        /// value (S9.From-1) is copied. The work runs inside SetQuietMode.
        /// </summary>
        private void setOverallStatusOfRCM(Range target)
        {
            ExcelHelper.GetWorkSheet(target, sheet =>
            {
                string RCMStatus = ExcelHelper.GetCellValue<string>(sheet, target.Row, 1);

                if (RCMStatus == "5")
                {
                    bool designAction = false;
                    int col = Separator.S9.From + 1;
                    GRCTools.SetQuietMode(ExcelApp, () =>
                    {
                        // The scan has a fixed bound of 989 rows and stops at the first matching
                        // row.
                        for (var row = 1; row <= 989; row++)
                        {
                            if (sheet.Cells[row, col].Interior.ColorIndex == 36)
                            {
                                designAction = true;
                                break;
                            }
                        }
                        // For example, if row 40 of the scanned column has ColorIndex 36, row 9
                        // shows the non-adherence text whatever TOE value the target row holds.
                        RCMStatus = (designAction ? "Non-Adherence to Policy & Procedure" : sheet.Cells[target.Row, Separator.S9.From - 1].Value);
                        sheet.Cells[9, Separator.S12.From + 2].Value = RCMStatus;
                        sheet.Cells[9, Separator.S12.From + 3].Value = RCMStatus;
                    }, true, true, false);
                }
            });
        }

        /// <summary>
        /// Runs GRCTools.CheckDate on the row below the target's top cell, in column 4, S3.From-1
        /// and S5.From-1. For in-scope rows it then recomputes the row 9 status and applies the TOE
        /// choice.
        /// </summary>
        private void inScopeSelect(Range target)
        {
            ExcelHelper.GetWorkSheet(target, sheet =>
            {
                Action action = () =>
                    {
                        string cellValue = ExcelHelper.GetCellValue<string>(sheet, target.Row, 1);
                        if (cellValue == "5")
                        {
                            // The row 9 status is worked out first, from the TOE value still in
                            // place, before the row's own cells are redated and recoloured.
                            setOverallStatusOfRCM(target);
                            assessingOperatingEffectiveness(target);
                        }
                    };

                Action<dynamic> checkDate = cell => GRCTools.CheckDate(sheet, cell);

                // Each call looks up the top cell afresh and offsets one row down. A multi-row
                // target therefore checks only the row under its first row.
                ExcelHelper.GetTopCell(target, cell => ExcelHelper.GetCell(sheet, cell.Row + 1, 4, checkDate));
                ExcelHelper.GetTopCell(target, cell => ExcelHelper.GetCell(sheet, cell.Row + 1, Separator.S3.From - 1, checkDate));
                ExcelHelper.GetTopCell(target, cell => ExcelHelper.GetCell(sheet, cell.Row + 1, Separator.S5.From - 1, checkDate));

                action();
            });

        }

        /// <summary>
        /// Runs the same three date checks as inScopeSelect, but on fixed row 6, and then checks
        /// CW11.
        /// </summary>
        private void checkDateCells(Range target)
        {
            ExcelHelper.GetWorkSheet(target, sheet =>
            {
                ExcelHelper.GetCell(sheet, 6, 4, cell => GRCTools.CheckDate(sheet, cell));
                ExcelHelper.GetCell(sheet, 6, Separator.S3.From - 1, cell => GRCTools.CheckDate(sheet, cell));
                ExcelHelper.GetCell(sheet, 6, Separator.S5.From - 1, cell => GRCTools.CheckDate(sheet, cell));

                // Calculation is turned off while CW11 is checked. Turning it back on and calling
                // Calculate once then brings the sheet's formulas up to date.
                sheet.EnableCalculation = false;
                GRCTools.CheckDate(sheet, "CW11");
                sheet.EnableCalculation = true;
                sheet.Calculate();
            });
        }

        /// <summary>
        /// Captures the target as an A1 address string now and hands it to PostCallback with 50.
        /// The callback turns the string back into a range and autofits its entire rows, so no
        /// Range object is carried into the deferred call.
        /// </summary>
        private void rowAutoFitAsync(Range target)
        {
            module.PostCallback(param =>
            {
                ExcelHelper.GetRange(ExcelApp, (string)param, (range) =>
                    ExcelHelper.GetEntireRow(range, row => row.AutoFit()));
            }, target.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing), 50);
        }

        /// <summary>
        /// The checks run in order and the first one that matches sets e.Cancel and returns. Row 8
        /// is tested before any column, so a double-click anywhere in row 8 goes to the report,
        /// including the Key Control column. In each `a || b` pair, the tag handler runs only when
        /// the toggle returns false.
        /// </summary>
        public override void ProcessBeforeDoubleClick(object target, int elementID, int arg1, int arg2, AddinExpress.MSO.ADXCancelEventArgs e)
        {
            ExcelHelper.CellUnderCursor(ExcelApp, _target =>
            {
                if (_target.Row == 8) // Report area
                {
                    e.Cancel = module.ShowReportByDoubleClick(_target.Column);
                    return;
                }

                if (_target.Column == Separator.S2.From + 3) // Key Control
                {
                    // needUpdateFilter is raised before the toggle, and MakeRowsFilter(true) runs
                    // afterwards whatever the toggle returned.
                    module.needUpdateFilter = true;
                    e.Cancel = toggleCheckMark(_target) || tagUntagKeyControl(_target);
                    module.MakeRowsFilter(true);
                    return;
                }

                if (new ColumnChain("Z", "AP").Contains(_target.Column))
                {
                    e.Cancel = toggleCheckMark(_target) || tagUntagPrinciple(_target);
                    return;
                }

                // Column AU reacts only on row 4. On other rows a double-click in AU falls through
                // to the later column checks.
                if (_target.Column == new ColumnIndex("AU").From && _target.Row == 4)
                {
                    e.Cancel = module.ShowHeatmapReport(_target);
                    return;
                }

                if (_target.Column == Separator.S4.From + 1) // Preventive and Controls
                {
                    e.Cancel = toggleStatus(_target) || setPreventiveOrDetective(_target);
                    return;
                }

                // Covers S4.From+2 to S4.From+4 inclusive. S4.From+1 was already taken by the
                // check above.
                if (_target.Column >= Separator.S4.From + 2 && _target.Column <= Separator.S4.From + 4)
                {
                    e.Cancel = toggleCheckMark(_target) || tagUntagAntifraud(_target);
                    return;
                }

                // Both bounds are exclusive, so the section start columns S5.From and S6.From
                // themselves do nothing.
                if (_target.Column > Separator.S5.From && _target.Column < Separator.S6.From) // Assertions
                {
                    e.Cancel = AlterWorksheet_Start(_target) || tagUntagRelevantAssertions(_target);
                    return;
                }
            });
        }

        /// <summary>
        /// Does the same autofit as the rowAutoFitAsync callback. param must be an A1 address
        /// string, or the cast throws.
        /// </summary>
        private void autoFitRows(object param)
        {
            ExcelHelper.GetRange(ExcelApp, (string)param, (range) =>
                              ExcelHelper.GetEntireRow(range, row => row.AutoFit()));
        }

        /// <summary>
        /// Two independent steps: cancelling in disableRightClickColumns, then in-scope actions for
        /// BL and CC. A cancel from the first step stays even when neither column matches.
        /// </summary>
        public override void ProcessBeforeRightClick(object target, AddinExpress.MSO.ADXCancelEventArgs e)
        {
            ExcelHelper.CellUnderCursor(ExcelApp, _target =>
            {
                ExcelHelper.GetWorkSheet(_target, sheet =>
                {
                    object cellValue = ExcelHelper.GetCellValue(sheet, _target.Row, 1);

                    if (disableRightClickColumns.Contains(_target.Column) && cellValue != null)
                    {
                        e.Cancel = true;
                    }

                    // Cancel is set before the module action runs, so Excel's menu stays
                    // suppressed even if the action fails.
                    Action<Action<Range>> in_scope_action = grcAction =>
                    {
                        e.Cancel = true;
                        grcAction(_target);
                    };

                    // Here column 1 goes through ConvertValue<int> rather than a string comparison
                    // with "5".
                    if (ExcelHelper.ConvertValue<int>(cellValue) == 5)
                    {
                        GRCTools.SetQuietMode(ExcelApp, () =>
                        {
                            // BL opens the accounts-affected view and CC opens the root-cause
                            // view. Each returns at once so at most one action runs.
                            if (_target.Column == ColumnIndex.FromLetter("BL"))
                            {
                                in_scope_action(module.ShowAccountsAffected);
                                return;
                            }

                            if (_target.Column == ColumnIndex.FromLetter("CC"))
                            {
                                in_scope_action(module.ShowRootCause);
                                return;
                            }
                        }, true, true, false);
                    }
                });
            });
        }

        /// <summary>
        /// The module sees the change first, and then the target's top cell is passed to pz. target
        /// as Range gives null if the event sends something other than a Range.
        /// </summary>
        public override void ProcessChange(object target)
        {
            module.DoSheetChange(target as Microsoft.Office.Interop.Excel.Range);
            ExcelHelper.GetTopCell(target as Range, pz);
        }
        
        /// <summary>
        /// needHideCalendar ends up true only when the calendar has just been shown. In every other
        /// case, including null or multi-cell selections, HideCalendar runs.
        /// </summary>
        public override void ProcessSelectionChange(object target)
        {
            bool needHideCalendar = false;
            Range Target = target as Range;
            module.DoSheetSelectionChange(Target);
            module.UpdateValidationMenu(Target);
            // CountLarge is used rather than Count so that very large selections such as
            // whole-sheet selections do not overflow.
            if (Target != null && Target.CountLarge == 1)
            {
                // activeCellValue is updated only for single-cell selections and keeps its old
                // value otherwise.
                activeCellValue = ExcelHelper.ConvertValue<string>(Target.Value);
                if (showCalendarColumns.Contains(Target.Column))
                {
                    // Array.IndexOf compares the NumberFormat object to each entry with Equals.
                    // For example, a CF cell in a listed date format shows the calendar, while the
                    // same column formatted as General hides it.
                    if (Array.IndexOf(Consts.DateFormats, Target.NumberFormat) >= 0)
                    {
                        needHideCalendar = true;
                        module.ShowCalendarAsync();
                    }
                }
            }

            if (!needHideCalendar)
            {
                module.HideCalendar();
            }
        }
    }
}
