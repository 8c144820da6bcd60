using System;
using System.Windows.Forms;

namespace SelteTra
{
	static class Program
	{
		/// <summary>
		/// Mutex to check whether application has started already.
		/// </summary>
		static IntPtr mutex = IntPtr.Zero;

		/// <summary>
		/// Mutex ID. Change is only for tests!
		/// </summary>
		static string mutexID = "3796EC43-0D69-44BA-B289-290172A71321";

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// OpenMutex only opens an existing named mutex, so a zero handle means no other copy
			// is running; this copy then creates the mutex that later starts find.
			mutex = WinAPI.OpenMutex(WinAPI.SYNCHRONIZE, false, mutexID);
			if (mutex == IntPtr.Zero)
			{
				mutex = WinAPI.CreateMutex(IntPtr.Zero, false, mutexID);
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);

				// With two or more arguments, the first is passed through as text, the second is
				// parsed as a window handle (zero if unparsable) and the optional third is passed
				// as text.
				if (args != null && args.Length > 1)
				{
					int hwndInt = 0;
					int.TryParse(args[1], out hwndInt);
					MainForm.Show(args[0], new IntPtr(hwndInt), args.Length > 2 ? args[2] : null);
				}
				else
					MainForm.ShowCenter();
				// Runs the message loop without a main form, so the loop ends only when something
				// calls Application.Exit.
				Application.Run();
			}
			else
			{
				//app already started
				SendBroadcastMessage(Consts.BroadcastMessageID, new IntPtr(2), IntPtr.Zero);
			}

			// The handle that OpenMutex or CreateMutex returned is closed here.
			if (mutex != IntPtr.Zero)
				WinAPI.CloseHandle(mutex);
		}

		/// <summary>
		/// Posts to all applications, so the call returns without waiting for any receiver to
		/// handle the message.
		/// </summary>
		public static void SendBroadcastMessage(uint messageID, IntPtr wParam, IntPtr lParam)
		{
			WinAPI.MessageBroadcastRecipients recipients = WinAPI.MessageBroadcastRecipients.BSM_APPLICATIONS;
			WinAPI.BroadcastSystemMessage(WinAPI.MessageBroadcastFlags.BSF_POSTMESSAGE, ref recipients, messageID, wParam, lParam);
		}
	}
}
