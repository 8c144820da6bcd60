/*
 * Holds one named unit of asynchronous work: an AsyncHandler callback, a parameter that stays
 * settable after construction, and an integer ID, with name, handler and ID fixed by the
 * constructor.
 */
using System;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows.Forms;

namespace SelteTra
{
    class AsyncProc
    {
        internal string Name { get; private set; }
        internal AsyncHandler Action { get; private set; }
        internal object Param { get; set; }
        internal int ID { get; private set; }

        internal AsyncProc(string name, AsyncHandler action, object param, int id)
        {
            Name = name;
            ID = id;
            Action = action;
            Param = param;
        }
    }
}
