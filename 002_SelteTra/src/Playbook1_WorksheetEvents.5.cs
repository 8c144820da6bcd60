/*
 * Cascades a scope answer in a Playbook 1 worksheet down its row hierarchy. For the target cell,
 * its column picks a level and the row tree is read from column A. If the cell's value moved
 * between N/A-or-No and any other value, all rows of its branch get columns M, N, R and V
 * rewritten, one array per column. A Yes on a level-4 row is undone when the same column of its
 * parent row is not Yes.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Windows.Forms;
using XL = Microsoft.Office.Interop.Excel;
using static SelteTra.ExcelHelper;

namespace SelteTra
{
    /// <summary>
    /// Event Handlers for PlayBook 1 Worksheet objects.
    /// </summary>
    public partial class Playbook1_WorksheetEvents : Playbook_WorksheetEvents
	{
		protected override void ProcessSelectionChanged(_Worksheet sheet, Range target, SelectionChangedInfo changed)
		{
			base.ProcessSelectionChanged(sheet, target, changed);

			// Columns K and L map to level 3, N to level 4 and O to level 5; any other column
			// gives level 2, which skips all cascading below.
			int level = target.Column == 11 || target.Column == 12 ? 3 :
					   (target.Column == 14 ? 4 :
					   (target.Column == 15 ? 5 : 2));

			LevelTree<int> levels = LevelTree<int>.ReadWorksheetColumn(sheet, "A", 1, 0);

			if (level == 3 || level == 4 || level == 5)
			{
				bool cancel = false;

				var value = ExcelHelper.ConvertValue<string>(target.Value);
				bool notAssessed = string.Compare(value, "N/A", true) == 0 ||
								   string.Compare(value, "No", true) == 0;
				// True when the old value, held in changed, was already in the same N/A-or-No
				// state as the new one, so nothing needs to cascade.
				var unchanged = (notAssessed == (string.Compare(changed.activeCellValue, "N/A", ignoreCase: true) == 0 ||
												 string.Compare(changed.activeCellValue, "No", ignoreCase: true) == 0));
				if (!unchanged)
				{
					LevelTree<int> branch = levels.Find(target.Row);
					if (branch != null)
					{
						var lastRow = branch.LastOf(firstChild: true).Value;
						var firstRow = branch.FirstOf(firstChild: false).Value;

						if ((branch.Level == 4) && (string.Compare(value, "Yes", true) == 0))
						{
							GetCell(sheet, branch.Parent.Value, target.Column, cell =>
							{
								if (string.Compare(Convert.ToString(cell.Value), "Yes", true) != 0)
								{
									MessageBox.Show("You have selected 'No' to indicate that the Area is not in-scope. Therefore, all Topics and Controls related to this Area are also, by definition, out-of-scope.",
													"Assessment Runtime Engine", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
									cancel = true;
									// Restores the previous value, and the cancel flag stops the
									// method before any column is rewritten.
									target.Value = changed.activeCellValue;
								}
							});

							if (cancel) return;
						}

						if (level == 3)
						{
							GetRange(sheet, $"M{firstRow}:M{lastRow}", range =>
							{
								var values = GetValues(range);
								branch.EnumNodes(node =>
								{
									if (node.Level == 4)
										values[node.Value - firstRow + 1, 1] = notAssessed ? "No" : "Yes";
									return true;
								});
								range.Value = values;
								range.Interior.ColorIndex = XlColorIndex.xlColorIndexNone;
							});
						}

						GetRange(sheet, $"N{firstRow}:N{lastRow}", range =>
						{
							var values = GetValues(range);
							branch.EnumNodes(node =>
							{
								if (node.Level == 5)
									values[node.Value - firstRow + 1, 1] = notAssessed ? "N/A" : "Yes";
								return true;
							});
							range.Value = values;
						});

						GetRange(sheet, $"R{firstRow}:R{lastRow}", range =>
						{
							var values = GetValues(range);
							branch.EnumNodes(node =>
							{
								// Every node deeper than the edited level gets N/A, or ? when it
								// is back in scope.
								if (node.Level > level)
									values[node.Value - firstRow + 1, 1] = notAssessed ? "N/A" : "?";
								return true;
							});
							range.Value = values;
							range.Interior.ColorIndex = XlColorIndex.xlColorIndexNone;
						});

						// Column V is cleared only on level-5 rows and only when going out of
						// scope; switching back leaves it empty.
						if (notAssessed)
						{
							GetRange(sheet, $"V{firstRow}:V{lastRow}", range =>
							{
								var values = GetValues(range);
								branch.EnumNodes(node =>
								{
									if (node.Level == 5)
										values[node.Value - firstRow + 1, 1] = null;
									return true;
								});
								range.Value = values;
							});
						}
					}
				}
			}
		}
    }
}
