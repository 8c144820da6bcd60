/*
 * User-facing texts for labels, buttons, prompts and messages, collected as constants. Those
 * containing {0} are format strings whose placeholder the caller fills, as the notes on the
 * template and saved-report messages show.
 */
namespace SelteTra
{
	static class Strings
	{
		public const string AboutText = "The purpose of this Global Report Application is to select the Local Reports to include in the creation of the Global Report. Tag the Local Reports you want included in the Global Report.";
		/// <summary>
		/// Format string; {0} is supplied by the caller.
		/// </summary>
		public const string Copyright = "Copyright © {0}. All rights reserved.";

		public const string LocalReportsFolder = "Local reports folder";
		public const string SelectFolder = "<click to select a folder>";
		public const string EnableFilters = "Enable filters";

		public const string SelectReportType = "Select Assessment type to aggregate";
		public const string NoReportTagged = "Tag the Local Reports you want included in the Global Report.";
		/// <summary>
		/// {0} is the template's file name.
		/// </summary>
		public const string TemplateNotFound = "The Global Report template {0} was not found.";
		/// <summary>
		/// {0} is the saved report's file name.
		/// </summary>
		public const string GlobalReportSaved = "The Global Report is saved as {0}";
		public const string Generate = "Generate";
		public const string About = "About";
		public const string InstructionsForUse = "Instructions for use";

		/// <summary>
		/// A CR LF pair separates the two sentences, so the text shows on two lines.
		/// </summary>
		public const string OnlyOnePlaybookTypeMaybeProcessed = "Only similar type Assessments can be aggregated into a Global Report. \r\nPlease select a single Playbook type (T1, T2, T3 ...) that you wish to aggregate into a Global Report.";
	}
}
