namespace SelteTra
{
	/// <summary>
	/// A cell of a worksheet by its 1-based row and column.
	/// </summary>
	partial class CellAddress
	{
		public int Row { get; private set; }
		public int Column { get; private set; }

		public CellAddress(int row, int column)
		{
			Row = row;
			Column = column;
		}
	}
}
