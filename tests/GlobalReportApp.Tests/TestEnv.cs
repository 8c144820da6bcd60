using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelteTra.Tests
{
    /// <summary>
    /// Keeps the program's user data (options, icon cache) in a folder of the test run and runs
    /// window code on a thread of its own.
    /// </summary>
    static class TestEnv
    {
        public static readonly string UserData = NewFolder("userdata");

        static TestEnv()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", UserData);
        }

        public static void Init() { }

        public static string NewFolder(string name)
        {
            var dir = Path.Combine(Path.GetTempPath(), "seltetra-tests", name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string ReportsFolder(params string[] files)
        {
            var dir = NewFolder("reports");
            foreach (var f in files) File.WriteAllText(Path.Combine(dir, f), "");
            return dir;
        }

        /// <summary>
        /// All window code runs on one STA thread, as in the program, so that Mono's Windows
        /// Forms driver, which belongs to the first thread that used it, serves every test.
        /// </summary>
        static readonly BlockingCollection<Action> uiWork = new BlockingCollection<Action>();
        static readonly Thread uiThread = StartUiThread();

        static Thread StartUiThread()
        {
            var thread = new Thread(() =>
            {
                foreach (var item in uiWork.GetConsumingEnumerable()) item();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return thread;
        }

        static ManualResetEventSlim OnUiThread(Action body, Action<Exception> fail)
        {
            Init();
            var done = new ManualResetEventSlim();
            uiWork.Add(() =>
            {
                try { Application.DoEvents(); body(); }
                catch (Exception e) { fail(e); }
                finally { done.Set(); }
            });
            return done;
        }

        /// <summary>
        /// Runs body on the UI thread and rethrows what it threw.
        /// </summary>
        public static void RunUi(Action body)
        {
            Exception error = null;
            var done = OnUiThread(body, e => error = e);
            Assert.True(done.Wait(TimeSpan.FromSeconds(120)), "UI thread timed out");
            if (error != null) throw new Exception("UI thread failed", error);
        }

        public static void Pump(int ms = 200)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(10); }
        }

        public static bool PumpUntil(Func<bool> done, int ms = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!done() && DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(10); }
            return done();
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>
        /// Runs Program.Main as the program starts, calls check on its window and closes it.
        /// </summary>
        public static void RunProgram(string[] args, Action<MainForm> check)
        {
            Init();
            var main = typeof(MainForm).Assembly.GetType("SelteTra.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            Exception mainError = null;
            var done = OnUiThread(() => main.Invoke(null, new object[] { args }), e => mainError = e);
            MainForm form = null;
            var end = DateTime.Now.AddSeconds(30);
            while (form == null && DateTime.Now < end)
            {
                Thread.Sleep(50);
                form = Application.OpenForms.OfType<MainForm>().FirstOrDefault(f => f.IsHandleCreated);
            }
            Assert.NotNull(form);
            Exception error = null;
            form.Invoke((Action)(() =>
            {
                try { check(form); }
                catch (Exception e) { error = e; }
                form.Close();
            }));
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "the program did not end when its window closed");
            Assert.Null(mainError);
            if (error != null) throw new Exception("check failed", error);
        }
    }
}
