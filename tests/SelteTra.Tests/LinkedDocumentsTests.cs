/*
 * Drives the add-in inside a test Excel host to check linked documents. Books are built with a
 * link table in ProgramData: a row formula in G, the file name in H and the link id in I, from row
 * 3. When links are given, the book also gets a zip archive named after it, holding the files with
 * their ids as entry comments. Each test opens the book through AddinTestEnv.WithHost and shows
 * the pane with a ribbon click. It answers modal dialogs from a WinForms timer so that blocking
 * calls can return, then reads results back from the zip, from the host's "show" output and from
 * the pane's list box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Ionic.Zip;
using SelteTra.Dialogs;
using Xunit;

namespace SelteTra.Tests
{
    /// <summary>
    /// Documentary evidence: the files of a row kept in "&lt;book&gt;.001.zip" and listed in the link
    /// table (ProgramData G3:I…, row formula, file name, link id), the pane that lists them.
    /// </summary>
    public class LinkedDocumentsTests
    {
        /// <summary>
        /// Ribbon control ids that host.Run("click …") acts on; Pane expects the first one to leave
        /// exactly one task pane visible.
        /// </summary>
        const string ShowLinks = "adxRibbonButton_fdea681025264b169d747a92317505ad";
        const string AddLink = "adxRibbonButton_12d684b9a309442eb7f89abaa524aa3e";

        /// <summary>
        /// Writes text into a file of the given name inside a folder from AddinTestEnv.NewFolder
        /// and returns the full path, which tests pass to the file dialog and to LinkFile.
        /// </summary>
        static string Evidence(string name, string text)
        {
            var file = Path.Combine(AddinTestEnv.NewFolder("evidence"), name);
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>
        /// An assessment whose link table (Letter mode: G3:I…) links each file to its row, the files
        /// put in the archive beside it as the add-in puts them (comment: the link id).
        /// </summary>
        static string LinkedBook(params (int row, string file)[] links)
        {
            var book = AddinTestEnv.AssessmentBook(edit: wb =>
            {
                // item rows 12 and 13 (controls, level 3) under the risk in row 11
                var sheet = wb.Worksheet("Assessment");
                sheet.Cell("A12").Value = 3; sheet.Cell("G12").Value = "Control 1";
                sheet.Cell("A13").Value = 3; sheet.Cell("G13").Value = "Control 2";
                var data = wb.Worksheet("ProgramData");
                // C1 holds the table mode; with "Letter" the table is read from G3 onward, as the
                // address checks in the last test confirm.
                data.Cell("C1").Value = "Letter";
                for (int i = 0; i < links.Length; i++)
                {
                    data.Cell(3 + i, 7).FormulaA1 = $"ROW('Assessment'!A{links[i].row})";
                    data.Cell(3 + i, 8).Value = Path.GetFileName(links[i].file);
                    data.Cell(3 + i, 9).Value = new LinkFile(new FileInfo(links[i].file)).Id;
                }
            });
            if (links.Length > 0)
                using (var zip = new ZipFile(Archive(book)))
                {
                    foreach (var file in links.Select(l => l.file).Distinct())
                        zip.AddFile(file, "").Comment = new LinkFile(new FileInfo(file)).Id;
                    zip.Save();
                }
            return book;
        }

        /// <summary>
        /// Book path without its extension plus ".001.zip": /tmp/a/Book.xlsx gives
        /// /tmp/a/Book.001.zip.
        /// </summary>
        static string Archive(string book) => Path.ChangeExtension(book, null) + ".001.zip";

        static List<string> ZipEntries(string book)
        {
            // A missing archive counts as an empty list rather than an error, so a check can run
            // before any archive exists.
            if (!File.Exists(Archive(book))) return new List<string>();
            using (var zip = ZipFile.Read(Archive(book))) return zip.Entries.Select(e => e.FileName).ToList();
        }

        /// <summary>
        /// Polls done while pumping the WinForms message queue, so work posted to this thread,
        /// including dialog timers, can run. After the deadline it checks once more and fails the
        /// test with "timed out".
        /// </summary>
        static void WaitFor(Func<bool> done, int ms = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!done() && DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(10); }
            Assert.True(done(), "timed out");
        }

        /// <summary>
        /// Single throws unless exactly one XlTaskPane form is visible and it holds exactly one
        /// LinkedDocs control, which fails the test.
        /// </summary>
        static LinkedDocs Pane() =>
            Application.OpenForms.OfType<XlTaskPane>().Single(p => ((Form)p).Visible).Controls.OfType<LinkedDocs>().Single();

        static List<string> Listed(LinkedDocs docs) => docs.listBox.Items.Cast<object>().Select(i => i.ToString()).ToList();

        /// <summary>
        /// The control itself followed by all of its descendants, depth first, so labels nested in
        /// panels of a dialog are found.
        /// </summary>
        static IEnumerable<Control> All(Control c) => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(All));

        /// <summary>
        /// Runs action while a timer answers the dialogs it opens through the host, as the user
        /// would: the file dialog gets the file, the next dialog the button. Gives that dialog's text.
        /// </summary>
        static string Answer(ExcelHost.Host host, string file, string button, Action action)
        {
            string text = null;
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // The last visible modal form is taken as the dialog to answer; a tick with none
                // open does nothing.
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                if (form == null) return;
                // The file is cleared before the host call, so it is used once and a later tick
                // answers the next dialog with the button. The choice goes through the host's
                // "file" command, not through the dialog's controls.
                if (file != null) { var path = file; file = null; host.Run("file " + path); }
                else if (button != null)
                {
                    // The text joins the form's labels and, when the form type has a private
                    // msgbox_text field, that field's value; a missing field adds nothing.
                    var msg = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    text = string.Join("\n", All(form).Where(c => c is Label).Select(c => c.Text)) + msg?.GetValue(form);
                    var press = button; button = null;
                    host.Run("answer " + press);
                }
            };
            timer.Start();
            try
            {
                action();
                // The wait ends only once both answers have been given. Action must therefore open
                // one dialog per non-null answer, or WaitFor fails after 5 seconds.
                WaitFor(() => file == null && button == null);
            }
            finally { timer.Stop(); timer.Dispose(); }
            return text;
        }

        [Fact]
        public void AddLinkPutsTheFileInTheArchiveAndTheTableAndThePaneListsIt()
        {
            var book = LinkedBook();
            var file = Evidence("evidence.txt", "signed minutes");
            AddinTestEnv.WithHost(new[] { book }, host =>
            {
                // A10 is the row the new link should get, shown as "10" in G3.
                host.Run("select A10");
                host.Run("click " + ShowLinks);
                var docs = Pane();
                Answer(host, file, null, () => host.Run("click " + AddLink));
                WaitFor(() => Listed(docs).Contains("evidence.txt"));
                Assert.Equal(new[] { "evidence.txt" }, ZipEntries(book));
                // The host shows a range row by row, with cells separated by tabs and each row
                // ended by a newline.
                Assert.Equal("10\tevidence.txt\t" + new LinkFile(new FileInfo(file)).Id + "\n", host.Run("show ProgramData!G3:I3"));

                // Adding the same file again is refused: the message says it has already been
                // added, and table row 4 stays empty.
                var text = Answer(host, file, "OK", () => docs.btnAdd.PerformClick());
                Assert.Contains("already been added", text);
                Assert.Equal("\t\t\n", host.Run("show ProgramData!G4:I4"));

                // Selecting row 11 empties the list, since the pane follows the selected row. Show
                // All brings the link back, and selecting that entry moves the active cell to row
                // 10.
                host.Run("select A11");
                WaitFor(() => Listed(docs).Count == 0);
                docs.cbShowAll.Checked = true;
                Assert.Equal(new[] { "evidence.txt" }, Listed(docs));
                docs.listBox.SelectedIndex = 0;
                Assert.Equal(10, host.App.ActiveCell.Row);
            });
        }

        [Fact]
        public void AfterLinkingAnOpenRiskProfileTheAssessmentSheetStillReacts()
        {
            var profile = RiskProfileTests.RiskProfileBook();
            AddinTestEnv.WithHost(new[] { profile, LinkedBook() }, host =>
            {
                host.Run("select A10");
                host.Run("click " + ShowLinks);
                var docs = Pane();
                // The risk profile workbook, already open in the host, is the file chosen in the
                // dialog.
                Answer(host, profile, null, () => host.Run("click " + AddLink));
                WaitFor(() => Listed(docs).Contains("Risk Profile.xlsx"));
                // the open risk profile is prepared; the pane still follows the row
                AddinTestEnv.Pump();
                host.Run("select A11");
                // The list still empties when A11 is selected, so the pane keeps following the
                // row.
                WaitFor(() => Listed(docs).Count == 0);
            });
        }

        [Fact]
        public void DoubleClickExtractsTheDocumentAndShowsThatNoProgramOpensIt()
        {
            // A unique name avoids reading a copy left in the shared extraction folder by an
            // earlier run.
            var file = Evidence("open-" + Guid.NewGuid().ToString("N") + ".txt", "policy");
            var book = LinkedBook((10, file));
            // The extracted copy is expected in a fixed folder under the temp path, under the
            // file's own name.
            var extracted = Path.Combine(Path.GetTempPath(), "Northwind Assurance", "Assessment Runtime Engine", Path.GetFileName(file));
            AddinTestEnv.WithHost(new[] { book }, host =>
            {
                host.Run("select A10");
                host.Run("click " + ShowLinks);
                var docs = Pane();
                WaitFor(() => Listed(docs).Count == 1);
                docs.listBox.SelectedIndex = 0;
                // OnMouseDoubleClick is protected, so reflection calls it on the list box to raise
                // the double-click as the mouse would.
                var doubleClick = typeof(Control).GetMethod("OnMouseDoubleClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                // No file dialog is expected, only a message naming the file, which is answered
                // with OK.
                var text = Answer(host, null, "OK", () => doubleClick.Invoke(docs.listBox, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 10, 10, 0) }));
                Assert.Equal("policy", File.ReadAllText(extracted));
                Assert.Contains(Path.GetFileName(file), text);
            });
        }

        [Fact]
        public void DeleteRemovesTheLinkAndTheArchiveEntryAndSavesTheBook()
        {
            var kept = Evidence("kept.txt", "kept");
            var gone = Evidence("gone.txt", "gone");
            var book = LinkedBook((10, gone), (11, kept));
            AddinTestEnv.WithHost(new[] { book }, host =>
            {
                host.Run("click " + ShowLinks);
                var docs = Pane();
                // No row is selected yet; docs.Items is expected to hold both links once they are
                // loaded.
                WaitFor(() => docs.Items.Count == 2);
                docs.cbShowAll.Checked = true;
                host.Run("select A10");
                // With Show All on and row 10 selected, Delete is pressed only after it has become
                // enabled.
                WaitFor(() => docs.btnDelete.Enabled);
                Assert.Contains("deleted permanently", Answer(host, null, "OK", () => docs.btnDelete.PerformClick()));
                // Both the archive entry and the list item go. The table moves the remaining link
                // up to row 3 and leaves row 4 blank.
                WaitFor(() => ZipEntries(book).SequenceEqual(new[] { "kept.txt" }) && Listed(docs).SequenceEqual(new[] { "kept.txt" }));
                Assert.Equal("11\tkept.txt\t" + new LinkFile(new FileInfo(kept)).Id + "\n\t\t\n", host.Run("show ProgramData!G3:I4"));
                // The file on disk is reopened with ClosedXML until H3 reads kept.txt, which shows
                // the book was saved and not only changed in Excel.
                WaitFor(() => { using (var saved = new ClosedXML.Excel.XLWorkbook(book)) return saved.Worksheet("ProgramData").Cell("H3").GetString() == "kept.txt"; });
            });
        }

        [Fact]
        public void AChangedCopyOfALinkedFileIsArchivedBesideTheFirst()
        {
            var file = Evidence("minutes.txt", "v1");
            var book = LinkedBook((10, file));
            // Rewriting the file after the book is built changes its size and write time, so its
            // id no longer matches the archived entry.
            File.WriteAllText(file, "version 2");
            AddinTestEnv.WithHost(new[] { book }, host =>
            {
                host.Run("select A11");
                host.Run("click " + ShowLinks);
                var docs = Pane();
                WaitFor(() => docs.Items.Count == 1);
                Answer(host, file, null, () => host.Run("click " + AddLink));
                WaitFor(() => docs.Items.Count == 2);
                // The changed copy is stored under a folder named by its new id, beside the first
                // version at the root.
                Assert.Equal(new[] { "minutes.txt", new LinkFile(new FileInfo(file)).Id + "/minutes.txt" }, ZipEntries(book));
            });
        }

        [Fact]
        public void DeletingALinkBeforeTheArchiveIsReadRewritesTheOthers()
        {
            var kept = Evidence("kept.txt", "kept");
            var book = LinkedBook((10, Evidence("gone.txt", "gone")), (11, kept));
            AddinTestEnv.WithHost(new[] { book }, host =>
            {
                // The links manager is used directly, right after opening, so the deletion runs
                // before any pane has read the archive.
                var manager = host.Module.GetLinksManager(host.App.ActiveWorkbook.FullName);
                // Only the first linked row, row 10, is deleted.
                manager.DeleteLinkedRows(manager.GetLinkedRows().Take(1).ToList(), null);
                Assert.Equal("11\tkept.txt\t" + new LinkFile(new FileInfo(kept)).Id + "\n\t\t\n", host.Run("show ProgramData!G3:I4"));
            });
        }

        [Fact]
        public void DeleteItemsRefusesRowsThatHoldLinkedDocuments()
        {
            var book = LinkedBook((12, Evidence("control.txt", "test")));
            AddinTestEnv.WithHost(new[] { book }, host =>
            {
                host.Run("select A12");
                // The dialog is answered with OK; it must say the rows contain linked documents,
                // and G12 keeps its value.
                var text = AddinTestEnv.AnswerDialog(host, "OK", () => host.Run("click adxRibbonButton_48571e14373b44ad8d26528679d75351"));
                Assert.Contains("contain linked documents", text);
                Assert.Equal("Control 1\n", host.Run("show G12"));
                var manager = host.Module.GetLinksManager(host.App.ActiveWorkbook.FullName);
                // CheckLinksExist takes an inclusive row range: 13..13 holds no link, while 11..13
                // takes in row 12, which has one.
                Assert.False(manager.CheckLinksExist(13, 13));
                Assert.True(manager.CheckLinksExist(11, 13));
            });
        }

        [Fact]
        public void TheLinkIdComesFromNameSizeAndTime()
        {
            var file = Evidence("minutes.txt", "v1");
            var fi = new FileInfo(file);
            var id = new LinkFile(fi).Id;
            // The id is Utils.ComputeHash of the file name, its length and its write time as text.
            // It is the same for two reads of an unchanged file and differs after a rewrite.
            Assert.Equal(Utils.ComputeHash("minutes.txt", fi.Length.ToString(), fi.LastWriteTime.ToString()), id);
            Assert.Equal(id, new LinkFile(new FileInfo(file)).Id);
            File.WriteAllText(file, "version 2");
            Assert.NotEqual(id, new LinkFile(new FileInfo(file)).Id);
        }

        [Fact]
        public void TheLinkTableIsReadWithItsThreeColumnsAndKeepsOnlyArchivedLinksOnceLoaded()
        {
            var archived = Evidence("archived.txt", "in the zip");
            var book = LinkedBook((10, archived), (11, archived));
            AddinTestEnv.WithHost(new[] { book }, host =>
            {
                var wb = host.App.ActiveWorkbook;
                // Two links give G3:I4: three columns from G, one row per link from row 3.
                Assert.Equal("$G$3:$I$4", GRCTools.GetLinksSettings(wb).get_Address());
                var manager = host.Module.GetLinksManager(wb.FullName);
                // Index is the link's 1-based place in the table; Row is its Assessment row.
                Assert.Equal(new[] { "1:10", "2:11" }, manager.GetLinkedRows().Select(l => l.Index + ":" + l.Row));

                // an id the archive does not hold: kept (no link) until the archive is read, then dropped
                var data = (Microsoft.Office.Interop.Excel._Worksheet)wb.Worksheets["ProgramData"];
                data.Range["G5"].Formula = "=ROW('Assessment'!A13)";
                data.Range["I5"].Value = "NOT-ARCHIVED";
                // Reset makes the manager reread the table. The unarchived id counts as a third
                // link until LoadInfo has read the archive, and after that only ids held there
                // remain.
                manager.Reset();
                Assert.Equal(3, manager.GetLinkedRows().Count);
                manager.LoadInfo();
                // Entries is polled because LoadInfo's result appears only later.
                WaitFor(() => manager.Entries != null);
                Assert.Equal(new[] { 10, 11 }, manager.GetLinkedRows().Select(l => l.Row));

                // With the archive deleted, Entries becomes empty and no link is kept.
                File.Delete(Archive(book));
                manager.LoadInfo();
                WaitFor(() => manager.Entries.Count == 0);
                Assert.Empty(manager.GetLinkedRows());

                // In "Name" mode the table is found at H3:J3 instead. A mode matching neither
                // gives no links after Reset.
                data.Range["C1"].Value = "Name";
                Assert.Equal("$H$3:$J$3", GRCTools.GetLinksSettings(wb).get_Address());
                data.Range["C1"].Value = "Other";
                manager.Reset();
                Assert.Empty(manager.GetLinkedRows());
            });
        }
    }
}
