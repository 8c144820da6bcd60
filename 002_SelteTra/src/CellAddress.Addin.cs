namespace SelteTra
{
	partial class CellAddress
	{
		/// <summary>
		/// The cell in A1 style with absolute row and column, as Excel's Range.Address gives it:
		/// row 8, column 5 is "$E$8".
		/// </summary>
		public string Address => $"${ExcelHelper.ColumnIndexToColumnLetter(Column)}${Row}";
	}
}
