/*
 * Declares the Win32 constants, flag enums and P/Invoke signatures the program calls in kernel32,
 * user32 and shell32. Functions taking strings name their wide "W" entry point with
 * CharSet.Unicode, so text is passed as UTF-16. AsyncDispatcher calls PostMessage to wake its
 * hidden window from timer threads.
 */
using System;
using System.Runtime.InteropServices;

namespace SelteTra
{
	/// <summary>
	/// Windows calls of the program.
	/// </summary>
	static partial class WinAPI
	{
		/// <summary>
		/// An access right for OpenMutex that only allows waiting on the mutex. That is enough to
		/// test whether a named mutex exists.
		/// </summary>
		public const uint SYNCHRONIZE = 0x00100000;

		[Flags]
		public enum MessageBroadcastFlags : uint
		{
			/// <summary>
			/// With this flag BroadcastSystemMessage posts the message instead of sending it, so
			/// the caller does not wait for the receivers.
			/// </summary>
			BSF_POSTMESSAGE = 0x00000010,
		}

		[Flags]
		public enum MessageBroadcastRecipients : uint
		{
			/// <summary>
			/// Limits a broadcast to applications. The value goes in by ref because the call can
			/// overwrite it with the recipients it reached.
			/// </summary>
			BSM_APPLICATIONS = 0x00000008,
		}

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "OpenMutexW")]
		public static extern IntPtr OpenMutex(uint dwDesiredAccess, bool bInheritHandle, string lpName);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "CreateMutexW")]
		public static extern IntPtr CreateMutex(IntPtr lpMutexAttributes, bool bInitialOwner, string lpName);

		[DllImport("kernel32.dll")]
		public static extern bool CloseHandle(IntPtr hObject);

		[DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegisterWindowMessageW")]
		public static extern uint RegisterWindowMessage(string lpString);

		[DllImport("user32.dll")]
		public static extern int BroadcastSystemMessage(MessageBroadcastFlags flags, ref MessageBroadcastRecipients lpInfo, uint Msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern bool EnableWindow(IntPtr hWnd, bool bEnable);

		[DllImport("user32.dll")]
		public static extern IntPtr LoadCursor(IntPtr hInstance, int lpCursorName);

		[DllImport("user32.dll")]
		public static extern bool DestroyIcon(IntPtr hIcon);

		/// <summary>
		/// The icon handles come back in arrays the caller allocates, and each one must be freed
		/// with DestroyIcon.
		/// </summary>
		[DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "ExtractIconExW")]
		public static extern int ExtractIconEx(string lpszFile, int nIconIndex, IntPtr[] phiconLarge, IntPtr[] phiconSmall, int nIcons);
	}
}
