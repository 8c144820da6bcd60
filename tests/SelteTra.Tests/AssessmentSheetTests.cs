/*
 * Checks the Assessment sheet's reactions in the example host on books built by SheetBook. Typed
 * answers take their fill from the Choice Lists column for the row's level and set severity, dates
 * and test statuses. Double-clicks toggle or cycle marks and are reported as cancelled,
 * right-clicks open pickers on control rows, and selection offers the add-item entry and a
 * calendar. Each test types or clicks through host.Run, then reads cells back with show or through
 * the interop Range. Pick and Type answer the add-in's own forms with timers on the host thread,
 * as AnswerDialog does for message boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using Xunit;
using SelteTra.ExcelHost;
using Excel = Microsoft.Office.Interop.Excel;

namespace SelteTra.Tests
{
    /// <summary>
    /// What the Assessment sheet does on edit, double-click, right-click and selection
    /// (Playbook1_WorksheetEvents), driven through the host's type, dblclick, rclick, select and
    /// context commands.
    /// </summary>
    public class AssessmentSheetTests
    {
        /// <summary>
        /// The caption of the context-menu entry, used both to find it in the rclick reply and to
        /// run it with context.
        /// </summary>
        const string AddItem = "Add new Choice List item";
        /// <summary>
        /// The design and operating answer lists in order, stored by SheetBook as the TOD and TOE
        /// named ranges; the last item of each is the answer that clears its test.
        /// </summary>
        static readonly string[] Tod = { "Effective", "Barely Effective", "Ineffective", "Minor Gap", "Major Gap", "Critical Gap", "Clear" };
        static readonly string[] Toe = { "Operating", "Barely Operating", "Not Operating", "Minor Failure", "Major Failure", "Critical Failure", "Reset" };

        /// <summary>
        /// An area (level 3, row 12), a topic (4, row 13) and two controls (5, rows 14 and 15), a
        /// level 3 row 16; Choice Lists holds the coloured answers (Q of level 5 in BE, S of level 5
        /// in AL, S of level 3 in AP, T of level 5 in AR), ProgramData the TOD, TOE, Impact and
        /// Likelihood lists and the pickers' AccountsAffected and RootCause lists.
        /// </summary>
        static string SheetBook(Action<XLWorkbook> edit = null) => AddinTestEnv.AssessmentBook(edit: wb =>
        {
            var a = wb.Worksheet("Assessment");
            a.Cell("A12").Value = 3; a.Cell("H12").Value = "Payroll"; a.Cell("M12").Value = "Yes";
            a.Cell("A13").Value = 4; a.Cell("I13").Value = "Fraud"; a.Cell("M13").Value = "Yes";
            a.Cell("A14").Value = 5; a.Cell("J14").Value = "Review";
            a.Cell("A15").Value = 5; a.Cell("J15").Value = "Approve";
            a.Cell("A16").Value = 3; a.Cell("H16").Value = "Treasury";
            var c = wb.Worksheet("Choice Lists");
            // An answer cell pairs a text with a fill; the sheet copies the fill of the matching
            // text, so the colours only need to differ from one another.
            void Answer(string cell, string text, XLColor fill) { c.Cell(cell).Value = text; c.Cell(cell).Style.Fill.BackgroundColor = fill; }
            // AL serves S on level 5 and AP serves S on level 3, so High typed in S14 and in S16
            // must take different fills.
            Answer("AL3", "Low", XLColor.FromArgb(0x00FF00)); Answer("AL4", "High", XLColor.FromArgb(0xFF0000));
            Answer("AP3", "Low", XLColor.FromArgb(0x0000FF)); Answer("AP4", "High", XLColor.FromArgb(0xFFFF00));
            Answer("BE3", "Done", XLColor.FromArgb(0x00FFFF));
            Answer("AR3", "Late", XLColor.FromArgb(0xFF00FF));
            var p = wb.Worksheet("ProgramData");
            void List(string name, int column, params string[] items)
            {
                // Items go from row 2 down in the given ProgramData column, and the name covers
                // exactly them; Impact's five items give rows 2 to 6.
                for (int i = 0; i < items.Length; i++) p.Cell(i + 2, column).Value = items[i];
                wb.NamedRanges.Add(name, p.Range(2, column, items.Length + 1, column));
            }
            List("Impact", 1, "Very Low", "Low", "Moderate", "High", "Very High");
            List("Likelihood", 2, "Rare", "Unlikely", "Possible", "Likely", "Almost Certain");
            List("TOD", 3, Tod);
            List("TOE", 4, Toe);
            List("AccountsAffected", 5, "Cash", "Payables", "Receivables");
            List("RootCause", 6, "People", "Process", "Technology");
            // The test's own edit runs last, so it can overwrite any seeded cell.
            edit?.Invoke(wb);
        });

        /// <summary>
        /// Cell reads the active sheet, Fill its interior colour and Choice the colour of a Choice
        /// Lists cell, so a fill can be compared with the entry it should copy.
        /// </summary>
        static Excel.Range Cell(Host host, string address) => ((Excel._Worksheet)host.App.ActiveSheet).Range[address];

        static object Fill(Host host, string address) => Cell(host, address).Interior.Color;

        static object Choice(Host host, string address) => ((Excel._Worksheet)host.App.ActiveWorkbook.Worksheets["Choice Lists"]).Range[address].Interior.Color;

        [Fact]
        public void EditingCellsColoursRatesAndSetsTheTestStatuses()
        {
            // J15:L15 is merged and row 15 fixed at 40 points, so a refit after typing long text
            // shows as a taller row.
            AddinTestEnv.WithHost(new[] { SheetBook(wb => { wb.Worksheet("Assessment").Range("J15:L15").Merge(); wb.Worksheet("Assessment").Row(15).Height = 40; }) }, host =>
            {
                // Six copies of the sentence make the text too long for one line of the merged
                // area.
                host.Run("type J15 " + string.Join(" ", Enumerable.Repeat("A control description that needs several lines.", 6)));
                AddinTestEnv.Pump();
                // the merged text's row is refitted to its lines and stays merged
                Assert.True(Convert.ToDouble(Cell(host, "J15").RowHeight) > 40);
                // The refit keeps the merge, and MergeArea still spans J15:L15.
                Assert.Equal("$J$15:$L$15", Cell(host, "J15").MergeArea.Address.ToString());

                // High in S of a control row sets severity 2 in C14 and copies the fill of AL4.
                host.Run("type S14 High");
                Assert.Equal("2\n", host.Run("show C14"));
                Assert.Equal(Choice(host, "AL4"), Fill(host, "S14"));
                host.Run("type Q14 Done");
                Assert.Equal(Choice(host, "BE3"), Fill(host, "Q14"));

                // Impact High with likelihood Likely gives the rating High in AU.
                host.Run("type AS14 High");
                host.Run("type AT14 Likely");
                Assert.Equal("High\n", host.Run("show AU14"));

                // A design answer in BP stamps today in BQ, sets BY to ? and sets CE to N/A.
                host.Run("type BP14 Effective");
                Assert.StartsWith(DateTime.Today.ToShortDateString(), host.Run("show BQ14"));
                Assert.Equal("?\n", host.Run("show BY14"));
                Assert.Equal("N/A\n", host.Run("show CE14"));

                // A failing design answer raises a message, answered OK, and CV15 becomes Awaiting
                // TOD Remediation.
                var text = AddinTestEnv.AnswerDialog(host, "OK", () => host.Run("type BP15 Major Gap"));
                Assert.Contains("futile", text);
                Assert.Equal("Awaiting TOD Remediation\n", host.Run("show CV15"));

                // An operating answer in BY dates BZ with today and is copied into both CU and CV.
                host.Run("type BY14 Operating");
                Assert.Equal(DateTime.Today, Cell(host, "BZ14").Value);
                Assert.Equal("Operating\tOperating\n", host.Run("show CU14:CV14"));
                // CU9:CV9 summarise the rows: Operating while row 14 and CQ14 are operating, then
                // Barely Operating once BY14 changes and M14 is typed.
                host.Run("type CQ14 Operating");
                Assert.Equal("Operating\tOperating\n", host.Run("show CU9:CV9"));
                host.Run("type BY14 Barely Operating");
                host.Run("type M14 Yes");
                Assert.Equal("Barely Operating\tBarely Operating\n", host.Run("show CU9:CV9"));
            });
        }

        [Fact]
        public void AnAnswerInRDatesOnlyItsOwnRow()
        {
            // S12 and BZ12 are seeded so the test can show that an answer in R14 leaves row 12
            // alone.
            AddinTestEnv.WithHost(new[] { SheetBook(wb => { wb.Worksheet("Assessment").Cell("S12").Value = "TOD"; wb.Worksheet("Assessment").Cell("BZ12").Value = new DateTime(2024, 1, 2); }) }, host =>
            {
                host.Run("type R14 Done");
                // R14 dates U14 with today, while U12 stays empty and BZ12 keeps its seeded date.
                Assert.Equal(DateTime.Today, Cell(host, "U14").Value);
                Assert.Null(Cell(host, "U12").Value);
                Assert.Equal(new DateTime(2024, 1, 2), Cell(host, "BZ12").Value);
            });
        }

        [Fact]
        public void DoubleClickTogglesTheKeyControl()
        {
            // AR13 on the topic row starts with ✘, so the tag handler has a mark to clear.
            AddinTestEnv.WithHost(new[] { SheetBook(wb => wb.Worksheet("Assessment").Cell("AR13").Value = "✘") }, host =>
            {
                // control rows (level 5 or more) toggle the check mark; the edit is cancelled
                Assert.Equal("cancelled\n", host.Run("dblclick AR14"));
                // A second double-click on the control row removes the mark and leaves an empty
                // cell.
                Assert.Equal("✓\n", host.Run("show AR14"));
                Assert.Equal("cancelled\n", host.Run("dblclick AR14"));
                Assert.Equal("\n", host.Run("show AR14"));
                // other rows keep the tag handler: a ✘ is cleared
                Assert.Equal("cancelled\n", host.Run("dblclick AR13"));
                Assert.Equal("\n", host.Run("show AR13"));
                // J14 is not a handled column, so the reply is empty and the edit is not
                // cancelled.
                Assert.Equal("", host.Run("dblclick J14"));
            });
        }

        [Fact]
        public void DoubleClickTogglesThePrincipleMark()
        {
            AddinTestEnv.WithHost(new[] { SheetBook(wb => wb.Worksheet("Assessment").Cell("Z13").Value = "✓") }, host =>
            {
                // Z behaves like AR: control rows toggle ✓, and on the topic row the seeded ✓ is
                // cleared.
                Assert.Equal("cancelled\n", host.Run("dblclick Z14"));
                Assert.Equal("✓\n", host.Run("show Z14"));
                Assert.Equal("cancelled\n", host.Run("dblclick Z14"));
                Assert.Equal("\n", host.Run("show Z14"));
                Assert.Equal("cancelled\n", host.Run("dblclick Z13"));
                Assert.Equal("\n", host.Run("show Z13"));
            });
        }

        [Fact]
        public void DoubleClickCyclesTheControlType()
        {
            AddinTestEnv.WithHost(new[] { SheetBook(wb =>
            {
                var a = wb.Worksheet("Assessment");
                // BE14 holds D and BF14 is empty, so the test can see which assertion marks take
                // BA's new letter.
                a.Cell("BE14").Value = "D"; a.Cell("BA13").Value = "Preventive";
            }) }, host =>
            {
                // on control rows P, D, blank; the assertion marks of the row take the new letter
                Assert.Equal("cancelled\n", host.Run("dblclick BA14"));
                Assert.Equal("P\n", host.Run("show BA14"));
                // Only BE, which already held a mark, takes the new letter; BF stays empty.
                Assert.Equal("P\t\n", host.Run("show BE14:BF14"));
                Assert.Equal("cancelled\n", host.Run("dblclick BA14"));
                Assert.Equal("D\n", host.Run("show BA14"));
                Assert.Equal("D\t\n", host.Run("show BE14:BF14"));
                Assert.Equal("cancelled\n", host.Run("dblclick BA14"));
                // The third double-click ends the cycle P, D, blank with an empty cell.
                Assert.Equal("\n", host.Run("show BA14"));
                // other rows: the type colours Q:AB and fills an empty P with the opposite type
                Assert.Equal("cancelled\n", host.Run("dblclick BA13"));
                // Preventive in BA13 gives both ends of Q:AB the same colour index and writes
                // Detective into the empty P13.
                Assert.Equal(19, (int)Cell(host, "Q13").Interior.ColorIndex);
                Assert.Equal(19, (int)Cell(host, "AB13").Interior.ColorIndex);
                Assert.Equal("Detective\n", host.Run("show P13"));
            });
        }

        [Fact]
        public void DoubleClickTogglesTheAntiFraudAndAssertionMarks()
        {
            AddinTestEnv.WithHost(new[] { SheetBook(wb =>
            {
                var a = wb.Worksheet("Assessment");
                // BA14 is P and row 15 has no type, so marks are P on row 14 and D on row 15; row
                // 13 holds ✓ in BB and Yes in BC for the tag handler.
                a.Cell("BA14").Value = "P"; a.Cell("BB13").Value = "✓"; a.Cell("BC13").Value = "Yes";
            }) }, host =>
            {
                Assert.Equal("cancelled\n", host.Run("dblclick BB14"));
                Assert.Equal("✓\n", host.Run("show BB14"));
                Assert.Equal("cancelled\n", host.Run("dblclick BB14"));
                Assert.Equal("\n", host.Run("show BB14"));
                // an assertion mark is the letter of the row's control type (P, else D)
                Assert.Equal("cancelled\n", host.Run("dblclick BF14"));
                Assert.Equal("P\n", host.Run("show BF14"));
                Assert.Equal("cancelled\n", host.Run("dblclick BF14"));
                Assert.Equal("\n", host.Run("show BF14"));
                Assert.Equal("cancelled\n", host.Run("dblclick BF15"));
                Assert.Equal("D\n", host.Run("show BF15"));
                // other rows keep the tag handler: a ✓ sets M to 1 and clears BC
                Assert.Equal("cancelled\n", host.Run("dblclick BB13"));
                // Double-clicking the ✓ in BB13 sets M13 to 1 and empties BC13.
                Assert.Equal("1\n", host.Run("show M13"));
                Assert.Equal("\n", host.Run("show BC13"));
            });
        }

        [Fact]
        public void RightClickOpensThePickersOnControlRows()
        {
            AddinTestEnv.WithHost(new[] { SheetBook() }, host =>
            {
                // Right-clicks in BQ14 and CW12 are also reported as cancelled.
                Assert.Equal("cancelled\n", host.Run("rclick BQ14"));
                Assert.Equal("cancelled\n", host.Run("rclick CW12"));

                // Each right-click follows a select of the same cell, as a user's right-click
                // would select it.
                host.Run("select BL14");
                // Pick chooses Payables and presses OK, and the pump lets the picker's choice
                // reach BL14 before it is read.
                Pick("Payables", () => { Assert.Equal("cancelled\n", host.Run("rclick BL14")); AddinTestEnv.Pump(); });
                Assert.Equal("Payables\n", host.Run("show BL14"));
                host.Run("select CC14");
                Pick("Technology", () => { Assert.Equal("cancelled\n", host.Run("rclick CC14")); AddinTestEnv.Pump(); });
                Assert.Equal("Technology\n", host.Run("show CC14"));

                // not a control row: Excel's menu, no picker
                host.Run("select BL13");
                // On the topic row the right-click is not cancelled, so Excel's own menu opens.
                Assert.NotEqual("cancelled\n", host.Run("rclick BL13"));
            });
        }

        [Fact]
        public void SelectingShowsTheAddItemAndTheCalendarWhereTheyApply()
        {
            AddinTestEnv.WithHost(new[] { SheetBook(wb =>
            {
                var a = wb.Worksheet("Assessment");
                // W14 gets a list validation and CF14 a date format, while V14 and CG14 have
                // neither.
                a.Cell("W14").DataValidation.List("\"Low,High\"");
                a.Cell("CF14").Style.NumberFormat.Format = "m/d/yyyy";
            }) }, host =>
            {
                host.Run("select W14");
                Assert.Contains(AddItem, host.Run("rclick W14"));
                host.Run("select V14");
                Assert.DoesNotContain(AddItem, host.Run("rclick V14"));

                host.Run("select CF14");
                // The pump lets the calendar form show before it is looked up; Single fails if
                // none or several are open.
                AddinTestEnv.Pump(800);
                var calendar = Application.OpenForms.OfType<Calendar>().Single();
                Assert.True(calendar.Visible);
                var month = calendar.Controls.OfType<MonthCalendar>().Single();
                var day = new DateTime(2024, 3, 5);
                // OnDateSelected is non-public, so reflection raises the selection a click on a
                // day would.
                typeof(MonthCalendar).GetMethod("OnDateSelected", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(month, new object[] { new DateRangeEventArgs(day, day) });
                Assert.Equal(day, Cell(host, "CF14").Value);

                // Selecting CF14 again shows the same calendar; selecting CG14 or pressing Esc
                // hides it.
                host.Run("select CF14");
                AddinTestEnv.Pump(800);
                Assert.True(calendar.Visible);
                host.Run("select CG14");
                Assert.False(calendar.Visible);
                host.Run("select CF14");
                AddinTestEnv.Pump(800);
                Assert.True(calendar.Visible);
                host.Run("key Esc");
                Assert.False(calendar.Visible);
            });
        }

        [Fact]
        public void AddNewChoiceListItemAsksOnceAndExtendsTheList()
        {
            AddinTestEnv.WithHost(new[] { SheetBook(wb =>
            {
                var a = wb.Worksheet("Assessment");
                // W14 starts with a two-item list and High chosen.
                a.Cell("W14").DataValidation.List("\"Low,High\"");
                a.Cell("W14").Value = "High";
            }) }, host =>
            {
                host.Run("select W14");
                int prompts = 0;
                // Type fills the first text box of each modal prompt with Medium, presses OK and
                // counts the prompts.
                Type("Medium", () => host.Run("context " + AddItem), () => prompts++);
                Assert.Equal(1, prompts);
                // Medium is appended to the validation list text after the one prompt.
                Assert.Equal("Low,High,Medium", Cell(host, "W14").Validation.Formula1);
            });
        }

        [Fact]
        public void AnswersAreColouredFromTheChoiceListOfTheRowLevel()
        {
            AddinTestEnv.WithHost(new[] { SheetBook() }, host =>
            {
                // S16 is on a level 3 row, so its fill comes from AP4 rather than AL4, and the
                // severity is still 2.
                host.Run("type S16 High");
                Assert.Equal(Choice(host, "AP4"), Fill(host, "S16"));
                Assert.Equal("2\n", host.Run("show C16"));
                host.Run("type S14 Low");
                Assert.Equal(Choice(host, "AL3"), Fill(host, "S14"));
                // T answers on level 5 take their fill from AR.
                host.Run("type T14 Late");
                Assert.Equal(Choice(host, "AR3"), Fill(host, "T14"));
                // Q is coloured on control rows only; an answer the list lacks clears the severity
                host.Run("type Q16 Done");
                Assert.Equal((int)Excel.XlColorIndex.xlColorIndexNone, (int)Cell(host, "Q16").Interior.ColorIndex);
                host.Run("type S14 Unknown");
                // Unknown is not in the list, so C14 is emptied; typing nothing then removes S14's
                // fill.
                Assert.Equal("\n", host.Run("show C14"));
                host.Run("type S14");
                Assert.Equal((int)Excel.XlColorIndex.xlColorIndexNone, (int)Cell(host, "S14").Interior.ColorIndex);
            });
        }

        [Fact]
        public void TestOutcomesSetTheStatusCells()
        {
            AddinTestEnv.WithHost(new[] { SheetBook() }, host =>
            {
                host.Run("type BP14 Ineffective");
                // An Ineffective design marks CB as TOD, copies the outcome to CE and CP:CQ, and
                // gives CQ the Grey3 index.
                Assert.Equal("TOD\n", host.Run("show CB14"));
                Assert.Equal("Ineffective\n", host.Run("show CE14"));
                Assert.Equal("Ineffective\tIneffective\n", host.Run("show CP14:CQ14"));
                Assert.Equal(GRCColor.Grey3, (int)Cell(host, "CQ14").Interior.ColorIndex);
                // Clear empties the design date; once any Clear text is stripped, CE:CG hold
                // nothing.
                host.Run("type BP14 Clear");
                Assert.Equal("\n", host.Run("show BQ14"));
                Assert.Equal("\t\t\n", host.Run("show CE14:CG14").Replace("Clear", ""));

                host.Run("type BY14 Not Operating");
                // Not Operating switches CB to TOE, and CU:CV show Ineffective and Not Operating.
                Assert.Equal("TOE\n", host.Run("show CB14"));
                Assert.Equal("Not Operating\n", host.Run("show CE14"));
                Assert.Equal("Ineffective\tNot Operating\n", host.Run("show CU14:CV14"));
                // Reset empties BZ and both CU and CV.
                host.Run("type BY14 Reset");
                Assert.Equal("\n", host.Run("show BZ14"));
                Assert.Equal("\t\n", host.Run("show CU14:CV14"));

                // a failed design makes the operating test futile: nothing is stamped
                AddinTestEnv.AnswerDialog(host, "OK", () => host.Run("type BP15 Critical Gap"));
                // Critical Gap on row 15 gives CQ15 the Red index and CV15 Grey2.
                Assert.Equal(GRCColor.Red, (int)Cell(host, "CQ15").Interior.ColorIndex);
                Assert.Equal(GRCColor.Grey2, (int)Cell(host, "CV15").Interior.ColorIndex);
                // An operating answer on the same row then raises the futile message, and BZ15
                // stays empty.
                var text = AddinTestEnv.AnswerDialog(host, "OK", () => host.Run("type BY15 Operating"));
                Assert.Contains("futile", text);
                Assert.Equal("\n", host.Run("show BZ15"));
            });
        }

        [Fact]
        public void DateCellsOutOfRangeBecomeToday()
        {
            AddinTestEnv.WithHost(new[] { SheetBook(wb =>
            {
                var a = wb.Worksheet("Assessment");
                // D6 holds text, CW11 a date 30 days ahead, AV6 one six years back and BC6 one
                // three days back.
                a.Cell("D6").Value = "not a date";
                a.Cell("CW11").Value = DateTime.Today.AddDays(30);
                a.Cell("AV6").Value = DateTime.Today.AddYears(-6);
                a.Cell("BC6").Value = DateTime.Today.AddDays(-3);
            }) }, host =>
            {
                // After an edit in CF14 the three out-of-range cells read today, while BC6 keeps
                // its date.
                host.Run("type CF14 " + DateTime.Today.ToString("M/d/yyyy"));
                foreach (var cell in new[] { "D6", "CW11", "AV6" })
                    Assert.Equal(DateTime.Today, Convert.ToDateTime(Cell(host, cell).Value));
                Assert.Equal(DateTime.Today.AddDays(-3), Cell(host, "BC6").Value);
            });
        }

        [Fact]
        public void KeyControlMarksRedWhereFraudIsLikelyAndClearsTheTests()
        {
            AddinTestEnv.WithHost(new[] { SheetBook(wb =>
            {
                var a = wb.Worksheet("Assessment");
                // Row 13 has Yes in BK and BC, and row 12 has neither, so only row 13 turns red
                // and loses its test columns.
                a.Cell("AR13").Value = "✓"; a.Cell("BK13").Value = "Yes"; a.Cell("BC13").Value = "Yes";
                a.Cell("BN13").Value = "design"; a.Cell("BZ13").Value = "tested";
                a.Cell("AR12").Value = "✓"; a.Cell("AK12").Value = 7; a.Cell("BN12").Value = "kept";
            }) }, host =>
            {
                // Double-clicking AR13 gives it the Red index and empties BN:BO and BZ.
                Assert.Equal("cancelled\n", host.Run("dblclick AR13"));
                Assert.Equal(GRCColor.Red, (int)Cell(host, "AR13").Interior.ColorIndex);
                Assert.Equal("\t\n", host.Run("show BN13:BO13"));
                Assert.Equal("\n", host.Run("show BZ13"));
                // AR12 gets no fill, and BN12 keeps its text.
                Assert.Equal("cancelled\n", host.Run("dblclick AR12"));
                Assert.Equal((int)Excel.XlColorIndex.xlColorIndexNone, (int)Cell(host, "AR12").Interior.ColorIndex);
                Assert.Equal("kept\n", host.Run("show BN12"));

                // Directive in BA14 followed by a double-click leaves Q14 without a fill.
                host.Run("type BA14 Directive");
                host.Run("dblclick BA14");
                Assert.Equal((int)Excel.XlColorIndex.xlColorIndexNone, (int)Cell(host, "Q14").Interior.ColorIndex);
            });
        }

        /// <summary>
        /// Runs action while the picker it opens gets item chosen and OK pressed.
        /// </summary>
        static void Pick(string item, Action action)
        {
            // A Windows Forms timer fires on the calling thread's message loop, so it ticks while
            // action waits on the picker.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var picker = Application.OpenForms.OfType<ChoiceListPicker>().FirstOrDefault(f => f.Visible);
                // Ticks before the picker is visible do nothing.
                if (picker == null) return;
                var list = picker.Controls.OfType<ListBox>().Single();
                // The item is set on the picker's only list box before OK, so OK returns it;
                // Single throws if the picker has more than one.
                list.SelectedItem = item;
                Host.Answer("OK");
            };
            timer.Start();
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
        }

        /// <summary>
        /// Runs action while each prompt it opens gets text typed and OK pressed.
        /// </summary>
        static void Type(string text, Action action, Action prompted)
        {
            // All walks the dialog and every nested control, so a text box inside a panel is
            // found.
            IEnumerable<Control> All(Control c) => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(All));
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // The last visible modal form is taken as the prompt, and each tick that finds one
                // counts it.
                var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                if (dialog == null) return;
                prompted();
                // First throws if the prompt has no text box, which fails the test.
                All(dialog).OfType<TextBox>().First().Text = text;
                Host.Answer("OK");
            };
            timer.Start();
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
        }
    }
}
