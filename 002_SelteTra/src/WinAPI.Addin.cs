using System;
using System.Runtime.InteropServices;

namespace SelteTra
{
	/// <summary>
	/// Windows calls of the add-in: the calendar window is tied to Excel's window as its owner.
	/// </summary>
	static partial class WinAPI
	{
		public const int WM_NCACTIVATE = 0x0086;

		public const int GWL_HWNDPARENT = -8;

		public const uint SWP_NOSIZE = 0x0001;
		public const uint SWP_NOMOVE = 0x0002;
		public const uint SWP_NOACTIVATE = 0x0010;
		public const uint SWP_FRAMECHANGED = 0x0020;

		[DllImport("user32.dll")]
		public static extern IntPtr GetActiveWindow();

		[DllImport("user32.dll")]
		public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

		[DllImport("user32.dll")]
		static extern bool IsWindowUnicode(IntPtr hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SetWindowLongW")]
		static extern int SetWindowLongW(IntPtr hWnd, int nIndex, int dwNewLong);

		[DllImport("user32.dll", CharSet = CharSet.Ansi, EntryPoint = "SetWindowLongA")]
		static extern int SetWindowLongA(IntPtr hWnd, int nIndex, int dwNewLong);

		[DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SetWindowLongPtrW")]
		static extern IntPtr SetWindowLongPtrW(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

		[DllImport("user32.dll", CharSet = CharSet.Ansi, EntryPoint = "SetWindowLongPtrA")]
		static extern IntPtr SetWindowLongPtrA(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

		/// <summary>
		/// SetWindowLong in the character set of the window (the W call for a Unicode window, the A
		/// call otherwise) and in the width of the process: SetWindowLongPtr in a 64-bit process,
		/// where SetWindowLong would cut a handle to 32 bits. Returns the previous value.
		/// </summary>
		public static IntPtr SetWindowLongCheckUnicode(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
		{
			bool unicode = IsWindowUnicode(hWnd);
			if (IntPtr.Size == 8)
				return unicode ? SetWindowLongPtrW(hWnd, nIndex, dwNewLong) : SetWindowLongPtrA(hWnd, nIndex, dwNewLong);
			return new IntPtr(unicode ? SetWindowLongW(hWnd, nIndex, dwNewLong.ToInt32()) : SetWindowLongA(hWnd, nIndex, dwNewLong.ToInt32()));
		}
	}
}
