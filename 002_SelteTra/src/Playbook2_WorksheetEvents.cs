/*
 * Handles two worksheet events for a playbook sheet, keeping tags in each row's column B status
 * cell. A double-click in the RiskLevels columns of a row whose column A holds 2 toggles a
 * "#<column>" level tag there, unless column F reads N/A. A change in column F colours the whole
 * row's font. A change in column E either sets N/A across the row's level group, first saving each
 * row's column F mode as an "#F<n>" tag, or restores those modes from the tags and removes them.
 * Both tag kinds share the status cell, so each regex is built to leave the other kind alone.
 */
using AddinExpress.MSO;
using AddinExpress.XL;
using Microsoft.Office.Interop.Excel;
using System.Text.RegularExpressions;

namespace SelteTra
{
    public class Playbook2_WorksheetEvents : Playbook_WorksheetEvents
    {
        /// <summary>
        /// Matches level tags such as "#5"; it cannot match "#F3", since a digit must follow the
        /// hash directly.
        /// </summary>
        Regex rxLevelStatus = new Regex("#\\d+");
        /// <summary>
        /// Matches saved-mode tags such as "#F3", in either letter case.
        /// </summary>
        Regex rxAppStatus = new Regex("#F\\d+", RegexOptions.IgnoreCase);

        int statusColumn = ColumnIndex.FromLetter("B");
        int appModeColumn = ColumnIndex.FromLetter("F");
        /// <summary>
        /// Column E drives the N/A change over a level group, while column F holds each row's own
        /// mode.
        /// </summary>
        int appModeRootColumn = ColumnIndex.FromLetter("E");

        string sFA = "#F";

        public override void ProcessBeforeDoubleClick(object target, int elementID, int arg1, int arg2, ADXCancelEventArgs e)
        {
            ExcelHelper.CellUnderCursor(ExcelApp, _target =>
            {
                ExcelHelper.GetWorkSheet(_target, sheet =>
                {
                    // Column A value of the clicked row; only rows where it is 2 take level tags.
                    int itemIndex = ExcelHelper.GetCellValue<int>(sheet, _target.Row, 1);

                    ColumnIndex riskColumns = null;

                    // The RiskLevels range gives the first and last column a tag may come from; if
                    // the callback never runs, riskColumns stays null and the click is left to
                    // Excel.
                    ExcelHelper.GetRange(sheet, Names.RiskLevels, r =>
                    {
                        riskColumns = new ColumnIndex(r.Column, r.Column + r.Columns.Count - 1);
                    });

                    if (itemIndex == 2 && riskColumns != null && riskColumns.Contains(_target.Column))
                    {
                        // A row whose mode in column F is N/A takes no tag, though the click is
                        // still cancelled below.
                        string cellValue = (string)ExcelHelper.GetCellValue(sheet, _target.Row, ColumnIndex.FromLetter("F"));
                        
                        if (cellValue != "N/A")
                        {
                            ExcelHelper.GetCell(sheet, _target.Row, 2, statusCell =>
                            {
                                // The tag is the column number, so a click in column E gives "#5".
                                string tag = "#" + _target.Column;
                                string status = ExcelHelper.ConvertValue<string>(statusCell.Value);
                                
                                if (status == null)
                                {
                                    statusCell.Value = tag;
                                }
                                else
                                {
                                    // Clicking the tagged column again clears its tag, and
                                    // clicking another column replaces it. With "#F3#5", a click
                                    // in column 5 leaves "#F3" and a click in column 6 gives
                                    // "#F3#6", so the saved-mode tag is kept.
                                    bool found = status.Contains(tag);

                                    statusCell.Value = rxLevelStatus.Replace(status, string.Empty) +
                                        (found ? string.Empty : tag);
                                }
                            });
                        }
                        
                        // Cancelling stops Excel's own double-click action, such as entering edit
                        // mode, for any click in the risk columns of such a row.
                        e.Cancel = true;
                    }
                });
            });
        }

        public override void ProcessChange(object target)
        {
            // Only the top cell of the changed range is examined.
            ExcelHelper.GetTopCell(target as Microsoft.Office.Interop.Excel.Range, _target =>
            {
                if (_target.Column == appModeColumn) 
                {
                    dynamic cellValue = ExcelHelper.ConvertValue<string>(_target.Value);

                    ExcelHelper.GetEntireRow(_target, row =>
                    {
                        // An N/A mode sets the entire row's font colour to 12566463, and any other
                        // value sets it to 0.
                        row.Font.Color = cellValue == "N/A" ? 12566463 : 0;
                    });

                    return;
                }
                
                if (_target.Column == appModeRootColumn) 
                {
                    ExcelHelper.GetWorkSheet(_target, sheet =>
                    {
                        dynamic cellValue = ExcelHelper.ConvertValue<string>(_target.Value);

                        // Builds the level tree from column A, with 5 passed as the depth
                        // argument, and finds the node of the changed row. A level-1 row is its
                        // own root, and a deeper row uses its parent.
                        LevelTree<int> node = GRCTools.GetLevels(sheet, "A", 5).Find(_target.Row);
                        LevelTree<int> root = node.Level == 1 ? node : node.Parent;

                        if (cellValue == "N/A")
                        {
                            // For each level visited from the root, the current mode is saved into
                            // column B before column F is overwritten with N/A.
                            root.Foreach(level => 
                            {
                                ExcelHelper.GetCell(sheet, level.Value, appModeColumn, appModeCell => 
                                {
                                    string mode = ExcelHelper.ConvertValue<string>(appModeCell.Value);

                                    ExcelHelper.GetCell(sheet, level.Value, statusColumn, statusCell => 
                                    {
                                        string status = string.Empty;
                                    
                                        // Known modes map to N/A=#F1, Yes=#F2, No=#F3 and ?=#F4.
                                        // Any other text, including an empty cell, leaves status
                                        // empty, so nothing is saved.
                                        switch (mode)
                                        {
                                            case "N/A": status = sFA + 1.ToString(); break;
                                            case "Yes": status = sFA + 2.ToString(); break;
                                            case "No" : status = sFA + 3.ToString(); break;
                                            case "?"  : status = sFA + 4.ToString(); break;
                                        }

                                        if (!string.IsNullOrEmpty(status))
                                        {
                                            string cellStatus = ExcelHelper.ConvertValue<string>(statusCell.Value);
                                            
                                            if (string.IsNullOrEmpty(cellStatus))
                                            {
                                                statusCell.Value = status;
                                            }
                                            else if (mode != "N/A" || !rxAppStatus.IsMatch(cellStatus))
                                            {
                                                // Old "#F" tags are removed and the saved mode is
                                                // put first. For mode "No", "#5" becomes "#F3#5", so
                                                // repeated N/A never stacks tags. A row that reads
                                                // N/A and holds a saved mode was set N/A by an
                                                // earlier N/A, so that saved mode is kept.
                                                statusCell.Value = status + rxAppStatus.Replace(cellStatus, string.Empty);
                                            }
                                        }
                                    });
                                    
                                    // This runs only after the nested callback has read and saved
                                    // the old mode, so the saved tag holds the mode from before
                                    // this change.
                                    appModeCell.Value = "N/A"; 
                                });
                            });
                        }
                        else 
                        {
                            root.Foreach(level =>
                            {
                                ExcelHelper.GetCell(sheet, level.Value, appModeColumn, appModeCell => 
                                {
                                    ExcelHelper.GetCell(sheet, level.Value, statusColumn, statusCell =>
                                    {              
                                        string status = ExcelHelper.ConvertValue<string>(statusCell.Value);

                                        // Reads the first saved-mode tag, if any, so "#F3#5" gives
                                        // mode "3".
                                        Match m = string.IsNullOrEmpty(status) ? null : rxAppStatus.Match(status);
                                        string mode = (m != null) ? m.Value.Replace(sFA, string.Empty) : string.Empty;
                                        string modeString = string.Empty;

                                        switch (mode)
                                        {
                                            case "1": modeString = "N/A"; break;
                                            case "2": modeString = "Yes"; break;
                                            case "3": modeString = "No";  break;
                                            case "4": modeString = "?";   break;
                                            // A row with no tag, or with a number outside 1 to 4,
                                            // is restored as Yes.
                                            default:  modeString = "Yes"; break;
                                        }
                                        
                                        // Strips every saved-mode tag, so "#F3#5" becomes "#5" and
                                        // the level tag survives.
                                        if (!string.IsNullOrEmpty(status))
                                        {
                                            statusCell.Value = rxAppStatus.Replace(status, string.Empty);
                                        }

                                        appModeCell.Value = modeString;
                                    });
                                });
                            });
                        }
                    });
                }
            });
        }
    }
}
