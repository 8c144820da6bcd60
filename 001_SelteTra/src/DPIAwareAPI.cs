using System;
using System.Runtime.InteropServices;

namespace SelteTra
{
	/// <summary>
	/// Per-monitor DPI calls (Windows 10 1607 and later).
	/// </summary>
	static partial class DPIAwareAPI
	{
		[DllImport("user32.dll")]
		public static extern int GetDpiForSystem();

		[DllImport("user32.dll")]
		public static extern int GetDpiForWindow(IntPtr hwnd);

		[DllImport("user32.dll")]
		static extern IntPtr GetWindowDpiAwarenessContext(IntPtr hwnd);

		[DllImport("user32.dll")]
		static extern IntPtr SetThreadDpiAwarenessContext(IntPtr dpiContext);

		/// <summary>
		/// Gives the calling thread the DPI awareness of the window.
		/// </summary>
		public static void SetThreadDPIContext(IntPtr hwnd)
		{
			SetThreadDpiAwarenessContext(GetWindowDpiAwarenessContext(hwnd));
		}
	}
}
