/*
 * Helpers for the workbook's Assessment sheet and its companion sheets, all driven through Excel
 * interop. Column A holds a numeric level per row, and GetLevels turns it into a LevelTree whose
 * node values are sheet row numbers. RefNumbers, CreateOutline, CheckRowsIntegrity,
 * AddCategoryItem and DeleteCategoryItem all find their blocks of rows through that tree. Most
 * work runs inside ExcelHelper callbacks: results are caught in outer locals and returned once the
 * call ends, and COM objects taken outside those helpers are released with
 * Marshal.ReleaseComObject. Further members keep a hidden "Revisions" sheet, set print headers,
 * check sheet integrity, extend validation lists and link files to Assessment rows through a table
 * on "ProgramData".
 */
namespace SelteTra
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Microsoft.VisualBasic;
    using Excel = Microsoft.Office.Interop.Excel;

    partial class GRCTools
    {
        /// <summary>
        /// Reads a validation formula such as "='Lib Sheet'!$A$5:$A$9". Leading "=" signs are
        /// skipped, and each optional sheet prefix is a word or a quoted name followed by "!".
        /// Group 1 holds the last such prefix without the "!", and group 2 holds the cell or range
        /// address. For that example group 1 is "'Lib Sheet'" and group 2 is "$A$5:$A$9". Callers
        /// strip "$" and "'" from group 1 to get a sheet name, and an empty group 1 means the
        /// formula has no sheet part.
        /// </summary>
        internal static Regex rxValidateReference = new Regex("^=*(?:([\\w\\d_]+|'.+')!)*([\\w\\d$]+(?::[\\w\\d$]+)*)$");
        /// <summary>
        /// Matches a bracketed segment such as "[Book1.xlsx]". Because ".+" is greedy, the match
        /// runs from the first "[" to the last "]".
        /// </summary>
        internal static Regex rxRemoveBookName = new Regex("\\[.+\\]");

        /// <summary>
        /// Numbers the children of every level-4 node with 1, 2, 3 and so on in column columnID,
        /// carrying the count on across nodes. If the first level-4 node has three children and the
        /// next has two, they get 1–3 and 4–5. Each node's numbers fill sons.Count consecutive rows
        /// from the row FirstOf(false) gives, so the children are taken to sit on consecutive rows.
        /// </summary>
        public static void RefNumbers(Excel._Worksheet sheet, string columnID)
        {
            int startRow = Consts.StartRow;

            // The tree is always built from column A, whatever column the numbers go into.
            var tree = GetLevels(sheet, "A", startRow);
            // LastOf(true) walks to the deepest last descendant, so the numbered range runs to the
            // last row that has a level. GetLevels returns null when startRow is past the last
            // used row: there is nothing to number then.
            if (tree == null)
                return;
            int lastRow = tree.LastOf(true).Value;

            // The outer range spans the whole numbered part of the column. The numbers themselves
            // are written through one smaller range per level-4 node.
            ExcelHelper.GetRange(sheet, $"{columnID}{startRow}:{columnID}{lastRow}", range =>
            {
                // This counter sits outside the tree walk, so numbering runs on through the whole
                // sheet instead of restarting at each node.
                int refNum = 1;
                var values = ExcelHelper.GetValues(range);

                tree.EnumLevels(node =>
                {
                    if (node.Level == 4)
                    {
                        var sons = node.Nodes;
                        if (sons != null && sons.Count > 0)
                        {
                            // The array is two-dimensional and 1-based, with sons.Count rows and
                            // one column, which is the shape Value2 takes for a single-column
                            // range. Three children give object[1..3, 1..1] holding 1, 2 and 3
                            // when refNum starts at 1.
                            var array = (object[,])Array.CreateInstance(typeof(object), new int[] { sons.Count, 1 }, new int[] { 1, 1 });

                            for (int i = 1; i <= sons.Count; i++)
                                array[i, 1] = refNum++;

                            int start = node.FirstOf(false).Value;

                            // With a start of 12 and three numbers, the target is "B12:B14" when
                            // columnID is "B".
                            ExcelHelper.GetRange(sheet, $"{columnID}{start}:{columnID}{start + array.GetLength(0) - 1}", r => r.Value2 = array);
                        }

                        // This node's children are numbered here as a block, so the callback
                        // answers false for it and true for every other node.
                        return false;
                    }

                    return true;
                });
            });
        }

        /// <summary>
        /// Builds the level tree from the used part of one column of the sheet. The tree stays null
        /// unless the helper runs the callback and the column has level values at or after
        /// startRow.
        /// </summary>
        public static LevelTree<int> GetLevels(Excel._Worksheet sheet, object columnID, int startRow)
        {
            LevelTree<int> tree = null;

            ExcelHelper.GetUsedRangeColumn(sheet, columnID, column =>
            {
                tree = GetLevels(column, startRow);
            });

            return tree;
        }
        /// <summary>
        /// Reads the column's values into a 1-based array and adds one node per non-empty cell from
        /// startRow down. A node's level is the cell converted by
        /// ExcelHelper.ConvertValue&lt;int&gt; with 0 as its second argument, and its value is the
        /// sheet row. startRow is compared with array positions, so it equals a sheet row only when
        /// the column range starts at row 1.
        /// </summary>
        public static LevelTree<int> GetLevels(Excel.Range column, int startRow)
        {
            LevelTree<int> tree = null;

            var values = ExcelHelper.GetValues(column);

            // Scans back from the bottom to the last non-empty cell. If every cell is empty,
            // lastUsedRow ends at 0 and no tree is built.
            int lastUsedRow = values.GetLength(0);
            for (; lastUsedRow >= 1; lastUsedRow--)
                if (values[lastUsedRow, 1] != null)
                    break;

            // A startRow below 1 or past the last filled cell makes the method return null.
            if (startRow >= 1 && startRow <= lastUsedRow)
            {
                tree = new LevelTree<int>();

                for (int i = startRow; i <= lastUsedRow; i++)
                {
                    object objValue = values[i, 1];
                    // Empty cells inside the range are skipped, so a gap in column A adds no node.
                    if (objValue != null)
                        tree.Add(ExcelHelper.ConvertValue<int>(objValue, 0), i + column.Row - 1);
                }
            }

            return tree;
        }

        /// <summary>
        /// Groups each parent's descendant rows so they can be collapsed. Any other sheet gets only
        /// the warning. Each node with a level above 0 and CountOf() above zero groups the rows
        /// from the one after its own row to its deepest last descendant. Nested nodes therefore
        /// give nested groups.
        /// </summary>
        public static void CreateOutline(Excel._Application xlApp, Action<string> warrning)
        {
            ExcelHelper.GetActiveSheet(xlApp, sheet =>
            {
                if (string.Compare(sheet.Name, "Assessment", true) != 0)
                {
                    warrning?.Invoke("Create outline applies to Assessment Worksheets only.");
                    return;
                }

                // With summary rows above, the expand/collapse control of each group sits on the
                // parent row that precedes it.
                sheet.Outline.SummaryRow = Excel.XlSummaryRow.xlSummaryAbove;

                var levels = GetLevels(sheet, "A", Consts.StartRow);
                levels?.EnumNodes(node =>
                {
                    if (node.Level > 0 && node.CountOf() > 0)
                    {
                        // For a node on row 10 whose last descendant is on row 15, startRow is 11
                        // and rows 11–15 (five rows) are unhidden and grouped.
                        int startRow = node.Value + 1;
                        int endRow = node.LastOf(true).Value;

                        // Guards against a span that would end before it starts.
                        if (endRow >= startRow)
                        {
                            ExcelHelper.GetEntireRow(sheet, node.Value + 1, endRow - startRow + 1, rows =>
                            {
                                rows.Hidden = false;
                                rows.Group();
                            });
                        }
                    }

                    return true;
                });
            });

        }
        /// <summary>
        /// Undoes CreateOutline on the Assessment sheet by unhiding every used row and putting all
        /// of them back at outline level 1. Unlike CreateOutline, it returns silently on any other
        /// sheet.
        /// </summary>
        public static void ResetOutline(Excel._Application xlApp)
        {
            ExcelHelper.GetActiveSheet(xlApp, sheet =>
            {
                if (string.Compare(sheet.Name, "Assessment", true) != 0)
                    return;

                ExcelHelper.GetUsedRange(sheet, range =>
                {
                    ExcelHelper.GetEntireRow(range, rows =>
                    {
                        rows.Hidden = false;
                        rows.OutlineLevel = 1;
                    });
                });
            });
        }

        /// <summary>
        /// Clears every cell holding "-" in columns C to G of the Assessment sheet, from
        /// Consts.StartRow to the last used row. It returns whatever ReplaceValues reports, or
        /// false on any other sheet.
        /// </summary>
        public static bool RemoveMinus(Excel._Worksheet sheet)
        {
            if (string.Compare(sheet.Name, "Assessment", true) != 0)
                return false;

            bool changed = false;
            ExcelHelper.GetUsedRange(sheet, usedRange =>
            {
                // The used range may not start at row 1. A used range beginning at row 2 with 50
                // rows ends at row 51.
                int lastRow = usedRange.Row + usedRange.Rows.Count - 1;
                changed = ExcelHelper.ReplaceValues(sheet, $"C{Consts.StartRow}:G{lastRow}", new[] { "-" }, null);
            });

            return changed;
        }

        /// <summary>
        /// Writes print headers and footers on the active sheet of a SelteTra workbook when that
        /// sheet is "Assessment" or "PivotTable". This name test is case-sensitive, while the other
        /// members compare names ignoring case.
        /// </summary>
        public static void PageSetup(Excel._Workbook wb)
        {
            if (!IsSelteTra(wb))
                return;

            // The saved flag is read before any page-setup change can clear it.
            bool saved = wb.Saved;
            ExcelHelper.GetActiveSheet(wb, sheet =>
            {
                string sheetCodeName = sheet.Name;

                if (sheetCodeName == "Assessment" || sheetCodeName == "PivotTable")
                {
                    var pageSetup = sheet.PageSetup;
                    if (pageSetup != null)
                    {
                        // The report name in the left header comes from the ProgramData cell
                        // ProgramData.ViewMode. It stays empty when that sheet is missing.
                        string grcView = string.Empty;

                        ExcelHelper.GetWorkSheet(wb, "ProgramData", ps =>
                        {
                            grcView = ExcelHelper.GetCellValue<string>(ps, ProgramData.ViewMode);
                        });

                        // Excel header codes: &B toggles bold, &"font" picks a font, a number such
                        // as &14 sets the size, &F is the file name, &D and &T the print date and
                        // time, and &P and &N the page number and page count.
                        pageSetup.LeftHeader = "&B&\"Ariel\"&14Playbook&B\n&B&\"Ariel\"&10Report: &B" + grcView + "\n";
                        pageSetup.CenterHeader = "&BWorkbook:&B &F";
                        pageSetup.RightHeader = "Printed &D &T";
                        pageSetup.LeftFooter = "Copyright © 2010-" + DateTime.Today.Year.ToString() + " GRC Playbook Limited. All rights reserved.";
                        pageSetup.CenterFooter = string.Empty;
                        pageSetup.RightFooter = "&10Page &P of &N";

                        Marshal.ReleaseComObject(pageSetup);
                    }
                    // The workbook keeps the saved state it had, so that changing the page setup
                    // alone does not trigger a save prompt on close.
                    wb.Saved = saved;
                }
            });

        }

        /// <summary>
        /// Runs ProcessRevision with SetQuietMode's three switches all true and returns its result.
        /// The value is -1 if the action never runs.
        /// </summary>
        public static int UpdatePlaybook(Excel._Application xlApp, string updatedBookName, Revision revision, IProgressInfo progress)
        {
            int result = -1;
            SetQuietMode(xlApp, () =>
            {
                result = ProcessRevision(xlApp, revision, updatedBookName, progress);
            }, true, true, true);

            return result;
        }
        /// <summary>
        /// Reads version/date pairs from the hidden "Revisions" sheet, rows 2 to the last row of
        /// column A. Each pair is tagged with the book id taken from cell I8 of the Assessment
        /// sheet. It returns null when the sheet is missing or has no data rows, and an empty list
        /// when no row qualifies.
        /// </summary>
        public static List<Revision> GetRevisionHistory(Excel._Workbook wb)
        {
            List<Revision> list = null;
            string bookID = null;

            ExcelHelper.GetWorkSheet(wb, "Assessment", sheet => { bookID = ExcelHelper.GetCellValue<string>(sheet, 8, ColumnIndex.FromLetter("I")); });

            ExcelHelper.GetWorkSheet(wb, "Revisions", sheet =>
            {
                int last = ExcelHelper.GetLastRow(sheet, "A");
                if (last >= 2)
                {
                    list = new List<Revision>();
                    // Row 1 holds the header. With a last row of 6 this reads A2:B6, which is five
                    // rows of two columns.
                    ExcelHelper.GetRange(sheet, "A2", last - 1, 2, range =>
                    {
                        var values = ExcelHelper.GetValues(range);
                        if (values != null && values.GetLength(1) == 2)
                        {
                            for (int i = 1; i <= values.GetLength(0); i++)
                            {
                                var vers = values[i, 1];
                                var date = values[i, 2];
                                // Rows without a version, or whose second cell does not come back
                                // as a DateTime, are skipped.
                                if (vers != null && date is DateTime)
                                    list.Add(new Revision(bookID, vers.ToString(), (DateTime)date));
                            }
                        }
                    });
                }

            });

            return list;
        }

        /// <summary>
        /// Appends the revisions below the rows already on the "Revisions" sheet, creating it
        /// hidden if needed. A null or empty list changes nothing.
        /// </summary>
        public static void SetRevisionHistory(Excel._Workbook wb, List<Revision> revisions)
        {
            if (revisions == null || revisions.Count <= 0)
                return;

            ExcelHelper.AddWorkSheet(wb, "Revisions", Excel.XlSheetVisibility.xlSheetHidden, (sheet, exists) =>
            {
                int last = 0;

                // A new sheet gets the header "Version" in A1, so its data starts at row 2.
                if (!exists)
                {
                    last = 1;
                    ExcelHelper.GetCell(sheet, 1, 1, c => c.Value2 = "Version");
                }
                else
                    last = ExcelHelper.GetLastRow(sheet, "A");

                // If GetLastRow gives a value below 1, nothing is written.
                if (last >= 1)
                {
                    var values = (object[,])Array.CreateInstance(typeof(Object), new int[] { revisions.Count, 2 }, new int[] { 1, 1 });

                    for (int i = 0; i < revisions.Count; i++)
                    {
                        values[i + 1, 1] = revisions[i].ID;

                        values[i + 1, 2] = revisions[i].Date;
                    }

                    // Writes one block of revisions.Count rows by two columns under the last row.
                    // With a last row of 4 and three revisions, the block fills rows 5–7 of
                    // columns A and B.
                    ExcelHelper.GetRange(sheet, last + 1, 1, revisions.Count, 2, r =>
                    {
                        r.Value2 = values;
                    });
                }

            });
        }

        /// <summary>
        /// Builds the risk register on reportSheet by running CreateReport with null as its last
        /// argument, inside SetQuietMode with the switches true, true and false.
        /// </summary>
        public static void CreateRiskRegister(Excel._Workbook wb, Excel._Worksheet reportSheet)
        {
            SetQuietMode(wb.Application, () =>
            {
                // Rows tagged "#n" on the report sheet are the templates of the level-n rows of the
                // Assessment (CreateReport).
                CreateReport(wb.Application, wb, reportSheet, null);
            }, true, true, false);
        }

        /// <summary>
        /// Flattens the tree depth-first into (level, row values) pairs with each parent placed
        /// before its children. action builds a node's values, and null means the node has none. A
        /// node below maxLevel that has children is kept only when at least one descendant produced
        /// values. With maxLevel 3, a level-2 node whose level-3 children all return null is left
        /// out even when its own values are not null.
        /// </summary>
        private static void fillLevels(LevelTree<int> nodeLevel, int maxLevel, List<Tuple<int, object[]>> results, Func<LevelTree<int>, object[]> action)
        {
            if (nodeLevel == null)
                return;

            object[] nodeValues = action(nodeLevel);

            if (nodeLevel.Level < maxLevel && nodeLevel.Nodes != null && nodeLevel.Nodes.Count > 0)
            {
                var childs = new List<Tuple<int, object[]>>();
                foreach (var node in nodeLevel.Nodes)
                {
                    fillLevels(node, maxLevel, childs, action);
                }
                if (childs.Count > 0)
                {
                    if (nodeValues != null)
                        results.Add(new Tuple<int, object[]>(nodeLevel.Level, nodeValues));
                    results.AddRange(childs);

                }
            }
            else
            {
                if (nodeValues != null)
                    results.Add(new Tuple<int, object[]>(nodeLevel.Level, nodeValues));
            }
        }

        /// <summary>
        /// Collects the template rows of a report sheet. Each row whose first used-range cell
        /// starts with "#" is turned into a RowTemplate and keyed by its level. Two templates of
        /// the same level make Dictionary.Add throw an ArgumentException.
        /// </summary>
        public static Dictionary<int, RowTemplate> GetRowTemplates(Excel._Worksheet sheet)
        {
            var result = new Dictionary<int, RowTemplate>();

            ExcelHelper.GetUsedRange(sheet, usedRange =>
            {
                // This is the first column of the used range, and its positions are counted from
                // the top of the used range.
                if (usedRange.Columns[1, Type.Missing] is Excel.Range ArrayA)
                {
                    var rows = ExcelHelper.GetValues(ArrayA);
                    for (int row = 1; row <= rows.GetLength(0); row++)
                    {
                        // Only rows whose column-A text starts with "#" count as templates. A
                        // non-string cell value is no tag.
                        string tag = rows[row, 1] as string;
                        if (tag != null && tag.StartsWith("#"))
                        {
                            // Row numbers here are relative to the used range, matching the
                            // positions in the array read above.
                            var usedRow = usedRange.Rows[row, Type.Missing];
                            if (usedRow != null)
                            {
                                var settings = RowTemplate.Create(usedRow);
                                if (settings != null)
                                    result.Add(settings.Level, settings);

                                Marshal.ReleaseComObject(usedRow);
                            }

                        }
                    }

                    Marshal.ReleaseComObject(ArrayA);
                }
            });

            return result;
        }

        /// <summary>
        /// Adds one "cell value equals" format condition per value/style pair that style.EnumStyles
        /// yields. A back colour of 16777215 or a font colour of 0 leaves that part of the
        /// condition's format as it is. A null style adds nothing, but the conditions collection is
        /// still released.
        /// </summary>
        private static void applyFormatConditions(Excel.Range range, ValueStyle style)
        {
            var conditions = range.FormatConditions;
            if (conditions != null)
            {
                if (style != null)
                {
                    style.EnumStyles((value, st) =>
                    {
                        var condition = conditions.Add(Excel.XlFormatConditionType.xlCellValue, Excel.XlFormatConditionOperator.xlEqual, value, Type.Missing,
                                                        Type.Missing, Type.Missing, Type.Missing, Type.Missing) as Excel.FormatCondition;

                        if (condition != null)
                        {
                            if (st.BackColor != 16777215)
                                condition.Interior.Color = st.BackColor;

                            if (st.FontColor != 0)
                                condition.Font.Color = st.FontColor;

                            Marshal.ReleaseComObject(condition);
                        }
                    });
                }

                Marshal.ReleaseComObject(conditions);
            }

        }

        /// <summary>
        /// Runs the integrity checks and, on the first failure, tells the user the sheet is corrupt
        /// and reports NeedFix. The callback returns false, which the other overload passes back as
        /// its result, but this overload only keeps the level.
        /// </summary>
        public static CheckIntegrityLevel CheckIntegrity(Excel._Workbook wb)
        {
            CheckIntegrityLevel result = CheckIntegrityLevel.Ok;

            CheckIntegrity(wb, (checkMode) =>
            {
                MessageBox.Show($"By adding or deleting a row(s) without using the 'Add Item(s)' or 'Delete Item(s)' on the Assessment ribbon, {Environment.NewLine}or by adding or deleting a column, you have destroyed its integrity and have corrupted this Assessment.",
                                   "Assessment Runtime Engine", MessageBoxButtons.OK, MessageBoxIcon.Information);

                result = CheckIntegrityLevel.NeedFix;
                return false;
            });

            return result;
        }

        /// <summary>
        /// Checks the Assessment sheet only when sheet.GetIntegrity() is between 1 and 3, and
        /// returns true when the checks are skipped or the sheet is missing. The order is row count
        /// (code 1), row levels (code 3), then column indexes (code 4). The first failing check
        /// passes its code to action, the method returns action's answer, and the later checks
        /// never run.
        /// </summary>
        public static bool CheckIntegrity(Excel._Workbook wb, Func<int, bool> action)
        {
            bool result = true;
            ExcelHelper.GetWorkSheet(wb, "Assessment", sheet =>
            {
                int integrity = sheet.GetIntegrity();
                if (integrity >= 1 && integrity <= 3)
                {
                    Excel.Range usedRange = null;

                    // CheckRowCount also hands back the used range, which the column check below
                    // intersects with row 1.
                    if (!CheckRowCount(sheet, ref usedRange))
                    {
                        result = action(1);
                        return;
                    }

                    // Column A holds the row levels and row 1, within the used columns, holds the
                    // numeric column indexes that the two checks below verify.
                    var leftCol = sheet.Columns["A", Type.Missing] as Excel.Range;
                    if (leftCol != null)
                    {
                        if (!CheckRowsIntegrity(sheet, leftCol))
                        {
                            Marshal.ReleaseComObject(leftCol);
                            result = action(3);
                            return;
                        }
                        Marshal.ReleaseComObject(leftCol);
                    }

                    // Intersecting row 1 with the used range limits the column check to the used
                    // columns.
                    var topRow = sheet.Application.Intersect(sheet.Rows["1", Type.Missing] as Excel.Range, usedRange);
                    if (topRow != null)
                    {
                        if (!CheckColumnsIntegrity(sheet, topRow))
                        {
                            Marshal.ReleaseComObject(topRow);
                            result = action(4);
                            return;
                        }
                        Marshal.ReleaseComObject(topRow);
                    }
                }
            });

            return result;
        }

        /// <summary>
        /// Hands back the sheet's used range; the row count fails when it holds more rows than
        /// Consts.LimitRows, the rows the report formulas and the conditional formatting cover.
        /// </summary>
        private static bool CheckRowCount(Excel._Worksheet sheet, ref Excel.Range usedRange)
        {
            usedRange = sheet.UsedRange;
            return usedRange != null && usedRange.Rows.Count <= Consts.LimitRows;
        }

        /// <summary>
        /// Each numeric cell of the top row must hold its own position in the range, unless the
        /// number is 0 or less. A range starting at column A therefore needs 1, 2, 3 and so on.
        /// Cells holding 1, 2, 4 fail at the third cell. A row mixing numbers and non-numbers also
        /// fails, as with 1, "x", 3, while a row with no numbers passes.
        /// </summary>
        public static bool CheckColumnsIntegrity(Excel._Worksheet sheet, Excel.Range topRow)
        {
            bool result = true;
            int count = 0;

            var values = ExcelHelper.GetValues(topRow);
            for (int i = 1; i <= values.GetLength(1); i++)
            {
                object val = values[1, i];
                if (val is double || val is decimal)
                {
                    int idxx = Convert.ToInt32(val);
                    if (idxx > 0 && idxx != i)
                    {
                        result = false;
                    }
                }
                else
                    count += 1;
            }

            // count between 1 and the width means some cells carry an index and others do not.
            if (result == true && count > 0 && count < values.GetLength(1))
                result = false;

            return result;
        }

        /// <summary>
        /// Unhides every used column of the Assessment sheet and does nothing on any other sheet.
        /// </summary>
        public static void SetIntegrityIndexes(Excel._Worksheet sheet)
        {
            if (string.Compare(sheet.Name, "Assessment", true) == 0)
                ExcelHelper.GetUsedRange(sheet, r => r.Columns.Hidden = false);
        }

        /// <summary>
        /// Each node below level 5 must have children, and its first child may be at most one level
        /// deeper. A level-2 row followed straight by a level-4 row fails, and so does a level-3
        /// row with no children.
        /// </summary>
        public static bool CheckRowsIntegrity(Excel._Worksheet sheet, Excel.Range leftColumn)
        {
            bool result = true;
            var tree = GetLevels(leftColumn, Consts.StartRow);
            tree.EnumNodes(node => {
                if (node.Level < 5)
                {
                    if (node.Nodes == null || node.Nodes.Count == 0)
                        result = false;
                    else if (node.Nodes[0].Level - node.Level > 1)
                        result = false;
                }

                // The callback answers with the running result, so it turns false once a node
                // fails.
                return result;
            });

            return result;
        }

        /// <summary>
        /// Grows an in-cell list of literal items, whose Formula1 is a comma-separated list rather
        /// than a "=" reference. When the cell's value, as getValue reads it, equals the last item
        /// ignoring case, the user is asked for a new item. If the list is "Low,Medium,Other" and
        /// the cell holds "Other", entering "High" gives "Low,Medium,Other,High".
        /// </summary>
        public static void AddNewValidationItem(Excel._Application xlApp, Excel.Range cell, Func<Excel.Range, string> getValue)
        {
            ExcelHelper.GetValidation(cell, validation =>
            {
                string formula1 = validation.Formula1 as string;
                if (formula1 != null && !formula1.StartsWith("="))
                {
                    string[] formula1s = formula1.Split(',');

                    if (string.Compare(formula1s[formula1s.Length - 1], getValue(cell), true) == 0)
                    {
                        string newval = Interaction.InputBox("New Value", "Add a new item to the drop down list", string.Empty);
                        if (!string.IsNullOrEmpty(newval))
                        {
                            string[] values = new string[formula1s.Length + 1];
                            Array.Copy(formula1s, 0, values, 0, formula1s.Length);
                            values[formula1s.Length] = newval;
                            validation.Formula1 = string.Join(",", values);

                            // "%{DOWN}" sends Alt+Down, which opens the cell's drop-down again so
                            // the new item can be picked.
                            xlApp.Application.SendKeys("%{DOWN}");
                        }
                    }
                }
            });
        }

        public static Excel.Range GetLinksSettings(Excel._Workbook wb)
        {
            int lastLinkRow = 3;
            Excel.Range result = null;
            ExcelHelper.GetWorkSheet(wb, "ProgramData", sheetProgramData =>
            {
                string selectColumnMode = ExcelHelper.GetCellValue<string>(sheetProgramData, ProgramData.SelectColumnMode);
                // The link table has three columns (row, file name, link id) and runs from row 3
                // down to the last row whose link id is filled.
                int TableEnd(int column) { int row = lastLinkRow; while (ExcelHelper.GetCellValue(sheetProgramData, row + 1, column + 2) != null) row++; return row; }
                if (string.Compare(selectColumnMode, "Letter", true) == 0)
                    result = ExcelHelper.GetRange(sheetProgramData, $"G{lastLinkRow}:I{TableEnd(7)}");
                else if (string.Compare(selectColumnMode, "Name", true) == 0)
                    result = ExcelHelper.GetRange(sheetProgramData, $"H{lastLinkRow}:J{TableEnd(8)}");
                else
                {
                    int startRow = 150;
                    ExcelHelper.GetRange(sheetProgramData, $"A{lastLinkRow}:C{lastLinkRow}", range =>
                    {
                        range.Value2 = new string[,] { { "Settings!", "Invalid value!", "Expected values are: Letter or Name" } };
                        // Once the note is written, startRow is 4, so the red borders cover A3:C4.
                        startRow = lastLinkRow + 1;
                    });
                    ExcelHelper.GetRange(sheetProgramData, $"A{lastLinkRow}:C{startRow}", range => range.Borders.Color = ColorTranslator.ToOle(Color.Red));
                }
            });
            return result;
        }
        /// <summary>
        /// Runs action on the link table and then releases the table. Nothing runs when the setting
        /// is invalid.
        /// </summary>
        public static void GetLinksSettings(Excel._Workbook wb, Action<Excel.Range> action)
        {
            var range = GetLinksSettings(wb);
            if (range != null)
            {
                action(range);
                Marshal.ReleaseComObject(range);
            }
        }

        /// <summary>
        /// Links the file to the active row of the window's assessment: the file goes into the
        /// workbook's archive (LinksManager.AddEntry) and a row "=ROW('Assessment'!A&lt;row&gt;)",
        /// file name, link id is appended to the link table. Returns a LinksManager.ErrorCode;
        /// AlreadyLinked when the same file is linked to that row already.
        /// </summary>
        internal static int AddAssessmentLink(Excel._Application xlApp, Excel.Window window, string fileName)
        {
            int result = LinksManager.ErrorCode.Failed;
            ExcelHelper.GetWorkbook(window, wb =>
            {
                var sheet = wb.ActiveSheet as Excel._Worksheet;
                if (!IsSelteTra(wb) || sheet == null || string.Compare(sheet.Name, "Assessment", true) != 0)
                {
                    result = LinksManager.ErrorCode.NotAssessment;
                    return;
                }
                int row = ExcelHelper.GetActiveRow(window);
                // The active row must be at or below Consts.StartRow and hold a level in column A,
                // so only item rows can take a link.
                if (row < Consts.StartRow || ExcelHelper.GetCellValue(sheet, row, 1) == null)
                {
                    result = LinksManager.ErrorCode.NoItemRow;
                    return;
                }
                var fi = new System.IO.FileInfo(fileName ?? string.Empty);
                if (!fi.Exists)
                {
                    result = LinksManager.ErrorCode.FileNotFound;
                    return;
                }
                LinksManager manager = AddinModule.CurrentInstance?.GetLinksManager(wb.FullName);
                // With no links manager, result stays Failed.
                if (manager == null)
                    return;
                // A file already in the archive keeps its id; a new one gets the id AddEntry gives it.
                string id = (manager.FindFile(fi) ?? new LinkFile(fi)).Id;
                if (manager.GetLinkedRows().Exists(link => link.LinkId == id && link.Row == row))
                {
                    result = LinksManager.ErrorCode.AlreadyLinked;
                    return;
                }
                GetLinksSettings(wb, table => ExcelHelper.GetWorkSheet(table, programData =>
                {
                    // A protected ProgramData sheet is unprotected for the writes and protected
                    // again afterwards, with every Protect argument left as Type.Missing.
                    bool protectedSheet = programData.ProtectContents;
                    if (protectedSheet)
                        programData.Unprotect(Type.Missing);
                    // The new entry goes into the first empty cell of the table's first column,
                    // counting down from the table's first row.
                    int tableRow = table.Row;
                    while (ExcelHelper.GetCellValue(programData, tableRow, table.Column) != null)
                        tableRow++;
                    // A ROW() formula is stored instead of a plain number, so Excel shifts the
                    // reference when rows are inserted or deleted above it and the entry follows
                    // its item. Row 12 gives "=ROW('Assessment'!A12)".
                    ExcelHelper.GetCell(programData, tableRow, table.Column, cell => cell.Formula = string.Format("=ROW('{0}'!A{1})", "Assessment", row));
                    ExcelHelper.GetCell(programData, tableRow, table.Column + 1, cell => cell.Value2 = fi.Name);
                    ExcelHelper.GetCell(programData, tableRow, table.Column + 2, cell => cell.Value2 = id);
                    if (protectedSheet)
                        programData.Protect(Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                }));
                // The archive entry is added only after the table row is written, and only on
                // paths that got past every check above.
                manager.AddEntry(fi, row);
                result = LinksManager.ErrorCode.Success;
            });
            return result;
        }

        /// <summary>
        /// Success and AlreadyLinked are not failures; every other code is shown to the user.
        /// </summary>
        internal static bool IsResultFatal(int resultCode)
        {
            return resultCode != LinksManager.ErrorCode.Success && resultCode != LinksManager.ErrorCode.AlreadyLinked;
        }

        /// <summary>
        /// Maps a LinksManager.ErrorCode to the text shown to the user. Failed and any unknown code
        /// get the default message.
        /// </summary>
        internal static string GetMessage(int resultCode)
        {
            switch (resultCode)
            {
                case LinksManager.ErrorCode.Success: return "The document has been linked to this line.";
                case LinksManager.ErrorCode.AlreadyLinked: return "The document has already been added to this line.";
                case LinksManager.ErrorCode.NotAssessment: return "Documents can only be linked to a line of the Assessment sheet.";
                case LinksManager.ErrorCode.NoItemRow: return "Select an item line of the Assessment to link the document to.";
                case LinksManager.ErrorCode.FileNotFound: return "The selected document could not be found.";
                default: return "The document could not be linked to this line.";
            }
        }

        public static List<object> InitVRACategories()
        {
            return null;
        }

        /// <summary>
        /// Inserts an empty row above or below the active cell's row. The active column is then
        /// filled by copying with AutoFill (xlFillCopy) from range2 into the range one row below
        /// it, and the inserted row is selected.
        /// </summary>
        public static void AddCategoryRow(Excel._Application xlApp, bool insertBelow = false)
        {
            ExcelHelper.GetActiveCell(xlApp, (range, sheet) =>
            {
                int row = range.Row;
                ExcelHelper.GetEntireRow(sheet, row, 1, range1 =>
                {
                    if (insertBelow)
                    {
                        // Inserting at the next row pushes everything below the active row down,
                        // leaving the new row directly under it.
                        range1.Offset[1, 0].EntireRow.Insert(Excel.XlInsertShiftDirection.xlShiftDown);
                        int level = range.Offset[1, 0].Row;
                        ExcelHelper.GetRange(sheet, range.Column, level, range.Column, level + 1, range2 =>
                        {
                            range2.Rows[Type.Missing, Type.Missing].AutoFill(range2.Offset[1, 0], Excel.XlAutoFillType.xlFillCopy);
                        });
                        range1.Offset[1, 0].Select();
                    }
                    else
                    {
                        range1.EntireRow.Insert(Excel.XlInsertShiftDirection.xlShiftDown);
                        int level = range.Row;
                        ExcelHelper.GetRange(sheet, range.Column, level, range.Column, level + 1, range2 =>
                        {
                            range2.Rows[Type.Missing, Type.Missing].AutoFill(range2.Offset[1, 0], Excel.XlAutoFillType.xlFillCopy);
                        });
                        range1.Select();
                    }
                });
            });
        }

        /// <summary>
        /// Copies a library block into the sheet for the active item. The active cell's validation
        /// must be a "=" reference, and its sheet part, or the active sheet when it has none, names
        /// the library sheet. The level-4 node on the active row gives the parent block, and
        /// library rows are picked by this sheet's row numbers, so both sheets must keep the same
        /// row layout.
        /// </summary>
        public static void AddCategoryItem(Excel._Application xlApp, bool insertBelow = false)
        {
            ExcelHelper.GetActiveCell(xlApp, (range, sheet) =>
            {
                LevelTree<int> nodeFrom = null;
                ExcelHelper.GetValidation(range, validation =>
                {
                    if (validation != null)
                    {
                        if (validation.Formula1 is string formula1 && formula1.StartsWith("="))
                        {
                            // Match never returns null. With no sheet prefix, group 1 has an empty
                            // value and the active sheet is used instead.
                            var regResult = rxValidateReference.Match(formula1);
                            if (regResult != null)
                            {
                                var groupSheet = regResult.Groups[1];
                                string fromSheet;
                                if (groupSheet != null && groupSheet.Value != null && groupSheet.Value.Length > 0)
                                {
                                    fromSheet = groupSheet.Value.Replace("$", string.Empty).Replace("'", string.Empty);
                                }
                                else
                                {
                                    Excel.Worksheet tmpSheet = null;
                                    ExcelHelper.GetActiveSheet(xlApp, vtGRCLibrary =>
                                    {
                                        tmpSheet = vtGRCLibrary as Excel.Worksheet;
                                    });
                                    if (tmpSheet != null)
                                        fromSheet = tmpSheet.Name;
                                    else
                                        fromSheet = null;
                                }
                                if (fromSheet != null)
                                {
                                    var grcLibraryRows = GetLevels(sheet, "A", Consts.StartRow);

                                    // The walk stops at the first level-4 node on the active row
                                    // and keeps that node's parent.
                                    bool found = grcLibraryRows.EnumLevels(node =>
                                    {
                                        if (node.Level == 4 && node.Value == range.Row)
                                        {
                                            nodeFrom = node.Parent;
                                            return false;
                                        }
                                        return true;
                                    });

                                    if (found && nodeFrom != null)
                                    {
                                        int rowFrom;
                                        if (nodeFrom.Level == 3)
                                        {
                                            // For a level-3 parent the copy starts at the row
                                            // FirstOf() gives, and for other parents at the
                                            // parent's index.
                                            rowFrom = nodeFrom.FirstOf().Value;
                                        }
                                        else
                                            rowFrom = nodeFrom.index;

                                        // The next node's row marks where the block ends, and -1
                                        // means no node follows.
                                        int levelTo = nodeFrom.NextNode()?.Value ?? -1;

                                        // A used range whose columns read as hidden is taken as
                                        // filtered. Inserting below, or copying a block with
                                        // nothing after it, is then refused.
                                        if (sheet.UsedRange.EntireColumn.Hidden == true && (insertBelow || levelTo == -1))
                                        {
                                            MessageBox.Show("This worksheet has been filtered", "Assessment Runtime Engine",
                                                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                                            return;
                                        }

                                        ExcelHelper.GetWorkSheet(xlApp, fromSheet, sheetLibrary =>
                                        {
                                            Excel.Range rangeFrom;
                                            // For a parent on row 20 whose next node is on row 26,
                                            // library rows 20–25 (six rows) are copied.
                                            if (levelTo > 0)
                                            {
                                                rangeFrom = sheetLibrary.Rows[Type.Missing];
                                                rangeFrom = rangeFrom.get_Range(rangeFrom.Cells[rowFrom, 1], rangeFrom.Cells[levelTo - 1, 1]);
                                            }
                                            else
                                                rangeFrom = null;

                                            int rowTo = range.Row;
                                            Excel.Range rangeTo = sheet.Rows[Type.Missing];
                                            if (nodeFrom.Level == 3 && insertBelow)
                                            {
                                                rangeTo = rangeTo.get_Range(rangeTo.Cells[rowTo + 1, 1], rangeTo.Cells[rowTo + 1, 1]);

                                            }
                                            else if (insertBelow)
                                            {
                                                rangeTo = rangeTo.get_Range(rangeTo.Cells[rowTo + 1, 1], rangeTo.Cells[rowTo + 1, 1]);
                                            }
                                            else
                                                rangeTo = rangeTo.get_Range(rangeTo.Cells[rowTo, 1], rangeTo.Cells[rowTo, 1]);

                                            // Copy with a destination overwrites the target rows
                                            // instead of inserting new ones.
                                            if (rangeFrom != null)
                                                rangeFrom.EntireRow.Copy(rangeTo.EntireRow);
                                            else
                                            {
                                                // Without an end row, only the parent's first row is
                                                // copied: column widths are pasted first, then
                                                // everything else.
                                                rangeFrom = sheetLibrary.Rows[Type.Missing];
                                                rangeFrom = rangeFrom.get_Range(rangeFrom.Cells[rowFrom, 1], rangeFrom.Cells[rowFrom, 1]);
                                                rangeFrom.EntireRow.Copy();

                                                rangeTo.EntireRow.PasteSpecial(Excel.XlPasteType.xlPasteColumnWidths);
                                                rangeTo.EntireRow.PasteSpecial();
                                            }

                                            // Setting CutCopyMode to 0 clears Excel's copy mode so
                                            // the copied range is no longer marked.
                                            xlApp.CutCopyMode = (Excel.XlCutCopyMode)0;
                                        });

                                    }
                                }
                            }
                        }
                    }
                });

            });
        }

        /// <summary>
        /// Deletes the active item's row and then tidies the level-3 block it belonged to. A
        /// filtered sheet stops everything. A cell without a "=" validation reference can still be
        /// deleted if errorDialog answers yes, and only its row goes. Otherwise the item must be a
        /// level-4 row whose parent is level 3 or deeper.
        /// </summary>
        public static void DeleteCategoryItem(Excel._Application xlApp, Func<string, string, bool> errorDialog)
        {
            ExcelHelper.GetActiveCell(xlApp, (range, sheet) =>
            {
                if (sheet.UsedRange.EntireColumn.Hidden == true)
                {
                    MessageBox.Show("This worksheet has been filtered", "Assessment Runtime Engine", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                ExcelHelper.GetActiveSheet(xlApp, vtGRCLibrary =>
                {
                    ExcelHelper.GetValidation(range, validation =>
                    {
                        if (validation == null || !validation.Formula1.StartsWith("="))
                        {
                            if (errorDialog("Invalid reference. Do you want to continue?", "Assessment Runtime Engine"))
                            {
                                ExcelHelper.GetEntireRow(range, range1 =>
                                {
                                    range1.Delete(Excel.XlDirection.xlDown);
                                });
                            }
                            return;
                        }

                        LevelTree<int> nodeFrom = null;

                        // The tree is built before the delete, so all of its row numbers are the
                        // old ones.
                        var grcLibraryRows = GetLevels(sheet, "A", Consts.StartRow);
                        if (grcLibraryRows != null)
                        {
                            grcLibraryRows.EnumLevels(node =>
                            {
                                if (node.Level == 4 && node.Value == range.Row)
                                {
                                    nodeFrom = node.Parent;
                                    return false;
                                }
                                return true;
                            });
                        }

                        // Parents above level 3, or rows that are not level-4 items, leave the
                        // sheet unchanged.
                        if (nodeFrom == null || nodeFrom.Level < 3)
                            return;

                        // The active cell goes with its row: its row number and the cell above
                        // it are kept for what follows the delete.
                        int row = range.Row;
                        var prevCell = range.Offset[-1, 0];
                        ExcelHelper.GetRange(sheet, range.EntireRow, range1 =>
                        {
                            range1.Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
                        });

                        // Only items directly under a level-3 block trigger the refill or delete
                        // below.
                        if (nodeFrom.Level != 3)
                            return;

                        var firstOfThird = nodeFrom;
                        if (firstOfThird.Level < 3)
                            return;

                        while (firstOfThird.Level > 3)
                            firstOfThird = firstOfThird.Parent;

                        // When the level-3 block has another child, the library block is copied
                        // again from the second child's row (one up when it was below the deleted
                        // row). Otherwise the whole block is deleted.
                        if (firstOfThird.Nodes.Count>1)
                        {
                            // If the block's second child starts on row 35 and row 31 was deleted,
                            // the copy goes to row 34.
                            int newRow = firstOfThird.Nodes[1].FirstOf().Value;
                            if (newRow > row)
                                newRow--;
                            sheet.Rows[newRow].EntireRow.Hidden = false;

                            // The cell above the deleted item, now next to the closed gap,
                            // supplies the library reference for the refill.
                            ExcelHelper.GetValidation(prevCell, prevValidation =>
                            {
                                if (prevValidation != null)
                                {
                                    if (prevValidation.Formula1 is string formula1 && formula1.StartsWith("="))
                                    {
                                        var regResult = rxValidateReference.Match(formula1);
                                        if (regResult != null)
                                        {
                                            var groupSheet = regResult.Groups[1];
                                            string fromSheet;
                                            if (groupSheet != null && groupSheet.Value != null && groupSheet.Value.Length > 0)
                                            {
                                                fromSheet = groupSheet.Value.Replace("$", string.Empty).Replace("'", string.Empty);
                                            }
                                            else
                                            {
                                                Excel.Worksheet tmpSheet = null;
                                                ExcelHelper.GetActiveSheet(xlApp, activeSheet=> 
                                                {
                                                    tmpSheet = activeSheet as Excel.Worksheet;
                                                });
                                                if (tmpSheet != null)
                                                    fromSheet = tmpSheet.Name;
                                                else
                                                    fromSheet = null;
                                            }
                                            if (fromSheet != null)
                                            {

                                                ExcelHelper.GetWorkSheet(xlApp, fromSheet, sheetLibrary =>
                                                {
                                                    var rangeFrom = sheetLibrary.Rows[Type.Missing];
                                                    // The whole block, from its own row to its last
                                                    // descendant, is taken from the library at the old
                                                    // row numbers and copied over the rows starting at
                                                    // newRow.
                                                    rangeFrom = rangeFrom.get_Range(rangeFrom.Cells[firstOfThird.index, 1], rangeFrom.Cells[firstOfThird.LastOf().Value, 1]);

                                                    sheet.Rows[newRow].EntireRow.Hidden = false;

                                                    var rangeTo = sheet.Rows[newRow];
                                                    rangeTo = rangeTo.get_Range(rangeTo.Cells[1, 1], rangeTo.Cells[rangeFrom.Rows.Count, 1]);

                                                    rangeFrom.EntireRow.Copy(rangeTo.EntireRow);
                                                    xlApp.CutCopyMode = (Excel.XlCutCopyMode)0;
                                                });

                                            }
                                        }
                                    }
                                }
                            });
                        }
                        else
                        {
                            // The deleted span runs from the block's own row through its last
                            // descendant, one row shorter now that the item's row is gone.
                            ExcelHelper.GetEntireRow(sheet, firstOfThird.index, firstOfThird.LastOf().Value - firstOfThird.index, range2 =>
                            {
                                range2.Delete();
                            });
                        }

                    });

                });

            });
        }
    }
}
