/*
 * Adds rows to and removes rows from the "Inherent Risk Profile" sheet and widens data-validation
 * lists after a value is appended to their source range. The three row methods share a pattern:
 * read a level tree of the sheet from column A, pick a template or block of rows from it, then do
 * the sheet edit inside a delegate passed to SetQuietMode. The insert methods also read the
 * inserted row's number from that delegate and then select its column D cell. ReloadDataValidation
 * goes the other way: from each validation's source list to the range after a row is added, then
 * back into the name or formula.
 */
using AddinExpress.MSO;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using Shapes = Microsoft.Office.Interop.Excel.Shapes;
namespace SelteTra
{
    internal partial class GRCTools
    {
        /// <summary>
        /// For each validation on the sheet with a Formula1, resolves the source range through a
        /// workbook name or the formula itself. It asks getValue for a value to add, inserts it as
        /// a new row after the list's last entry, and copies it into cell. It then points the name
        /// or the validation at the grown range.
        /// </summary>
        public static void ReloadDataValidation(Excel._Worksheet sheet, Excel._Application xlApp, Excel.Range cell, Func<Excel.Range, string> getValue)
        {
            ExcelHelper.ForEachValidation(sheet, delegate (Excel.Validation validation)
            {
                if (!string.IsNullOrEmpty(validation.Formula1))
                {
                    // Trim strips spaces and the leading "=", so "=Risks" is looked up as the name
                    // "Risks".
                    Excel.Name name = ExcelHelper.GetName(xlApp, validation.Formula1.Trim(' ', '='));
                    string refers = (name != null) ? name.RefersTo : validation.Formula1;
                    string newReference = null;
                    ExcelHelper.GetRange(xlApp, refers, delegate (Excel.Range range)
                    {
                        Excel.Worksheet worksheet = range.Worksheet;
                        // Remembered so that protection is restored only on sheets that had it.
                        bool flag = worksheet.ProtectContents;
                        if (flag)
                        {
                            worksheet.Unprotect(Missing.Value);
                        }
                        string value = getValue(range);
                        // An empty or null value leaves the list, cell and reference unchanged, so
                        // newReference stays null and nothing is rewritten below.
                        if (!string.IsNullOrEmpty(value))
                        {
                            int lastRow = 0;
                            // Runs on the last cell found by FindLastRow. It inserts a blank cell
                            // below it and shifts the column down. It fetches the offset again so
                            // the value goes into the fresh cell, and records that row as lastRow.
                            Action<Excel.Range> action = delegate (Excel.Range lastCell)
                            {
                                Excel.Range range2 = lastCell.get_Offset(1, Missing.Value);
                                range2.Insert(Excel.XlInsertShiftDirection.xlShiftDown, Missing.Value);
                                Marshal.ReleaseComObject(range2);
                                range2 = lastCell.get_Offset(1, Missing.Value);
                                range2.set_Value(Missing.Value, value);
                                lastRow = range2.Row;
                                Marshal.ReleaseComObject(range2);
                            };
                            // A "n/a" entry is tried first as the anchor; only when FindLastRow
                            // reports none is the "*" search used instead.
                            bool flag2 = ExcelHelper.FindLastRow(range, "n/a", action);
                            if (!flag2)
                            {
                                ExcelHelper.FindLastRow(range, "*", action);
                            }
                            // Builds a one-column range from the list's top row to the new row.
                            // For example, a list starting at row 5 whose value went into row 10
                            // gives a height of 10 - 5 + 1 = 6, so rows 5 to 10. Its address uses
                            // the application's current reference style.
                            ExcelHelper.GetRange(worksheet, range.Row, range.Column, lastRow - range.Row + 1, 1, delegate (Excel.Range r)
                            {
                                newReference = r.get_Address(Missing.Value, Missing.Value, xlApp.ReferenceStyle, Missing.Value, Missing.Value);
                            });
                            cell.set_Value(Missing.Value, value);
                        }
                        bool flag3 = flag;
                        if (flag3)
                        {
                            worksheet.Protect(Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                        }
                        Marshal.ReleaseComObject(worksheet);
                    });
                    // A named list is updated through the name, so every validation using that
                    // name follows. A direct formula is updated on this validation alone.
                    bool flag4 = name != null;
                    if (flag4)
                    {
                        // The name is rewritten only when its current RefersTo matches
                        // rxValidateReference. rxRemoveBookName strips the workbook part from the
                        // new address before "=" is prefixed.
                        bool flag5 = !string.IsNullOrEmpty(newReference) && GRCTools.rxValidateReference.IsMatch(name.RefersTo);
                        if (flag5)
                        {
                            name.RefersTo = "=" + GRCTools.rxRemoveBookName.Replace(newReference, "");
                        }
                            Marshal.ReleaseComObject(name);
                    }
                    else
                    {
                        bool flag6 = !string.IsNullOrEmpty(newReference);
                        if (flag6)
                        {
                            // The fourth Modify argument is Formula1. Type, alert style, operator
                            // and Formula2 are passed as Missing.
                            validation.Modify(Missing.Value, Missing.Value, Missing.Value, "=" + GRCTools.rxRemoveBookName.Replace(newReference, ""), Missing.Value);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Copies a whole category row as a template and inserts the copy either above the category
        /// or below its whole block.
        /// </summary>
        public static void InsertRowFromLibrary(Excel.Range target, Excel._Worksheet sheet, Excel._Application xlApp, bool insertBelow)
        {
            bool flag = sheet != null && sheet.Name == "Inherent Risk Profile";
            if (flag)
            {
                // The target row is looked up in the level tree; a row outside the tree ends the
                // call with no change.
                LevelTree<int> levelTree = GRCTools.GetLevels(sheet, "A", 5).Find(target.Row);
                bool flag2 = levelTree != null;
                if (flag2)
                {
                    // The template is the node itself when it is level 1; otherwise it is its
                    // parent.
                    LevelTree<int> levelTree2 = (levelTree.Level == 1) ? levelTree : levelTree.Parent;
                    Excel.Range range = sheet.Range[string.Format("{0}:{1}", levelTree2.Value, levelTree2.Value), Type.Missing];
                    bool flag3 = range != null;
                    if (flag3)
                    {
                        Excel.Range copyTo = null;
                        int destRow = 0;
                        // Runs through SetQuietMode. It inserts a blank row at copyTo, which
                        // pushes copyTo down one row. The new blank row is then copyTo's row minus
                        // one, and the template is copied there.
                        Action setQuiet = delegate () {
                            bool flag4 = sheet.ProtectionMode;
                            if (flag4)
                            {
                                sheet.Unprotect("<SHEET_PROTECTION_PASSWORD>");
                            }
                            bool flag5 = copyTo.Insert(Excel.XlInsertShiftDirection.xlShiftDown, Missing.Value);
                            if (flag5)
                            {
                                Excel.Range range2 = copyTo.Offset[-1, Missing.Value];
                                range.Copy(range2);
                                // When inserting below, the indent goes on the new row. When
                                // inserting above, copyTo now sits on the original category row
                                // pushed down, so the indent goes there.
                                GRCTools.InsertIndent(insertBelow ? range2 : copyTo);
                                // Stays 0 if Insert fails, which skips the selection below.
                                destRow = range2.Row;
                                Marshal.ReleaseComObject(range2);
                            }
                            bool flag6 = flag4;
                            if (flag6)
                            {
                                sheet.Protect("<SHEET_PROTECTION_PASSWORD>", Missing.Value,
                                    Missing.Value, Missing.Value, true, Missing.Value, Missing.Value, Missing.Value,
                                    Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                                    Missing.Value, Missing.Value, Missing.Value);
                            }
                        };
                        // Example: a category at row 12 whose last detail row is 18 gives copyTo
                        // row 19. After the insert, row 19 is the new blank row, receives the copy
                        // and becomes destRow.
                        if (insertBelow)
                        {
                            LevelTree<int> levelTree3 = levelTree2.LastOf(true);
                            copyTo = sheet.Range[string.Format("{0}:{1}", levelTree3.Value + 1, levelTree3.Value + 1), Type.Missing];
                        }
                        else
                        {
                            copyTo = range.Cells;
                        }
                        GRCTools.SetQuietMode(xlApp, setQuiet, true, true, false);
                        bool flag7 = destRow > 0;
                        if (flag7)
                        {
                            ExcelHelper.GetCell(sheet, destRow, ColumnIndex.FromLetter("D"), delegate (Excel.Range cell)
                            {
                                cell.Select();
                            });
                        }
                            Marshal.ReleaseComObject(copyTo);
                        Marshal.ReleaseComObject(range);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a level-2 sub-row, using an existing sub-row as the template. On a sub-row the
        /// copy goes right above it or below its last detail row; on a category it goes at the start
        /// or end of that category's children.
        /// </summary>
        public static void InsertSubRowFromLibrary(Excel.Range target, Excel._Worksheet sheet, Excel._Application xlApp, bool insertBelow)
        {
            bool flag = sheet != null && sheet.Name == "Inherent Risk Profile";
            if (flag)
            {
                // The full tree is kept because a category target takes its template from the
                // first level-2 node anywhere in the tree.
                LevelTree<int> levelTree = GRCTools.GetLevels(sheet, "A", 5);
                LevelTree<int> levelTree2 = levelTree.Find(target.Row);
                bool flag2 = false;
                bool flag3 = levelTree2 != null;
                if (flag3)
                {
                    LevelTree<int> levelTree3;
                    if (levelTree2.Level != 1)
                    {
                        levelTree3 = levelTree2;
                    }
                    else
                    {
                        LevelTree<int> levelTree4 = levelTree.FirstLevel(2, true);
                        bool flag4 = levelTree4 == null;
                        if (flag4)
                        {
                            // A sheet with no level-2 row has no template, so nothing is inserted.
                            return;
                        }
                        levelTree3 = levelTree4;
                    }
                    Excel.Range range = sheet.Range[string.Format("{0}:{1}", levelTree3.Value, levelTree3.Value), Type.Missing];
                    bool flag5 = range != null;
                    if (flag5)
                    {
                        Excel.Range copyTo = null;
                        bool flag6 = levelTree2.Level != 1;
                        if (flag6)
                        {
                            copyTo = (insertBelow ? sheet.Range[string.Format("{0}:{0}", levelTree2.LastOf(true).Value + 1), Type.Missing] : range.Cells);
                        }
                        else
                        {
                            LevelTree<int> levelTree5 = insertBelow ? levelTree2.LastOf(true) : levelTree2.FirstOf(false);
                            // A category with no children gets the new row directly below its own
                            // row. flag2 marks this case so that only this copy is indented.
                            bool flag7 = levelTree5 == null || levelTree5 == levelTree2;
                            if (flag7)
                            {
                                flag2 = true;
                                copyTo = sheet.Range[string.Format("{0}:{1}", levelTree2.Value + 1, levelTree2.Value + 1), Type.Missing];
                            }
                            else
                            {
                                // Below means after the last child's last row (its details included);
                                // above means the first child's own row.
                                int num = (insertBelow ? (levelTree5.Value + 1) : levelTree5.Value);
                                copyTo = sheet.Range[string.Format("{0}:{0}", num), Type.Missing];
                            }
                        }
                        // Stays 0 when Insert fails, which skips the clearing and selection.
                        int destRow = 0;
                        Action setQuiet = delegate () {
                            bool flag8 = sheet.ProtectionMode;
                            if (flag8)
                            {
                                sheet.Unprotect("<SHEET_PROTECTION_PASSWORD>");
                            }
                            bool flag9 = copyTo.Insert(Excel.XlInsertShiftDirection.xlShiftDown, Missing.Value);
                            if (flag9)
                            {
                                Excel.Range range2 = copyTo.Offset[-1, Missing.Value];
                                range.Copy(range2);
                                bool flag10 = flag2;
                                if (flag10)
                                {
                                    GRCTools.InsertIndent(range2);
                                }
                                destRow = range2.Row;
                                Marshal.ReleaseComObject(range2);
                            }
                            bool flag11 = flag8;
                            if (flag11)
                            {
                                sheet.Protect("<SHEET_PROTECTION_PASSWORD>", Missing.Value,
                                    Missing.Value, Missing.Value, true, Missing.Value, Missing.Value, Missing.Value,
                                    Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                                    Missing.Value, Missing.Value, Missing.Value);
                            }
                        };
                        GRCTools.SetQuietMode(xlApp, setQuiet, true, true, false);
                        bool flag12 = destRow > 0;
                        if (flag12)
                        {
                            ExcelHelper.GetCell(sheet, destRow, ColumnIndex.FromLetter("D"), delegate (Excel.Range cell)
                            {
                                // Clears every column from B to the sheet's last column on the new
                                // row. Only the template's column A content and the copied
                                // formatting remain.
                                ExcelHelper.GetRange(sheet, cell.Row, 2, 1, sheet.Columns.Count - 1, delegate (Excel.Range clearRange)
                                {
                                    clearRange.ClearContents();
                                });
                                cell.Select();
                            });
                        }
                            Marshal.ReleaseComObject(copyTo);
                        Marshal.ReleaseComObject(range);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the target row, or a whole category block, shifting the rows below up. For a
        /// category with children, the deletion goes ahead only if errorDialog is null or returns
        /// true.
        /// </summary>
        public static void DeleteSubRowFromLibrary(Excel.Range target, Excel._Worksheet sheet, Excel._Application xlApp, Func<string, string, bool> errorDialog)
        {
            bool flag = sheet != null && sheet.Name == "Inherent Risk Profile";
            if (flag)
            {
                LevelTree<int> levels = GRCTools.GetLevels(sheet, "A", 5);
                LevelTree<int> levelTree = levels.Find(target.Row);
                // This is the last row of the entire tree. It is used to tell whether another
                // category follows the one being deleted.
                LevelTree<int> levelTree2 = levels.LastOf(true);
                bool flag2 = levelTree != null;
                if (flag2)
                {
                    Excel.Range source = null;
                    bool flag3 = levelTree.Level == 1;
                    if (flag3)
                    {
                        // errorDialog receives a title and a message. Returning false cancels. A
                        // category without child nodes is deleted without asking.
                        bool flag4 = levelTree.Nodes != null && levelTree.Nodes.Count > 0 && errorDialog != null && !errorDialog("Delete Category", "Are you sure you want to delete the category and all its contents?");
                        if (flag4)
                        {
                            return;
                        }
                        LevelTree<int> levelTree3 = levelTree.LastOf(true);
                        // The block ends at the category's deepest last row; the spacer row
                        // that parts it from the next category is removed as well. The last
                        // category has no spacer below it, nor has a category that the next one
                        // follows directly.
                        bool flag5 = levelTree2.Value > levelTree3.Value && levels.Find(levelTree3.Value + 1) == null;
                        // Example: a category at row 10 whose block ends at row 20, with row 21
                        // not in the tree and rows beyond it, deletes rows 10 to 21.
                        source = sheet.Range[string.Format("{0}:{1}", levelTree.Value, levelTree3.Value + (flag5 ? 1 : 0)), Type.Missing];
                    }
                    else
                    {
                        LevelTree<int> parent = levelTree.Parent;
                        // When the row is its parent's only child and is not directly below the
                        // parent, the row above it is deleted too. For example, a parent at row 10
                        // with its sole child at row 12 deletes rows 11 to 12. A sole child at row
                        // 11 deletes just row 11.
                        bool flag6 = parent != null && parent.Nodes.Count == 1 && levelTree.Value - 1 != parent.Value;
                        source = sheet.Range[string.Format("{0}:{1}", levelTree.Value - (flag6 ? 1 : 0), levelTree.Value), Type.Missing];
                    }
                    bool flag7 = source != null;
                    if (flag7)
                    {
                        // The delete runs through SetQuietMode like the inserts.
                        Action setQuiet = delegate () {
                            source.Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
                        };
                        GRCTools.SetQuietMode(xlApp, setQuiet, true, true, false);
                        Marshal.ReleaseComObject(source);
                    }
                }
            }
        }


    }
}
