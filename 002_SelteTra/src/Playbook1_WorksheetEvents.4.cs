using System;
using Microsoft.Office.Interop.Excel;

namespace SelteTra
{
	public partial class Playbook1_WorksheetEvents : Playbook_WorksheetEvents
	{
		private void AddDateToCell(string col)
		{
			// The time is read once, so the value passed to QuietlyModifyRange and the one written
			// to the cell are the same. The date goes into column col of the active cell's row.
			DateTime date = DateTime.Now;
			ExcelHelper.QuietlyModifyRange(Sheet, date, 
				active => ExcelHelper.GetRange(Sheet, col + active.Row, cell =>  {
							cell.Value = date;
							cell.VerticalAlignment = XlVAlign.xlVAlignCenter;
							cell.HorizontalAlignment = XlHAlign.xlHAlignCenter;
						}));
		}

		private static Action<Range> SetValueAndColor(object value, object color)
		{
			return cell =>
			{
				// Type.Missing means "leave unchanged", so a caller can set only the value or only
				// the fill colour.
				if (value != Type.Missing)
					cell.Value = value;
				if (color != Type.Missing)
					cell.Interior.Color = color;
			};
		}

		private static Action<_Worksheet> ColorByTestOfEffectiveness(Range target)
		{
			return sheet =>
			{
				string level = ExcelHelper.GetCellValue<string>(sheet, target.Row, 1);
				// Only level 3 and 4 rows are coloured; other rows keep their fill.
				if (level == "3" || level == "4")
				{
					dynamic match = ExcelHelper.MatchItem(sheet.Application, "TOE", target.Value);
					// A result that is not an int leaves the fill as it is, and so does any int
					// outside 1 to 7.
					if (match is int)
					{
						switch ((int)match)
						{
							case 1:
								target.Interior.Color = GRCColor.Green;
								break;
							case 2:
								target.Interior.Color = GRCColor.Grey2;
								break;
							case 3:
								target.Interior.Color = GRCColor.Grey1;
								break;
							case 4:
								target.Interior.Color = GRCColor.Yellow;
								break;
							case 5:
								target.Interior.Color = GRCColor.Orange;
								break;
							case 6:
								target.Interior.Color = GRCColor.Red;
								break;
							case 7:
								// Position 7 clears the fill instead of applying a colour.
								target.Interior.Color = XlColorIndex.xlColorIndexNone;
								break;
						}
					}
				}
			};
		}

		private Action<_Worksheet> RefreshLevels(Range target)
		{
			return sheet =>
			{
				int level = ExcelHelper.GetCellValue<int>(sheet, target.Row, 1);
				if (level == 3 || level == 4)
				{
					// The level tree is rebuilt from column A on each qualifying change.
					LevelTree<int> levels = GRCTools.GetLevels(sheet, "A", Consts.StartRow);
					GRCTools.SetQuietMode(ExcelApp,
						() => {
								levels.HandleClicked(target.Row);
								HighlightColoredRows(sheet, target.Row);
							 }, true, true, false);
				}
			};
		}

		/// <summary>
		/// Colours the test of operating effectiveness result (the column before S9) of row and of
		/// every row below it in its level group by that result, as ColorByTestOfEffectiveness does.
		/// </summary>
		private void HighlightColoredRows(_Worksheet sheet, int row)
		{
			LevelTree<int> branch = GRCTools.GetLevels(sheet, "A", Consts.StartRow).Find(row);
			if (branch == null) return;
			branch.EnumNodes(node =>
			{
				ExcelHelper.GetCell(sheet, node.Value, Separator.S9.From - 1, cell => ColorByTestOfEffectiveness(cell)(sheet));
				return true;
			});
		}
	}
}
