using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace SelteTra.ExcelHost
{
    static class Program
    {
        /// <summary>
        /// ExcelHost [--excel-version N] [--open-before-start] [workbook ...]: then one command a line on standard input.
        /// Commands run from the window thread's timer, so they also reach a dialog that is open
        /// ("answer OK"), also one that the add-in shows on start.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            var workbooks = args.ToList();
            int excelVersion = 16;
            int option = workbooks.IndexOf("--excel-version");
            if (option >= 0)
            {
                excelVersion = int.Parse(workbooks[option + 1]);
                workbooks.RemoveRange(option, 2);
            }
            bool openFirst = workbooks.Remove("--open-before-start");

            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.Add("quit");
            }) { IsBackground = true }.Start();

            var host = new Host();
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            int depth = 0;
            timer.Tick += (s, e) =>
            {
                // While a command waits in a dialog, later ticks run one line at a time (the answer).
                // A line runs posted, outside the tick: Mono fires no tick of a timer whose tick is
                // still running, so a command waiting in a dialog would stop every later line.
                bool dialog = Application.OpenForms.Cast<Form>().Any(f => f.Visible && f.Modal);
                if (host.Running && (depth == 0 || depth == 1 && dialog) && lines.TryTake(out var line))
                {
                    depth++;
                    SynchronizationContext.Current.Post(_ =>
                    {
                        try { if (host.Running) Console.Write(host.Run(line)); }
                        catch (Exception ex) { Console.WriteLine("error: " + ex); }
                        finally { depth--; }
                    }, null);
                }
                if (!host.Running) { timer.Stop(); Application.Exit(); }
            };
            timer.Start();
            // The start is a command waiting in a dialog when the add-in shows one: the next line answers it.
            depth++;
            host.Start(workbooks, excelVersion, openFirst);
            depth--;
            Application.Run();
        }
    }
}
