/*
 * Drives the add-in through the example host, and through a bare Excel.Application, to check how
 * it starts and how it handles workbooks. The tests cover which ribbon tab shows for which book,
 * preparation of books open before connecting, refusal of Excel 2007, recognition and renaming of
 * a legacy main sheet, the version and integrity checks, the save prompt on close, the about box
 * and log flushing on quit. AddinTestEnv builds the books with ClosedXML and answers dialogs with
 * timers on the host thread, so a stray prompt fails a test instead of hanging it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace SelteTra.Tests
{
    public class AddinStartTests
    {
        /// <summary>
        /// Reads the host's ribbon dump line by line and looks for a Tab line whose quoted caption
        /// is followed by visible=True.
        /// </summary>
        static bool TabVisible(ExcelHost.Host host, string caption) =>
            host.Run("ribbon").Split('\n').Any(l => l.StartsWith("Tab ") && l.Contains("\"" + caption + "\" visible=True"));

        /// <summary>
        /// Item rows whose levels in A pass the row check (each level above 5 has a child one level down).
        /// </summary>
        static void ItemRows(XLWorkbook wb, params int[] levels)
        {
            var sheet = wb.Worksheet("Assessment");
            // Levels go into column A from row 10 down, overwriting the two levels AssessmentBook
            // seeds in rows 10 and 11.
            for (int i = 0; i < levels.Length; i++) sheet.Cell(10 + i, 1).Value = levels[i];
            // ClosedXML stores this flag in its own value type; tests that need Excel's vt:i4 form
            // pass the saved file through WholeNumberIntegrityFlag.
            wb.CustomProperties.Add("IntegrityFlag", 1);
        }

        /// <summary>
        /// The book with its IntegrityFlag a whole number as Excel stores it (vt:i4), which ClosedXML does not write.
        /// </summary>
        static string WholeNumberIntegrityFlag(string file, int flag)
        {
            // The package is opened for editing, and disposing it at the end of the using block
            // writes the change back, so the returned path already holds the rewritten flag.
            using (var doc = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(file, true))
            {
                // First throws if the property is missing, so the book must already carry
                // IntegrityFlag, as ItemRows adds it.
                var prop = doc.CustomFilePropertiesPart.Properties.Elements<DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty>().First(p => p.Name == "IntegrityFlag");
                // The old value element is removed before the vt:i4 child is set, so the property
                // ends with a single value.
                prop.RemoveAllChildren();
                prop.VTInt32 = new DocumentFormat.OpenXml.VariantTypes.VTInt32(flag.ToString());
            }
            return file;
        }

        [Fact]
        public void AssessmentTabShowsOnlyForAnAssessmentWorkbook()
        {
            AddinTestEnv.WithHost(new[] { AddinTestEnv.AssessmentBook() }, host =>
            {
                // The assessment book shows the Assessment tab and hides Insert; once a plain book
                // is opened and active, the two swap.
                Assert.True(TabVisible(host, "Assessment"));
                Assert.False(TabVisible(host, "Insert"));
                host.App.Workbooks.Open(AddinTestEnv.PlainBook());
                Assert.False(TabVisible(host, "Assessment"));
                Assert.True(TabVisible(host, "Insert"));
            });
        }

        [Fact]
        public void AssessmentsOpenBeforeTheStartArePreparedAsOnOpen()
        {
            // the second, not active, was saved in a mode above Basic
            var second = AddinTestEnv.AssessmentBook("RBA", edit: wb => wb.Worksheet("ProgramData").Cell("B1").Value = "Risk and Control Matrix Assessment");
            var file = AddinTestEnv.AssessmentBook();
            AddinTestEnv.RunUi(() =>
            {
                // Clears the cached tier so that connecting below has to decide it again.
                typeof(ModeView).GetProperty("LimitedVersion").SetValue(ModeView.Instance, null);
                var app = new Excel.Application();
                app.Workbooks.Open(second);
                app.Workbooks.Open(file);
                var module = new AddinModule();
                // Both books are open before the module connects, so it must prepare books for
                // which it never received an open event.
                module.ConnectToHost(app);
                // Lets the callbacks the add-in posts while connecting run before anything is
                // checked.
                AddinTestEnv.Pump();
                // the licence is refused, so the tier is Basic
                Assert.Equal("Basic", ModeView.Instance.LimitedVersion);
                // RCM is the type AssessmentBook stamps by default, and its worksheet events must
                // be wired.
                Assert.True(module.GetWorksheetEvents("RCM").IsConnected);
                // the second's mode is refused: it is in Basic's mode
                app.Workbooks.Open(second);
                Assert.Equal("Mode: ControlSCAN (Gap Analysis)", ((Excel._Worksheet)app.ActiveSheet).Range["O9"].Value);
                module.DisconnectFromHost();
            });
        }

        [Fact]
        public void Excel2007GetsTheMessageAndNoComponents()
        {
            AddinTestEnv.RunUi(() =>
            {
                var module = new AddinModule();
                // The second argument is the host version given to the add-in; with this value it
                // shows the refusal, which is answered OK, and builds no ribbon tabs.
                var text = AddinTestEnv.AnswerDialog("OK", () => module.ConnectToHost(new Excel.Application(), 12));
                Assert.Contains("does not support Excel 2007", text);
                Assert.Empty(module.RibbonTabs);
                module.DisconnectFromHost();
            });
        }

        [Fact]
        public void OpeningRecognisesTheTypeAndRenamesTheOldMainSheet()
        {
            // The book is typed ARQ and its main sheet carries the name the add-in renames to
            // Assessment on open.
            var legacy = AddinTestEnv.AssessmentBook("ARQ", edit: wb => wb.Worksheet("Assessment").Name = "GRC Playbook");
            AddinTestEnv.WithHost(new[] { legacy }, host =>
            {
                var wb = host.App.ActiveWorkbook;
                // The stored ARQ reads back as DRQ, and DRQ's worksheet events are the ones
                // connected.
                Assert.Equal("DRQ", GRCTools.GetPlaybookType(wb));
                Assert.True(ExcelHelper.IsSheetExists(wb, "Assessment"));
                Assert.True(host.Module.GetWorksheetEvents("DRQ").IsConnected);
                host.App.Workbooks.Open(AddinTestEnv.PlainBook());
                // A plain book has no type property, so GetPlaybookType gives null.
                Assert.Null(GRCTools.GetPlaybookType(host.App.ActiveWorkbook));
            });
        }

        [Fact]
        public void AWorkbookOfAnotherVersionIsClosedWithTheMessage()
        {
            // ProgramData!A1 holds a version one above PrrogamVersion, which the add-in rejects.
            var file = AddinTestEnv.AssessmentBook(version: GRCTools.PrrogamVersion + 1);
            AddinTestEnv.WithHost(new string[0], host =>
            {
                host.App.Workbooks.Open(file);
                // The dialogs come up while the thread is pumped, and they are answered No and
                // then OK in turn; afterwards no workbook is left open.
                var text = AddinTestEnv.AnswerDialogs(() => AddinTestEnv.Pump(2500), "No", "OK");
                Assert.Contains("destroyed its integrity", text ?? "");
                Assert.Equal(0, host.App.Workbooks.Count);
            });
        }

        [Fact]
        public void SaveRunsTheIntegrityCheck()
        {
            // Levels 1, 2, 4 skip level 3 and fail the row check, while the good book's levels 1
            // to 5 pass; the broken book's flag is rewritten as the whole number 2.
            var broken = WholeNumberIntegrityFlag(AddinTestEnv.AssessmentBook(edit: wb => ItemRows(wb, 1, 2, 4)), 2);
            var good = AddinTestEnv.AssessmentBook(edit: wb => ItemRows(wb, 1, 2, 3, 4, 5));
            AddinTestEnv.WithHost(new[] { broken }, host =>
            {
                host.Run("type I2 Beta");
                // The refused save leaves the seeded I2 value on disk.
                var text = AddinTestEnv.AnswerDialog("OK", () => host.Run("save"));
                Assert.Contains("destroyed its integrity", text);
                Assert.Equal("Acme", new XLWorkbook(broken).Worksheet("Assessment").Cell("I2").GetString());
                // The good book is opened through the host's open command and pumped so the add-in
                // prepares it before the edit.
                host.Run("open " + good);
                AddinTestEnv.Pump();
                host.Run("type I2 Beta");
                // Saving through the ribbon's Save control writes Beta to disk, because this book
                // passes the check.
                host.Run("click " + host.Module.FindRibbonControl("Save").Id);
                Assert.Equal("Beta", new XLWorkbook(good).Worksheet("Assessment").Cell("I2").GetString());
            });
        }

        [Fact]
        public void SaveAcceptsTheColumnIndexesOfRowOne()
        {
            var file = AddinTestEnv.AssessmentBook(edit: wb =>
            {
                ItemRows(wb, 1, 2, 3, 4, 5);
                // Row 1 holds 1 to 20 across columns A to T, and the save must still pass the
                // integrity check.
                for (int c = 1; c <= 20; c++) wb.Worksheet("Assessment").Cell(1, c).Value = c;
            });
            AddinTestEnv.WithHost(new[] { file }, host =>
            {
                host.Run("type I2 Beta");
                host.Run("click " + host.Module.FindRibbonControl("Save").Id);
                Assert.Equal("Beta", new XLWorkbook(file).Worksheet("Assessment").Cell("I2").GetString());
            });
        }

        [Fact]
        public void PrintPreviewLeavesTheEditsToSaveOnClose()
        {
            AddinTestEnv.WithHost(new[] { AddinTestEnv.AssessmentBook() }, host =>
            {
                AddinTestEnv.Pump();
                host.Run("type I2 Beta");
                // Clicks a ribbon button by its id; closing afterwards still asks to save, so the
                // click left the edit unsaved.
                host.Run("click adxRibbonButton_27cef839c28849de81be3414d76ef869");
                Assert.Contains("save your Assessment", AddinTestEnv.AnswerDialog("No", () => host.Run("close")));
            });
        }

        [Fact]
        public void CloseAsksYesNoOrCancel()
        {
            var file = AddinTestEnv.AssessmentBook();
            AddinTestEnv.WithHost(new[] { file }, host =>
            {
                AddinTestEnv.Pump();
                host.Run("type I2 Beta");
                // Cancel keeps the book open; No then closes it without writing, so the file keeps
                // its seeded I2.
                Assert.Contains("save your Assessment", AddinTestEnv.AnswerDialog("Cancel", () => host.Run("close")));
                Assert.Equal(1, host.App.Workbooks.Count);
                AddinTestEnv.AnswerDialog("No", () => host.Run("close"));
                Assert.Equal(0, host.App.Workbooks.Count);
                Assert.Equal("Acme", new XLWorkbook(file).Worksheet("Assessment").Cell("I2").GetString());
                host.Run("open " + file);
                AddinTestEnv.Pump();
                host.Run("type I2 Gamma");
                AddinTestEnv.AnswerDialog("Yes", () => host.Run("close"));
                // Pumping gives the add-in time to finish the save and close that Yes starts
                // before the file is read.
                AddinTestEnv.Pump();
                Assert.Equal(0, host.App.Workbooks.Count);
                Assert.Equal("Gamma", new XLWorkbook(file).Worksheet("Assessment").Cell("I2").GetString());
            });
        }

        [Fact]
        public void AboutShowsTheAddinsAboutBox()
        {
            AddinTestEnv.WithHost(new[] { AddinTestEnv.AssessmentBook() }, host =>
            {
                var about = host.Module.FindRibbonControl("About").Id;
                var text = AddinTestEnv.AnswerDialog("OK", () => host.Run("click " + about));
                // The about box text must contain the current year.
                Assert.Contains(DateTime.Now.Year.ToString(), text);
            });
        }

        [Fact]
        public void QuitFlushesTheLog()
        {
            // The log folder sits under the add-in's user-data location.
            var logs = Path.Combine(GRCTools.GetUserDataLocation("GRC Playbook Limited", "Assessment Runtime Engine"), "Logs");
            // The existing log length is taken first, so the check looks for growth rather than
            // leftover text.
            var before = Directory.Exists(logs) ? Directory.GetFiles(logs).Select(File.ReadAllText).Sum(t => t.Length) : 0;
            AddinTestEnv.WithHost(new[] { AddinTestEnv.AssessmentBook() }, host => host.Run("quit"));
            var text = string.Join("", Directory.GetFiles(logs).Select(File.ReadAllText));
            // After quit the logs are longer and contain BeginShutdown, so the shutdown entry
            // reached disk before the host ended.
            Assert.True(text.Length > before);
            Assert.Contains("BeginShutdown", text);
        }
    }
}
