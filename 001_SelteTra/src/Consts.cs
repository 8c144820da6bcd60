/*
 * Shared constants: application names, file names, the report folder name, a method prefix and a
 * link, plus helpers for report file names and a window message ID.
 */
namespace SelteTra
{
	static partial class Consts
	{
		public const string ProductName = "Global Report Application";
		public const string CompanyName = "GRC Playbook Limited";

		public const string AppOptionsFileName = "options.bin";

		public const string GlobalReportTemplateFileName = "global-report-{0}.xltx";
		public const string GlobalReportDir = "Global Report";

		public const string MethodPrefix = "##";

		public const string IconLibFileName = "iconlib.bin";

		public const string InstructionForUseUrl = "https://docs.example/hubfs/GlobalReport-Instructions-for-Use.pdf";

		public static string GlobalReportFileName(string reportType)
		{
			// Example: type T1 gives GlobalReportT1- followed by the local time to the minute,
			// with hyphens in place of colons.
			return $"GlobalReport{reportType}-{System.DateTime.Now.ToString("yyyy-MM-ddTHH-mm")}";
		}

		/// <summary>
		/// obtain a unique broadcast message identifier to use with this application
		/// </summary>
		public static uint BroadcastMessageID = WinAPI.RegisterWindowMessage("GRC_COMMAND");
	}
}
