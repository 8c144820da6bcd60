/*
 * Dialogs that let the user choose one value for the active Excel cell. readChoices reads the
 * cell's list validation. An inline comma list is used directly. A formula such as "=Name", or no
 * validation at all, sends the lookup to a range found by name. The constructor fills the list and
 * preselects the current value. When the dialog closes with OK, the selection is copied to
 * ItemSelected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace SelteTra
{
    /// <summary>
    /// Picks the Accounts Affected of a control row (right-click on BL).
    /// </summary>
    public class AccountsAffected : ChoiceListPicker
    {
        /// <summary>
        /// Gives the dialog title and the workbook name to read when the cell has no list
        /// validation.
        /// </summary>
        public AccountsAffected(Excel._Application xlApp, string currentValue)
            : base(xlApp, currentValue, "Accounts Affected", "AccountsAffected") { }
    }

    /// <summary>
    /// Picks the Root Cause of a control row (right-click on CC).
    /// </summary>
    public class RootCause : ChoiceListPicker
    {
        public RootCause(Excel._Application xlApp, string currentValue)
            : base(xlApp, currentValue, "Root Cause", "RootCause") { }
    }

    /// <summary>
    /// A list of the choices of the active cell, the one it holds selected. The choices are the
    /// cell's list validation (an inline list or the range it names), else the workbook name
    /// listName. OK or a double-click sets ItemSelected; Cancel leaves it empty.
    /// </summary>
    public class ChoiceListPicker : Form
    {
        private readonly ListBox listBox = new ListBox();

        public string ItemSelected { get; private set; } = string.Empty;

        /// <summary>
        /// The layout follows ClientSize. At 320 by 360, Cancel goes to (230, 326) and OK to (140,
        /// 326), and the list is 300 wide and 306 high.
        /// </summary>
        public ChoiceListPicker(Excel._Application xlApp, string currentValue, string title, string listName)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            ClientSize = new Size(320, 360);

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Size = new Size(80, 26) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Size = new Size(80, 26) };
            cancel.Location = new System.Drawing.Point(ClientSize.Width - 90, ClientSize.Height - 34);
            ok.Location = new System.Drawing.Point(cancel.Left - 90, cancel.Top);
            listBox.Location = new System.Drawing.Point(10, 10);
            listBox.Size = new Size(ClientSize.Width - 20, ok.Top - 20);
            listBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listBox.IntegralHeight = false;
            // A double-click on an item ends with OK, like the button. A double-click on blank
            // space leaves SelectedItem null and does nothing.
            listBox.DoubleClick += (sender, e) => { if (listBox.SelectedItem != null) { DialogResult = DialogResult.OK; Close(); } };
            Controls.AddRange(new Control[] { listBox, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;

            foreach (string item in readChoices(xlApp, listName))
                listBox.Items.Add(item);
            // FindStringExact gives -1 when no item matches, ignoring case, and that clears the
            // selection, as a null currentValue does.
            listBox.SelectedIndex = currentValue == null ? -1 : listBox.FindStringExact(currentValue);

            // ItemSelected is set only once DialogResult is final. Cancel or the close box leave
            // it as the empty string.
            FormClosed += (sender, e) =>
            {
                if (DialogResult == DialogResult.OK && listBox.SelectedItem != null)
                    ItemSelected = (string)listBox.SelectedItem;
            };
        }

        private static List<string> readChoices(Excel._Application xlApp, string listName)
        {
            var result = new List<string>();
            string source = null;
            ExcelHelper.GetActiveCell(xlApp, cell =>
            {
                try
                {
                    // Reading Validation.Formula1 throws on a cell without validation. The catch
                    // leaves source null, so the named list is used instead.
                    ExcelHelper.GetValidation(cell, validation => source = validation.Formula1 as string);
                }
                catch (Exception)
                {
                    // A cell without validation has no Formula1.
                }
            });

            // An inline list such as "Yes, No ,,Maybe" gives "Yes", "No" and "Maybe". Blank
            // entries are dropped and duplicates are kept.
            if (!string.IsNullOrEmpty(source) && !source.StartsWith("="))
            {
                foreach (string item in source.Split(','))
                    if (!string.IsNullOrWhiteSpace(item)) result.Add(item.Trim());
                return result;
            }

            // "=Accounts" is looked up as the range "Accounts". A cell without validation uses
            // listName.
            ExcelHelper.GetRange(xlApp, string.IsNullOrEmpty(source) ? listName : source.TrimStart('='), range =>
            {
                object[,] values = ExcelHelper.GetValues(range);
                // A two-dimensional array is enumerated row by row, so the choices follow the
                // range's reading order.
                foreach (object value in values)
                {
                    string text = ExcelHelper.ConvertValue<string>(value);
                    // Only the first copy of each non-blank text is kept.
                    if (!string.IsNullOrWhiteSpace(text) && !result.Contains(text)) result.Add(text);
                }
            });
            return result;
        }
    }
}
