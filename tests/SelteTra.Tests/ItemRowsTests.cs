/*
 * Drives the add-in inside a hosted Excel through AddinTestEnv. Most tests build an assessment
 * workbook with ClosedXML and open it with WithHost. They send text commands (select, click, key,
 * type, show, save, open) to the host, then check cell text, row visibility, outline levels,
 * window splits and custom properties. Item rows carry their level number in column A and their
 * name in G, H or I, depending on level. Dialog tests poll for the open form with a Windows Forms
 * timer while the ribbon click runs, and the helpers StrMatch, PrepMask, LevelTree and the
 * ModeView tiers are checked without a host.
 */
using System;
using System.Linq;
using ClosedXML.Excel;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace SelteTra.Tests
{
    public class ItemRowsTests
    {
        /// <summary>
        /// Ribbon control ids passed to the host's "click" command and to FindRibbonControl; tests
        /// append " on" or " off" when clicking toggle buttons.
        /// </summary>
        const string AddBelow = "adxRibbonButton_25897b699fc246a2a6b65b01fbcbf005";
        const string AddAbove = "adxRibbonButton_b727f299063d4c089ede49ee19bc8458";
        const string Delete = "adxRibbonButton_48571e14373b44ad8d26528679d75351";
        const string Outline = "adxRibbonButton_4b89e64b26824f10995d31f51c023f9e";
        const string Freeze = "adxRibbonButton_e4c42b87773c4da69cea63798db59bea";

        /// <summary>
        /// An assessment with a process (row 12), its sub-process (13) and two controls (14, 15),
        /// each answered in O.
        /// </summary>
        static string Book() => AddinTestEnv.AssessmentBook(edit: wb =>
        {
            var sheet = wb.Worksheet("Assessment");
            int[] levels = { 3, 4, 5, 5 };
            string[] cols = { "G", "H", "I", "I" };
            for (int i = 0; i < levels.Length; i++)
            {
                sheet.Cell(12 + i, 1).Value = levels[i];
                sheet.Cell(12 + i, cols[i]).Value = "Item " + (12 + i);
                sheet.Cell(12 + i, "O").Value = "Yes";
            }
            wb.CustomProperties.Add("IntegrityFlag", 1);
        });

        /// <summary>
        /// Each shown cell comes back as one line ending in "\n", and an empty cell is just "\n".
        /// So "5\n&lt;New Item&gt;\n\n" means A15 is 5, I15 holds the placeholder and O15 is blank.
        /// </summary>
        static string Show(ExcelHost.Host host, string range) => host.Run("show Assessment!" + range).Replace("\t", "|");

        [Fact]
        public void AddItemBelowInsertsAResetCopyOfTheControl()
        {
            AddinTestEnv.WithHost(new[] { Book() }, host =>
            {
                host.Run("select I14");
                host.Run("click " + AddBelow);
                AddinTestEnv.Pump();
                Assert.Equal("5\n<New Item>\n\n", Show(host, "A15") + Show(host, "I15") + Show(host, "O15"));
                Assert.Equal("5\n", Show(host, "A16"));
                Assert.Equal("Item 15\n", Show(host, "I16"));
                // The active cell ends on the inserted row.
                Assert.Equal(15, ((Excel.Range)host.App.ActiveCell).Row);
            });
        }
    

        [Fact]
        public void AddItemBelowAProcessWhoseSubProcessHasNoControlResetsTheCopy()
        {
            // The sub-process on row 13 has no level-5 row under it, so the process block is just
            // rows 12 and 13.
            var book = AddinTestEnv.AssessmentBook(edit: wb =>
            {
                var sheet = wb.Worksheet("Assessment");
                sheet.Cell("A12").Value = 3; sheet.Cell("G12").Value = "Item 12"; sheet.Cell("O12").Value = "Yes";
                sheet.Cell("A13").Value = 4; sheet.Cell("H13").Value = "Item 13"; sheet.Cell("O13").Value = "Yes";
                wb.CustomProperties.Add("IntegrityFlag", 1);
            });
            AddinTestEnv.WithHost(new[] { book }, host =>
            {
                host.Run("select G12");
                host.Run("click " + AddBelow);
                AddinTestEnv.Pump();
                // Adding below the process copies its whole two-row block to rows 14 and 15, with
                // levels 3 and 4, both names reset in their own columns G and H, and both O
                // answers blank.
                Assert.Equal("3\n4\n<New Item>\n<New Item>\n\n\n", Show(host, "A14:A15") + Show(host, "G14") + Show(host, "H15") + Show(host, "O14:O15"));
            });
        }

        [Fact]
        public void AddItemAboveCopiesTheSubProcessWithItsFirstControlAndCtrlUpDoesTheSame()
        {
            AddinTestEnv.WithHost(new[] { Book() }, host =>
            {
                // Adding above the sub-process inserts a copy of it with only its first control,
                // so rows 13 and 14 hold the new 4 and 5 and the original sub-process moves to row
                // 15.
                host.Run("select H13");
                host.Run("click " + AddAbove);
                AddinTestEnv.Pump();
                Assert.Equal("4\n5\n4\n", Show(host, "A13:A15"));
                Assert.Equal("<New Item>\n<New Item>\nItem 13\n", Show(host, "H13") + Show(host, "I14") + Show(host, "H15"));
                // Ctrl+Up is reported as handled and repeats the add-above: a second 4/5 pair
                // lands at rows 13 and 14, pushing the first pair to 15–16 and the original
                // sub-process with its two controls to 17–19, which reads 4,5,4,5,4,5,5.
                Assert.Equal("handled\n", host.Run("key Ctrl+Up"));
                AddinTestEnv.Pump();
                Assert.Equal("4\n5\n4\n5\n4\n5\n5\n", Show(host, "A13:A19"));
            });
        }

        [Fact]
        public void CtrlDownActsOnlyInAnAssessmentBook()
        {
            AddinTestEnv.WithHost(new[] { AddinTestEnv.PlainBook() }, host =>
            {
                host.Run("select A1");
                // In a book that is not an assessment the key press gets an empty reply, and A1
                // keeps its "hello".
                Assert.Equal("", host.Run("key Ctrl+Down"));
                Assert.Equal("hello\n", host.Run("show A1"));
            });
        }

        [Fact]
        public void DeleteItemsRemovesTheControlAndRenumbersTheRest()
        {
            AddinTestEnv.WithHost(new[] { Book() }, host =>
            {
                host.Run("select I14");
                host.Run("click " + Delete);
                // Deleting the control on row 14 shifts Item 15 up into I14, H14 then reads 1, and
                // row 15 is left empty because the list is one row shorter.
                Assert.Equal("Item 15\n", Show(host, "I14"));
                Assert.Equal("1\n", Show(host, "H14"));
                Assert.Equal("\n", Show(host, "A15"));
            });
        }
    

        [Fact]
        public void OutlineAndDeleteWithoutItemRowsChangeNothing()
        {
            // Clears the level column on rows 10 and 11, whose G cells hold the Process and Risk
            // headings checked at the end.
            var book = AddinTestEnv.AssessmentBook(edit: wb => wb.Worksheet("Assessment").Range("A10:A11").Clear());
            AddinTestEnv.WithHost(new[] { book }, host =>
            {
                host.Run("click " + Outline + " on");
                host.Run("select I12");
                // AnswerDialog presses OK on the message raised by Delete and returns its text,
                // which must contain "Invalid Row".
                Assert.Contains("Invalid Row", AddinTestEnv.AnswerDialog("OK", () => host.Run("click " + Delete)));
                // Neither the outline nor the delete touched the headings.
                Assert.Equal("Process\nRisk\n", Show(host, "G10:G11"));
            });
        }

        /// <summary>
        /// Blocks of level-3 rows with their level-4 items (name in I); the item cells pick from a
        /// list on the sheet itself.
        /// </summary>
        static string CategoryBook(params string[] rows) => AddinTestEnv.AssessmentBook(edit: wb =>
        {
            var sheet = wb.Worksheet("Assessment");
            for (int i = 0; i < rows.Length; i++)
            {
                // A row whose text starts with "Block" is a level-3 heading, and any other text is
                // a level-4 item.
                sheet.Cell(12 + i, 1).Value = rows[i].StartsWith("Block") ? 3 : 4;
                sheet.Cell(12 + i, "I").Value = rows[i];
                // Only item cells get list validation, pointing at Z1:Z3 on the same sheet.
                if (!rows[i].StartsWith("Block")) sheet.Cell(12 + i, "I").SetDataValidation().List("$Z$1:$Z$3");
            }
        });

        [Fact]
        public void AddCategoryItemBelowCopiesTheLastItemRow()
        {
            AddinTestEnv.WithHost(new[] { CategoryBook("Block A", "A1") }, host =>
            {
                // With the only item A1 selected, adding below copies that last item row to row
                // 14, keeping level 4 and the text "A1" rather than a placeholder.
                host.Run("select I13");
                GRCTools.AddCategoryItem(host.App, true);
                Assert.Equal("4\nA1\n", Show(host, "A14") + Show(host, "I14"));
            });
        }

        [Fact]
        public void DeleteCategoryItemRemovesTheBlockOfItsOnlyItemOrTheItemAlone()
        {
            // Rows 12 to 18 hold Block A, A1, Block B, B1, B2, Block C, C1.
            var book = CategoryBook("Block A", "A1", "Block B", "B1", "B2", "Block C", "C1");
            AddinTestEnv.WithHost(new[] { book }, host =>
            {
                // Row 16, holding B2, is hidden before any delete.
                host.App.ActiveSheet.Rows[16].Hidden = true;
                host.Run("select I13");
                // The callback answers any prompt with false.
                GRCTools.DeleteCategoryItem(host.App, (msg, title) => false);
                // A1 is Block A's only item, so both its row and the heading go, and Block B moves
                // up to row 12.
                Assert.Equal("Block B\nB1\nB2\nBlock C\n", Show(host, "I12:I15"));
                host.Run("select I13");
                GRCTools.DeleteCategoryItem(host.App, (msg, title) => false);
                // B1 is one of two items in Block B, so only its own row goes; B2 moves to row 13
                // and row 16 is blank.
                Assert.Equal("Block B\nB2\nBlock C\nC1\n\n", Show(host, "I12:I16"));
                // B2's row, hidden at the start, is visible after the deletes.
                Assert.False((bool)host.App.ActiveSheet.Rows[13].Hidden);
            });
        }

        /// <summary>
        /// Casts the ribbon control with the given id to ADXRibbonButton and reads its Pressed
        /// state, which shows whether a toggle was restored from the reopened book.
        /// </summary>
        static bool Pressed(ExcelHost.Host host, string id) => ((AddinExpress.MSO.ADXRibbonButton)host.Module.FindRibbonControl(id)).Pressed;

        /// <summary>
        /// Looks the sheet up by name in the active workbook on every call, so it also finds the
        /// sheet after a reopen.
        /// </summary>
        static Excel._Worksheet Assessment(ExcelHost.Host host) => (Excel._Worksheet)host.App.ActiveWorkbook.Worksheets["Assessment"];

        [Fact]
        public void OutlineGroupsByLevelIsKeptInTheBookAndRemovedWhenReleased()
        {
            var book = Book();
            AddinTestEnv.WithHost(new[] { book }, host =>
            {
                // Outline on gives each row the outline level of its item level: sub-process row
                // 13 gets 4 and control row 14 gets 5.
                host.Run("click " + Outline + " on");
                Assert.Equal(5, Convert.ToInt32(Assessment(host).Rows[14].OutlineLevel));
                Assert.Equal(4, Convert.ToInt32(Assessment(host).Rows[13].OutlineLevel));
                host.Run("save");
                host.Run("close");
                host.Run("open " + book);
                AddinTestEnv.Pump();
                // After save, close and reopen the button is pressed again, so the mode is read
                // back from the book.
                Assert.True(Pressed(host, Outline));
                host.Run("click " + Outline + " off");
                // Outline off resets row 14 to level 1 and writes "Off" to the GroupMode custom
                // property.
                Assert.Equal(1, Convert.ToInt32(Assessment(host).Rows[14].OutlineLevel));
                Assert.Equal("Off", ExcelHelper.GetCustomProperty(host.App.ActiveWorkbook, "GroupMode"));
                host.Run("save");
                // Reading the saved file with ClosedXML confirms that no row keeps an outline
                // level above zero on disk.
                using (var saved = new XLWorkbook(book))
                    Assert.Empty(saved.Worksheet("Assessment").Rows().Where(r => r.OutlineLevel > 0));
            });
        }

        [Fact]
        public void ColumnFreezeTogglesBetweenL10AndRowsOnlyAndIsKeptInTheBook()
        {
            var book = Book();
            AddinTestEnv.WithHost(new[] { book }, host =>
            {
                host.Run("click " + Freeze + " on");
                var window = host.App.ActiveWindow;
                // Freeze on splits after 9 rows and 11 columns, so the scrolling pane starts at
                // L10.
                Assert.Equal(9, window.SplitRow);
                Assert.Equal(11, window.SplitColumn);
                host.Run("save");
                host.Run("close");
                host.Run("open " + book);
                AddinTestEnv.Pump();
                Assert.True(Pressed(host, Freeze));
                host.Run("click " + Freeze + " off");
                window = host.App.ActiveWindow;
                // Freeze off keeps the 9 header rows frozen but drops the column split.
                Assert.Equal(9, window.SplitRow);
                Assert.Equal(0, window.SplitColumn);
            });
        }

        [Fact]
        public void RowHeightFitsTheMergedTextOfTheActiveRow()
        {
            var book = AddinTestEnv.AssessmentBook(edit: wb =>
            {
                var sheet = wb.Worksheet("Assessment");
                sheet.Range("J11:L11").Merge();
                // Forty copies of a 13-character phrase joined by spaces make 559 characters, far
                // more than one line across three merged columns.
                sheet.Cell("J11").Value = string.Join(" ", Enumerable.Repeat("a long answer", 40));
            });
            AddinTestEnv.WithHost(new[] { book }, host =>
            {
                host.Run("select J11");
                // The ribbon click with J11 active must grow row 11 past two 15-point lines.
                host.Run("click adxRibbonButton_012b59a8a38c48199ffbd52f94cd7d54");
                AddinTestEnv.Pump();
                // more than one line of 15 points
                Assert.True(Convert.ToDouble(Assessment(host).Rows[11].RowHeight) > 30);
                // Resetting to one line lets the shortcut be checked from the same starting
                // height.
                Assessment(host).Rows[11].RowHeight = 15;
                host.Run("key Ctrl+Shift+H");
                AddinTestEnv.Pump();
                Assert.True(Convert.ToDouble(Assessment(host).Rows[11].RowHeight) > 30);
            });
        }
    

        /// <summary>
        /// Runs open while act gets the dialog of type T once it shows.
        /// </summary>
        static void WithDialog<T>(Action open, Action<T> act) where T : System.Windows.Forms.Form
        {
            // done is set on the first tick that finds the form, so act runs only once even if
            // later ticks still see it.
            bool done = false;
            // A Windows Forms timer raises Tick on this thread's message loop every 100 ms, so the
            // poll fires while open() is pumping messages, as a modal dialog does.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Takes the first visible open form of type T and ignores hidden ones.
                var form = System.Windows.Forms.Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null || done) return;
                done = true;
                act(form);
            };
            timer.Start();
            // Stopping and disposing in finally keeps the timer from firing into later tests, even
            // when open() throws.
            try { open(); }
            finally { timer.Stop(); timer.Dispose(); }
            // Fails when no form of type T became visible while open() ran.
            Assert.True(done, typeof(T).Name + " did not open");
        }

        /// <summary>
        /// Single throws unless exactly one TreeView sits directly in the form's Controls; nested
        /// containers are not searched.
        /// </summary>
        static System.Windows.Forms.TreeView Tree(System.Windows.Forms.Form form) => form.Controls.OfType<System.Windows.Forms.TreeView>().Single();

        /// <summary>
        /// Searches the top-level nodes and their direct children only, in order, and returns the
        /// first whose text starts with the prefix, so "ControlSCAN" finds "ControlSCAN (Gap
        /// Analysis)". First throws when nothing matches.
        /// </summary>
        static System.Windows.Forms.TreeNode Node(System.Windows.Forms.TreeNodeCollection nodes, string text) =>
            nodes.Cast<System.Windows.Forms.TreeNode>().SelectMany(n => new[] { n }.Concat(n.Nodes.Cast<System.Windows.Forms.TreeNode>())).First(n => n.Text.StartsWith(text));

        /// <summary>
        /// Button text must match exactly, and Single throws on zero or several matches.
        /// </summary>
        static void Press(System.Windows.Forms.Form form, string text) => form.Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Text == text).PerformClick();

        /// <summary>
        /// Two sub-processes with their controls (rows 12 and 15), in scope Yes and No, the in-scope
        /// header in M8 and its choices in ProgramData.
        /// </summary>
        static string InScopeBook() => AddinTestEnv.AssessmentBook(edit: wb =>
        {
            var sheet = wb.Worksheet("Assessment");
            // Rows 12 to 14 form one group answered Yes in M, and rows 15 to 17 another answered
            // No.
            int[] levels = { 3, 4, 5, 3, 4, 5 };
            for (int i = 0; i < levels.Length; i++) sheet.Cell(12 + i, 1).Value = levels[i];
            sheet.Cell("M12").Value = "Yes"; sheet.Cell("M15").Value = "No";
            sheet.Cell("M8").Value = "In scope";
            var data = wb.Worksheet("ProgramData");
            data.Cell("D21").Value = "Yes"; data.Cell("D22").Value = "No";
            wb.CustomProperties.Add("IntegrityFlag", 1);
        });

        [Fact]
        public void FilterHidesTheOtherGroupsMarksTheColumnAndUnhideAllRestoresIt()
        {
            AddinTestEnv.WithHost(new[] { InScopeBook() }, host =>
            {
                WithDialog<SelectFilter>(() => host.Run("click adxRibbonButton_7ddc72d23e714b5aac76782ecc5aafe3"), form =>
                {
                    var tree = Tree(form);
                    // an empty list range gives a column without values
                    Assert.Empty(Node(tree.Nodes, "Control Process Maturity").Nodes);
                    // The value is picked under the "In-scope" node, not under the M8 header text.
                    tree.SelectedNode = Node(Node(tree.Nodes, "In-scope").Nodes, "No");
                    Press(form, "OK");
                });
                var sheet = Assessment(host);
                // Choosing No hides the Yes group (rows 12 to 14) and leaves row 15, the start of
                // the No group, visible.
                Assert.True((bool)sheet.Rows[12].Hidden && (bool)sheet.Rows[14].Hidden);
                Assert.False((bool)sheet.Rows[15].Hidden);
                // While a filter is on the header reads "Filter On"; "Unhide all rows" restores
                // both the rows and the header text.
                Assert.Equal("Filter On\n", Show(host, "M8"));
                WithDialog<SelectFilter>(() => host.Run("click adxRibbonButton_7ddc72d23e714b5aac76782ecc5aafe3"), form => Press(form, "Unhide all rows"));
                Assert.False((bool)sheet.Rows[12].Hidden);
                Assert.Equal("In scope\n", Show(host, "M8"));
            });
        }

        [Fact]
        public void AFilterOfManyGroupsKeepsTheMarkersOriginal()
        {
            var book = AddinTestEnv.AssessmentBook(edit: wb =>
            {
                var sheet = wb.Worksheet("Assessment");
                // Rows 12 to 161 cycle through levels 3, 4, 5, so a level-3 row starts each group
                // of three.
                for (int i = 0; i < 150; i++) sheet.Cell(12 + i, 1).Value = 3 + i % 3;
                // M is set on every third row from 12 to 159; only i = 49, row 159, says No, so 49
                // groups must be hidden.
                for (int i = 0; i < 50; i++) sheet.Cell(12 + 3 * i, "M").Value = i == 49 ? "No" : "Yes";
                sheet.Cell("M8").Value = "In scope";
                var data = wb.Worksheet("ProgramData");
                data.Cell("D21").Value = "Yes"; data.Cell("D22").Value = "No";
                wb.CustomProperties.Add("IntegrityFlag", 1);
            });
            AddinTestEnv.WithHost(new[] { book }, host =>
            {
                const string filter = "click adxRibbonButton_7ddc72d23e714b5aac76782ecc5aafe3";
                WithDialog<SelectFilter>(() => host.Run(filter), form =>
                {
                    var tree = Tree(form);
                    tree.SelectedNode = Node(Node(tree.Nodes, "In-scope").Nodes, "No");
                    Press(form, "OK");
                });
                // the hidden rows' addresses take more than one part
                Assert.True((bool)Assessment(host).Rows[150].Hidden);
                Assert.Equal("Filter On\n", Show(host, "M8"));
                WithDialog<SelectFilter>(() => host.Run(filter), form => Press(form, "Unhide all rows"));
                Assert.Equal("In scope\n", Show(host, "M8"));
            });
        }

        [Fact]
        public void WorkModeHidesTheModesColumnsAndOnlyTheTiersModesCanBeChosen()
        {
            AddinTestEnv.WithHost(new[] { Book() }, host =>
            {
                AddinTestEnv.Pump(1000);
                var sheet = Assessment(host);
                // Basic: the book opens in ControlSCAN, and the columns stay hidden after the open
                Assert.True((bool)sheet.Columns["S"].Hidden);
                Assert.False((bool)sheet.Columns["M"].Hidden);
                Assert.Equal("Mode: ControlSCAN (Gap Analysis)\n", Show(host, "O9"));
                host.Run("sheet Choice Lists");
                host.Run("sheet Assessment");
                WithDialog<SelectView>(() => host.Run("click adxRibbonButton_70606d1f99b542749d447c3cc360dcf0"), form =>
                {
                    var tree = Tree(form);
                    // The dialog preselects the book's current mode.
                    Assert.Equal("ControlSCAN (Gap Analysis)", tree.SelectedNode.Text);
                    tree.SelectedNode = Node(tree.Nodes, "DiagnosticREVIEW");
                    // A mode outside the tier leaves OK disabled.
                    Assert.False(form.Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Text == "OK").Enabled);
                    tree.SelectedNode = Node(tree.Nodes, "ControlSCAN");
                    Press(form, "OK");
                });
                // Confirming ControlSCAN stores "DRQ" in the SelteTraType custom property.
                Assert.Equal("DRQ", ExcelHelper.GetCustomProperty(host.App.ActiveWorkbook, "SelteTraType"));
                // a second book gets its own mode too
                host.Run("open " + Book());
                AddinTestEnv.Pump(1000);
                Assert.True((bool)Assessment(host).Columns["S"].Hidden);
                Assert.Equal("Mode: ControlSCAN (Gap Analysis)\n", Show(host, "O9"));
            });
        }

        [Fact]
        public void ModesAreAllowedByTier()
        {
            // ModeView.Instance is one shared object, so LimitedVersion is read by reflection
            // first and written back in finally.
            var mode = ModeView.Instance;
            var tier = typeof(ModeView).GetProperty("LimitedVersion");
            var old = tier.GetValue(mode);
            try
            {
                // Basic allows ControlSCAN but not DiagnosticREVIEW; Standard allows the
                // DiagnosticREVIEW summary but not the RCM Executive Summary, which Premium
                // allows.
                tier.SetValue(mode, "Basic");
                Assert.True(mode.IsModeEnabled("ControlSCAN (Gap Analysis)"));
                Assert.False(mode.IsModeEnabled("DiagnosticREVIEW"));
                tier.SetValue(mode, "Standard");
                Assert.True(mode.IsModeEnabled("DiagnosticREVIEW with Gap/Deficiency Summary"));
                Assert.False(mode.IsModeEnabled("RCM Executive Summary"));
                tier.SetValue(mode, "Premium");
                Assert.True(mode.IsModeEnabled("RCM Executive Summary"));
            }
            finally { tier.SetValue(mode, old); }
        }
    

        /// <summary>
        /// Sub-processes (level 3) answered in M (in scope) and N, each with a control, under two risks;
        /// the first risk and a sub-process are hidden.
        /// </summary>
        static string SubProcesses() => AddinTestEnv.AssessmentBook(edit: wb =>
        {
            var sheet = wb.Worksheet("Assessment");
            // Level-3 sub-processes sit at rows 12, 14, 16 and 19, each followed by a level-5
            // control, and row 18 is a level-2 risk.
            int[] levels = { 3, 5, 3, 5, 3, 5, 2, 3, 5 };
            for (int i = 0; i < levels.Length; i++) sheet.Cell(12 + i, 1).Value = levels[i];
            sheet.Cell("M12").Value = "Yes"; sheet.Cell("N12").Value = "No";
            sheet.Cell("M14").Value = "No"; sheet.Cell("N14").Value = "Yes";
            // Lower-case answers check that rule matching ignores case.
            sheet.Cell("M16").Value = "Yes"; sheet.Cell("N16").Value = "yes";
            sheet.Cell("M19").Value = "yes"; sheet.Cell("N19").Value = "Maybe";
            // Rows 11 and 16 start hidden, so the filter must also show the rows it keeps.
            sheet.Row(11).Hide(); sheet.Row(16).Hide();
            wb.CustomProperties.Add("IntegrityFlag", 1);
        });

        static void WithMask(string mask, Action body)
        {
            // The mask file exists only while body runs and is deleted afterwards, even when body
            // throws.
            var file = System.IO.Path.Combine(GRCTools.GetUserDataLocation("GRC Playbook Limited", "Assessment Runtime Engine"), "MaskLevel3.txt");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            System.IO.File.WriteAllText(file, mask);
            try { body(); }
            finally { System.IO.File.Delete(file); }
        }

        /// <summary>
        /// Range(10, 11) covers rows 10 to 20.
        /// </summary>
        static int[] HiddenRows(ExcelHost.Host host) => Enumerable.Range(10, 11).Where(row => (bool)Assessment(host).Rows[row].Hidden).ToArray();

        [Fact]
        public void RowFilterHidesTheSubProcessesThatMissARuleWithTheirControls()
        {
            // the lines between the rules are not in scope, so the second rule reads N
            const string mask = "In scope=Yes\n Note\n-\nKey control=yes|N*\n";
            WithMask(mask, () => AddinTestEnv.WithHost(new[] { SubProcesses() }, host =>
            {
                AddinTestEnv.Pump(1000);
                // Row 12 (Yes, No matching N*) stays. Row 14 fails on M No, hiding 14 and 15. Row
                // 16 (Yes, yes) is shown although it started hidden, as is row 11. Row 19 (yes,
                // Maybe) matches neither yes nor N*, hiding 19 and 20.
                Assert.Equal(new[] { 14, 15, 19, 20 }, HiddenRows(host));
                host.Run("type M12 No");
                AddinTestEnv.Pump();
                // Typing No into M12 refilters straight away, adding rows 12 and 13.
                Assert.Equal(new[] { 12, 13, 14, 15, 19, 20 }, HiddenRows(host));
            }));
        }

        [Fact]
        public void WithoutAMaskAnInScopeEditLeavesTheFilteredRowsHidden()
        {
            AddinTestEnv.WithHost(new[] { InScopeBook() }, host =>
            {
                WithDialog<SelectFilter>(() => host.Run("click adxRibbonButton_7ddc72d23e714b5aac76782ecc5aafe3"), form =>
                {
                    var tree = Tree(form);
                    tree.SelectedNode = Node(Node(tree.Nodes, "In-scope").Nodes, "Yes");
                    Press(form, "OK");
                });
                host.Run("type M12 Yes");
                AddinTestEnv.Pump();
                // With no mask file the edit does not refilter, so the No group at rows 15 to 17
                // stays hidden.
                Assert.Equal(new[] { 15, 16, 17 }, HiddenRows(host));
            });
        }

        [Fact]
        public void MaskTermsMatchWithWildcardsIgnoringCase()
        {
            // * matches any run and ? exactly one character, ignoring case, so "Pays" is one
            // letter too long for p?y.
            Assert.True(GRCTools.StrMatch("Payroll", "pay*"));
            Assert.True(GRCTools.StrMatch("Pay", "p?y"));
            Assert.False(GRCTools.StrMatch("Pays", "p?y"));
            var marked = new System.Collections.Generic.List<int>();
            // Terms are trimmed and matched ignoring case, and the callback gets zero-based
            // indexes: "Yes" at 0 and "yes" at 2.
            GRCTools.PrepMask(new object[] { "Yes", "No", "yes" }, new[] { " yes " }, marked.Add);
            Assert.Equal(new[] { 0, 2 }, marked);
            // A 4-by-1 array with lower bounds of 1, like an Excel range value; the fourth cell
            // stays null.
            var column = (object[,])Array.CreateInstance(typeof(object), new[] { 4, 1 }, new[] { 1, 1 });
            column[1, 1] = "Yes"; column[2, 1] = "no"; column[3, 1] = "Now";
            marked.Clear();
            // The indexes stay zero-based here too: "no" in array row 2 is reported as 1, and
            // "Now" has one character too many for N?.
            GRCTools.PrepMask(column, " N? ", marked.Add);
            Assert.Equal(new[] { 1 }, marked);
            // a rule without a term matches the unanswered rows
            marked.Clear();
            GRCTools.PrepMask(column, "", marked.Add);
            // Only the null cell in array row 4 is marked, as index 3.
            Assert.Equal(new[] { 3 }, marked);
        }

        [Fact]
        public void TheLevelTreeGivesTheBlockOfAnItem()
        {
            // Values 12 to 18 with levels 3,4,5,5,3,4,5 form two level-3 branches.
            var tree = new LevelTree<int>();
            int[] levels = { 3, 4, 5, 5, 3, 4, 5 };
            for (int i = 0; i < levels.Length; i++) tree.Add(levels[i], 12 + i);
            var process = tree.Find(12);
            // With true the process yields its controls, 14 first and 15 last; with false its
            // first result is the sub-process 13.
            Assert.Equal(15, process.LastOf(true).Value);
            Assert.Equal(14, process.FirstOf(true).Value);
            Assert.Equal(13, process.FirstOf(false).Value);
            // NextNode passes over the process's whole subtree to the next level-3 node, 16.
            Assert.Equal(16, process.NextNode().Value);
            // Sub-process 13 counts its two controls.
            Assert.Equal(2, tree.Find(13).CountOf());
            Assert.Equal(3, tree.Find(14).AbsoluteIndex);
        }
    }
}
