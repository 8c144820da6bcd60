using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ClosedXML.Excel;
using SelteTra.ExcelHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelteTra.Tests
{
    /// <summary>
    /// Workbooks made as a user's would be, and the example host run on one STA thread (as Excel
    /// runs the add-in), with the add-in's user data in a folder of the test run.
    /// </summary>
    static class AddinTestEnv
    {
        public static readonly string UserData = NewFolder("userdata");
        static readonly BlockingCollection<Action> uiWork = new BlockingCollection<Action>();

        static AddinTestEnv()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", UserData);
            var thread = new Thread(() => { foreach (var item in uiWork.GetConsumingEnumerable()) item(); });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static string NewFolder(string name)
        {
            var dir = Path.Combine(Path.GetTempPath(), "seltetra-addin-tests", name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// An assessment workbook: Assessment (header C2:I8, item rows from row 10 with their level
        /// in A), Choice Lists, ProgramData (A1 the version) and the SelteTraType property.
        /// </summary>
        public static string AssessmentBook(string type = "RCM", double? version = null, Action<XLWorkbook> edit = null)
        {
            var file = Path.Combine(NewFolder("book"), "Assessment " + type + ".xlsx");
            using (var wb = new XLWorkbook())
            {
                var sheet = wb.AddWorksheet("Assessment");
                sheet.Cell("C2").Value = "Entity:"; sheet.Cell("I2").Value = "Acme";
                sheet.Cell("C3").Value = "Location:"; sheet.Cell("I3").Value = "France, Paris, HR";
                sheet.Cell("I8").Value = "PB_T1";
                sheet.Cell("A10").Value = 1; sheet.Cell("G10").Value = "Process";
                sheet.Cell("A11").Value = 2; sheet.Cell("G11").Value = "Risk";
                wb.AddWorksheet("Choice Lists");
                wb.AddWorksheet("ProgramData").Cell("A1").Value = version ?? GRCTools.PrrogamVersion;
                wb.CustomProperties.Add("SelteTraType", type);
                edit?.Invoke(wb);
                wb.SaveAs(file);
            }
            return file;
        }

        public static string PlainBook()
        {
            var file = Path.Combine(NewFolder("book"), "Plain.xlsx");
            using (var wb = new XLWorkbook())
            {
                wb.AddWorksheet("Sheet1").Cell("A1").Value = "hello";
                wb.SaveAs(file);
            }
            return file;
        }

        /// <summary>
        /// Starts the host with the workbooks, runs body on the host's thread, then quits it.
        /// </summary>
        public static void WithHost(string[] workbooks, Action<Host> body)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            uiWork.Add(() =>
            {
                Host host = null;
                try
                {
                    // a dialog that the test doesn't answer is closed after a while
                    AnswerDialogs(() =>
                    {
                        host = new Host(workbooks);
                        body(host);
                    });
                }
                catch (Exception e) { error = e; }
                finally
                {
                    try { if (host != null && host.Running) host.Run("quit"); }
                    catch (Exception e) { error = error ?? e; }
                    done.Set();
                }
            });
            Assert.True(done.Wait(TimeSpan.FromSeconds(120)), "the host timed out");
            if (error != null) throw new Exception("host failed", error);
        }

        /// <summary>
        /// Runs body on the host's thread (the add-in's calls come on it) and rethrows what it threw.
        /// </summary>
        public static void RunUi(Action body)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            uiWork.Add(() =>
            {
                try { AnswerDialogs(body); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            Assert.True(done.Wait(TimeSpan.FromSeconds(120)), "the UI thread timed out");
            if (error != null) throw new Exception("UI thread failed", error);
        }

        /// <summary>
        /// Lets the add-in's posted callbacks run.
        /// </summary>
        public static void Pump(int ms = 500)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(10); }
        }

        /// <summary>
        /// Runs action while a timer on the same thread presses the button of the dialog it opens.
        /// Gives the dialog's text.
        /// </summary>
        public static string AnswerDialog(Host host, string button, Action action) => AnswerDialog(button, action);

        public static string AnswerDialog(string button, Action action) => AnswerDialogs(action, button);

        /// <summary>
        /// Runs action while the dialogs it opens are answered, in turn, by pressing the buttons.
        /// Gives the dialogs' texts. A dialog that no answer is left for is closed after a while, so
        /// the test fails rather than hangs.
        /// </summary>
        public static string AnswerDialogs(Action action, params string[] buttons)
        {
            var answers = new Queue<string>(buttons);
            var text = "";
            Form answered = null;
            var opened = DateTime.MaxValue;
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal && f != answered);
                if (dialog == null) { opened = DateTime.MaxValue; return; }
                if (opened == DateTime.MaxValue) opened = DateTime.Now;
                if (answers.Count > 0)
                {
                    answered = dialog;
                    text += DialogText(dialog);
                    try { Host.Answer(answers.Dequeue()); }
                    catch (Exception ex) { text += "unanswered: " + ex.Message + "\n"; dialog.Close(); }
                }
                else if (DateTime.Now - opened > TimeSpan.FromSeconds(10))
                {
                    text += "unexpected: " + DialogText(dialog);
                    answered = dialog;
                    dialog.Close();
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
            return text;
        }

        static string DialogText(Control c)
        {
            var text = c is Form ? c.Text + "\n" : (c is Label || c is TextBoxBase ? c.Text + "\n" : "");
            // Mono's message box draws its text itself
            var message = c.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (message != null) text += message.GetValue(c) + "\n";
            foreach (Control child in c.Controls) text += DialogText(child);
            return text;
        }
    }
}
