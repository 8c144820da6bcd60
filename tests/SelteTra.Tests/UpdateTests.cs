/*
 * Tests the add-in's version and revision checks against a local web server. UpdateSite starts
 * python3's http.server on a free loopback port over its own folder and points the
 * UpdateBaseAddress setting of the add-in's configuration file at it. On Dispose it removes that
 * setting and stops the server. Whatever the tests write into the site folder is what the checks
 * download, so a test can change the answer between runs. Press runs a ribbon command while a
 * WinForms timer answers each modal dialog in turn and collects their texts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml.Linq;
using ClosedXML.Excel;
using SelteTra.ExcelHost;
using Xunit;

namespace SelteTra.Tests
{
    /// <summary>
    /// Check add-in version and Check revisions against the update site's replacement: a folder
    /// served by python3 -m http.server on a free 127.0.0.1 port, with the add-in's configuration
    /// file (UpdateBaseAddress) pointing at it.
    /// </summary>
    public class UpdateTests
    {
        const string CheckVersionButton = "click adxRibbonButton_7e09a28edb3b44df98ce5945cd6fe027";
        const string CheckRevisionsButton = "click adxRibbonButton_65b80761714e4364bb99d11da4cd1849";

        sealed class UpdateSite : IDisposable
        {
            public readonly string Folder = AddinTestEnv.NewFolder("site");
            readonly Process server;
            /// <summary>
            /// The configuration file sits beside the add-in assembly and is named after it with
            /// ".config" appended.
            /// </summary>
            readonly string configFile = typeof(GRCTools).Assembly.Location + ".config";
            readonly string address;

            public UpdateSite()
            {
                // Port 0 lets the system pick a free port. The listener is stopped right away so
                // python can bind that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                server = Process.Start(new ProcessStartInfo("python3", $"-m http.server {port} --bind 127.0.0.1 --directory \"{Folder}\"")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
                // The empty handlers and asynchronous reads keep draining the redirected output,
                // so the server process does not stall on a full pipe.
                server.OutputDataReceived += (s, e) => { };
                server.ErrorDataReceived += (s, e) => { };
                server.BeginOutputReadLine();
                server.BeginErrorReadLine();
                // Polls every 100 ms until a TCP connect succeeds. After 20 seconds the
                // SocketException is rethrown and the test fails.
                for (var until = DateTime.Now.AddSeconds(20); ; System.Threading.Thread.Sleep(100))
                {
                    try { using (new TcpClient("127.0.0.1", port)) break; }
                    catch (SocketException) { if (DateTime.Now > until) throw; }
                }

                address = $"http://127.0.0.1:{port}/";
                EditSetting(settings =>
                {
                    // Any earlier UpdateBaseAddress entry is removed first, so the file holds
                    // exactly one entry.
                    settings.Elements("add").Where(e => (string)e.Attribute("key") == "UpdateBaseAddress").Remove();
                    settings.Add(new XElement("add", new XAttribute("key", "UpdateBaseAddress"), new XAttribute("value", address)));
                });
            }

            /// <summary>
            /// Edits appSettings of the add-in's configuration file beside it (the add-in reads it
            /// when it starts); an appSettings left empty is removed.
            /// </summary>
            void EditSetting(Action<XElement> edit)
            {
                var doc = XDocument.Load(configFile, System.Xml.Linq.LoadOptions.PreserveWhitespace);
                // A newly created element has no parent, which is how the next line knows to
                // attach it.
                var settings = doc.Root.Element("appSettings") ?? new XElement("appSettings");
                if (settings.Parent == null) doc.Root.Add(settings);
                edit(settings);
                if (!settings.HasElements) settings.Remove();
                // The document is written to a temporary file in the same folder, then
                // File.Replace swaps it in. The null argument means no backup is kept.
                var temp = configFile + "." + Guid.NewGuid().ToString("N");
                // XDocument.ToString leaves out the XML declaration, so it is prepended by hand.
                File.WriteAllText(temp, doc.Declaration + doc.ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
                File.Replace(temp, configFile, null);
            }

            public void Write(string name, string text)
            {
                // The name may contain subfolders, which are created first.
                var file = Path.Combine(Folder, name);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, text);
            }

            /// <summary>
            /// A revision workbook: its rows on Assessment from row 7 (level in A, title in G).
            /// </summary>
            public void WriteRevision(string name, params string[] titles)
            {
                Directory.CreateDirectory(Path.Combine(Folder, "revisions"));
                using (var wb = new XLWorkbook())
                {
                    var sheet = wb.AddWorksheet("Assessment");
                    for (int i = 0; i < titles.Length; i++)
                    {
                        // Levels are numbered 1, 2, 3 in column A, and titles go in column G,
                        // starting at row 7.
                        sheet.Cell(7 + i, 1).Value = i + 1;
                        sheet.Cell(7 + i, 7).Value = titles[i];
                    }
                    wb.AddWorksheet("Choice Lists");
                    wb.SaveAs(Path.Combine(Folder, "revisions", name));
                }
            }

            public void Dispose()
            {
                // Removes only the entry whose value is this site's address. EditSetting then
                // drops appSettings if that left it empty.
                EditSetting(settings => settings.Elements("add").Where(e => (string)e.Attribute("value") == address).Remove());
                // Kill throws InvalidOperationException if the server has already exited, and that
                // case is ignored.
                try { server.Kill(); } catch (InvalidOperationException) { }
                server.WaitForExit(5000);
                server.Dispose();
            }
        }

        /// <summary>
        /// Runs a ribbon command while the progress dialog it opens is answered step by step: each
        /// step waits for the dialog to show its text, then presses its button. Gives the texts.
        /// </summary>
        static List<string> Press(Host host, string command, params (string text, string button)[] steps)
        {
            // The count of texts seen so far is also the index of the next expected step.
            var seen = new List<string>();
            var timer = new Timer { Interval = 100 };
            var until = DateTime.Now.AddSeconds(40);
            timer.Tick += (s, e) =>
            {
                // Takes the last visible modal form, and reads its caption and label texts, joined
                // by newlines.
                var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                if (dialog == null) return;
                var text = string.Join("\n", new[] { dialog.Text }.Concat(dialog.Controls.OfType<Label>().Select(l => l.Text)));
                // Only the next expected step is matched. A dialog that never shows it is recorded
                // as "timed out at" and closed once the 40-second deadline passes.
                if (seen.Count < steps.Length && text.Contains(steps[seen.Count].text))
                {
                    seen.Add(text);
                    Host.Answer(steps[seen.Count - 1].button);
                }
                else if (DateTime.Now > until)
                {
                    seen.Add("timed out at: " + text);
                    timer.Stop();
                    dialog.Close();
                }
            };
            timer.Start();
            try
            {
                host.Run(command);
                // The steps after the ribbon handler returns (row-limit warning) come from callbacks.
                while (seen.Count < steps.Length && DateTime.Now < until) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
                // Pumps for one more second so late callbacks finish before the step count is
                // checked.
                for (var settled = DateTime.Now.AddSeconds(1); DateTime.Now < settled; System.Threading.Thread.Sleep(10)) Application.DoEvents();
            }
            finally { timer.Stop(); timer.Dispose(); }
            // On failure, the message lists every text seen, including any timeout entry.
            Assert.True(steps.Length == seen.Count, "dialog steps seen: " + string.Join(" | ", seen));
            return seen;
        }

        /// <summary>
        /// Reads from the named sheet of the active workbook, not from the active sheet.
        /// </summary>
        static string Cell(Host host, string sheet, string address) =>
            Convert.ToString((object)((Microsoft.Office.Interop.Excel._Worksheet)host.App.ActiveWorkbook.Worksheets[sheet]).Range[address].Value);

        [Fact]
        public void CheckAddinVersionSaysWhetherANewerVersionIsAvailable()
        {
            using (var site = new UpdateSite())
            {
                AddinTestEnv.WithHost(new[] { AddinTestEnv.AssessmentBook() }, host =>
                {
                    site.Write("AddinVersion.txt", "99.1.0.0\r\n");
                    Press(host, CheckVersionButton, ("A new version 99.1.0.0 of Assessment Runtime Engine is available", "OK"));
                    site.Write("AddinVersion.txt", typeof(GRCTools).Assembly.GetName().Version.ToString());
                    Press(host, CheckVersionButton, ("You are using the latest version of Assessment Runtime Engine.", "OK"));
                    // the check leaves the obsolete SSL 3.0 off for the process's connections
                    Assert.False(ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Ssl3));
                });
            }
        }

        [Fact]
        public void CheckRevisionsAppendsTheNewRevisionOfThisTypeAndRecordsIt()
        {
            using (var site = new UpdateSite())
            {
                // Comma and semicolon lines; R1 is in the book's history, R9 is another type's.
                site.Write("PlaybookRevisions.csv", "PB_T1,R1,20240101\r\nPB_T1;R2;20240301\r\nPB_T2,R9,20240401\r\n");
                // The revision file is named type_revision.xlsx, which here gives PB_T1_R2.xlsx.
                site.WriteRevision("PB_T1_R2.xlsx", "New process", "New risk");
                var book = AddinTestEnv.AssessmentBook(edit: wb =>
                {
                    var history = wb.AddWorksheet("Revisions");
                    history.Cell("A1").Value = "Version";
                    history.Cell("A2").Value = "R1";
                    history.Cell("B2").Value = new DateTime(2024, 1, 1);
                });
                AddinTestEnv.WithHost(new[] { book }, host =>
                {
                    host.Run("sheet Choice Lists");
                    // The check starts on Choice Lists and is expected to switch to Assessment. It
                    // appends the two titles at G12 and G13 and records R2 in Revisions A3, below
                    // R1.
                    Press(host, CheckRevisionsButton,
                        ("A new version of this Assessment is available", "OK"),
                        ("New rows were added starting 12th row.", "OK"));
                    Assert.Equal("Assessment", ((Microsoft.Office.Interop.Excel._Worksheet)host.App.ActiveSheet).Name);
                    Assert.Equal("New process", Cell(host, "Assessment", "G12"));
                    Assert.Equal("New risk", Cell(host, "Assessment", "G13"));
                    Assert.Equal("", Cell(host, "Assessment", "G14"));
                    Assert.Equal("R2", Cell(host, "Revisions", "A3"));
                    Assert.Equal("", Cell(host, "Revisions", "A4"));

                    // R2 is now in the history, so a second check appends nothing.
                    Press(host, CheckRevisionsButton, ("You are using the latest version of this Assessment.", "OK"));
                    Assert.Equal("", Cell(host, "Assessment", "G14"));
                });
            }
        }

        [Fact]
        public void AFailedDownloadSaysSoAndNothingIsApplied()
        {
            using (var site = new UpdateSite())
            {
                // No AddinVersion.txt, no revision workbooks, then a revision whose file name would
                // leave the download folder.
                site.Write("PlaybookRevisions.csv", "PB_T1,R2,20240301\r\n");
                AddinTestEnv.WithHost(new[] { AddinTestEnv.AssessmentBook() }, host =>
                {
                    // AddinVersion.txt is missing, so the version check must report an error.
                    Press(host, CheckVersionButton, ("An error occured while getting new updates.", "OK"));
                    // Index 1 is the second dialog, whose text must carry the server's 404 for the
                    // missing revision workbook.
                    Assert.Contains("404", Press(host, CheckRevisionsButton,
                        ("A new version of this Assessment is available", "OK"),
                        ("An error occured while getting new updates.", "OK"))[1]);

                    // A revision containing "../" must be refused before anything is applied.
                    site.Write("PlaybookRevisions.csv", "PB_T1,../../../R3,20240301\r\n");
                    Assert.Contains("Invalid revision file name", Press(host, CheckRevisionsButton,
                        ("A new version of this Assessment is available", "OK"),
                        ("An error occured while getting new updates.", "OK"))[1]);
                    // Neither failure may append rows or create the Revisions sheet.
                    Assert.Equal("", Cell(host, "Assessment", "G12"));
                    Assert.False(host.App.ActiveWorkbook.Worksheets.Cast<Microsoft.Office.Interop.Excel._Worksheet>().Any(s => s.Name == "Revisions"));

                    // Without a book type (I8) no revision is this book's.
                    ((Microsoft.Office.Interop.Excel._Worksheet)host.App.ActiveWorkbook.Worksheets["Assessment"]).Range["I8"].Value = null;
                    Press(host, CheckRevisionsButton, ("You are using the latest version of this Assessment.", "OK"));
                });
            }
        }
    }
}
