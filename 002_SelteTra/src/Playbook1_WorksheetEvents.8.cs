/*
 * Handles edits on the rows of an assessment worksheet: stepping a row's response through blank,
 * Yes, No and N/A; toggling a check mark; and cycling a status letter through P, D and blank. Each
 * action is held by a small nested class that carries the target range and a result flag. The
 * outer methods fill that class in, pass its Apply to ExcelHelper.GetWorkSheet, and then read the
 * flag back. The mark and status toggles act only on rows whose column-1 value is at least 5, and
 * they run inside GRCTools.SetQuietMode. Choosing N/A asks for confirmation and then resets a
 * fixed set of cells in the row.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;

namespace SelteTra
{
  public partial class Playbook1_WorksheetEvents : Playbook_WorksheetEvents
  {
    private sealed partial class gc
    {
      /// <summary>
      /// Current response text of the row, compared without regard to case against "Yes" and "No".
      /// </summary>
      public string targetValue;

      /// <summary>
      /// Worksheet used to reach the other cells on the same row as ajj.target.
      /// </summary>
      public Microsoft.Office.Interop.Excel._Worksheet sheet;

      /// <summary>
      /// Supplies the row number through its target and writes the new answer through updateCells.
      /// </summary>
      public Playbook1_WorksheetEvents.gb ajj;

      /// <summary>
      /// Moves the answer one step on: empty becomes Yes, Yes becomes No, and No becomes N/A if the
      /// user confirms or Yes if not. Any other text, such as "N/A", restores default cell values
      /// and becomes Yes. For example, "yes" becomes "No", because the comparisons ignore case.
      /// </summary>
      internal void CycleResponse()
      {
        if (string.IsNullOrEmpty(targetValue))
        {
          ajj.updateCells("Ariel", "Yes", GRCColor.Black);
          return;
        }
        if (string.Compare(targetValue, "Yes", true) == 0)
        {
          ajj.updateCells("Ariel", "No", GRCColor.Black);
          return;
        }
        if (string.Compare(targetValue, "No", true) == 0)
        {
          // Saves the thread's DPI awareness context, sets it to the value -2 only for the dialog,
          // and restores the saved value right after the dialog closes.
          int currentDpiContext = DPIAwareAPI.GetThreadDpiAwarenessContext();
          DPIAwareAPI.SetThreadDpiAwarenessContext(-2);
          DialogResult dialogResult = MessageBox.Show("An N/A response will grey out this item row and reset any inputs you may have made to their default setting. Do you want to continue?", "Assessment Runtime Engine", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
          DPIAwareAPI.SetThreadDpiAwarenessContext(currentDpiContext);
          // Any answer other than Yes leaves the row as Yes.
          if (dialogResult == DialogResult.Yes)
          {
            // The answer is greyed first, then each listed column of the row is cleared, one
            // GetCell call per column.
            ajj.updateCells("Ariel", "N/A", GRCColor.Grey);
            // Each reset clears contents and comments, sets the number format and border, and
            // writes an empty string unless HasFormula reports a formula.
            ExcelHelper.GetCell(sheet, ajj.target.Row, ColumnIndex.FromLetter("R"), cell =>
            {
              cell.ClearContents();
              cell.ClearComments();
              cell.NumberFormat = "General";
              cell.SetBorder();
              if (cell.HasFormula)
                return;
              cell.set_Value(Type.Missing, "");
            });
            ExcelHelper.GetCell(sheet, ajj.target.Row, ColumnIndex.FromLetter("V"), cell =>
            {
              cell.ClearContents();
              cell.ClearComments();
              cell.NumberFormat = "General";
              cell.SetBorder();
              if (cell.HasFormula)
                return;
              cell.set_Value(Type.Missing, "");
            });
            // Columns are offsets from separator positions. If S3.From were 20, these three calls
            // would touch columns 22, 23 and 24. The same +2 to +4 pattern is used for S11 and
            // S12, and From - 1 picks the column just before S8, S9 or S10.
            ExcelHelper.GetCell(sheet, ajj.target.Row, Separator.S3.From + 2, cell =>
            {
              cell.ClearContents();
              cell.ClearComments();
              // Columns at separator offsets of +2 to +4 get the "#,##0.00" number format; the
              // others go back to General.
              cell.NumberFormat = "#,##0.00";
              cell.SetBorder();
              if (cell.HasFormula)
                return;
              cell.set_Value(Type.Missing, "");
            });
            ExcelHelper.GetCell(sheet, ajj.target.Row, Separator.S3.From + 3, cell =>
            {
              cell.ClearContents();
              cell.ClearComments();
              cell.NumberFormat = "#,##0.00";
              cell.SetBorder();
              if (cell.HasFormula)
                return;
              cell.set_Value(Type.Missing, "");
            });
            ExcelHelper.GetCell(sheet, ajj.target.Row, Separator.S3.From + 4, cell =>
            {
              cell.ClearContents();
              cell.ClearComments();
              cell.NumberFormat = "#,##0.00";
              cell.SetBorder();
              if (cell.HasFormula)
                return;
              cell.set_Value(Type.Missing, "");
            });
            ExcelHelper.GetCell(sheet, ajj.target.Row, Separator.S8.From - 1, cell =>
            {
              cell.ClearContents();
              cell.ClearComments();
              cell.NumberFormat = "General";
              cell.SetBorder();
              if (cell.HasFormula)
                return;
              cell.set_Value(Type.Missing, "");
            });
            ExcelHelper.GetCell(sheet, ajj.target.Row, Separator.S9.From - 1, cell =>
            {
              cell.ClearContents();
              cell.ClearComments();
              cell.NumberFormat = "General";
              cell.SetBorder();
              if (cell.HasFormula)
                return;
              cell.set_Value(Type.Missing, "");
            });
            ExcelHelper.GetCell(sheet, ajj.target.Row, Separator.S9.From + 2, cell =>
            {
              cell.ClearContents();
              cell.ClearComments();
              cell.NumberFormat = "#,##0.00";
              cell.SetBorder();
              if (cell.HasFormula)
                return;
              cell.set_Value(Type.Missing, "");
            });
            ExcelHelper.GetCell(sheet, ajj.target.Row, Separator.S10.From - 1, cell =>
            {
              cell.ClearContents();
              cell.ClearComments();
              cell.NumberFormat = "General";
              cell.SetBorder();
              if (cell.HasFormula)
                return;
              cell.set_Value(Type.Missing, "");
            });
            ExcelHelper.GetCell(sheet, ajj.target.Row, Separator.S11.From + 2, cell =>
            {
              cell.ClearContents();
              cell.ClearComments();
              cell.NumberFormat = "#,##0.00";
              cell.SetBorder();
              if (cell.HasFormula)
                return;
              cell.set_Value(Type.Missing, "");
            });
            ExcelHelper.GetCell(sheet, ajj.target.Row, Separator.S11.From + 3, cell =>
            {
              cell.ClearContents();
              cell.ClearComments();
              cell.NumberFormat = "#,##0.00";
              cell.SetBorder();
              if (cell.HasFormula)
                return;
              cell.set_Value(Type.Missing, "");
            });
            ExcelHelper.GetCell(sheet, ajj.target.Row, Separator.S11.From + 4, cell =>
            {
              cell.ClearContents();
              cell.ClearComments();
              cell.NumberFormat = "#,##0.00";
              cell.SetBorder();
              if (cell.HasFormula)
                return;
              cell.set_Value(Type.Missing, "");
            });
            ExcelHelper.GetCell(sheet, ajj.target.Row, Separator.S12.From + 2, cell =>
            {
              cell.ClearContents();
              cell.ClearComments();
              cell.NumberFormat = "#,##0.00";
              cell.SetBorder();
              if (cell.HasFormula)
                return;
              cell.set_Value(Type.Missing, "");
            });
            ExcelHelper.GetCell(sheet, ajj.target.Row, Separator.S12.From + 3, cell =>
            {
              cell.ClearContents();
              cell.ClearComments();
              cell.NumberFormat = "#,##0.00";
              cell.SetBorder();
              if (cell.HasFormula)
                return;
              cell.set_Value(Type.Missing, "");
            });
            ExcelHelper.GetCell(sheet, ajj.target.Row, Separator.S12.From + 4, cell =>
            {
              cell.ClearContents();
              cell.ClearComments();
              cell.NumberFormat = "#,##0.00";
              cell.SetBorder();
              if (cell.HasFormula)
                return;
              cell.set_Value(Type.Missing, "");
            });
            // Returns here so that the closing updateCells to Yes does not overwrite N/A.
            return;
          }
          ajj.updateCells("Ariel", "Yes", GRCColor.Black);
          return;
        }
        // Reached for any non-empty answer that is not Yes or No. The +3 columns of S3, S11 and
        // S12 get "0.00"; the +4 columns and the column before S10 are emptied; column R gets a
        // check mark.
        ExcelHelper.GetCell(sheet, ajj.target.Row, Separator.S3.From + 3, cell =>
        {
          // Only comments are cleared here; the value is overwritten with "0.00" below anyway.
          cell.ClearComments();
          cell.NumberFormat = "#,##0.00";
          cell.Font.Name = "Ariel";
          cell.Font.Bold = true;
          cell.HorizontalAlignment = XlHAlign.xlHAlignRight;
          // Writes the text "0.00" into a cell formatted "#,##0.00".
          cell.set_Value(Type.Missing, "0.00");
          cell.SetColor(GRCColor.Black);
          cell.SetBorder();
        });
        ExcelHelper.GetCell(sheet, ajj.target.Row, Separator.S10.From - 1, cell =>
        {
          cell.ClearContents();
          cell.ClearComments();
          cell.NumberFormat = "General";
          cell.Font.Name = "Ariel";
          cell.Font.Bold = true;
          cell.HorizontalAlignment = XlHAlign.xlHAlignLeft;
          cell.SetColor(GRCColor.Black);
          cell.SetBorder();
        });
        ExcelHelper.GetCell(sheet, ajj.target.Row, Separator.S11.From + 3, cell =>
        {
          cell.ClearContents();
          cell.ClearComments();
          cell.NumberFormat = "#,##0.00";
          cell.Font.Name = "Ariel";
          cell.Font.Bold = true;
          cell.HorizontalAlignment = XlHAlign.xlHAlignRight;
          cell.set_Value(Type.Missing, "0.00");
          cell.SetColor(GRCColor.Black);
          cell.SetBorder();
        });
        ExcelHelper.GetCell(sheet, ajj.target.Row, Separator.S11.From + 4, cell =>
        {
          cell.ClearContents();
          cell.ClearComments();
          cell.NumberFormat = "General";
          cell.Font.Name = "Ariel";
          cell.Font.Bold = true;
          cell.HorizontalAlignment = XlHAlign.xlHAlignLeft;
          cell.SetColor(GRCColor.Black);
          cell.SetBorder();
        });
        ExcelHelper.GetCell(sheet, ajj.target.Row, Separator.S12.From + 3, cell =>
        {
          cell.ClearContents();
          cell.ClearComments();
          cell.NumberFormat = "#,##0.00";
          cell.Font.Name = "Ariel";
          cell.Font.Bold = true;
          cell.HorizontalAlignment = XlHAlign.xlHAlignRight;
          cell.set_Value(Type.Missing, "0.00");
          cell.SetColor(GRCColor.Black);
          cell.SetBorder();
        });
        ExcelHelper.GetCell(sheet, ajj.target.Row, Separator.S12.From + 4, cell =>
        {
          cell.ClearContents();
          cell.ClearComments();
          cell.NumberFormat = "General";
          cell.Font.Name = "Ariel";
          cell.Font.Bold = true;
          cell.HorizontalAlignment = XlHAlign.xlHAlignLeft;
          cell.SetColor(GRCColor.Black);
          cell.SetBorder();
        });
        ExcelHelper.GetCell(sheet, ajj.target.Row, ColumnIndex.FromLetter("R"), cell =>
        {
          // A formula in column R is kept and only loses its comments; otherwise the cell is
          // rebuilt with a centred check mark.
          if (!cell.HasFormula)
          {
            cell.ClearContents();
            cell.ClearComments();
            cell.NumberFormat = "General";
            cell.Font.Name = "Ariel";
            cell.Font.Bold = true;
            cell.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            // Character 10003 is the check mark, the same one CheckMarkToggle.Toggle writes.
            cell.set_Value(Type.Missing, Convert.ToChar(10003).ToString());
            cell.SetColor(GRCColor.Black);
            cell.SetBorder();
          }
          else
            cell.ClearComments();
        });
        // The answer is written last, after all the row cells are reset.
        ajj.updateCells("Ariel", "Yes", GRCColor.Black);
      }
    }

    /// <summary>
    /// State for one check-mark toggle; result reports whether Toggle ran.
    /// </summary>
    private sealed class CheckMarkToggle
    {
      public Range target;
      public Playbook1_WorksheetEvents owner;
      public bool result;

      /// <summary>
      /// Reads column 1 of the target row as a double. Below 5 nothing happens and result stays
      /// false; at 5 or more, Toggle runs through SetQuietMode with the flags true, true, false.
      /// </summary>
      internal void Apply(_Worksheet sheet)
      {
        if (ExcelHelper.GetCellValue<double>(sheet, target.Row, 1) >= 5.0)
          GRCTools.SetQuietMode(owner.ExcelApp, Toggle, true, true, false);
      }

      internal void Toggle()
      {
        // Set on entry, so result is true whether the mark is written or cleared.
        result = true;
        var value = ExcelHelper.ConvertValue<string>(target.get_Value(Type.Missing));
        // An empty cell gets a bold, centred Arial mark. Any non-empty value, not only the mark,
        // is cleared to null.
        if (string.IsNullOrEmpty(value))
        {
          target.Font.Name = "Arial";
          target.Font.Bold = true;
          target.HorizontalAlignment = XlHAlign.xlHAlignCenter;
          target.set_Value(Type.Missing, Convert.ToChar(10003).ToString());
          return;
        }
        target.set_Value(Type.Missing, null);
      }
    }

    /// <summary>
    /// State for one status toggle; result reports whether the status letter was changed.
    /// </summary>
    private sealed class StatusToggle
    {
      public Range target;
      public bool result;

      internal void Apply(_Worksheet sheet)
      {
        // Uses the same column-1 level check as CheckMarkToggle; below 5 the target is left
        // untouched.
        if (ExcelHelper.GetCellValue<double>(sheet, target.Row, 1) >= 5.0)
        {
          // Covers the columns strictly between S5.From and S6.From on the target row. For
          // example, S5.From = 10 and S6.From = 15 give columns 11 to 14, a width of 4. Only
          // non-empty cells are replaced with the letter. Values are read in one call and written
          // back in one call, and the loop indexes from 1.
          Action<string> fillMarks = ch => ExcelHelper.GetRange(sheet, target.Row, Separator.S5.From + 1, 1, Separator.S6.From - Separator.S5.From - 1, range =>
          {
            object[,] values = ExcelHelper.GetValues(range);
            for (int column = 1; column <= values.GetLength(1); ++column)
            {
              if (!string.IsNullOrEmpty(ExcelHelper.ConvertValue<string>(values[1, column], null)))
                values[1, column] = ch;
            }
            range.set_Value(Type.Missing, values);
          });
          string status = ExcelHelper.ConvertValue<string>(target.get_Value(Type.Missing));
          // Exact, case-sensitive match. P becomes D and the marks become D. D becomes blank and
          // the marks are left as they are. Anything else, blank included, becomes P and the marks
          // become P.
          if (status == "P")
          {
            target.set_Value(Type.Missing, "D");
            fillMarks("D");
          }
          else if (status == "D")
          {
            target.set_Value(Type.Missing, null);
          }
          else
          {
            target.set_Value(Type.Missing, "P");
            fillMarks("P");
          }
          // Set for every status once the level check passes.
          result = true;
        }
      }
    }

    /// <summary>
    /// Double-click on a mark cell of a control row (level 5 or more): true when it was toggled.
    /// </summary>
    private bool toggleCheckMark(Range target)
    {
      // owner gives Apply access to ExcelApp for SetQuietMode.
      var toggle = new CheckMarkToggle { target = target, owner = this };
      ExcelHelper.GetWorkSheet(target, toggle.Apply);
      // Stays false when the row level is below 5.
      return toggle.result;
    }

    /// <summary>
    /// Double-click on the control type of a control row: true when its status was cycled.
    /// </summary>
    private bool toggleStatus(Range target)
    {
      var toggle = new StatusToggle { target = target };
      // Unlike toggleCheckMark, quiet mode here wraps the whole Apply, including the level check.
      ExcelHelper.GetWorkSheet(target, sheet => GRCTools.SetQuietMode(ExcelApp, () => toggle.Apply(sheet), true, true, false));
      return toggle.result;
    }

    /// <summary>
    /// The response cell of a row whose answer gc.CycleResponse steps on.
    /// </summary>
    private sealed partial class gb
    {
      /// <summary>
      /// The response cell whose value, font and colour updateCells rewrites.
      /// </summary>
      public Range target;

      /// <summary>
      /// Writes the answer into the response cell in the given font, its text in the given colour
      /// index.
      /// </summary>
      internal void updateCells(string fontName, string value, int colorIndex)
      {
        // Sets the value first, then the font name and the font ColorIndex; callers pass GRCColor
        // constants as the index.
        target.set_Value(Type.Missing, value);
        target.Font.Name = fontName;
        target.Font.ColorIndex = colorIndex;
      }
    }

    private sealed partial class gm
    {
      public Range target;
      public bool result;
    }
  }
}
