/*
 * Tests report generation end to end. LocalReports writes a folder of local-report workbooks with
 * ClosedXML, and MainForm is started on it through TestEnv.RunUi. Tag then ticks rows in the
 * form's private data table, and GenerateReport is called. The tests open the workbook saved in
 * the "Global Report" folder beside the reports folder and check its summed Heatmap, its Analysis
 * layout and the returned message. Other tests check the refusals, which must leave no output
 * folder, and the text the About box shows.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using Xunit;

namespace SelteTra.Tests
{
    public class GenerateTests
    {
        /// <summary>
        /// A local report as the add-in's Global button writes it: its Analysis rows from row 3 and
        /// its Heatmap counts in D5:H9.
        /// </summary>
        static void WriteLocalReport(string dir, string name, int seed)
        {
            using (var wb = new XLWorkbook())
            {
                var analysis = wb.AddWorksheet("Analysis");
                analysis.Cell(1, 1).Value = "Analysis";
                analysis.Cell(3, 1).Value = "Risk " + seed;
                // Column B carries seed and seed * 10, so seed 2's Control row holds 20, which the
                // merge test reads back as a number.
                analysis.Cell(3, 2).Value = seed;
                analysis.Cell(4, 1).Value = "Control " + seed;
                analysis.Cell(4, 2).Value = seed * 10;
                var heatmap = wb.AddWorksheet("Heatmap");
                // Each Heatmap cell holds seed + row + column, so D5 of seed 1 is 1 + 5 + 4 = 10;
                // merging seeds 1 and 2 gives 1 + 2 + 2 * (row + column).
                for (int r = 5; r <= 9; r++)
                    for (int c = 4; c <= 8; c++) heatmap.Cell(r, c).Value = seed + r + c;
                wb.SaveAs(Path.Combine(dir, name + ".xlsx"));
            }
        }

        /// <summary>
        /// Three reports named playbookID_type_entity_country,city,division: two of type T1 and one
        /// of T2, so there is a second type to mix in. The returned "Local Reports" folder's parent
        /// is where the tests look for the "Global Report" folder.
        /// </summary>
        static string LocalReports()
        {
            var dir = Path.Combine(TestEnv.NewFolder("book"), "Local Reports");
            Directory.CreateDirectory(dir);
            WriteLocalReport(dir, "PB1_T1_Acme_France,Paris,HR", 1);
            WriteLocalReport(dir, "PB2_T1_Beta_UK,London,IT", 2);
            WriteLocalReport(dir, "PB3_T2_Gamma_Italy,Rome,Ops", 3);
            return dir;
        }

        static void Tag(MainForm form, params string[] ids)
        {
            // Each row is set to true only when its id is listed and to false otherwise, so every
            // call replaces the previous tagging rather than adding to it.
            foreach (DataRow row in TestEnv.Field<DataTable>(form, "table").Rows)
                row["selected"] = ids.Contains((string)row["playbookID"]);
        }

        /// <summary>
        /// Starts the program on dir for type T1, tags PB1 and PB2 and generates; the message shown.
        /// </summary>
        static string GeneratePB1AndPB2(string dir)
        {
            // The message is set inside the lambda passed to RunUi and returned from here once
            // RunUi has finished.
            string message = null;
            TestEnv.RunUi(() =>
            {
                var form = MainForm.Show(dir, IntPtr.Zero, "T1");
                Tag(form, "PB1", "PB2");
                message = form.GenerateReport();
                form.Close();
            });
            return message;
        }

        [Fact]
        public void GenerateMergesTheTaggedReportsIntoTheGlobalReport()
        {
            var dir = LocalReports();
            string message = GeneratePB1AndPB2(dir);
            // Single() makes the test fail unless exactly one GlobalReportT1-*.xlsx file was
            // written for the T1 run.
            var saved = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(dir), "Global Report"), "GlobalReportT1-*.xlsx").Single();
            Assert.Equal(string.Format(Strings.GlobalReportSaved, saved), message);
            // Opens the saved file with the Open XML SDK to check the part path of its workbook
            // inside the package.
            using (var package = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(saved, false))
                Assert.Equal("/xl/workbook.xml", package.WorkbookPart.Uri.ToString());
            using (var wb = new XLWorkbook(saved))
            {
                var heatmap = wb.Worksheet("Heatmap");
                // With seeds 1 and 2, D5 is (1+5+4) + (2+5+4) = 21 = 1 + 2 + 2*9, and H9 is
                // (1+9+8) + (2+9+8) = 39 = 1 + 2 + 2*17.
                Assert.Equal(1 + 2 + 2 * (5 + 4), heatmap.Cell(5, 4).GetDouble());
                Assert.Equal(1 + 2 + 2 * (9 + 8), heatmap.Cell(9, 8).GetDouble());
                var analysis = wb.Worksheet("Analysis");
                string Text(int r, int c) => analysis.Cell(r, c).GetString();
                // each report: its criteria row, the template's row, then its copied rows
                Assert.Equal(new[] { "PB1", "T1", "Acme", "France", "Paris", "HR" }, Enumerable.Range(1, 6).Select(c => Text(2, c)));
                Assert.Equal(new[] { "Risk 1", "Control 1" }, new[] { Text(4, 1), Text(5, 1) });
                Assert.Equal(new[] { "PB2", "T1", "Beta", "UK", "London", "IT" }, Enumerable.Range(1, 6).Select(c => Text(6, c)));
                Assert.Equal(new[] { "Risk 2", "Control 2" }, new[] { Text(8, 1), Text(9, 1) });
                // B9 is PB2's Control row: seed 2 times 10.
                Assert.Equal(20, analysis.Cell(9, 2).GetDouble());
                Assert.DoesNotContain(analysis.CellsUsed(), c => c.GetString().StartsWith("##"));
            }
        }

        [Fact]
        public void GenerateSumsCountsBeyondTheIntegerRange()
        {
            var dir = LocalReports();
            foreach (var name in new[] { "PB1_T1_Acme_France,Paris,HR", "PB2_T1_Beta_UK,London,IT" })
                using (var wb = new XLWorkbook(Path.Combine(dir, name + ".xlsx")))
                {
                    // Two billion in each report sums to four billion, above int.MaxValue
                    // (2,147,483,647), so the sum must not be kept in a 32-bit integer for this to
                    // pass.
                    wb.Worksheet("Heatmap").Cell(5, 4).Value = 2000000000;
                    wb.Save();
                }
            GeneratePB1AndPB2(dir);
            var saved = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(dir), "Global Report"), "GlobalReportT1-*.xlsx").Single();
            using (var wb = new XLWorkbook(saved))
                Assert.Equal(4000000000d, wb.Worksheet("Heatmap").Cell(5, 4).GetDouble());
        }

        [Fact]
        public void GenerateSavesBesideAnEarlierNumberedReportOfTheSameMinute()
        {
            var dir = LocalReports();
            var globalDir = Path.Combine(Path.GetDirectoryName(dir), "Global Report");
            Directory.CreateDirectory(globalDir);
            // this minute's report and its second copy (the first copy was deleted); the next minute's too
            var earlier = new[] { DateTime.Now, DateTime.Now.AddMinutes(1) }
                .Select(t => "GlobalReportT1-" + t.ToString("yyyy-MM-ddTHH-mm"))
                .SelectMany(name => new[] { name + ".xlsx", name + " (2).xlsx" }).ToArray();
            foreach (var name in earlier) File.WriteAllText(Path.Combine(globalDir, name), "earlier");
            string message = GeneratePB1AndPB2(dir);
            // None of the existing files may be overwritten; each must still hold the text
            // "earlier".
            Assert.All(earlier, name => Assert.Equal("earlier", File.ReadAllText(Path.Combine(globalDir, name))));
            // The one file that was not there before is the saved report, and the message must
            // name it.
            var saved = Directory.GetFiles(globalDir).Except(earlier.Select(name => Path.Combine(globalDir, name))).Single();
            Assert.Equal(string.Format(Strings.GlobalReportSaved, saved), message);
        }

        [Fact]
        public void GenerateRefusesNoTagsMixedTypesAndAMissingTemplate()
        {
            var dir = LocalReports();
            WriteLocalReport(dir, "PB4_T9_Delta_Spain,Madrid,HR", 4);
            TestEnv.RunUi(() =>
            {
                var form = MainForm.Show(dir, IntPtr.Zero, "T1");
                // Nothing is tagged yet, so the first call is refused.
                Assert.Equal(Strings.NoReportTagged, form.GenerateReport());
                Tag(form, "PB1", "PB3");
                // PB1 is T1 and PB3 is T2, so the tagged set mixes two types.
                Assert.Equal(Strings.OnlyOnePlaybookTypeMaybeProcessed, form.GenerateReport());
                TestEnv.Field<ComboBox>(form, "comboType").SelectedItem = "T9";
                Tag(form, "PB4");
                // The template name is built from the chosen type, so T9 gives
                // global-report-T9.xltx, which does not exist.
                Assert.Equal(string.Format(Strings.TemplateNotFound, "global-report-T9.xltx"), form.GenerateReport());
                form.Close();
            });
            // None of the three refusals may create the output folder.
            Assert.False(Directory.Exists(Path.Combine(Path.GetDirectoryName(dir), "Global Report")));
        }

        [Fact]
        public void AboutShowsProductVersionAndThisYearsCopyright()
        {
            TestEnv.RunUi(() =>
            {
                using (var about = new AboutBox(null))
                {
                    about.SetAboutText(Strings.AboutText);
                    Assert.Contains("Global Report Application", TestEnv.Field<RichTextBox>(about, "labelProductName").Text);
                    Assert.Contains(typeof(MainForm).Assembly.GetName().Version.ToString(), TestEnv.Field<RichTextBox>(about, "labelVersion").Text);
                    Assert.Contains(DateTime.Now.Year.ToString(), TestEnv.Field<TextBox>(about, "labelCopyright").Text);
                    Assert.Equal(Strings.AboutText, TestEnv.Field<RichTextBox>(about, "richTextAbout").Text);
                }
            });
        }
    }
}
