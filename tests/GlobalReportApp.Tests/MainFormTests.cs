/*
 * Drives MainForm as a user would, through its list of report files in a folder. The tests cover
 * the grid, the header checkbox, the column filter, the settings kept in Options across a restart,
 * a second start of the program, and DeferredTimer. Private controls are reached by name through
 * TestEnv.Field. Clicks are sent as real mouse messages with PostMessage, and the queue is then
 * pumped, so the grid handles them as user input.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace SelteTra.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// Only the first two names follow the report pattern, so each test expects two rows and
        /// ignores the .txt file and Summary.xlsx.
        /// </summary>
        static readonly string[] SampleFiles = { "PB_T1_Acme_France,Paris,HR.xlsx", "PB2_T2_Beta_UK,London,IT.xlsx", "notes.txt", "Summary.xlsx" };

        static DataGridViewEx Grid(MainForm form) => TestEnv.Field<DataGridViewEx>(form, "grid");
        static DataView View(MainForm form) => TestEnv.Field<DataView>(form, "view");

        /// <summary>
        /// A left click at a point of the grid, as the window system delivers it.
        /// </summary>
        static void Click(Control control, Point at)
        {
            // A mouse message's lParam packs the client y into the high 16 bits and x into the low
            // ones: (30, 12) gives 12 << 16 | 30 = 786462.
            var position = new IntPtr(at.Y << 16 | at.X);
            WinAPI.PostMessage(control.Handle, 0x0201, new IntPtr(1), position); // WM_LBUTTONDOWN, MK_LBUTTON
            WinAPI.PostMessage(control.Handle, 0x0202, IntPtr.Zero, position); // WM_LBUTTONUP
            // The posted messages are handled only when the queue is pumped, so pumping comes
            // before any assertion.
            TestEnv.Pump();
        }

        /// <summary>
        /// Uses integer halves: a 20-pixel-wide rectangle at X 10 gives a centre X of 20.
        /// </summary>
        static Point Centre(Rectangle r) => new Point(r.X + r.Width / 2, r.Y + r.Height / 2);

        [Fact]
        public void StartWithoutArgumentsListsTheLastFolderAndASecondStartEndsAtOnce()
        {
            var dir = TestEnv.ReportsFolder(SampleFiles);
            TestEnv.Init();
            // Without arguments the program opens the folder stored in Options.
            Options.Instance.ReportDir = dir;
            TestEnv.RunProgram(new string[0], form =>
            {
                Assert.Equal(dir, TestEnv.Field<LinkLabel>(form, "linkFolder").Text);
                Assert.Equal(2, Grid(form).Rows.Count);
                // Main is non-public, so it is found by reflection and run on a pool thread while
                // the first copy keeps running. It must return within ten seconds and leave only
                // one MainForm open.
                var main = typeof(MainForm).Assembly.GetType("SelteTra.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
                var second = Task.Run(() => main.Invoke(null, new object[] { new string[0] }));
                Assert.True(second.Wait(10000), "a second start must find the running copy and end");
                Assert.Single(Application.OpenForms.OfType<MainForm>());
            });
        }

        [Fact]
        public void StartFromTheAddinShowsItsFolderAndReportType()
        {
            var spaced = Path.Combine(TestEnv.NewFolder("addin"), "local reports");
            Directory.Move(TestEnv.ReportsFolder(SampleFiles.Concat(new[] { "PB3_T2_Gamma_Italy.xlsx" }).ToArray()), spaced);
            // The folder is passed with each space written as "&nbsp;", followed by "0" and the
            // type, and the form must show the real path with spaces. The added PB3 file makes
            // three rows.
            TestEnv.RunProgram(new[] { spaced.Replace(" ", "&nbsp;"), "0", "T2" }, form =>
            {
                Assert.Equal(spaced, TestEnv.Field<LinkLabel>(form, "linkFolder").Text);
                Assert.Equal(3, Grid(form).Rows.Count);
                Assert.Equal("T2", TestEnv.Field<ComboBox>(form, "comboType").SelectedItem);
            });
        }

        [Fact]
        public void FolderListsTheNamedReportsWithTheirFields()
        {
            var dir = TestEnv.ReportsFolder(SampleFiles);
            TestEnv.RunUi(() =>
            {
                var form = MainForm.Show(dir, IntPtr.Zero, null);
                // Each listed row is rebuilt from its item array with TableData.FromValues. Its
                // tag holds the full path of the file.
                var rows = View(form).Cast<DataRowView>().Select(r => TableData.FromValues(r.Row.ItemArray)).ToList();
                Assert.Equal(2, rows.Count);
                Assert.Equal(new[] { "PB", "T1", "Acme", "France", "Paris", "HR" },
                    new[] { rows[0].playbookID, rows[0].dataInputType, rows[0].entityName, rows[0].country, rows[0].city, rows[0].division });
                Assert.Equal(Path.Combine(dir, SampleFiles[0]), rows[0].tag);
                Assert.Equal("Beta", rows[1].entityName);
                Assert.Equal("Assessment Identifier", Grid(form).Columns["playbookID"].HeaderText);
                // The tag column passes if it is absent from the grid or present but hidden.
                Assert.False(Grid(form).Columns["tag"] != null && Grid(form).Columns["tag"].Visible);
                form.Close();
            });
        }

        [Fact]
        public void HeaderCheckboxTicksAllShownRowsAndFollowsSingleTicks()
        {
            var dir = TestEnv.ReportsFolder(SampleFiles);
            TestEnv.RunUi(() =>
            {
                var form = MainForm.Show(dir, IntPtr.Zero, null);
                var grid = Grid(form);
                var header = (DataGridViewColumnHeaderCheckbox)grid.Columns["selected"].HeaderCell;
                // Pending messages are run before the button's bounds are read.
                TestEnv.Pump();
                Click(grid, Centre(header.Button.Bounds));
                Assert.All(View(form).Cast<DataRowView>(), r => Assert.Equal(true, r["selected"]));
                // a row's tick counts at the click that makes it
                Click(grid, Centre(grid.GetCellDisplayRectangle(grid.Columns["selected"].Index, 1, false)));
                Assert.Equal(false, View(form)[1]["selected"]);
                // One row is ticked and another is not, so the header shows the mixed state, and
                // clicking it from that state unticks every row.
                Assert.Equal(CheckState.Indeterminate, header.CheckedState);
                Click(grid, Centre(header.Button.Bounds));
                Assert.All(View(form).Cast<DataRowView>(), r => Assert.Equal(false, r["selected"]));
                form.Close();
            });
        }

        [Fact]
        public void ColumnFilterNarrowsTheRows()
        {
            var dir = TestEnv.ReportsFolder(SampleFiles);
            TestEnv.RunUi(() =>
            {
                var form = MainForm.Show(dir, IntPtr.Zero, null);
                var grid = Grid(form);
                // The header filter button is checked only after the filter is switched on.
                TestEnv.Field<CheckBox>(form, "checkFilter").Checked = true;
                var cell = (DataGridViewFilterColumnHeaderCell)grid.Columns["dataInputType"].HeaderCell;
                Assert.NotNull(cell.Button);
                TestEnv.Pump();
                Click(grid, Centre(cell.Button.Bounds));
                var panel = TestEnv.Field<FilterPanel>(cell, "filterControl");
                // The panel lists each distinct type once. Ticking item 1 (T2) leaves only Beta's
                // row, and clicking the panel's only button brings both rows back.
                Assert.Equal(new[] { "T1", "T2" }, panel.Items.Select(i => i.Value));
                var list = panel.Controls.OfType<CheckedListBox>().Single();
                list.SetItemChecked(1, true);
                Assert.Equal(1, grid.Rows.Count);
                Assert.Equal("Beta", grid.Rows[0].Cells["entityName"].Value);
                panel.Controls.OfType<Button>().Single().PerformClick();
                Assert.Equal(2, grid.Rows.Count);
                form.Close();
            });
        }

        [Fact]
        public void FolderFilterSettingAndSizeAreThereAfterARestart()
        {
            var dir = TestEnv.ReportsFolder(SampleFiles);
            // Instance and Load are non-public. Replacing Instance with a freshly loaded copy
            // stands in for the stored settings that a restart would read.
            var instance = typeof(Options).GetField("Instance", BindingFlags.Static | BindingFlags.NonPublic);
            var load = typeof(Options).GetMethod("Load", BindingFlags.Static | BindingFlags.NonPublic);
            TestEnv.RunUi(() =>
            {
                var form = MainForm.ShowCenter();
                Options.Instance.ReportDir = dir; // as the folder picker keeps it
                TestEnv.Field<CheckBox>(form, "checkFilter").Checked = true;
                form.Size = new Size(900, 650);
                form.Close();
            });
            instance.SetValue(null, load.Invoke(null, null));
            TestEnv.RunUi(() =>
            {
                var form = MainForm.ShowCenter();
                Assert.Equal(dir, TestEnv.Field<LinkLabel>(form, "linkFolder").Text);
                Assert.True(TestEnv.Field<CheckBox>(form, "checkFilter").Checked);
                Assert.True(Grid(form).EnableFilter);
                Assert.Equal(new Size(900, 650), form.Size);
                // The filter setting is set back to false afterwards so that later starts do not
                // open with it on.
                Options.Instance.EnableFilter = false;
                form.Close();
            });
        }

        [Fact]
        public void SecondStartBroadcastBringsTheWindowToTheFront()
        {
            TestEnv.RunUi(() =>
            {
                var form = MainForm.Show(null, IntPtr.Zero, null);
                form.WindowState = FormWindowState.Minimized;
                TestEnv.Pump();
                // wParam 2 with the program's broadcast message must bring the minimized window
                // back to the Normal state.
                WinAPI.PostMessage(form.Handle, (int)Consts.BroadcastMessageID, new IntPtr(2), IntPtr.Zero);
                Assert.True(TestEnv.PumpUntil(() => form.WindowState == FormWindowState.Normal));
                form.Close();
            });
        }

        [Fact]
        public void DeferredTimerRunsItsActionOnTheWindowThread()
        {
            TestEnv.RunUi(() =>
            {
                // -1 marks "not run yet", since managed thread ids are positive. The action must
                // run on the same thread as the test's window code.
                int thread = System.Threading.Thread.CurrentThread.ManagedThreadId, ranOn = -1;
                var timer = new DeferredTimer(50, () => ranOn = System.Threading.Thread.CurrentThread.ManagedThreadId);
                timer.DoAction();
                Assert.True(TestEnv.PumpUntil(() => ranOn != -1));
                Assert.Equal(thread, ranOn);
            });
        }
    }
}
