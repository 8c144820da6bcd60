/*
 * Dispatches a changed cell to a handler chosen by its column, running all the work through
 * GRCTools.SetQuietMode on ExcelApp. Only the first matching column test in the if/else chain
 * fires. A separate test afterwards can also queue MergeAndFitAsync. The cell's text is stored in
 * activeCellValue last, so the next call compares against it.
 */
using AddinExpress.XL;
using Microsoft.Office.Interop.Excel;
using System;
using System.Windows.Forms;

namespace SelteTra
{
    public partial class Playbook1_WorksheetEvents : Playbook_WorksheetEvents
    {
        private void pz(Range _target)
        {
            GRCTools.SetQuietMode(ExcelApp, delegate
            {
                if (_target.Column == ColumnIndex.FromLetter("M"))
                {
                    // The flag is raised before inScopeSelect and MakeRowsFilter(true) run for
                    // column M.
                    module.needUpdateFilter = true;
                    inScopeSelect(_target);
                    module.MakeRowsFilter(true);
                }
                else if (_target.Column == ColumnIndex.FromLetter("Q"))
                {
                    setBackgroundColourOfPulldownQ(_target);
                }
                else if (_target.Column == ColumnIndex.FromLetter("R"))
                {
                    setTheInScopeResponseDate(_target);
                }
                else if (_target.Column == ColumnIndex.FromLetter("S"))
                {
                    // Severity is set first, then the S pulldown colour is applied.
                    setDefSeverity(_target);
                    setBackgroundColourOfPulldownS(_target);
                }
                else if (_target.Column == ColumnIndex.FromLetter("T"))
                {
                    setBackgroundColourOfPulldownT(_target);
                }
                else if (new ColumnChain("AS", "AT").Contains(_target.Column))
                {
                    settingImpactAndLikelihood(_target);
                }
                else if (_target.Column == Separator.S8.From - 1)
                {
                    testOfDesignSection(_target);
                }
                else if (_target.Column == Separator.S9.From - 1)
                {
                    assessingOperatingEffectiveness(_target);
                }
                else if (_target.Column == Separator.S11.From + 3 || _target.Column == Separator.S12.From + 3)
                {
                    setOverallStatusOfRCM(_target);
                }
                else if (new ColumnChain("CF").Add("CL", "CM").Add("CR").Add("CW").Contains(_target.Column))
                {
                    checkDateCells(_target);
                }
                // Text columns G–J and O–P are merged and fitted only when their string value
                // differs from activeCellValue, which was stored by the previous call.
                if (new ColumnChain("G", "J").Add("O", "P").Contains(_target.Column) && _target != null && ExcelHelper.ConvertValue<string>(_target.get_Value(Type.Missing)) != activeCellValue)
                {
                    module.MergeAndFitAsync(_target, 100);
                }
            }, false, true, false);
            // Stored after the quiet block so the check above sees the value from before this
            // edit.
            activeCellValue = ExcelHelper.ConvertValue<string>(_target.get_Value(Type.Missing));
        }
    }
}
