/*
 * Builds assessment workbooks with ClosedXML, each holding hidden report templates and a report
 * table in Choice Lists AX:AZ. It opens them in the test Excel host and drives the Status menu,
 * Export, Import, Global and Launch ribbon controls. Menu text from the host's "menu" command is
 * parsed to find item ids by caption. File and message dialogs are answered by a WinForms timer
 * while the blocking click runs. Results are checked on the shown report sheets and their chart,
 * on files written beside the workbook, in the log folder and in the command line of the started
 * process, and the last test calls GRCTools directly for the table, header and tier rules.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace SelteTra.Tests
{
    /// <summary>
    /// The Status menu reports, the heatmap, the risk register, Export, Import, Global and Launch,
    /// on an assessment made with its hidden report templates and the Choice Lists report table.
    /// </summary>
    public class ReportsTests
    {
        /// <summary>
        /// Ribbon control ids driven through host.Run; the ids of the Status menu's items are found
        /// at run time by MenuItem.
        /// </summary>
        const string StatusMenu = "adxRibbonMenu_9aa44b4959034ecdaeccaffffee655e5";
        const string GlobalButton = "adxRibbonButton_a5b9c45efde24a618451a033cb1fcc7d";
        const string LaunchButton = "adxRibbonButton_609d98a4b91341b9bc6472e9fb1bc207";
        const string ExportButton = "adxRibbonButton_01b9b15ac15e42fbabec24047e0bd09b";
        const string ImportButton = "adxRibbonButton_d32143ab3b8f4febbbbfa663ba8c9ea0";

        /// <summary>
        /// Assessment rows (level in A, from row 10): a process, its risk group with M "Yes", two
        /// risks (impact AS, likelihood AT) and a control; ProgramData holds the Impact and
        /// Likelihood lists; the report table in Choice Lists AX:AZ names the hidden templates:
        /// status_m (values and a pie chart), controlscan_gap (a risk register, shown as
        /// "Analysis"), Heatmap, and riskregister (Standard only).
        /// </summary>
        static string ReportsBook(Action<XLWorkbook> edit = null) => AddinTestEnv.AssessmentBook(edit: wb =>
        {
            var a = wb.Worksheet("Assessment");
            a.Cell("A12").Value = 3; a.Cell("H12").Value = "Payroll"; a.Cell("M12").Value = "Yes";
            a.Cell("A13").Value = 4; a.Cell("I13").Value = "Fraud"; a.Cell("AS13").Value = "High"; a.Cell("AT13").Value = "Likely";
            a.Cell("A14").Value = 4; a.Cell("I14").Value = "Error"; a.Cell("AS14").Value = "High"; a.Cell("AT14").Value = "Likely";
            a.Cell("A15").Value = 5; a.Cell("J15").Value = "Review";
            var p = wb.Worksheet("ProgramData");
            string[] impact = { "Very Low", "Low", "Moderate", "High", "Very High" };
            string[] likelihood = { "Rare", "Unlikely", "Possible", "Likely", "Almost Certain" };
            // A2:A6 and B2:B6 hold the five impact and likelihood levels in rising order. The
            // heatmap test relies on these positions: High is the fourth impact, Likely the fourth
            // likelihood and Rare the first.
            for (int i = 0; i < 5; i++) { p.Cell(i + 2, 1).Value = impact[i]; p.Cell(i + 2, 2).Value = likelihood[i]; }
            wb.NamedRanges.Add("Impact", p.Range("A2:A6"));
            wb.NamedRanges.Add("Likelihood", p.Range("B2:B6"));
            var c = wb.Worksheet("Choice Lists");
            c.Cell("AX1").Value = "ID"; c.Cell("AY1").Value = "Name"; c.Cell("AZ1").Value = "Description";
            string[,] reports =
            {
                { "status_m", "Status M", "Status of M (Column M)" },
                { "controlscan_gap", "Analysis", "ControlSCAN gaps" },
                { "Heatmap", "Heatmap", "Heatmap" },
                { "riskregister", "Risk Register", "Risk register" },
            };
            // Column 50 is AX, so array row r lands in AX:AZ of sheet row r+2: status_m in row 2
            // through riskregister in row 5.
            for (int r = 0; r < reports.GetLength(0); r++)
                for (int k = 0; k < 3; k++) c.Cell(r + 2, 50 + k).Value = reports[r, k];

            var status = wb.AddWorksheet("status_m");
            status.Cell("B1").Value = "Status M";
            status.Cell("B4").Value = "Answers";
            // A6 is filled green and A7 red. The chart test reads red back as 0x0000FF, because
            // Excel's RGB value keeps red in the low byte.
            status.Cell("A6").Value = "Yes"; status.Cell("A6").Style.Fill.BackgroundColor = XLColor.FromArgb(0x00FF00);
            status.Cell("A7").Value = "No"; status.Cell("A7").Style.Fill.BackgroundColor = XLColor.FromArgb(0xFF0000);
            // COUNTIF runs over the whole of column M; only M12 holds Yes, so B6 is 1 and B7 is 0.
            status.Cell("B6").FormulaA1 = "COUNTIF(Assessment!M:M,\"Yes\")";
            status.Cell("B7").FormulaA1 = "COUNTIF(Assessment!M:M,\"No\")";
            // D4 holds the chart instruction as plain text. The shown report is expected to carry
            // a chart 300 wide, titled from B4, with categories A6:A7 and values B6:B7.
            status.Cell("D4").Value = "INSERTCHART(B4,A6:A7,B6:B7,\"m\",300,200)";
            status.Visibility = XLWorksheetVisibility.Hidden;

            foreach (var id in new[] { "controlscan_gap", "riskregister" })
            {
                var register = wb.AddWorksheet(id);
                register.Cell("A1").Value = "Risk register";
                register.Cell("A2").Value = "#3"; register.Cell("B2").Value = "H";
                register.Cell("A3").Value = "#4"; register.Cell("C3").Value = "I"; register.Cell("D3").Value = "AS";
                register.Visibility = XLWorksheetVisibility.Hidden;
            }

            var heatmap = wb.AddWorksheet("Heatmap");
            heatmap.Cell("B2").Value = "Heatmap";
            heatmap.Visibility = XLWorksheetVisibility.Hidden;
            // The edit runs last, so a test can change any template or cell set above.
            edit?.Invoke(wb);
        });

        static Excel._Worksheet Sheet(ExcelHost.Host host, string name) => (Excel._Worksheet)host.App.ActiveWorkbook.Worksheets[name];

        static string[] SheetNames(ExcelHost.Host host) => host.App.ActiveWorkbook.Worksheets.Cast<Excel._Worksheet>().Select(s => s.Name).ToArray();

        static IEnumerable<Control> All(Control c) => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(All));

        /// <summary>
        /// Runs action while the dialogs it opens are answered as the user would: the file dialog
        /// gets file and Open, a message box OK. Gives the messages shown.
        /// </summary>
        static List<string> ChoosingFile(string file, Action action)
        {
            var messages = new List<string>();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                if (dialog == null) return;
                // A dialog with an Open button is treated as the file dialog. The file goes into
                // its plain ComboBox with empty text, where the exact type check skips derived
                // combo boxes, and Open is pressed.
                var open = All(dialog).OfType<Button>().FirstOrDefault(b => b.Text == "Open");
                if (open != null)
                {
                    All(dialog).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.Text == "").Text = file;
                    open.PerformClick();
                    return;
                }
                // Mono's message box draws its text: it is kept in the form.
                var text = dialog.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                // Any other dialog is read through msgbox_text when the form has that field, or
                // else through its caption, and its first button is pressed.
                messages.Add((string)text?.GetValue(dialog) ?? dialog.Text);
                All(dialog).OfType<Button>().First().PerformClick();
            };
            timer.Start();
            // The timer fires only while action runs a message loop, as a modal dialog does;
            // nothing is awaited after action returns.
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
            return messages;
        }

        /// <summary>
        /// The menu text lists one item per line with its caption in quotes. The id is the second
        /// space-separated word of the first line holding the quoted caption, and First throws if
        /// no line has it.
        /// </summary>
        static string MenuItem(string menu, string caption) =>
            menu.Split('\n').First(l => l.Contains("\"" + caption + "\"")).Split(' ')[1];

        [Fact]
        public void StatusMenuShowsAReportWithItsValuesAndChart()
        {
            AddinTestEnv.WithHost(new[] { ReportsBook() }, host =>
            {
                AddinTestEnv.Pump();
                var menu = host.Run("menu " + StatusMenu);
                // Basic: status_m and controlscan_gap are allowed, Heatmap and riskregister not.
                Assert.Contains("\"Heatmap\" visible=True enabled=False", menu);
                Assert.Contains("\"Risk register\" visible=True enabled=False", menu);
                // The click puts a visible copy of the hidden template, named from the report's
                // name column, in front with B1 active. The template stays hidden and the book
                // still counts as saved.
                host.Run("click " + MenuItem(menu, "Status of M (Column M)"));

                var wb = host.App.ActiveWorkbook;
                var report = Sheet(host, "Status M");
                Assert.Equal("Status M", ((Excel._Worksheet)wb.ActiveSheet).Name);
                Assert.Equal("B1", ((Excel.Range)host.App.ActiveCell).get_Address(false, false));
                Assert.Equal("Yes\t1\nNo\t0\n", host.Run("show 'Status M'!A6:B7"));
                Assert.Equal(Excel.XlSheetVisibility.xlSheetHidden, Sheet(host, "status_m").Visible);
                Assert.True(wb.Saved);

                var shape = report.Shapes.Item(1);
                Assert.Equal(300f, shape.Width);
                Excel.Series series = shape.Chart.SeriesCollection(1);
                // The series draws its name, categories and values from the shown copy's cells,
                // not the template's.
                Assert.Equal("=SERIES('Status M'!B4,'Status M'!A6:A7,'Status M'!B6:B7,1)", series.Formula);
                Assert.Equal("['Status M'!A6:A7]", series.DataLabels().Format.TextFrame2.TextRange.Text);
                Assert.Equal(0x00FF00, series.Points(1).Format.Fill.ForeColor.RGB);
                Assert.Equal(0x0000FF, series.Points(2).Format.Fill.ForeColor.RGB);

                // The shown copy calculates while it is active; going back to Assessment removes it.
                host.Run("sheet Choice Lists");
                Assert.False(report.EnableCalculation);
                host.Run("sheet Status M");
                Assert.True(report.EnableCalculation);
                host.Run("sheet Assessment");
                // Pump(300) gives the copy time to be removed after leaving it, and Saved is still
                // true afterward.
                AddinTestEnv.Pump(300);
                Assert.DoesNotContain("Status M", SheetNames(host));
                Assert.True(wb.Saved);
            });
        }

        [Fact]
        public void RiskRegisterReportListsTheAssessmentRowsOfItsTemplateLevels()
        {
            AddinTestEnv.WithHost(new[] { ReportsBook() }, host =>
            {
                AddinTestEnv.Pump();
                var menu = host.Run("menu " + StatusMenu);
                host.Run("click " + MenuItem(menu, "ControlSCAN gaps"));
                // The "#3" row takes H of the level-3 rows, "#4" I and AS of the level-4 rows.
                Assert.Equal("\tPayroll\t\t\n\t\tFraud\tHigh\n\t\tError\tHigh\n\t\t\t\n", host.Run("show Analysis!A4:D7").Replace("1\t", "\t"));
            });
        }

        [Fact]
        public void ATemplateFromColumnBFiltersItsRowsByTheIndexesOfItsDataList()
        {
            var book = ReportsBook(wb =>
            {
                wb.Worksheet("Assessment").Cell("AS14").Value = "Very High";
                var register = wb.Worksheet("controlscan_gap");
                // A column inserted before A shifts the headings right by one, so the AS heading
                // sits in E3, which the loop then overwrites.
                register.Column(1).InsertColumnsBefore(1);
            });
            AddinTestEnv.WithHost(new[] { book }, host =>
            {
                AddinTestEnv.Pump();
                // The level-4 rows whose AS is the list's fifth and last entry, "Very High"; then
                // the same with an empty sixth entry named as well.
                foreach (var data in new[] { "A2:A6", "A2:A7" })
                {
                    // The heading gains a data range and fo='index:5,6', keeping rows whose AS is
                    // at those positions in the range. Either way Error, now Very High and fifth
                    // in the list, is kept, while Fraud, High and fourth, drops out.
                    Sheet(host, "controlscan_gap").Range["E3"].Value = "AS [data='ProgramData!" + data + "', fo='index:5,6']";
                    var menu = host.Run("menu " + StatusMenu);
                    host.Run("click " + MenuItem(menu, "ControlSCAN gaps"));
                    Assert.Equal("\t\tPayroll\t\t\n\t\t\tError\tVery High\n\t\t\t\t\n", host.Run("show Analysis!A4:E6").Replace("1\t", "\t"));
                    // Leaving the report removes the shown Analysis copy, so the second pass
                    // creates it again.
                    host.Run("sheet Assessment");
                    AddinTestEnv.Pump(300);
                }
            });
        }

        [Fact]
        public void ATemplateWithANumberInColumnAListsTheRowsAsWell()
        {
            // A4 = 7 gives the template a fourth row, so the listed rows start one row lower, at
            // row 5.
            AddinTestEnv.WithHost(new[] { ReportsBook(wb => wb.Worksheet("controlscan_gap").Cell("A4").Value = 7) }, host =>
            {
                AddinTestEnv.Pump();
                host.Run("click " + MenuItem(host.Run("menu " + StatusMenu), "ControlSCAN gaps"));
                // the rows follow the template's last row
                Assert.Equal("\tPayroll\t\t\n\t\tFraud\tHigh\n", host.Run("show Analysis!A5:D6").Replace("1\t", "\t"));
            });
        }

        [Fact]
        public void HeatmapCountsTheRisksByImpactAndLikelihoodAndFollowsTheTier()
        {
            AddinTestEnv.WithHost(new[] { ReportsBook() }, host =>
            {
                AddinTestEnv.Pump();
                // Basic does not allow the Heatmap: a double-click on AU4 does not open it.
                Assert.Equal("", host.Run("dblclick AU4"));
                Assert.DoesNotContain("Heatmap (1)", SheetNames(host));

                var wb = host.App.ActiveWorkbook;
                // AT14 becomes Rare so that the two High risks fall in different likelihood
                // columns.
                Sheet(host, "Assessment").Range["AT14"].Value = "Rare";
                GRCTools.ReadWriteMatrix(wb, Sheet(host, "Assessment").Range["AS11:AT15"]);
                // High is impact 4 (row 6 - 4 = 2 of D5:H9); Likely is likelihood 4, Rare 1.
                Assert.Equal("\t\t\t\t\n1\t\t\t1\t\n\t\t\t\t\n\t\t\t\t\n\t\t\t\t\n", host.Run("show Heatmap!D5:H9"));
            });
        }

        [Fact]
        public void ExportWritesTheActiveSheetBesideTheWorkbook()
        {
            var file = ReportsBook();
            AddinTestEnv.WithHost(new[] { file }, host =>
            {
                AddinTestEnv.Pump();
                host.Run("click " + ExportButton);
            });
            // The export is expected beside the workbook as "Assessment RCM_" plus today's date as
            // yyyyMMdd. It is read only after WithHost has returned.
            var export = Path.Combine(Path.GetDirectoryName(file), "Assessment RCM_" + DateTime.Now.ToString("yyyyMMdd") + ".xlsx");
            using (var wb = new XLWorkbook(export))
            {
                var sheet = wb.Worksheets.Single();
                Assert.Equal("Assessment", sheet.Name);
                Assert.Equal("Acme", sheet.Cell("I2").GetString());
                Assert.Equal("High", sheet.Cell("AS13").GetString());
            }
        }

        [Fact]
        public void ImportCopiesTheReportsOfAnotherAssessmentAndSaysHowMany()
        {
            var other = ReportsBook(wb =>
            {
                var c = wb.Worksheet("Choice Lists");
                // The other book adds a status_n report and changes status_m's B1, so the import
                // both adds and replaces a template.
                c.Cell("AX6").Value = "status_n"; c.Cell("AY6").Value = "Status N"; c.Cell("AZ6").Value = "Status of N";
                wb.AddWorksheet("status_n").Cell("B1").Value = "Status N";
                wb.Worksheet("status_m").Cell("B1").Value = "Status M, new";
            });
            // this workbook's own report, which the other lacks
            var book = ReportsBook(wb =>
            {
                var c = wb.Worksheet("Choice Lists");
                c.Cell("AX6").Value = "status_q"; c.Cell("AY6").Value = "Status Q"; c.Cell("AZ6").Value = "Status of Q";
                wb.AddWorksheet("status_q").Cell("B1").Value = "Status Q";
            });
            AddinTestEnv.WithHost(new[] { book }, host =>
            {
                AddinTestEnv.Pump();
                var messages = ChoosingFile(other, () => host.Run("click " + ImportButton));
                // Five reports come over: the other book's four from the base table plus status_n.
                Assert.Equal(new[] { "5 new reports were imported. Please check and save changes." }, messages);
                // A replaced template keeps its earlier version as "<id>-old".
                Assert.Equal("Status M, new", Sheet(host, "status_m").Range["B1"].Value);
                Assert.Equal("Status M", Sheet(host, "status_m-old").Range["B1"].Value);
                Assert.Equal("Status N", Sheet(host, "status_n").Range["B1"].Value);
                // This book's own status_q stays in row 6, and status_n is appended after it.
                Assert.Equal("status_q\tStatus Q\tStatus of Q\nstatus_n\tStatus N\tStatus of N\n", host.Run("show 'Choice Lists'!AX6:AZ7"));
                var menu = host.Run("menu " + StatusMenu);
                Assert.Contains("\"Status of Q\"", menu);
                Assert.Contains("\"Status of N\"", menu);
                // Only one workbook remains open once the import ends.
                Assert.Single(host.App.Workbooks.Cast<Excel._Workbook>());
            });
        }

        [Fact]
        public void ImportLogsTheFormulaUpdateThatFailed()
        {
            // Matching log lines are counted before and after, so lines left by earlier runs do
            // not matter.
            var logs = Path.Combine(GRCTools.GetUserDataLocation("GRC Playbook Limited", "Assessment Runtime Engine"), "Logs");
            int Logged() => Directory.Exists(logs) ? Directory.GetFiles(logs).SelectMany(File.ReadAllLines).Count(l => l.Contains("UpdateSharedFormulasAll error")) : 0;
            int before = Logged();
            // the books have no macros, so the update fails
            AddinTestEnv.WithHost(new[] { ReportsBook() }, host => ChoosingFile(ReportsBook(), () => host.Run("click " + ImportButton)));
            Assert.True(Logged() > before);
        }

        [Fact]
        public void StatusMenuListsTheReportsOfTheActiveBookAfterTwoOpens()
        {
            var first = ReportsBook();
            // The second book's report table has status_n in row 2 instead of status_m.
            var second = AddinTestEnv.AssessmentBook("RBA", edit: wb =>
            {
                var c = wb.Worksheet("Choice Lists");
                c.Cell("AX2").Value = "status_n"; c.Cell("AY2").Value = "Status N"; c.Cell("AZ2").Value = "Status of N";
            });
            AddinTestEnv.WithHost(new[] { first, second }, host =>
            {
                // the first is active again before either is prepared
                host.Run("open " + first);
                AddinTestEnv.Pump();
                var menu = host.Run("menu " + StatusMenu);
                Assert.Contains("\"Status of M (Column M)\"", menu);
                Assert.DoesNotContain("Status of N", menu);
            });
        }

        [Fact]
        public void GlobalWritesTheLocalReportThatLaunchOpensInGlobalReportApp()
        {
            var file = ReportsBook();
            var folder = Path.Combine(Path.GetDirectoryName(file), "Local Reports");
            AddinTestEnv.WithHost(new[] { file }, host =>
            {
                AddinTestEnv.Pump();
                host.Run("click " + GlobalButton);
                // The local report is written to Local Reports beside the workbook, with the tier
                // T1 and the header fields in its name.
                using (var local = new XLWorkbook(Path.Combine(folder, "PB_T1_Acme_France, Paris, HR.xlsx")))
                {
                    // Basic: the reports it allows, and the header with the mode on the first sheet.
                    Assert.Equal(new[] { "Sheet1", "Status M", "Analysis" }, local.Worksheets.Select(w => w.Name));
                    Assert.Equal("Payroll", local.Worksheet("Analysis").Cell("B4").GetString());
                    // the report's counts, though the local report has no Assessment sheet
                    Assert.Equal(new[] { 1.0, 0.0 }, new[] { "B6", "B7" }.Select(c => local.Worksheet("Status M").Cell(c).GetDouble()));
                    Assert.Equal("Acme", local.Worksheet("Sheet1").Cell("C2").GetString());
                    Assert.Equal("Mode:", local.Worksheet("Sheet1").Cell("B4").GetString());
                }
                Assert.Single(host.App.Workbooks.Cast<Excel._Workbook>());

                // Launch: the program from the add-in's folder, on that folder, for type T1.
                var before = Process.GetProcesses().Select(p => p.Id).ToList();
                host.Run("click " + LaunchButton);
                // What the started program got: its command line, once the new process runs it.
                string[] CommandLine(Process p) { try { return File.ReadAllText("/proc/" + p.Id + "/cmdline").Split('\0'); } catch (IOException) { return new string[0]; } }
                Process launched = null;
                // Polls up to 100 times, 50 ms apart, for a new process whose arguments include
                // the folder with its spaces written as &nbsp;.
                for (int i = 0; i < 100 && launched == null; i++, System.Threading.Thread.Sleep(50))
                    launched = Process.GetProcesses().Where(p => !before.Contains(p.Id))
                        .FirstOrDefault(p => CommandLine(p).Contains(folder.Replace(" ", "&nbsp;")));
                Assert.NotNull(launched);
                try
                {
                    var args = CommandLine(launched);
                    var exe = Array.FindIndex(args, x => x.EndsWith("GlobalReportApp.exe"));
                    Assert.Equal(Path.Combine(Path.GetDirectoryName(typeof(AddinModule).Assembly.Location), "GlobalReportApp.exe"), args[exe]);
                    // After the program path come the folder, "0" and the type T1.
                    Assert.Equal(new[] { folder.Replace(" ", "&nbsp;"), "0", "T1" }, args.Skip(exe + 1).Take(3));
                }
                finally { launched.Kill(); }
            });
        }

        [Fact]
        public void GlobalForAnotherTierHasTheHeatmapAndAHeaderWithoutEntityWritesNothing()
        {
            var file = ReportsBook();
            var folder = Path.Combine(Path.GetDirectoryName(file), "Local Reports");
            // The second book has an empty I2, and the test treats the active book as this one.
            AddinTestEnv.WithHost(new[] { file, ReportsBook(wb => wb.Worksheet("Assessment").Cell("I2").Value = "") }, host =>
            {
                AddinTestEnv.Pump();
                // No entity: the message, and nothing is written.
                var noEntity = host.App.ActiveWorkbook;
                var message = AddinTestEnv.AnswerDialogs(() => host.Run("click " + GlobalButton), "OK");
                Assert.Contains("Entity and Location must be completed", message);
                Assert.False(Directory.Exists(Path.Combine(noEntity.Path, "Local Reports")));

                var wb = host.App.Workbooks.Cast<Excel._Workbook>().First(b => b.FullName == file);
                var reports = GRCTools.GetReportsList((Excel._Worksheet)wb.Worksheets["Choice Lists"]);
                // Every report allowed under Standard is enabled, then CreateGlobal is called
                // directly for the first book.
                reports.ForEach(r => r.Enabled = GRCTools.IsReportLimited(r.ID, "Standard"));
                GRCTools.CreateGlobal(wb, reports);
            });
            using (var local = new XLWorkbook(Path.Combine(folder, "PB_T1_Acme_France, Paris, HR.xlsx")))
            {
                Assert.Equal(new[] { "Sheet1", "Status M", "Analysis", "Heatmap", "Risk Register" }, local.Worksheets.Select(w => w.Name));
                // G6 counts both High risks, since AT14 is still Likely in this book.
                Assert.Equal(2, local.Worksheet("Heatmap").Cell("G6").GetDouble());
            }
        }

        [Fact]
        public void ReportRules()
        {
            // The report table: rows without id or name are left out; "(Column X)" names the
            // row-8 cell that opens the report.
            AddinTestEnv.WithHost(new[] { ReportsBook(wb => wb.Worksheet("Choice Lists").Cell("AY3").Value = "") }, host =>
            {
                // With AY3 emptied, controlscan_gap drops out. status_m's "(Column M)" gives
                // column 13, and Heatmap, which names no column, gets -1.
                var list = GRCTools.GetReportsList(Sheet(host, "Choice Lists"));
                Assert.Equal(new[] { "status_m", "Heatmap", "riskregister" }, list.Select(r => r.ID));
                Assert.Equal(13, list[0].Column);
                Assert.Equal(-1, list[1].Column);
                Assert.Empty(GRCTools.GetReportsList(Sheet(host, "Assessment")));

                var header = GRCTools.GetHeader(host.App.ActiveWorkbook);
                Assert.True(GRCTools.validateHeader(header));
                Assert.Equal(Path.Combine(host.App.ActiveWorkbook.Path, "Local Reports", "PB_T1_Acme_France, Paris, HR.xlsx"),
                    GRCTools.GetLocalReportFileName(host.App.ActiveWorkbook, header, false));
                // A location with only one part fails validation and shows a message.
                header["Location:"] = "France";
                Assert.Contains("requires three (3) pieces", AddinTestEnv.AnswerDialogs(() => Assert.False(GRCTools.validateHeader(header)), "OK"));
                // With #7 null, the name's type becomes T0, and only the single location part
                // follows the entity.
                header["#7"] = null;
                Assert.EndsWith("PB_T0_Acme_France.xlsx", GRCTools.GetLocalReportFileName(host.App.ActiveWorkbook, header, false));
            });

            // The tiers: Premium everything, Standard adds the heatmap and risk register, Basic
            // has the ControlSCAN and status M-R reports.
            string[] ids = { "riskregister", "Heatmap", "controlscan_gap", "status_m", "rcm", "status_bp" };
            // IsReportLimited returns true where the tier allows the report; rcm and status_bp
            // pass only under Premium.
            Assert.Equal(new[] { true, true, true, true, true, true }, ids.Select(id => GRCTools.IsReportLimited(id, "Premium")));
            Assert.Equal(new[] { true, true, true, true, false, false }, ids.Select(id => GRCTools.IsReportLimited(id, "Standard")));
            Assert.Equal(new[] { false, false, true, true, false, false }, ids.Select(id => GRCTools.IsReportLimited(id, "Basic")));
        }
    }
}
