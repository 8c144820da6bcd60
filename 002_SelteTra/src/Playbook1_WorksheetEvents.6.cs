using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using ExcelMO = Microsoft.Office.Interop.Excel;

namespace SelteTra
{
    public partial class Playbook1_WorksheetEvents : Playbook_WorksheetEvents
    {
        private void onTargetChanged(Range _target)
        {
            // Columns are tested in order and only the first match runs, so a column listed in two
            // branches is handled by the earlier one.
            if (_target.Column == ColumnIndex.FromLetter("M"))
            {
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

            // This runs after the column dispatch above, whichever branch ran. The cell is
            // refitted only when its text differs from the value captured before the edit, so
            // re-entering the same text does no merge work.
            if (new ColumnChain("G", "J").Add("O", "P").Contains(_target.Column))
            {
                if (_target != null && ExcelHelper.ConvertValue<string>(_target.Value) != activeCellValue)
                {
                    module.MergeAndFitAsync(_target, 100);
                }
            }
        }

        private void checkDateCells(Range _target)
        {
            if (_target.Value is System.DateTime)
            {
                int controlsKind = ExcelHelper.GetCellValue<int>(sheet, _target.Row, 1);
                int lastRow = ExcelHelper.GetLastRow(sheet, "A");

                // For controls kind 3 the edited row itself is checked. For any other kind the
                // check is anchored at row StartRow + 2 in the same column.
                ExcelHelper.GetCell(sheet, controlsKind == 3 ? _target.Row : Consts.StartRow + 2, _target.Column, (Range dateCell) =>
                {
                    // The cell has no fill by default and turns red only if a later date is found
                    // below it.
                    object colorIndex = XlColorIndex.xlColorIndexNone;

                    if (dateCell.Value is System.DateTime)
                    {
                        string column = ColumnIndex.ToLetter(_target.Column);
                        // The search covers the cells from one row below the anchor down to the
                        // last used row in column A.
                        ExcelHelper.GetRange(sheet, $"{column}{dateCell.Row + 1}:{column}{lastRow}", (Range range) =>
                        {
                            ExcelHelper.Find(range, "*", XlSearchDirection.xlNext, XlLookAt.xlPart, (cell) =>
                            {
                                if (cell.Value is System.DateTime)
                                {
                                    if ((DateTime)cell.Value > (DateTime)dateCell.Value)
                                    {
                                        colorIndex = GRCColor.Red;
                                        // Returning false stops the search at the first later
                                        // date, since one is enough to mark the anchor. Returning
                                        // true moves on to the next cell.
                                        return false;
                                    }
                                }

                                return true;
                            });
                        });
                    }

                    dateCell.Interior.Color = colorIndex;
                    dateCell.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                });
            }
            else
            {
                // Any non-date value, including a cleared cell, removes the highlight from the
                // edited cell.
                _target.Interior.Color = XlColorIndex.xlColorIndexNone;
            }
        }

        private void inScopeSelect(Range _target)
        {
            LevelTree<int> current = null;
            bool notAssessed = false;
            // The value in B1 minus one is the base row used to turn worksheet rows into array
            // indexes. Excel value arrays are 1-based, so if B1 holds 3, firstRow is 2 and row 10
            // maps to index 9.
            int firstRow = ExcelHelper.GetCellValue<int>(sheet, 1, 2) - 1;

            void updateAreaChildren(Range range)
            {
                object[,] values = ExcelHelper.GetValues(range);

                current.EnumNodes((LevelTree<int> node) =>
                {
                    // Only nodes deeper than the current level are marked, so the node's own row
                    // keeps its value.
                    if (node.Level > level)
                    {
                        values[node.Value - firstRow + 1, 1] = notAssessed ? "N/A" : "?";
                    }

                    return true;
                });

                // The whole block is written back in one assignment rather than cell by cell.
                range.Value = values;
                range.Interior.ColorIndex = XlColorIndex.xlColorIndexNone;
            }

            void updateTopicChildren(Range range)
            {
                object[,] values = ExcelHelper.GetValues(range);

                current.EnumNodes((LevelTree<int> node) =>
                {
                    if (node.Level == 5)
                    {
                        values[node.Value - firstRow + 1, 1] = null;
                    }

                    return true;
                });

                range.Value = values;
            }

            if (_target.Value is bool && !(bool)_target.Value)
            {
                if (string.Compare(Convert.ToString(_target.Value), "Yes", true) != 0)
                {
                    MessageBox.Show("You have selected 'No' to indicate that the Area is not in-scope. Therefore, all Topics and Controls related to this Area are also, by definition, out-of-scope.", "Assessment Runtime Engine", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    // The change is cancelled and the previous value is restored, so the area
                    // stays as it was.
                    cancel = true;
                    target.Value = actInScope.activeCellValue;
                }
                else
                {
                    current = module.rowTree.FindNode((LevelTree<int> node) =>
                        node.Value == _target.Row
                    );

                    notAssessed = Convert.ToString(sheet.Range["N" + _target.Row].Value) == "Not nessecary to assess";
                    
                    // The range runs from the row below the node to one past its last descendant
                    // row.
                    ExcelHelper.GetRange(sheet, $"M{current.Value + 1}:M{current.GetAbsoluteLastRow(true) + 1}", updateAreaChildren);

                    // The topic is taken as the level-4 node three rows below the area row. Its
                    // own column N decides how its level-5 children are marked.
                    current = module.rowTree.FindNode((LevelTree<int> node) =>
                        node.Value == current.Value + 3 && node.Level == 4
                    );

                    notAssessed = Convert.ToString(sheet.Range["N" + current.Value].Value) == "Not nessecary to assess";

                    ExcelHelper.GetRange(sheet, $"M{current.Value + 1}:M{current.GetAbsoluteLastRow(true) + 1}", updateTopicChildren);
                }
            }
            else
            {
                current = module.rowTree.FindNode((LevelTree<int> node) =>
                    node.Value == _target.Row
                );

                void copyProperties(Range range)
                {
                    object[,] values = ExcelHelper.GetValues(range);

                    current.EnumNodes((LevelTree<int> node) =>
                    {
                        if (node.Level == 4)
                        {
                            values[node.Value - firstRow + 1, 1] = notAssessed ? "No" : "Yes";
                        }

                        return true;
                    });

                    range.Value = values;
                }

                void updateTopicChildren2(Range range)
                {
                    object[,] values = ExcelHelper.GetValues(range);

                    current.EnumNodes((LevelTree<int> node) =>
                    {
                        if (node.Level == 5)
                        {
                            values[node.Value - firstRow + 1, 1] = notAssessed ? "N/A" : "Yes";
                        }

                        return true;
                    });

                    range.Value = values;
                }

                // These three passes run in this order over column I. Level-5 rows end with the
                // value from the last pass, because that pass overwrites what updateAreaChildren
                // wrote.
                ExcelHelper.GetRange(sheet, "I:I", copyProperties);
                ExcelHelper.GetRange(sheet, "I:I", updateAreaChildren);
                ExcelHelper.GetRange(sheet, "I:I", updateTopicChildren2);
            }
        }

        private void setTheInScopeResponseDate(Range _target)
        {
            if (_target.Value is System.DateTime)
            {
                // A date entry is replaced by the value captured before the edit.
                target.Value = actInScopeResponseDate.activeCellValue;
            }
            else
            {
                target.Clear();
            }
        }

        private void setBackgroundColourOfPulldownQ(Range _target)
        {
            // Data starts at row 3. Rows of kind 4 are skipped.
            for (int i = 3; i <= lastRow; i++)
            {
                if (sheet.Range["A" + i].Value != 4 && (bool)sheet.Range["M" + i].Value)
                {
                    sheet.Range["Q" + i].Interior.ColorIndex = XlColorIndex.xlColorIndexNone;
                    sheet.Range["T" + i].Interior.ColorIndex = XlColorIndex.xlColorIndexNone;
                    sheet.Range["O" + i].Interior.ColorIndex = XlColorIndex.xlColorIndexNone;
                    // R and S are fully cleared, formats included, while only the contents of Q
                    // are removed.
                    sheet.Range["R" + i + ":S" + i].Clear();
                    sheet.Range["Q" + i].ClearContents();
                }
            }
        }

        private void testOfDesignSection(Range _target)
        {
            // Choosing Effective or To be developed empties the two cells to the right, because
            // they have no meaning for those outcomes.
            if (_target.Value == Tod.Effective.ToString() || _target.Value == Tod.To_BE_DEVELOPED.ToString())
            {
                sheet.Range[ColumnIndex.ToLetter(_target.Column + 1) + _target.Row.ToString()].Value = "";
                sheet.Range[ColumnIndex.ToLetter(_target.Column + 2) + _target.Row.ToString()].Value = "";
            }
        }

        private void assessingOperatingEffectiveness(Range _target)
        {
            // This applies the same rule as the test-of-design column, for the
            // operating-effectiveness column.
            if (_target.Value == Tod.Effective.ToString() || _target.Value == Tod.To_BE_DEVELOPED.ToString())
            {
                sheet.Range[ColumnIndex.ToLetter(_target.Column + 1) + _target.Row.ToString()].Value = "";
                sheet.Range[ColumnIndex.ToLetter(_target.Column + 2) + _target.Row.ToString()].Value = "";
            }
        }

        private void setOverallStatusOfRCM(Range _target)
        {
            // The styled cell sits three columns left of the edited one, matching the "+ 3" offset
            // used in the column dispatch.
            var cell = sheet.Cells[_target.Row, _target.Column - 3];
            if (_target.Value == (int)RCMOverallStatus.Critical)
            {
                // Only Critical applies a style. Other statuses leave the cell's current style in
                // place.
                cell.Style = mainForm.document.Styles["Calculation"];
            }
        }

        private void setBackgroundColourOfPulldownS(Range _target)
        {
            for (int i = 3; i <= lastRow; i++)
            {
                if (Convert.ToString(sheet.Range["QC"].Value2) != "Effective" && (string)sheet.Range["S" + i].Value2 == "Red")
                {
                    sheet.Range["S" + i].Interior.ColorIndex = XlColorIndex.xlColorIndexNone;
                    sheet.Range["R" + i].Value = null;
                }
            }
        }

        private void setBackgroundColourOfPulldownT(Range _target)
        {
            for (int i = 3; i <= lastRow; i++)
            {
                if (Convert.ToString(sheet.Range["S" + i].Value2) != "Red" && (string)sheet.Range["T" + i].Value2 == "Critical")
                {
                    sheet.Range["T" + i].Interior.ColorIndex = XlColorIndex.xlColorIndexNone;
                    sheet.Range["U" + i].Value = null;
                }
            }
        }

        private void setDefSeverity(Range _target)
        {
            for (int i = 3; i <= lastRow; i++)
            {
                // Only rows that are Effective, On-time and Green at once get the default severity
                // and impact. Other rows keep whatever they hold.
                if (Convert.ToString(sheet.Range["Q" + i].Value2) == "Effective" && Convert.ToString(sheet.Range["R" + i].Value2) == "On-time" && Convert.ToString(sheet.Range["S" + i].Value2) == "Green")
                {
                    sheet.Range["T" + i].Value2 = "Normal";
                    sheet.Range["U" + i].Value2 = "Not impacted";
                }
            }
        }
    }
}
