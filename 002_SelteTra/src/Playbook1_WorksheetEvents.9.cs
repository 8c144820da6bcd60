/*
 * Handles a two-phase cell edit on this sheet, skipping targets that touch E18:F18 or E22:F22. The
 * start hook toggles a letter in the edited cell, and the finish hook stamps today's date in
 * column V of that row and recolours the row. Each phase runs its sheet work inside an
 * ExcelAppService scope. Only the start hook can return true.
 */
using Microsoft.Office.Interop.Excel;
using System;

namespace SelteTra
{
    public partial class Playbook1_WorksheetEvents : Playbook_WorksheetEvents
    {
        protected override bool AlterWorksheet_Start(Range target)
        {
            bool result = false;
            if (!Intersect(target, gcRange("E18:F18")) && !Intersect(target, gcRange("E22:F22")))
            {
                using (ExcelAppService.Create(Application, true, false))
                    ExcelHelper.GetWorkSheet(target, (sheet) =>
                    {
                        // The toggle runs only when column A of the row holds 5 or more; otherwise
                        // the cell is left alone and false is returned.
                        if (ExcelHelper.GetCellValue<double>(sheet, target.Row, 1) >= 5d)
                        {
                            string value = ExcelHelper.ConvertValue<string>(target.Value);
                            // The cell one column past Separator.S4.From chooses the letter: "P"
                            // there gives P, anything else gives D. An empty target gets the
                            // letter, and a filled one is cleared, so "D" becomes null.
                            if (ExcelHelper.GetCellValue<string>(sheet, target.Row, Separator.S4.From + 1) == "P")
                                target.Value = string.IsNullOrEmpty(value) ? "P" : null;
                            else
                                target.Value = string.IsNullOrEmpty(value) ? "D" : null;
                            result = true;
                        }
                    });
            }
            return result;
        }

        protected override bool AlterWorksheet_Finish(Range target)
        {
            if (!Intersect(target, gcRange("E18:F18")) && !Intersect(target, gcRange("E22:F22")))
            {
                using (ExcelAppService.Create(base.Application, true, false))
                {
                    ExcelHelper.GetWorkSheet(target, (sheet) =>
                    {
                        string value = ExcelHelper.GetCellValue<string>(sheet, target.Row, 1);
                        var targetValue = ExcelHelper.ConvertValue<string>(target.Value);
                        Action<string> action =
                            (listColumnID) => ExcelHelper.GetRange(sheet, $"V{target.Row}", (range) =>
                            {
                                // "?" or a single space clears the date; any other value,
                                // including an empty one, gets today's date centred.
                                if (targetValue == "?" || targetValue == " ")
                                {
                                    range.ClearContents();
                                }
                                else
                                {
                                    range.VerticalAlignment = XlVAlign.xlVAlignCenter;
                                    range.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                                    range.Value = DateTime.Today;
                                }
                                // The colour is applied whether or not the date was cleared, using
                                // the range from the list column to R.
                                GRCTools.SetBackColor(sheet, target, ColumnIndex.FromLetter(listColumnID), ColumnIndex.FromLetter("R"));
                            });
                        // Column A text "3", "4" or "5" picks AJ, AH or AF; any other value
                        // changes nothing in the row.
                        switch (value)
                        {
                            case "3":
                                action("AJ");
                                break;
                            case "4":
                                action("AH");
                                break;
                            case "5":
                                action("AF");
                                break;
                        }
                    });
                }
            }
            return false;
        }
    }
}
