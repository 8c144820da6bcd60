using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SelteTra
{
    /// <summary>
    /// Runs callbacks later on the thread that created the dispatcher (the add-in's thread), from
    /// any thread: a posted message wakes its window, as DeferredTimer does. A callback posted with
    /// an ID replaces a pending one with the same ID; Dispose drops the pending callbacks.
    /// </summary>
    class AsyncDispatcher : NativeWindow, IDisposable
    {
        private const int msgID = 0x401 + 49;
        private readonly object sync = new object();
        private readonly List<Tuple<AsyncProc, DateTime>> pending = new List<Tuple<AsyncProc, DateTime>>();
        private readonly List<System.Threading.Timer> timers = new List<System.Threading.Timer>();
        private IntPtr thisHandle;
        private bool disposed;

        public AsyncDispatcher()
        {
            CreateHandle(new CreateParams { Caption = string.Empty });
            thisHandle = Handle;
        }

        public void PostCallback(AsyncHandler callback, object param = null, int delay = 0)
        {
            post(new AsyncProc(null, callback, param, 0), delay);
        }

        public void PostCallback(int id, AsyncHandler callback, object param, int delay)
        {
            lock (sync)
                pending.RemoveAll(p => p.Item1.Name != null && p.Item1.ID == id);
            post(new AsyncProc(id.ToString(), callback, param, id), delay);
        }

        private void post(AsyncProc proc, int delay)
        {
            lock (sync)
            {
                if (disposed)
                    return;
                pending.Add(Tuple.Create(proc, DateTime.UtcNow.AddMilliseconds(Math.Max(0, delay))));
                if (delay <= 0)
                {
                    WinAPI.PostMessage(thisHandle, msgID, IntPtr.Zero, IntPtr.Zero);
                    return;
                }
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer(_ =>
                {
                    lock (sync)
                    {
                        timers.Remove(timer);
                        if (disposed)
                            return;
                    }
                    timer.Dispose();
                    WinAPI.PostMessage(thisHandle, msgID, IntPtr.Zero, IntPtr.Zero);
                }, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                timers.Add(timer);
                timer.Change(delay, System.Threading.Timeout.Infinite);
            }
        }

        /// <summary>
        /// Runs every callback that is due, in the order posted.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == msgID)
            {
                List<AsyncProc> due;
                lock (sync)
                {
                    var now = DateTime.UtcNow;
                    due = pending.Where(p => p.Item2 <= now).Select(p => p.Item1).ToList();
                    pending.RemoveAll(p => due.Contains(p.Item1));
                }
                foreach (var proc in due)
                    proc.Action?.Invoke(proc.Param);
                return;
            }
            base.WndProc(ref m);
        }

        public void Dispose()
        {
            lock (sync)
            {
                disposed = true;
                pending.Clear();
                foreach (var t in timers)
                    t.Dispose();
                timers.Clear();
            }
            // Mono's Windows Forms driver can't destroy the window of a plain NativeWindow: there
            // the window is only released.
            if (Handle != IntPtr.Zero)
            {
                if (Type.GetType("Mono.Runtime") != null) ReleaseHandle(); else DestroyHandle();
            }
        }
    }
}
