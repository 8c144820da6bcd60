/*
 * Worksheet name constants, so every lookup by name uses the same spelling.
 */
namespace SelteTra
{
	static class SheetNames
	{
		public const string SelteTra = "GRC Playbook";
		public const string Analysis = "Analysis";
		public const string ChoiceLists = "Choice Lists";
		public const string PivotTable = "PivotTable";
		public const string Heatmap = "Heatmap";
		public const string Temp = "Temp";
		public const string ProgramData = "ProgramData";
		public const string Revisions = "Revisions";
	}
}
