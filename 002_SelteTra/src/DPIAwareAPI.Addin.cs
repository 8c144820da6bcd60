using System;
using System.Runtime.InteropServices;

namespace SelteTra
{
	/// <summary>
	/// DPI awareness of the add-in's thread as a number: the value GetThreadDpiAwarenessContext
	/// returns, or one of the fixed contexts -1 unaware, -2 system aware, -3 per monitor,
	/// -4 per monitor v2.
	/// </summary>
	static partial class DPIAwareAPI
	{
		[DllImport("user32.dll", EntryPoint = "GetThreadDpiAwarenessContext")]
		static extern IntPtr GetThreadDpiAwarenessContextHandle();

		public static int GetThreadDpiAwarenessContext()
		{
			return GetThreadDpiAwarenessContextHandle().ToInt32();
		}

		/// <summary>
		/// Returns the thread's previous context. The number widens to a handle with its sign, so
		/// -2 reaches Windows as DPI_AWARENESS_CONTEXT_SYSTEM_AWARE.
		/// </summary>
		public static int SetThreadDpiAwarenessContext(int dpiContext)
		{
			return SetThreadDpiAwarenessContext(new IntPtr(dpiContext)).ToInt32();
		}
	}
}
