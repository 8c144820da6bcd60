namespace SelteTra
{
	/// <summary>
	/// Constants of the add-in's assessment sheet.
	/// </summary>
	static partial class Consts
	{
		/// <summary>
		/// First item row of the Assessment sheet; the rows above it are headers. Column A of each
		/// item row holds its level.
		/// </summary>
		public const int StartRow = 5;

		/// <summary>
		/// Used rows of the Assessment sheet that its report formulas and conditional formatting
		/// rule cover; past it CheckRowsLimit warns.
		/// </summary>
		public const int LimitRows = 5000;

		/// <summary>
		/// Number formats of the date cells: a selected cell with one of them gets the calendar.
		/// "m/d/yyyy" is the one the add-in writes (GRCTools.CheckDate, ExcelHelper.FormatDate).
		/// </summary>
		public static readonly string[] DateFormats = new string[]
		{
			"m/d/yyyy", "mm/dd/yyyy", "d/m/yyyy", "dd/mm/yyyy", "m/d/yy", "d-mmm-yy", "dd-mmm-yyyy", "yyyy-mm-dd", "mm-dd-yy",
		};

		/// <summary>
		/// Column of the levels (A): the rows filter reads the item rows and their last row there,
		/// and the filter's value arrays are read in its first column.
		/// </summary>
		public const int ColIndex = 1;

		/// <summary>
		/// The rows filter decides level 3 by the mask rules; rows from this level down follow
		/// their parent where no rule decided them.
		/// </summary>
		public const int EvenLow = 4;

		/// <summary>
		/// First row whose visibility the rows filter applies.
		/// </summary>
		public const int FltCellsStart = StartRow;

		/// <summary>
		/// The mask rules used when no MaskLevel3.txt is found: none, so the filter hides no row.
		/// </summary>
		public const string DefaultForMask = "";

		/// <summary>
		/// Cell texts of a decided filter value: shown and hidden.
		/// </summary>
		public const string FormatTrue = "TRUE";
		public const string FormatFalse = "FALSE";

		public const string EmptyStr = "";

		/// <summary>
		/// Colours as Excel reads them (red + green * 256 + blue * 65536): the fill of a report's
		/// group rows, blue (0, 112, 192), which the report lightens with TintAndShade, and the grey
		/// (128, 128, 128) of their border.
		/// </summary>
		public const int StartGroupColor = 0 + 112 * 256 + 192 * 65536;
		public const int ColorGrey = 128 + 128 * 256 + 128 * 65536;
	}
}
