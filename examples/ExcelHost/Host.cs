// Example host: stands in for Excel, which loads the add-in and passes on the user's actions.
// It creates the Excel stand-in and the add-in's module as Excel would, opens workbooks and
// runs typed commands (one per line) as the user's actions; dialogs are real windows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AddinExpress.MSO;
using Excel = Microsoft.Office.Interop.Excel;

namespace SelteTra.ExcelHost
{
    /// <summary>
    /// Wires the Excel application object and the add-in module together and turns each command
    /// line into a user action or a query. Commands run on the window thread, so a modal dialog
    /// shown by the add-in holds Run until a later line answers it.
    /// </summary>
    public class Host
    {
        public readonly Excel.Application App = new Excel.Application();
        public readonly AddinModule Module;
        public bool Running { get; private set; } = true;

        public Host(IEnumerable<string> workbooks) : this()
        {
            // Uses version 16 and connects the add-in before opening, as Start does by default.
            Start(workbooks, 16);
        }

        public Host()
        {
            Module = new AddinModule();
        }

        /// <summary>
        /// Connects the add-in as the given Excel major version, then opens the workbooks; or opens
        /// them first, as Excel does when it is started by opening them (openFirst).
        /// </summary>
        public void Start(IEnumerable<string> workbooks, int excelVersion, bool openFirst = false)
        {
            // With openFirst, the workbooks are already open when ConnectToHost runs; otherwise
            // the add-in is connected before any of them opens.
            if (openFirst) foreach (var file in workbooks) App.Workbooks.Open(file);
            Module.ConnectToHost(App, excelVersion);
            if (!openFirst) foreach (var file in workbooks) App.Workbooks.Open(file);
        }

        /// <summary>
        /// These are names that Keys spells differently; any other name goes to Enum.Parse,
        /// ignoring case, for example "F2" or "PageDown".
        /// </summary>
        static readonly Dictionary<string, Keys> keyNames = new Dictionary<string, Keys>(StringComparer.OrdinalIgnoreCase)
        {
            { "Down", Keys.Down }, { "Up", Keys.Up }, { "Esc", Keys.Escape }, { "Escape", Keys.Escape },
        };

        /// <summary>
        /// Runs one command line and gives what it prints.
        /// </summary>
        public string Run(string line)
        {
            // Splits the line into the command word and the rest. For example, "type B2 hello
            // world" gives "type" and "B2 hello world", and a blank line prints nothing.
            var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return "";
            var arg = parts.Length > 1 ? parts[1].Trim() : "";
            // The sheet is read once per line, before the command runs, so a "sheet" command
            // changes it only for later lines.
            var sheet = App.ActiveSheet as Excel._Worksheet;
            switch (parts[0].ToLowerInvariant())
            {
                case "ribbon": return Ribbon();
                case "click":
                    {
                        var words = arg.Split(' ');
                        var control = Module.FindRibbonControl(words[0]) ?? throw new ArgumentException("no ribbon control " + words[0]);
                        if (control is ADXRibbonButton button)
                        {
                            // A toggle given "on" is set unpressed before the click, and one given
                            // any other word is set pressed; with no word its state is left as is.
                            if (button.ToggleButton && words.Length > 1) button.Pressed = words[1] != "on";
                            button.PerformClick();
                        }
                        else if (control is ADXRibbonSplitButton split) split.PerformClick();
                        else throw new ArgumentException(words[0] + " is no button");
                        return "";
                    }
                case "menu":
                    {
                        var menu = Module.FindRibbonControl(arg) as ADXRibbonMenu ?? throw new ArgumentException("no menu " + arg);
                        // Runs the menu's create step, then lists its items with Describe at no
                        // indent.
                        menu.PerformCreate();
                        return string.Join("", menu.Controls.Select(c => Describe(c, "")));
                    }
                case "sheet":
                    ((Excel._Worksheet)App.ActiveWorkbook.Worksheets[arg]).Activate();
                    return "";
                case "select":
                    {
                        var range = sheet.Range[arg];
                        range.Select();
                        ((Excel.Worksheet)sheet).RaiseSelectionChange(range);
                        return "";
                    }
                case "type":
                    {
                        var words = arg.Split(new[] { ' ' }, 2);
                        var range = sheet.Range[words[0]];
                        // With no text the cell is cleared (null); otherwise the text keeps its
                        // inner spaces. Change is raised afterwards so the add-in sees the new
                        // value.
                        range.Value = words.Length > 1 ? words[1] : null;
                        ((Excel.Worksheet)sheet).RaiseChange(range);
                        return "";
                    }
                case "dblclick":
                    // True from the raise means a handler cancelled the double-click, which is
                    // printed.
                    return ((Excel.Worksheet)sheet).RaiseBeforeDoubleClick(sheet.Range[arg]) ? "cancelled\n" : "";
                case "rclick":
                    {
                        if (((Excel.Worksheet)sheet).RaiseBeforeRightClick(sheet.Range[arg])) return "cancelled\n";
                        // Lists the visible items of every context menu, one caption a line, as
                        // they stand after the add-in's right-click handler ran.
                        return string.Join("", Module.ContextMenus.SelectMany(m => m.Controls).Where(b => b.Visible).Select(b => b.Caption + "\n"));
                    }
                case "context":
                    {
                        // Takes the first item across all context menus whose caption equals the
                        // argument exactly.
                        var item = Module.ContextMenus.SelectMany(m => m.Controls).FirstOrDefault(b => b.Caption == arg) ?? throw new ArgumentException("no context item " + arg);
                        item.PerformClick();
                        return "";
                    }
                case "key":
                    {
                        var keys = arg.Split('+');
                        var name = keys.Last();
                        // For example, in "Ctrl+Shift+Down" the last part is the key (Down), and
                        // Ctrl and Shift are matched anywhere in the list, ignoring case.
                        var key = keyNames.TryGetValue(name, out var k) ? k : (Keys)Enum.Parse(typeof(Keys), name, true);
                        bool Has(string m) => keys.Any(x => string.Equals(x, m, StringComparison.OrdinalIgnoreCase));
                        return Module.RaiseKeyDown((int)key, Has("Ctrl"), Has("Shift"), Has("Alt")) ? "handled\n" : "";
                    }
                case "show":
                    {
                        var bang = arg.LastIndexOf('!');
                        // For example, "'Data Sheet'!A1:C2" reads A1:C2 of that sheet with the
                        // quotes trimmed. With no "!", bang is -1, so the whole argument is a
                        // range on the active sheet.
                        var target = bang < 0 ? sheet : (Excel._Worksheet)App.ActiveWorkbook.Worksheets[arg.Substring(0, bang).Trim('\'')];
                        object value = target.Range[arg.Substring(bang + 1)].Value;
                        var values = value as object[,];
                        var text = new StringBuilder();
                        // A single cell gives a plain value printed on one line; an empty cell
                        // prints as a bare line.
                        if (values == null) return value + "\n";
                        // The bounds are read, not assumed, since Excel's arrays start at 1; each
                        // row prints as tab-separated values.
                        for (int r = values.GetLowerBound(0); r <= values.GetUpperBound(0); r++)
                        {
                            for (int c = values.GetLowerBound(1); c <= values.GetUpperBound(1); c++)
                                text.Append(c > values.GetLowerBound(1) ? "\t" : "").Append(values[r, c]);
                            text.Append('\n');
                        }
                        return text.ToString();
                    }
                case "save": App.ActiveWorkbook.Save(); return "";
                case "saveas": App.ActiveWorkbook.SaveAs(arg); return "";
                case "close": App.ActiveWorkbook.Close(); return "";
                case "open": App.Workbooks.Open(arg); return "";
                case "answer": return Answer(arg);
                case "file": return AnswerFile(arg);
                case "quit":
                    // Running turns false after disconnecting, and Program's timer takes that as
                    // the signal to stop.
                    Module.DisconnectFromHost();
                    Running = false;
                    return "";
                default: throw new ArgumentException("unknown command " + parts[0]);
            }
        }

        /// <summary>
        /// The add-in's tabs and their controls as the ribbon would show them in the active window.
        /// </summary>
        string Ribbon()
        {
            return string.Join("", Module.RibbonTabs.Select(t => Describe(t, "")));
        }

        static string Describe(ADXRibbonCustomControl control, string indent)
        {
            object Ask(ADXRibbonControlPropertyType type) => control.QueryProperty(type);
            // Writes one line per control: its type name without the ADXRibbon prefix, its Id or
            // else IdMso, then caption, visible and enabled as QueryProperty returns them.
            var line = $"{indent}{control.GetType().Name.Replace("ADXRibbon", "")} {control.Id ?? control.IdMso} \"{Ask(ADXRibbonControlPropertyType.Caption)}\"" +
                $" visible={Ask(ADXRibbonControlPropertyType.Visible)} enabled={Ask(ADXRibbonControlPropertyType.Enabled)}";
            if (control is ADXRibbonButton button && button.ToggleButton) line += $" pressed={Ask(ADXRibbonControlPropertyType.Pressed)}";
            // Children follow on lines indented two more spaces at each level.
            return line + "\n" + string.Join("", control.Controls.Select(c => Describe(c, indent + "  ")));
        }

        /// <summary>
        /// The controls of the dialog that is open.
        /// </summary>
        static IEnumerable<Control> DialogControls()
        {
            // Yields the dialog itself, then each child and its children, depth first.
            IEnumerable<Control> All(Control c) => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(All));
            // Takes the last visible modal form, so with nested dialogs the one opened last is
            // answered.
            var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal) ?? throw new InvalidOperationException("no dialog is open");
            return All(dialog);
        }

        /// <summary>
        /// Types the path into the open file dialog (Mono's own window) and presses Open.
        /// </summary>
        static string AnswerFile(string path)
        {
            // The file dialog's name box is taken to be its first combo box with the DropDown
            // style.
            var name = DialogControls().OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown) ?? throw new InvalidOperationException("no file dialog is open");
            name.Text = path;
            return Answer("Open");
        }

        /// <summary>
        /// Presses a button (by its text) of the dialog that is open, as the user would.
        /// </summary>
        public static string Answer(string caption)
        {
            // The & of a mnemonic is dropped, so "Open" matches "&Open"; otherwise the match is
            // exact and case-sensitive.
            var button = DialogControls().OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == caption) ?? throw new ArgumentException("no button " + caption);
            button.PerformClick();
            return "";
        }
    }
}
