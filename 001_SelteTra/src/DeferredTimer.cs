/*
 * Debounces calls: each DoAction restarts a waiting period on a worker thread, and once a full
 * interval passes with no new call the callback runs once on the thread that owns the hidden
 * window. The worker never invokes the callback itself; it posts a private message to the window
 * and WndProc dispatches it. Create the instance on the thread that should run the callback,
 * because that thread's message loop handles the post.
 */
using System;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows.Forms;

namespace SelteTra
{
    class DeferredTimer : NativeWindow
    {
        System.Threading.Thread thread;
        int counter;
        int interval;
        IntPtr thisHandle = IntPtr.Zero;
        int msgID = 0x401 + 48;
        int actionCmd = 16;
        internal Action Action { get; set; }
        internal Action<object> ActionParam { get; set; }
        bool stopped;

        public DeferredTimer(int delay, Action action)
        {
            interval = delay;
            var cp = new CreateParams { Caption = string.Empty };
            CreateHandle(cp);
            thisHandle = Handle;
            Action = action;
        }

        public DeferredTimer(int delay, Action<object> actionParam)
        {
            interval = delay;
            var cp = new CreateParams { Caption = string.Empty };
            CreateHandle(cp);
            thisHandle = Handle;
            ActionParam = actionParam;
        }

        public void Dispose()
        {
            // Mono's Windows Forms driver can't destroy the window of a plain NativeWindow: there
            // the window is only released.
            if (Type.GetType("Mono.Runtime") != null) ReleaseHandle(); else DestroyHandle();
        }

        /// <summary>
        /// Both callbacks run when both are set, and ActionParam always receives null.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == msgID)
            {
                if (m.WParam.ToInt32() == actionCmd)
                {
                    Action?.Invoke();
                    ActionParam?.Invoke(null);
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Setting counter to 1 makes a running worker sleep one more interval, and a new worker
        /// starts only when none exists or the last one has finished. Example with interval 500:
        /// calls at 0 and 300 ms fire the action once, at about 1000 ms.
        /// </summary>
        public void DoAction()
        {
            System.Threading.Interlocked.Exchange(ref counter, 1);
            if (thread == null || stopped)
            {
                stopped = false;
                thread = new System.Threading.Thread(() =>
                {
                    while (counter > 0)
                    {
                        System.Threading.Interlocked.Exchange(ref counter, 0);
                        System.Threading.Thread.Sleep(interval);
                    }
                    WinAPI.PostMessage(thisHandle, msgID, new IntPtr(actionCmd), IntPtr.Zero);
                    stopped = true;
                });
                thread.Start();
            }
        }
    }
}
