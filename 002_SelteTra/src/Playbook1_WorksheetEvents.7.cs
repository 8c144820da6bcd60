using System;
using static SelteTra.GRCColor;

namespace SelteTra
{
	public partial class Playbook1_WorksheetEvents : Playbook_WorksheetEvents
	{
		private sealed partial class gb
		{
			internal void aji(Microsoft.Office.Interop.Excel._Worksheet sheet)
			{
				double b = ExcelHelper.GetCellValue<double>(sheet, target.Row, 1);
				dynamic targetValue = ExcelHelper.ConvertValue<string>(target.get_Value(Type.Missing));
				// Only rows whose column 1 level is 5 or more respond to the click; shallower rows
				// are left unchanged.
				if (b >= 5.0)
				{
					GRCTools.SetQuietMode(ajg.ExcelApp, delegate
					{
						// An empty response cell starts the cycle at Yes.
						if (string.IsNullOrEmpty(targetValue))
						{
							updateCells("Ariel", "Yes", Black);
						}
						else
						{
							// Comparisons ignore case, so "yes" or "NO" typed by hand step the
							// same way.
							if (string.Compare(targetValue, "Yes", true) == 0)
							{
								updateCells("Ariel", "No", Black);
							}
							else
							{
								if (string.Compare(targetValue, "No", true) == 0)
								{
									// Save the thread's DPI awareness so it can be put back after
									// the dialog; the box is shown under context -2.
									int threadDpiAwarenessContext = DPIAwareAPI.GetThreadDpiAwarenessContext();
									DPIAwareAPI.SetThreadDpiAwarenessContext(-2);
									System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("An N/A response will grey out this item row and reset any inputs you may have made to their default setting. Do you want to continue?", "Assessment Runtime Engine", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
									// Restore the saved context straight after the dialog closes,
									// before any cells are written.
									DPIAwareAPI.SetThreadDpiAwarenessContext(threadDpiAwarenessContext);
									if (result == System.Windows.Forms.DialogResult.Yes)
									{
										updateCells("Ariel", "N/A", Grey);
										// Confirming N/A writes a reset value into each input
										// column of the row, using column offsets from the section
										// separators.
										ExcelHelper.GetCell(sheet, target.Row, ColumnIndex.FromLetter("R"), eo.aeg.afq);
										ExcelHelper.GetCell(sheet, target.Row, ColumnIndex.FromLetter("V"), eo.aeg.afr);
										ExcelHelper.GetCell(sheet, target.Row, Separator.S3.From + 2, eo.aeg.afs);
										ExcelHelper.GetCell(sheet, target.Row, Separator.S3.From + 3, eo.aeg.aft);
										ExcelHelper.GetCell(sheet, target.Row, Separator.S3.From + 4, eo.aeg.afu);
										ExcelHelper.GetCell(sheet, target.Row, Separator.S8.From - 1, eo.aeg.afv);
										ExcelHelper.GetCell(sheet, target.Row, Separator.S9.From - 1, eo.aeg.afw);
										ExcelHelper.GetCell(sheet, target.Row, Separator.S9.From + 2, eo.aeg.afx);
										ExcelHelper.GetCell(sheet, target.Row, Separator.S10.From - 1, eo.aeg.afy);
										ExcelHelper.GetCell(sheet, target.Row, Separator.S11.From + 2, eo.aeg.afz);
										ExcelHelper.GetCell(sheet, target.Row, Separator.S11.From + 3, eo.aeg.aga);
										ExcelHelper.GetCell(sheet, target.Row, Separator.S11.From + 4, eo.aeg.agb);
										ExcelHelper.GetCell(sheet, target.Row, Separator.S12.From + 2, eo.aeg.agc);
										ExcelHelper.GetCell(sheet, target.Row, Separator.S12.From + 3, eo.aeg.agd);
										ExcelHelper.GetCell(sheet, target.Row, Separator.S12.From + 4, eo.aeg.age);
									}
									else
									{
										updateCells("Ariel", "Yes", Black);
									}
								}
								else
								{
									ExcelHelper.GetCell(sheet, target.Row, Separator.S3.From + 3, eo.aeg.agf);
									ExcelHelper.GetCell(sheet, target.Row, Separator.S10.From - 1, eo.aeg.agg);
									ExcelHelper.GetCell(sheet, target.Row, Separator.S11.From + 3, eo.aeg.agh);
									ExcelHelper.GetCell(sheet, target.Row, Separator.S11.From + 4, eo.aeg.agi);
									ExcelHelper.GetCell(sheet, target.Row, Separator.S12.From + 3, eo.aeg.agj);
									ExcelHelper.GetCell(sheet, target.Row, Separator.S12.From + 4, eo.aeg.agk);
									ExcelHelper.GetCell(sheet, target.Row, ColumnIndex.FromLetter("R"), eo.aeg.agl);
									updateCells("Ariel", "Yes", Black);
								}
							}
						}
					}, false, true, false);
				}
			}
		}

		private sealed partial class gc
		{
			public object targetValue;

			public Microsoft.Office.Interop.Excel._Worksheet sheet;

			public Playbook1_WorksheetEvents.gb ajj;
		}
	}
}
