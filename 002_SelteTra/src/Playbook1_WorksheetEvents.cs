/*
 * Reacts to edits on a playbook worksheet: each private method takes the changed range, gets its
 * sheet through an ExcelHelper.GetWorkSheet callback, and rewrites, colours or clears related
 * cells of the same row according to the value entered. The tagging methods return true once they
 * have handled a tick (✓) or cross (✘), setting a local flag inside the callback and returning it
 * afterwards. Many handlers skip rows whose column A holds "5", while testOfDesignSection acts
 * only on such rows. CalculateRiskColumC and CalculateInherentRiskColumP derive columns C and AU
 * from lookup lists on the "Choice Lists" and "ProgramData" sheets.
 */
using System;
using System.Data;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using System.Windows.Forms;

namespace SelteTra
{
	public partial class Playbook1_WorksheetEvents : Playbook_WorksheetEvents
	{
		private string activeCellValue;

		/// <summary>
		/// Handles a tick or cross in a key-control cell and returns true only for those two
		/// values; a row whose column A is "5" is left untouched and returns false, and any other
		/// entry is cleared and unfilled, also returning false.
		/// </summary>
		private bool tagUntagKeyControl(Excel.Range target)
		{
			bool result = false;

			Action<string, object, int> updateCells = (cellRef, value, index) =>
			{
				ExcelHelper.GetCellValue<string>(target[index, 1]);
			};

			ExcelHelper.GetWorkSheet(target, sheet =>
			{
				// The return leaves the callback only, so result keeps its initial false for these
				// rows.
				if (ExcelHelper.GetCellValue<string>(sheet, target.Row, 1) == "5") { return; }

				// The "as string" cast sends numbers, dates and empty cells to the default branch,
				// which clears them.
				switch (target.Value as string)
				{
					case "✘":
						result = true;
						GRCTools.ClearCell(target);
						target.Interior.ColorIndex = Excel.XlColorIndex.xlColorIndexNone;
						// Builds one comma-separated union of whole columns AX and BL plus the
						// span from the first column of S1 to the last column of S3, then passes
						// that union's address to GRCTools.SetCellsValue with the updateCells
						// action.
						string rngAddress = ExcelHelper.GetRange(sheet, string.Join(",",
							"AX:AX",
							"BL:BL",
							ColumnIndex.ToLetter(Separator.S1.From) + ":" + ColumnIndex.ToLetter(Separator.S3.To))).Address;
						GRCTools.SetCellsValue(sheet, rngAddress, updateCells);
						break;
					case "✓":
						result = true;
						// Range indexers are 1-based and relative to target, so column index k
						// means the cell k - 1 columns right of target, and a negative index
						// reaches to its left.
						GRCTools.ClearCell(target);
						target[1, -(ColumnIndex.FromLetter("B") - Separator.S1.From)].Value = ExcelHelper.GetCellValue<string>(target[1, -(ColumnIndex.FromLetter("B") - Separator.S1.From)]);									// if ✓, then Relevant Assertion = Value of column B
						target[1, -(ColumnIndex.FromLetter("BB") - Separator.S2.From)].Value = ExcelHelper.GetCellValue<string>(target[1, -(ColumnIndex.FromLetter("BB") - Separator.S2.From)]);									// if ✓, then Anti-Fraud/DoL = Value of clm BB
						GRCTools.ColorHighDietary(target);                                              // if ✓ and column BK and BC = "Yes" then Highlight cell red
						ExcelHelper.GetCellValue<string>(target.Worksheet, target.Row, ColumnIndex.FromLetter("AK"), tstValue => // clear Test Design Details if key control = FALSE yes
						{
							// Test design details are kept when column AK holds "7" or "4"; any
							// other AK value clears the row's design and operating test cells.
							if (tstValue == "7" || tstValue == "4") { return; }
							ClearTestDesingActualOE(target);
						});
						result = true;
						break;
					default:
						target.ClearContents();
						target.Interior.ColorIndex = Excel.XlColorIndex.xlColorIndexNone;
						break;
				}
			});

			return result;
		}

		/// <summary>
		/// Same tick and cross handling as tagUntagKeyControl without the related-column updates: a
		/// cross clears the cell and its fill, a tick is cleared through GRCTools.ClearCell but
		/// keeps its fill, and only these two values return true.
		/// </summary>
		private bool tagUntagPrinciple(Excel.Range target)
		{
			bool result = false;

			ExcelHelper.GetWorkSheet(target, sheet =>
			{
				if (ExcelHelper.GetCellValue<string>(sheet, target.Row, 1) == "5") { return; }

				switch (target.Value)
				{
					case "✘":
						result = true;
						GRCTools.ClearCell(target);
						target.Interior.ColorIndex = Excel.XlColorIndex.xlColorIndexNone;
						break;
					case "✓":
						result = true;
						GRCTools.ClearCell(target);
						result = true;
						break;
					default:
						target.ClearContents();
						target.Interior.ColorIndex = Excel.XlColorIndex.xlColorIndexNone;
						break;
				}
			});

			return result;
		}

		/// <summary>
		/// Toggles the shape named "Picture 4" on the target's sheet; returns true whenever that
		/// shape is found, false if the callback never runs.
		/// </summary>
		private bool displayInherentRiskHeatmap(Excel.Range target)
		{
			bool result = false;

			ExcelHelper.GetWorkSheet(target, sheet =>
			{
				ExcelHelper.GetShape(sheet, "Picture 4", picture =>
				{
					result = true;
					GRCTools.SetQuietMode(ExcelApp, () =>
					{
						// Hiding the picture gives the Delete key and Ctrl+X back their normal
						// behaviour (OnKey with no procedure) and moves the selection to AU4.
						if (picture.Visible == Microsoft.Office.Core.MsoTriState.msoTrue)
						{
							picture.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
							ExcelApp.OnKey("{Del}");
							ExcelApp.OnKey("^{x}");

							ExcelHelper.GetRange(sheet, "AU4", range => range.Select());
						}
						else
						{
							// While the picture is shown, Delete and Ctrl+X are mapped to an empty
							// procedure so they do nothing, and the picture is locked.
							ExcelApp.OnKey("{Del}", "");
							ExcelApp.OnKey("^{x}", "");
							picture.Locked = true;
							picture.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;

							ExcelHelper.GetVisibleRange(ExcelApp, visibleRange =>
							{
								// Centres the picture in the visible window: with a visible top of
								// 100, a height of 400 and a picture height of 200, Top = 100 +
								// 200 - 100 = 200; Left is worked out the same way from the
								// widths.
								picture.Top = Convert.ToSingle((double)visibleRange.Top + ((double)visibleRange.Height / 2) - ((double)picture.Height / 2));
								picture.Left = Convert.ToSingle((double)visibleRange.Left + ((double)visibleRange.Width / 2) - ((double)picture.Width / 2));
							});

							// The last used row in column A bounds the impact and likelihood pairs
							// in AS:AT, starting at row 11, that GRCTools.ReadWriteMatrix reads
							// from the workbook.
							int lastRow = ExcelHelper.GetLastRow(sheet, "A");
							ExcelHelper.GetWorkbook(sheet, wb =>
							{
								ExcelHelper.GetRange(sheet, string.Concat("AS11", ":", "AT", lastRow), riskRange => GRCTools.ReadWriteMatrix(wb, riskRange));
							});
						}
					}, true, true, false);
				});
			});

			return result;
		}

		/// <summary>
		/// Sets the control type of a row. "Preventive" fills Q:AB with colour index 19 and
		/// "Detective" fills it with 44, each filling an empty column P with the other type;
		/// "Directive" removes the fill, and any other value is cleared and returns false.
		/// </summary>
		private bool setPreventiveOrDetective(Excel.Range target)
		{
			bool result = false;

			ExcelHelper.GetWorkSheet(target, sheet =>
			{
				switch (target.Value)
				{
					case "Preventive":
						result = true;
						GRCTools.ClearCell(target);
						// Offset is 0-based, so adding Q minus target.Column lands on column Q of
						// the same row whatever column target is in; for a target in P (16), the
						// offset is 17 - 16 = 1.
						sheet.get_Range(target.Offset[0, ColumnIndex.FromLetter("Q") - target.Column], sheet.Cells[target.Row, ColumnIndex.FromLetter("AB")]).Interior.ColorIndex = 19;
						ExcelHelper.GetCell(sheet, target.Row, ColumnIndex.FromLetter("P"), cell =>
						{
							if (cell.Value == null)
							{
								cell.Value2 = "Detective";
							}
						});
						break;
					case "Detective":
						result = true;
						GRCTools.ClearCell(target);
						sheet.get_Range(target.Offset[0, ColumnIndex.FromLetter("Q") - target.Column], sheet.Cells[target.Row, ColumnIndex.FromLetter("AB")]).Interior.ColorIndex = 44;
						ExcelHelper.GetCell(sheet, target.Row, ColumnIndex.FromLetter("P"), cell =>
						{
							if (cell.Value == null)
							{
								cell.Value2 = "Preventive";
							}
						});
						break;
					case "Directive":
						result = true;
						GRCTools.ClearCell(target);
						// Directive leaves column P as it is and only removes the Q:AB fill.
						sheet.get_Range(target.Offset[0, ColumnIndex.FromLetter("Q") - target.Column], sheet.Cells[target.Row, ColumnIndex.FromLetter("AB")]).Interior.ColorIndex = Excel.XlColorIndex.xlColorIndexNone;
						break;
					default:
						target.ClearContents();
						break;
				}
			});

			return result;
		}

		/// <summary>
		/// A tick centres the cell, sets BC to an empty string and M to 1, then clears BC, BD and
		/// BE through GRCTools.ClearCell; a cross clears the cell. Any other value changes nothing
		/// and returns false.
		/// </summary>
		private bool tagUntagAntifraud(Excel.Range target)
		{
			bool result = false;

			ExcelHelper.GetWorkSheet(target, sheet =>
			{
				if (target.Value == "✓")
				{
					target.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
					sheet.Cells[target.Row, ColumnIndex.FromLetter("BC")].Value = "";						// Is DoL applicable to this exposure?
					sheet.Cells[target.Row, ColumnIndex.FromLetter("M")].Value = 1;							// MOST RECENT TEST: Risk Scoring (off)

					GRCTools.ClearCell(sheet.Cells[target.Row, ColumnIndex.FromLetter("BC")]);
					GRCTools.ClearCell(sheet.Cells[target.Row, ColumnIndex.FromLetter("BD")]);
					GRCTools.ClearCell(sheet.Cells[target.Row, ColumnIndex.FromLetter("BE")]);
					result = true;
				}
				else if (target.Value == "✘")
				{
					target.ClearContents();
					result = true;
				}
			});

			return result;
		}

		/// <summary>
		/// A tick rewrites one cell located relative to target from the S2 separator and returns
		/// true; a cross clears the cell; any other value returns false.
		/// </summary>
		private bool tagUntagRelevantAssertions(Excel.Range target)
		{
			bool result = false;

			ExcelHelper.GetWorkSheet(target, sheet =>
			{
				if (target.Value == "✓")
				{
					target[1, -(ColumnIndex.FromLetter("BA") - Separator.S2.From)].Value = ExcelHelper.GetCellValue<string>(target[1, -(ColumnIndex.FromLetter("BA") - Separator.S2.From)]);	// grab value of the row
					result = true;
				}
				else if (target.Value == "✘")
				{
					target.ClearContents();
					result = true;
				}
			});

			return result;
		}

		/// <summary>
		/// Scans S11:U to the last row, but only the edited rows have their U date rewritten and,
		/// for a TOD answer in S or T, their TOE or OE date cleared.
		/// </summary>
		private void setTheInScopeResponseDate(Excel.Range target)
		{
			ExcelHelper.GetWorkSheet(target, sheet =>
			{
				int lastRow = ExcelHelper.GetLastRow(sheet, _PlaybookConstants.ConstColA);
				ExcelHelper.GetRange(sheet, $"{_PlaybookConstants.ConstColumnS}11:{_PlaybookConstants.ConstColumnU}{lastRow}", interestedRange =>
				{
					int intColS = ColumnIndex.FromLetter(_PlaybookConstants.ConstColumnS);
					int intColT = ColumnIndex.FromLetter(_PlaybookConstants.ConstColumnT);
					int intColU = ColumnIndex.FromLetter(_PlaybookConstants.ConstColumnU);
					foreach (Excel.Range cell in interestedRange)
					{
						// The scanned range covers every row from 11 to the last row, so this
						// skips cells outside the edited rows; edited rows above 11 are never
						// reached.
						if (cell.Row < target.Row || cell.Row >= target.Row + target.Rows.Count)
							continue;
						// Column U cells of the range match neither branch and are passed over; a
						// row edited in both S and T gets its U date written twice.
						if (cell.Column == intColS)
						{
							if (cell.Value == _PlaybookConstants.ConstTODorTODEff)
							{
								// clear the value of TOE.
								int intTOEDate = ColumnIndex.FromLetter(_PlaybookConstants.ConstColTOEDate);
								sheet.Cells[cell.Row, intTOEDate].ClearContents();
							}
							// Write date to U
							GRCTools.WriteDate(sheet, sheet.Cells[cell.Row, intColU]);
						}
						else if (cell.Column == intColT)
						{
							if (cell.Value == _PlaybookConstants.ConstTODorTODEff)
							{
								int intDate = ColumnIndex.FromLetter(_PlaybookConstants.ConstColOEDate);
								sheet.Cells[cell.Row, intDate].ClearContents();
							}
							// Write date to U
							GRCTools.WriteDate(sheet, sheet.Cells[cell.Row, intColU]);
						};
					}
				});
			});
		}

		private void setDefSeverity(Excel.Range target)
		{
			ExcelHelper.GetWorkSheet(target, sheet =>
			{
				// A value of "5" in the edited cell itself, not in column A, skips the severity
				// update and leaves C as it was.
				if (target.Value == "5") { return; }
				CalculateRiskColumC(target);
			});
		}

		private void setBackgroundColourOfPulldownQ(Excel.Range target)
		{
			ExcelHelper.GetWorkSheet(target, sheet =>
			{
				if (ExcelHelper.GetCellValue<string>(sheet, target.Row, 1) == "5")
				{
					// Only rows whose column A is "5" are recoloured, using GRCTools.SetBackColor
					// with columns BE and Q.
					GRCTools.SetBackColor(sheet, target, ColumnIndex.FromLetter("BE"), ColumnIndex.FromLetter("Q"));
				}
			});
		}

		private void setBackgroundColourOfPulldownS(Excel.Range target)
		{
			ExcelHelper.GetWorkSheet(target, sheet =>
			{
				// Column A picks the source column passed to SetBackColor for S ("3" AP, "4" AN,
				// "5" AL), the same columns CalculateRiskColumC reads; any other value leaves the
				// colour unchanged.
				switch (ExcelHelper.GetCellValue<string>(sheet, target.Row, 1))
				{
					case "3": GRCTools.SetBackColor(sheet, target, ColumnIndex.FromLetter("AP"), ColumnIndex.FromLetter("S")); break;
					case "4": GRCTools.SetBackColor(sheet, target, ColumnIndex.FromLetter("AN"), ColumnIndex.FromLetter("S")); break;
					case "5": GRCTools.SetBackColor(sheet, target, ColumnIndex.FromLetter("AL"), ColumnIndex.FromLetter("S")); break;
				}
			});
		}

		/// <summary>
		/// Same scheme as for S, but for column T with source columns AV, AT and AR.
		/// </summary>
		private void setBackgroundColourOfPulldownT(Excel.Range target)
		{
			ExcelHelper.GetWorkSheet(target, sheet =>
			{
				switch (ExcelHelper.GetCellValue<string>(sheet, target.Row, 1))
				{
					case "3": GRCTools.SetBackColor(sheet, target, ColumnIndex.FromLetter("AV"), ColumnIndex.FromLetter("T")); break;
					case "4": GRCTools.SetBackColor(sheet, target, ColumnIndex.FromLetter("AT"), ColumnIndex.FromLetter("T")); break;
					case "5": GRCTools.SetBackColor(sheet, target, ColumnIndex.FromLetter("AR"), ColumnIndex.FromLetter("T")); break;
				}
			});
		}

		private void settingImpactAndLikelihood(Excel.Range target)
		{
			ExcelHelper.GetWorkSheet(target, sheet =>
			{
				// The comparison is against the text "5", so an empty, numeric or other value in
				// AJ still recalculates AU.
				if (sheet.Cells[target.Row, ColumnIndex.FromLetter("AJ")].Value != "5")
				{
					CalculateInherentRiskColumP(target);
				}
			});
		}

		/// <summary>
		/// Records the test of design outcome picked from the BP value. The outcome's position in
		/// the "TOD" list selects which dates, labels and fills are written across the row,
		/// relative to the S8 to S12 separators.
		/// </summary>
		private void testOfDesignSection(Excel.Range target)
		{
			ExcelHelper.GetWorkSheet(target, sheet =>
			{
				if (ExcelHelper.GetCellValue<string>(sheet, target.Row, 1) != "5") return;

				// Writes the date in short format followed by the weekday name in parentheses, so
				// the cell gets text rather than a date value.
				void assignToDate(int row, int col, DateTime date)
				{
					ExcelHelper.GetCell(sheet, row, col, cell => cell.Value = string.Concat(date.ToShortDateString(), " (", date.DayOfWeek.ToString(), ")"));
				};

				// System.Type.Missing for value or color means leave that part of the cell
				// unchanged, whereas a null value clears the content and a null color becomes
				// colour index 0.
				void assignTo(int row, int col, object value, object color)
				{
					ExcelHelper.GetCell(sheet, row, col, cell =>
					{
						if (value != System.Type.Missing) { cell.Value = value; }
						if (color != System.Type.Missing)
						{
							cell.Interior.ColorIndex = (Excel.XlColorIndex)((int?)color ?? 0);
						}
					});
				};

				// CR is emptied before the outcome is applied, and the check on CR11 comes last.
				ExcelHelper.GetCell(sheet, target.Row, ColumnIndex.FromLetter("CR"), cell => cell.Value = null);

				object valTOD = null;
				object valClm = ExcelHelper.GetCellValue(sheet, target.Row, ColumnIndex.FromLetter("BP"));
				// Outcomes 1 to 3 stamp BQ with today's date and copy the cell before S8 into the
				// two columns after S11's start; 4 to 6 also clear BZ, show a modal notice and
				// mark S12 as awaiting remediation; 7 clears the row's outcome cells. Any other
				// result changes only CR.
				switch (ExcelHelper.MatchItem(sheet.Application, "TOD", valClm))
				{
					case 1:
						// CTRL is EFFECTIVE by design and is implemented properly - the ctrl appears to be operating effectively to mitigate the named risk
						assignToDate(target.Row, ColumnIndex.FromLetter("BQ"), DateTime.Today);
						assignTo(target.Row, Separator.S8.From - 1, System.Type.Missing, GRCColor.Green);
						assignTo(target.Row, Separator.S9.From - 1, "?", Excel.XlColorIndex.xlColorIndexNone);
						assignTo(target.Row, Separator.S9.From + 2, null, System.Type.Missing);
						assignTo(target.Row, Separator.S10.From - 1, "N/A", Excel.XlColorIndex.xlColorIndexNone);
						// Read after the fill change on that cell, which leaves its value alone,
						// so valTOD is the value the cell already held.
						valTOD = ExcelHelper.GetCellValue(sheet, target.Row, Separator.S8.From - 1);
						assignTo(target.Row, Separator.S11.From + 2, valTOD, System.Type.Missing);
						assignTo(target.Row, Separator.S11.From + 3, valTOD, GRCColor.Green);
						assignTo(target.Row, Separator.S12.From + 3, null, Excel.XlColorIndex.xlColorIndexNone);
						break;

					case 2:
						// CTRL is BARELY EFFECTIVE
						assignToDate(target.Row, ColumnIndex.FromLetter("BQ"), DateTime.Today);
						assignTo(target.Row, Separator.S8.From - 1, System.Type.Missing, Excel.XlColorIndex.xlColorIndexNone);
						assignTo(target.Row, Separator.S9.From - 1, "?", Excel.XlColorIndex.xlColorIndexNone);
						assignTo(target.Row, Separator.S9.From + 2, null, System.Type.Missing);
						assignTo(target.Row, Separator.S10.From - 1, "N/A", Excel.XlColorIndex.xlColorIndexNone);
						valTOD = ExcelHelper.GetCellValue(sheet, target.Row, Separator.S8.From - 1);
						assignTo(target.Row, Separator.S11.From + 2, valTOD, System.Type.Missing);
						assignTo(target.Row, Separator.S11.From + 3, valTOD, Excel.XlColorIndex.xlColorIndexNone);
						assignTo(target.Row, Separator.S12.From + 3, null, Excel.XlColorIndex.xlColorIndexNone);
						break;

					case 3:
						// CTRL is INEFFECTIVE
						assignToDate(target.Row, ColumnIndex.FromLetter("BQ"), DateTime.Today);
						// From here on the ineffective outcomes write "TOD" after S9 and
						// "Ineffective" after S11, and repeat the same fill on the three cells
						// they touch.
						assignTo(target.Row, Separator.S8.From - 1, System.Type.Missing, GRCColor.Grey3);
						assignTo(target.Row, Separator.S9.From - 1, "?", Excel.XlColorIndex.xlColorIndexNone);
						assignTo(target.Row, Separator.S9.From + 2, "TOD", System.Type.Missing);
						valTOD = ExcelHelper.GetCellValue(sheet, target.Row, Separator.S8.From - 1);
						assignTo(target.Row, Separator.S10.From - 1, valTOD, GRCColor.Grey3);
						assignTo(target.Row, Separator.S11.From + 2, "Ineffective", System.Type.Missing);
						assignTo(target.Row, Separator.S11.From + 3, valTOD, GRCColor.Grey3);
						assignTo(target.Row, Separator.S12.From + 3, null, Excel.XlColorIndex.xlColorIndexNone);
						break;

					case 4:
						assignToDate(target.Row, ColumnIndex.FromLetter("BQ"), DateTime.Today);
						ExcelHelper.GetCell(sheet, target.Row, ColumnIndex.FromLetter("BZ"), cell => { cell.ClearContents(); });
						// The message box is modal, so the remaining writes of this case happen
						// only after the user clicks OK.
						System.Windows.Forms.MessageBox.Show("Until the Design and Implementation of this control has been effectively remediated and retested, Operational Effectiveness testing (Columns BR to BY) is futile.", "Remediate Design and Implementation", MessageBoxButtons.OK, MessageBoxIcon.Information);
						assignTo(target.Row, Separator.S8.From - 1, System.Type.Missing, GRCColor.Yellow);
						assignTo(target.Row, Separator.S9.From - 1, "?", Excel.XlColorIndex.xlColorIndexNone);
						assignTo(target.Row, Separator.S9.From + 2, "TOD", System.Type.Missing);
						valTOD = ExcelHelper.GetCellValue(sheet, target.Row, Separator.S8.From - 1);
						assignTo(target.Row, Separator.S10.From - 1, valTOD, GRCColor.Yellow);
						assignTo(target.Row, Separator.S11.From + 2, "Ineffective", System.Type.Missing);
						assignTo(target.Row, Separator.S11.From + 3, valTOD, GRCColor.Yellow);
						assignTo(target.Row, Separator.S12.From + 3, "Awaiting TOD Remediation", GRCColor.Grey2);
						break;

					case 5:
						assignToDate(target.Row, ColumnIndex.FromLetter("BQ"), DateTime.Today);
						ExcelHelper.GetCell(sheet, target.Row, ColumnIndex.FromLetter("BZ"), cell => { cell.ClearContents(); });
						System.Windows.Forms.MessageBox.Show("Until the Design and Implementation of this control has been effectively remediated and retested, Operational Effectiveness testing (Columns BR to BY) is futile.", "Remediate Design and Implementation", MessageBoxButtons.OK, MessageBoxIcon.Information);
						assignTo(target.Row, Separator.S8.From - 1, System.Type.Missing, GRCColor.Orange);
						assignTo(target.Row, Separator.S9.From - 1, "?", Excel.XlColorIndex.xlColorIndexNone);
						assignTo(target.Row, Separator.S9.From + 2, "TOD", System.Type.Missing);
						valTOD = ExcelHelper.GetCellValue(sheet, target.Row, Separator.S8.From - 1);
						assignTo(target.Row, Separator.S10.From - 1, valTOD, GRCColor.Orange);
						assignTo(target.Row, Separator.S11.From + 2, "Ineffective", System.Type.Missing);
						assignTo(target.Row, Separator.S11.From + 3, valTOD, GRCColor.Orange);
						assignTo(target.Row, Separator.S12.From + 3, "Awaiting TOD Remediation", GRCColor.Grey2);
						break;

					case 6:
						assignToDate(target.Row, ColumnIndex.FromLetter("BQ"), DateTime.Today);
						ExcelHelper.GetCell(sheet, target.Row, ColumnIndex.FromLetter("BZ"), cell => { cell.ClearContents(); });
						System.Windows.Forms.MessageBox.Show("Until the Design and Implementation of this control has been effectively remediated and retested, Operational Effectiveness testing (Columns BR to BY) is futile.", "Remediate Design and Implementation", MessageBoxButtons.OK, MessageBoxIcon.Information);
						assignTo(target.Row, Separator.S8.From - 1, System.Type.Missing, GRCColor.Red);
						assignTo(target.Row, Separator.S9.From - 1, "?", Excel.XlColorIndex.xlColorIndexNone);
						assignTo(target.Row, Separator.S9.From + 2, "TOD", System.Type.Missing);
						valTOD = ExcelHelper.GetCellValue(sheet, target.Row, Separator.S8.From - 1);
						assignTo(target.Row, Separator.S10.From - 1, valTOD, GRCColor.Red);
						assignTo(target.Row, Separator.S11.From + 2, "Ineffective", System.Type.Missing);
						assignTo(target.Row, Separator.S11.From + 3, valTOD, GRCColor.Red);
						assignTo(target.Row, Separator.S12.From + 3, "Awaiting TOD Remediation", GRCColor.Grey2);
						break;

					// Outcome 7 resets the row: BQ and BZ are cleared, and the cells written by
					// the other outcomes are emptied, plus the fifth cells after S11 and S12 and
					// the third after S12.
					case 7:
						ExcelHelper.GetCell(sheet, target.Row, ColumnIndex.FromLetter("BQ"), cell => { cell.ClearContents(); });
						ExcelHelper.GetCell(sheet, target.Row, ColumnIndex.FromLetter("BZ"), cell => { cell.ClearContents(); });
						assignTo(target.Row, Separator.S8.From - 1, System.Type.Missing, Excel.XlColorIndex.xlColorIndexNone);
						assignTo(target.Row, Separator.S9.From - 1, "?", Excel.XlColorIndex.xlColorIndexNone);
						assignTo(target.Row, Separator.S9.From + 2, null, System.Type.Missing);
						assignTo(target.Row, Separator.S10.From - 1, null, Excel.XlColorIndex.xlColorIndexNone);
						assignTo(target.Row, Separator.S11.From + 2, null, System.Type.Missing);
						assignTo(target.Row, Separator.S11.From + 3, null, Excel.XlColorIndex.xlColorIndexNone);
						assignTo(target.Row, Separator.S11.From + 4, null, System.Type.Missing);
						assignTo(target.Row, Separator.S12.From + 2, null, System.Type.Missing);
						assignTo(target.Row, Separator.S12.From + 3, null, Excel.XlColorIndex.xlColorIndexNone);
						assignTo(target.Row, Separator.S12.From + 4, null, System.Type.Missing);
						break;
				}

				GRCTools.CheckDate(sheet, "CR11");
			});
		}

		/// <summary>
		/// The default severity of an S answer: column A picks the Choice Lists column the answer
		/// comes from, as for its colour ("3" AP, "4" AN, "5" AL), and the answer's position in that
		/// list is written to C. An answer the list lacks, or another level, clears C.
		/// </summary>
		private void CalculateRiskColumC(Excel.Range target)
		{
			ExcelHelper.GetWorkSheet(target, sheet =>
			{
				string listColumn = null;
				switch (ExcelHelper.GetCellValue<string>(sheet, target.Row, 1))
				{
					case "3": listColumn = "AP"; break;
					case "4": listColumn = "AN"; break;
					case "5": listColumn = "AL"; break;
				}
				// Stays 0 when column A is none of the three levels, which clears C; for an answer
				// at the third position of AP3:AP100 C becomes 3.
				int severity = 0;
				if (listColumn != null)
				{
					object answer = target.Value2;
					ExcelHelper.GetWorkSheet(sheet.Application, "Choice Lists", choiceLists =>
						ExcelHelper.GetRange(choiceLists, $"{listColumn}3:{listColumn}100", list => severity = ExcelHelper.MatchItem(ExcelHelper.GetValues(list), answer)));
				}
				// Only positive positions are written; 0 stores null, which empties C.
				ExcelHelper.GetCell(sheet, target.Row, ColumnIndex.FromLetter("C"), cell => cell.Value2 = severity > 0 ? (object)severity : null);
			});
		}

		/// <summary>
		/// The inherent risk of the row from its impact (AS) and likelihood (AT): their positions in
		/// the ProgramData lists Impact and Likelihood give the rating of GRCTools.GetInherentRisk,
		/// written to AU ("Very Low" to "Very High"). The sixth item of a list means not rated, and
		/// an unrated or unknown value clears AU.
		/// </summary>
		private void CalculateInherentRiskColumP(Excel.Range target)
		{
			ExcelHelper.GetWorkSheet(target, sheet =>
			{
				object impact = ExcelHelper.GetCellValue(sheet, target.Row, ColumnIndex.FromLetter("AS"));
				object likelihood = ExcelHelper.GetCellValue(sheet, target.Row, ColumnIndex.FromLetter("AT"));
				// Both positions start at 0 and keep it unless the ProgramData lookups run, so
				// GetInherentRisk receives 0 for any missing sheet or range.
				int impactIndex = 0, likelihoodIndex = 0;
				ExcelHelper.GetWorkSheet(sheet.Application, "ProgramData", programData =>
				{
					ExcelHelper.GetRange(programData, "Impact", range => impactIndex = ExcelHelper.MatchItem(ExcelHelper.GetValues(range), impact));
					ExcelHelper.GetRange(programData, "Likelihood", range => likelihoodIndex = ExcelHelper.MatchItem(ExcelHelper.GetValues(range), likelihood));
				});
				// The rating is written even when it is null or empty, so a new result always
				// replaces the old AU value.
				string rating = GRCTools.GetInherentRisk(impactIndex, likelihoodIndex);
				ExcelHelper.GetCell(sheet, target.Row, ColumnIndex.FromLetter("AU"), cell => cell.Value2 = rating);
			});
		}

		/// <summary>
		/// Clears the test of design and the test of operating effectiveness of the row, from the
		/// first design input after S7 to the operating test date at S9 (BN:BZ), with their fills.
		/// </summary>
		private void ClearTestDesingActualOE(Excel.Range target)
		{
			ExcelHelper.GetWorkSheet(target, sheet =>
			{
				// Builds a single-row address from the column after S7's start to the column at
				// S9's start, in the target's row, so only that row is cleared.
				string address = $"{ColumnIndex.ToLetter(Separator.S7.From + 1)}{target.Row}:{ColumnIndex.ToLetter(Separator.S9.From)}{target.Row}";
				ExcelHelper.GetRange(sheet, address, range =>
				{
					range.ClearContents();
					range.Interior.ColorIndex = Excel.XlColorIndex.xlColorIndexNone;
				});
			});
		}
	}
}
