/*
 * Helpers for an Excel add-in that inspect and change playbook workbooks. A workbook's type comes
 * from a custom document property, and the licence tier comes from registry values checked by an
 * online licenser. The report list lives in columns AX:AZ of the "Choice Lists" sheet: the import
 * methods read it, copy each listed report sheet from a source workbook into the destination,
 * rename clashing sheets in three passes, and merge the source list back into that sheet. Other
 * methods rewrite report formulas and chart series, hide rows by rules from a mask file
 * (LoadImage, PrepMask, StrMatch), and build a new workbook from the enabled report templates.
 * Most of the Excel work runs inside SetQuietMode.
 */
using AddinExpress.MSO;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SelteTra
{
	partial class GRCTools
	{
		/// <summary>
		/// Returns the local application data folder joined with the given subfolders, ending with
		/// a separator, and creates it if it is absent. For example, ("A", "B") gives
		/// "&lt;LocalAppData&gt;\A\B\". With no subfolders, the base folder itself is returned with
		/// the trailing separator.
		/// </summary>
		public static string GetUserDataLocation(params string[] subFolders)
		{
			char separatorChar = Path.DirectorySeparatorChar;
			string str = separatorChar.ToString();
			string userApp = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			if (subFolders != null
				&& subFolders.Length > 0)
			{
				// add subfolders
				userApp += $"{str}" + string.Join(str, subFolders);
			}
			if (!Directory.Exists(userApp))
				Directory.CreateDirectory(userApp);

			return $"{userApp}{str}";
		}

		public static string GetPlaybookType(_Workbook wb)
		{
			// The callback rewrites a stored "ARQ" on the property itself to "DRQ", so reading the
			// type also updates such a workbook.
			return ExcelHelper.GetCustomProperty(wb, "SelteTraType", prop =>
			{
				if (prop.Value as string == "ARQ")
				{
					prop.Value = "DRQ";
				}
			});
		}

		public static string GetPlaybookType(Window window)
		{
			// Remains null unless GetWorkbook runs the callback.
			string bookType = null;
			ExcelHelper.GetWorkbook(window, wb =>
			{
				bookType = GetPlaybookType(wb);
			});
			return bookType;
		}

		public static bool IsSelteTra(Window window)
		{
			bool isSelteTra = false;
			ExcelHelper.GetWorkbook(window, wb =>
			{
				string bookType = GetPlaybookType(wb);
				// Both type families count here, unlike the _Workbook overload, which accepts only
				// RCM, RBA, DRQ and CPT and so returns false for "VRA".
				isSelteTra = IsSelteTra(bookType) || IsSelteTra2(bookType);
			});
			return isSelteTra;
		}

		public static bool IsSelteTra(string bookType)
		{
			return (bookType == "RCM"
				|| bookType == "RBA"
				|| bookType == "DRQ"
				|| bookType == "CPT");
		}

		public static bool IsSelteTra(_Workbook wb)
		{
			return IsSelteTra(GetPlaybookType(wb));
		}

		public static bool IsSelteTra2(string bookType)
		{
			return (bookType == "VRA");
		}

		public static string GetLicenseInfo()
		{
			// Registry.GetValue gives null when the key or value is missing. The string casts
			// throw InvalidCastException if a value is stored with a non-string type.
			string license = (string)Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\GRC Playbook Ltd\SelteTra", "LicenseKey", null);
			string domain = (string)Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\GRC Playbook Ltd\SelteTra", "myDomain", null);
			string version = (string)Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\GRC Playbook Ltd\SelteTra", "AppVersion", null);
			string email = (string)Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\GRC Playbook Ltd\SelteTra", "myEmail", null);

			if (license != null)
			{
				// A key that both starts and ends with "HS" gives Premium without calling the
				// licenser. Because the length check is 2 or more, "HS" alone qualifies.
				if (license.Length >= 2 &&
					license.Substring(0, 2) == "HS" &&
					license.Substring(license.Length - 2) == "HS")
				{
					return "Premium";
				}
				else
				{
					// Any other key is validated with the stored domain, version and email. The
					// active licence's title then maps to a tier: the two Premium titles give
					// "Premium", the two Standard titles give "Standard", and any other title
					// gives "Basic".
					EliteLicenser.LicenserBase licenser = new EliteLicenser.LicenserBase("YOUR_PRODUCT_ID", "2", "seltetra", "https://licensing.example/wp-json/licensor/");
					if (licenser.Active(license, domain, version, email))
					{
						if (licenser.EO.license_title == "Premium-Monthly" ||
							licenser.EO.license_title == "Premium-Annual")
						{
							return "Premium";
						}
						else if (licenser.EO.license_title == "Standard-Monthly" ||
							licenser.EO.license_title == "Standard-Annual")
						{
							return "Standard";
						}
						else
						{
							return "Basic";
						}
					}
					else
					{
						// A failed activation shows the licenser's message, then falls through to
						// the error string below.
						_ = MessageBox.Show("License Error : " + licenser.ErrorMessage, "Error Message");
					}
				}
			}
			// Reached when no key is stored or activation fails. It matches none of the tier names
			// that IsReportLimited compares against.
			return "License error in GetLicenseInfo()";
		}

		public static string ParseDataType(string cellValue)
		{
			// Returns the text after the last underscore: "Risk_Date" gives "Date" and "a_b_"
			// gives an empty string. A value without an underscore, or null, gives null.
			int index = cellValue?.LastIndexOf('_') ?? -1;
			if (index >= 0)
			{
				return cellValue.Substring(index + 1);
			}
			return null;
		}

		/// <summary>
		/// Only a sheet named "Choice Lists" (any case) is read; any other sheet or null gives an
		/// empty list. Rows run from 2 to the last used row of AX, with AX, AY and AZ holding id,
		/// name and description.
		/// </summary>
		public static List<ReportItem> GetReportsList(_Worksheet sheet)
		{
			List<ReportItem> returnValue = new List<ReportItem>();
			if (sheet != null
				&& string.Compare(sheet.Name, "Choice Lists", true) == 0)
			{
				int lastRow = ExcelHelper.GetLastRow(sheet, "AX");
				if (lastRow >= 2)
				{
					ExcelHelper.GetRange(sheet, $"AX2:AZ{lastRow}", range =>
					{
						object[,] values = ExcelHelper.GetValues(range);
						// i is the row's position within AX2:AZ<last>, so sheet row 2 is i = 1.
						// Rows lacking an id or name are skipped but still advance i, so each
						// ReportItem keeps its true position.
						for (int i = 1; i <= values.GetLength(0); i++) // columns from 1 => AX,
						{
							var idObj = values[i, 1];
							var nameObj = values[i, 2];
							var descriptionObj = values[i, 3];
							string id = ExcelHelper.ConvertValue<string>(idObj);
							string name = ExcelHelper.ConvertValue<string>(nameObj);
							string description = ExcelHelper.ConvertValue<string>(descriptionObj);
							if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(name))
							{
								ReportItem reportItem = new ReportItem(id, name, description, i);
								returnValue.Add(reportItem);
							}
						}
					});
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Premium gives true for every id. For other tiers, the risk and status group gives true
		/// only for Standard, while controlscan and status_m to status_r always give true. The rcm
		/// ids, status_bp to status_cv and unknown ids give false. For example, ("Heatmap",
		/// "Basic") returns false.
		/// </summary>
		public static bool IsReportLimited(string reportId, string limitedVersion)
		{
			if (limitedVersion == "Premium")
				return true;

			switch (reportId)
			{
				case "riskregister":
				case "Heatmap":
				case "diagreview":
				case "diagreview_gap":
				case "status_s":
				case "status_t":
				case "status_as":
				case "status_at":
				case "status_au":
				case "status_ce":
					return limitedVersion == "Standard";
				case "controlscan":
				case "controlscan_gap":
					return true;
				case "rcm_deficiency":
				case "rcm":
					return false;
				case "status_m":
				case "status_n":
				case "status_q":
				case "status_r":
					return true;
				case "status_bp":
				case "status_bw":
				case "status_by":
				case "status_cq":
				case "status_cv":
					return false;
				default:
					return false;
			}
		}

		/// <summary>
		/// Writes exactly list.Count rows from AX2 down, as id, name and description. Cells below
		/// the written rows are left as they are.
		/// </summary>
		public static void SetReportsList(_Worksheet sheet, List<ReportItem> list)
		{
			if (list != null
				&& sheet != null
				&& string.Compare(sheet.Name, "Choice Lists", true) == 0)
			{
				// The array is 1-based in both dimensions, matching the way the reading code
				// indexes Excel range values.
				object[,] values = (object[,])Array.CreateInstance(typeof(object), new int[] { list.Count, 3 }, new int[] { 1, 1 });
				int i = 1;
				foreach (var reportItem in list)
				{
					if (i <= values.GetLength(0))
					{
						values[i, 1] = reportItem.ID;
						values[i, 2] = reportItem.Name;
						values[i, 3] = reportItem.Description;
					}
					i++;
				}

				ExcelHelper.GetRange(sheet, "AX2", values.GetLength(0), 3, range =>
				{
					ExcelHelper.SetValues(range, values);
				});
			}
		}

		public static void ImportReports(_Workbook sourceBook, _Workbook destBook, bool updateOld,
			List<ReportItem> reportsList, Action<int, int> progress = null)
		{
			int processed = 0;

			// With no list passed in, the source workbook's own "Choice Lists" sheet supplies it.
			if (reportsList == null)
			{
				ExcelHelper.GetWorkSheet(sourceBook, "Choice Lists", sheet =>
				{
					reportsList = GetReportsList(sheet);
				});
			}

			if (reportsList != null && reportsList.Count > 0)
			{
				SetQuietMode(sourceBook.Application, () =>
				{
					// id - new sheet, orginal sheet
					Hashtable sheetList = new Hashtable();

					// check for sheets that need to be renamed
					for (int x = 0; x < reportsList.Count; x++)
					{
						ReportItem reportItem = reportsList[x];
						string sourceSheet = reportItem.ID;
						// With updateOld, the destination sheet sought is the item's old id when
						// it has one. Without updateOld, or when IDOld is null, source and
						// destination names are equal and no rename is needed.
						string destinSheet = (updateOld ? reportItem.IDOld : reportItem.ID) ?? reportItem.ID;

						if (destinSheet != sourceSheet)
						{
							// If the destination already has a sheet named with the new id, that
							// sheet is renamed "<id>(x)", but only after the user confirms. The
							// prompt appears only when a progress callback is given, so without
							// one a clash skips this item's rename.
							bool replaceOrigin = ExcelHelper.IsSheetExists(destBook, sourceSheet);

							if (!replaceOrigin || (progress != null && MessageBox.Show($"Warning! There is a sheet with name '{sourceSheet}', it will be replaced with {sourceSheet}(X). Confirm?", "Hey", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes))
							{
								if (replaceOrigin)
									ExcelHelper.GetWorkSheet(destBook, sourceSheet, sheet => { sheet.Name = $"{sourceSheet}(x)"; });
								// Runs the workbook macro "RefreshWorkbookFormulasWithoutCalc"
								// before the old sheet takes the new id.
								destBook.Application.Run("RefreshWorkbookFormulasWithoutCalc", destBook.Application.ActiveWorkbook);
								ExcelHelper.GetWorkSheet(destBook, destinSheet, sheet => { sheet.Name = $"{sourceSheet}"; }); //Rename method after change sheet to self name
								// Records new id → old name, so the last pass can give the renamed
								// sheet its old name back after the copies arrive.
								sheetList.Add(sourceSheet, $"{destinSheet}");
							}
							else
							{
								continue;
							}

						}
						else
						{
							// make sure that assessments always shows the Report sheets even if the go from Limited report to limited
							ExcelHelper.SetSheetVisible(destBook, destinSheet, true, true);
						}
					}

					// now copy sheets, old ones will become -old; copy name - report sheet name
					Hashtable renBook = new Hashtable();
					// The second pass copies every listed report, including those whose rename was
					// skipped. renBook maps each copy's name to its report id.
					foreach (var reportItem in reportsList)
					{
						destBook.Application.StatusBar = "Import - " + reportItem?.Name;
						string sourceSheet = reportItem.ID;

						ExcelHelper.GetWorkSheet(sourceBook, sourceSheet, sheet =>
						{
							ExcelHelper.CopyWorkSheet(destBook, sheet, System.Reflection.Missing.Value);
							ExcelHelper.GetActiveSheet(destBook, copy => renBook[copy.Name] = sourceSheet);
							destBook.Application.StatusBar = "Completed: " + (processed + 1);
							// progress receives the count before the increment, so the third copy
							// calls progress(count, 2) and leaves processed at 3.
							progress?.Invoke(reportsList.Count, processed++);
						});

						destBook.Application.StatusBar = "Import Completed";
					}

					// update shared formulas, rename sheets: a renamed old sheet gets its old name back,
					// a copy takes its report's name and the sheet that had it becomes "-old"
					for (int n = 0; n < destBook.Sheets.Count; n++)
					{
						ExcelHelper.GetWorkSheet(destBook, n + 1, sheet =>
						{
							if (sheetList.ContainsKey(sheet.Name))
								sheet.Name = $"{sheetList[sheet.Name]}";
							else if (renBook.ContainsKey(sheet.Name) && sheet.Name != $"{renBook[sheet.Name]}")
							{
								ExcelHelper.GetWorkSheet(destBook, renBook[sheet.Name], old => { old.Name = $"{old.Name}-old"; });
								sheet.Name = $"{renBook[sheet.Name]}";
							}
						});
					}

					try
					{
						// A failure of this macro is logged and not rethrown, so the list merge
						// below still runs.
						destBook.Application.Run("UpdateSharedFormulasAll", destBook.Application.ActiveWorkbook);
					}
					catch (Exception ex)
					{
						Log.AddMessage("UpdateSharedFormulasAll error: " + ex.Message, false);
					}
				}, true, true, false);
			}

			// The destination list is merged only when at least one sheet was copied. An item with
			// an existing id replaces that entry in place, and a new id is appended.
			if (processed > 0)
			{
				ExcelHelper.GetWorkSheet(destBook, "Choice Lists", sheet =>
				{
					// this workbook's list: an imported report replaces the one of its id, a new one is appended
					List<ReportItem> list = GetReportsList(sheet);
					foreach (var reportItem in reportsList)
					{
						int index = list.FindIndex(r => r.ID == reportItem.ID);
						if (index >= 0)
							list[index] = reportItem;
						else
							list.Add(reportItem);
					}
					SetReportsList(sheet, list);
				});
			}
		}

		/// <summary>
		/// Lets the user pick a source workbook, then imports its reports into the active workbook.
		/// Calculation is set to manual for the import, and the finally block restores it and
		/// clears the status bar even if opening or importing throws.
		/// </summary>
		public static void ImportReports(_Application xlApp)
		{
			// Stays true if the OpenWorkbook callback never runs, which leads to the "No new
			// reports" message.
			bool isSelteTra = true;

			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "Excel files (*.xl*)|*.xl*| All files(*.*)|*.*";
			dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			dlg.Title = "Select Assessment to import reports";

			if (dlg.ShowDialog() == DialogResult.OK)
			{
				int processed = 0;
				SetQuietMode(xlApp, () =>
				{
					ExcelHelper.GetActiveWorkbook(xlApp, destBook =>
					{
						XlCalculation reCalc = xlApp.Calculation;
						xlApp.Calculation = XlCalculation.xlCalculationManual;
						try
						{
							ExcelHelper.OpenWorkbook(xlApp, dlg.FileName, sourceBook =>
							{
								// Only the first type family passes, so a "VRA" source gets the
								// "not an Assessment" message.
								isSelteTra = IsSelteTra(sourceBook);
								List<ReportItem> reportsList = null;
								ExcelHelper.GetWorkSheet(sourceBook, "Choice Lists", sheet =>
								{
									reportsList = GetReportsList(sheet);
								});

								if (isSelteTra)
									ImportReports(sourceBook, destBook, true, reportsList, (max, index) =>
									{
										processed++;
										xlApp.StatusBar = "Import - " + $"{reportsList[index]?.Name}";
									});

								// The source is closed without saving.
								sourceBook.Close(false, Type.Missing, Type.Missing);
							}, false);
						}
						finally
						{
							xlApp.StatusBar = string.Empty;
							xlApp.Calculation = reCalc;
						}
					});
				}, true, true, false);
				if (isSelteTra)
				{
					MessageBox.Show(processed > 0
						? $"{processed} new reports were imported. Please check and save changes."
						: "No new reports were found in the selected Assessment.",
						"Assessment Runtime Engine",
						MessageBoxButtons.OK,
						MessageBoxIcon.Information);
				}
				else
				{
					MessageBox.Show("The selected assessment is not an Assessment.",
						"Assessment Runtime Engine",
						MessageBoxButtons.OK,
						MessageBoxIcon.Information);
				}
			}
		}

		public static void UpdateReports(_Application xlApp, List<ReportItem> list)
		{
			// Matches a sheet-qualified pair such as "!$C:$C". Because \w cannot match "$", a
			// fully absolute cell pair like "!$C$9:$C$50" does not match.
			Regex rx = new Regex(@"!(\$*\w+):(\$*\w+)");

			SetQuietMode(xlApp, () =>
			{
				foreach (ReportItem reportItem in list)
				{
					ExcelHelper.GetWorkSheet(xlApp, reportItem.ID, sheet =>
					{
						ExcelHelper.GetUsedRange(sheet, range =>
						{
							// Every cell's formula text is kept in the array, and the whole array
							// is written back at the end. Constants go back unchanged.
							object[,] values = ExcelHelper.GetFormulas(range);		// range
							int rows = values.GetLength(0);
							int cols = values.GetLength(1);

							object value = null;
							string sValue = null;
							for (int i = 1; i <= rows; i++)
							{
								for (int x = 1; x <= cols; x++)
								{
									value = values[i, x];

									if (value is string)
									{
										sValue = value as string;
										if (sValue.Length >= 0 && sValue.StartsWith("="))
										{
											// got a formula with ranges, update area A9 -> A1000, no matter sheet, it should be
											string result = rx.Replace(sValue, delegate (Match match)
											{
												string s = match.Value;
												GroupCollection groups = match.Groups;
												if (groups != null && groups.Count > 0)
												{
													string sCol = (groups.Count > 1) ? groups[1].Value : null;      // first colunm id
													string eCol = (groups.Count > 2) ? groups[2].Value : null;      // seconds column id
													if (sCol != null && eCol != null)
													{
														// Both captured parts get fixed rows appended.
														// "=COUNTA(Data!$C:$C)" becomes
														// "=COUNTA(Data!$C9:$C1000)".
														s = $"!{sCol}9:{eCol}1000";
													}
												}
												return s;
											});

											values[i, x] = result;
										}
									}
								}
							}

							range.Formula = values;
						});
					});
				}
			}, true, true, false);
		}

		public static void UpdateChartReferences(_Worksheet sheet, Action<Chart, Series> action)
		{
			ExcelHelper.EnumCharts(sheet, chart =>
			{
				ExcelHelper.EnumChartSeries(chart, series =>
				{
					string formula = series.Formula;
					string[] parts = null;
					if (!string.IsNullOrEmpty(formula))
					{
						// Strips every bracketed part, as in external-workbook references.
						// "[Src.xlsx]Sheet1!$B$2:$B$5" becomes "Sheet1!$B$2:$B$5". The series
						// formula is written back before it is split.
						series.Formula = Regex.Replace(formula, @"\[[^\]]+\]", string.Empty);
						parts = ExcelHelper.ExtractFormulaParams(series.Formula);
					}

					// setup series labels based on values
					try
					{
						const System.Reflection.BindingFlags methodFlags = System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public;
						// DataLabels and InsertChartField are called late-bound through
						// reflection. Any failure, such as a series without labels, is swallowed,
						// so action still runs for every series.
						if (series.GetType().InvokeMember("DataLabels", methodFlags, null, series, null) is DataLabels dataLabels)
						{
							if (dataLabels.Format?.TextFrame2?.TextRange is TextRange2 textRange)
							{
								textRange.GetType().InvokeMember("InsertChartField", methodFlags, null, textRange,
									new object[] { Microsoft.Office.Core.MsoChartFieldType.msoChartFieldRange, 
									(parts == null || parts.Length <= 1) ? string.Empty : parts[1] });
								Marshal.ReleaseComObject(textRange);
							}
						}
					}
					catch (Exception)
					{
					}

					action?.Invoke(chart, series);
				});
			});
		}

		public static void MakeRowsFilter(_Worksheet sheet)
		{
			// Builds the level tree from column A starting at Consts.StartRow. Nothing happens
			// unless there is both a last item and a level-2 item.
			LevelTree<int> levels = GetLevels(sheet, "A", Consts.StartRow);
			var last = levels.LastOf(true);
			var first = levels.FirstLevel(2, false);
			if (last != null && first != null)
			{
				object[,] values = null;
				bool?[,] mask = null;
				bool inScopeL3 = true;
				string[] m = null;
				string[] n = null;      // ampersand sep
				int index = 0;      // getting down line match
				SetQuietMode(sheet.Application, delegate ()
				{
					// Rules come from MaskLevel3.txt, taken from the user folder and then the
					// add-in folder, else from Consts.DefaultForMask. Each in-scope line names a
					// check and a term expression.
					string maskConfig = LoadImage("MaskLevel3.txt");
					System.IO.StringReader reader = null;
					if (maskConfig == null)
						reader = new System.IO.StringReader(Consts.DefaultForMask);
					else
						reader = new System.IO.StringReader(maskConfig);

					if (reader != null)
					{
						string line = null;
						do
						{
							line = reader.ReadLine();
							if (line != null)
							{
								// && binds tighter than ||, so a line is out of scope when it
								// starts with whitespace or is only the checks delimiter.
								if (line.Length > 0 && char.IsWhiteSpace(line[0]) ||
									line.Length == 1 && line[0] == ChecksplanConsts.ChecksDelimiter)
									inScopeL3 = false;
								else
									inScopeL3 = true;

								if (inScopeL3)
								{
									m = line.Split(ChecksplanConsts.ListSep);
									if (m.Length >= 2)
									{
										string q = (m[0]);
										// The terms are split on both the or and the and
										// delimiter: the first becomes the term to match and the
										// rest go into n. A single term leaves n null, so the copy
										// loop below does not run.
										string[] terms = m[1].Split(new char[] { ChecksplanConsts.OrDelimiter, ChecksplanConsts.AndDelimiter });
										if (terms.Length == 1)
											n = null;
										else
											n = new string[terms.Length - 1];

										for (int i = 1; i < terms.Length; i++)
										{
											n[i - 1] = terms[i];
										}

										m = new string[] { q, terms[0] };   // reuse of m
										// mm holds StartRow to StartRow+3, so this branch applies
										// only to the first four rule lines, once an earlier line
										// has loaded values and mask, and when the first term is
										// null.
										List<int> mm = new List<int>(Enumerable.Range(Consts.StartRow, 4));
										if (values != null
											&& mask != null
											&& mm.IndexOf(index + Consts.StartRow) >= 0
											&& ColID.IsNull(m[1]))
										{
											for (int i = 1; i <= values.GetLength(0); i++)
											{
												// set visible if not specified
												values[i, index + 1] = ColID.IsNull(values[i, index + 1]) ? Consts.FormatTrue : Consts.FormatFalse;
											}
											last.MakeVisible(levels, true, index + 1, values);
										}
										else
										{
											object v1 = m[1];
											// Loads the column chosen by this rule's position and
											// starts a fresh mask. PrepMask marks, in mask column
											// 0, the rows whose value matches the first term.
											values = (last.GetValue(sheet, CellRef.ColRange[index]) as object[,]);

											mask = new bool?[values.GetLength(0), values.GetLength(1)];

											PrepMask(values, v1, i => { mask[i, 0] = true; });

											// Tries the visibility strategies in turn until one
											// succeeds: the mask alone, a chooser that accepts
											// everything, then choosers that compare names or
											// patterns. The empty blocks exist only so the else-if
											// chain stops at the first success.
											if (last.MakeVisible(levels, true, Consts.ColIndex, mask)) { }
											else if (last.MakeVisible(levels, true, q, ref n, delegate (ref LevelTree<int>.LevelItem parent, bool deepCheck, string v, string[] u, string qq, ref string[] nn)
											{
												return true;
											}, Consts.ColIndex, values)) { }
											else if (last.MakeVisible(levels, true, q, ref n, delegate (ref LevelTree<int>.LevelItem parent, bool deepCheck, string v, string[] u, string qq, ref string[] nn)
											{
												if (parent != null && v != null
													&& v.Length >= ChecksplanConsts.CheckPrefix.Length)
												{
													// The value without CheckPrefix must equal the check
													// name, ignoring case. The second length check
													// applies to that remainder.
													v = v.Substring(ChecksplanConsts.CheckPrefix.Length);

													if (v != null
														&& v.Length >= ChecksplanConsts.CheckPrefix.Length
														&& string.Compare(v, qq, true) == 0)
													{
														return true;
													}
												}
												return false;
											}, Consts.ColIndex, values)) { ; }
											else if (last.MakeVisible(levels, true, q, ref n, delegate (ref LevelTree<int>.LevelItem parent, bool deepCheck, string v, string[] u, string qq, ref string[] nn)
											{
												if (u != null
													&& u.Length >= 2   // exact 2 allow only "*..."                                                   
													&& u[1] != null
													&& v != null)
												{
													if (StrMatch(v, u[1]))
													{
														return true;
													}
												}
												return false;
											}, Consts.ColIndex, values)) { }
											else if (last.MakeVisible(levels, true, q, ref n, delegate (ref LevelTree<int>.LevelItem parent, bool deepCheck, string v, string[] u, string qq, ref string[] nn)
											{
												if (last.values != null
													&& last.values.Length >= Consts.ColIndex
													&& last.values[Consts.ColIndex - 1] != null
													&& u != null
													&& u.Length >= 2   // exact 2 allow only "*..."                                                   
													&& u[1] != null
													&& v != null)
												{
													// Joins last's ColIndex value to v with "_" before
													// matching. "Ops" and "Pay" give "Ops_Pay", which is
													// tested against the pattern u[1].
													if (StrMatch(((last.values[Consts.ColIndex - 1] as string) ?? Consts.EmptyStr) + '_' + v, u[1]))
													{
														return true;
													}
												}
												return false;
											}, Consts.ColIndex, values)) { }
											else if (last.MakeVisible(levels, true, q, ref n, delegate (ref LevelTree<int>.LevelItem parent, bool deepCheck, string v, string[] u, string qq, ref string[] nn)
											{
												if (last.values != null
													&& last.values.Length >= Consts.ColIndex
													&& last.values[Consts.ColIndex - 1] != null
													&& u != null
													&& u.Length >= 2   // exact 2 allow only "*..."                                                   
													&& u[1] != null
													&& v != null)
												{
													if (StrMatch(v, u[1])
														|| StrMatch(((last.values[Consts.ColIndex - 1] as string) ?? Consts.EmptyStr) + '_' + v, u[1]))
													{
														return true;
													}
												}
												return false;
											}, Consts.ColIndex, values)) { }
											else if (last.MakeVisible(levels, true, q, ref n, delegate (ref LevelTree<int>.LevelItem parent, bool deepCheck, string v, string[] u, string qq, ref string[] nn)
											{
												if (parent != null
													&& parent.values != null
													&& parent.values.Length >= Consts.ColIndex
													&& u != null
													&& u.Length >= 2   // exact 2 allow only "*..."                                                   
													&& u[1] != null
													&& v != null)
												{
													// Like the previous chooser, but it joins with the
													// parent's value instead of last's, and it also
													// accepts v matching on its own.
													if (StrMatch(v, u[1])
														|| StrMatch((parent.values[Consts.ColIndex - 1] as string) + '_' + v, u[1]))
													{
														return true;
													}
												}
												return false;
											}, Consts.ColIndex, values)) { }
											else if (false
												|| n == null || n.Length == 0 || (n.Length == 1 && string.IsNullOrWhiteSpace(n[0]))
												|| mask.GetLength(1) != n.Length
												|| last.MakeVisible(levels, true, q, ref n, null as ChooseMarkToLoweLevel, Consts.ColIndex, values)) { }
											else
											{
												#region other procedure

												// Fallback: Complement fills the mask from values
												// and levels. The three searches below then set
												// "set" from the first of: a null mask cell, or a
												// true one with an empty last value; then any null
												// or true mask cell; then any empty last value.
												last.Complement(values, true, Consts.ColIndex, ref mask);
												last.Complement(levels, true, Consts.EvenLow, ref mask, mask.GetLength(1) - 1   // column of n
                                            ); // breadth first

												object c1 = null, c2 = null;
												bool set = false;

												// specific
												for (int i = 1; i <= values.GetLength(0); i++)
												{
													c1 = mask[i, mask.GetUpperBound(1)];
													c2 = values[i, values.GetUpperBound(1)];     // on play with both
													if (set = ((c1 == null) || ((c1 is bool) && (bool)c1 == true && (c2 == null || c2 as string == string.Empty)))) break;
												}

												// default behaviour
												if (set == false)
												{
													for (int i = 1; i <= values.GetLength(0); i++)
													{
														c1 = mask[i, mask.GetUpperBound(1)];
														if (set = ((c1 == null) || ((c1 is bool) && (bool)c1 == true))) break;
													}
												}

												// value n default
												if (!set)
												{
													for (int i = 1; i <= values.GetLength(0); i++)
													{
														c2 = values[i, values.GetUpperBound(1)];     // on play with both
														if (set = ((c2 == null) || (c2 as string == string.Empty))) break;
													}
												}

												if (set)
												{
													last.Complement(values, true, Consts.ColIndex, ref mask, null as bool?);    // restore
													last.Complement(levels, true, Consts.EvenLow, ref mask, mask.GetLength(1) - 1   // column of n
													); // breadth first
												}

												// Entries of last.values matching any term in n get
												// their last mask column set to the opposite of set.
												PrepMask(last.values, n, (i) =>
												{
													// set values, not n
													mask[i, mask.GetUpperBound(1)] = !set;
												});
												m = new string[] { q }; // must be

												last.MakeVisible(levels, true, Consts.ColIndex, mask);

												#endregion
											}
										}
										// index moves on only for lines with at least two parts,
										// so it counts rules and picks each rule's column.
										index++;
									}
								}
							}
						} while (line != null); // makes EOF

						int filter_start = Consts.FltCellsStart;
						// When FltCellsStart is at or past the reference column, hidden state is
						// applied once up to the last row of ColIndex. Otherwise each visible row
						// from FltCellsStart on is handled separately, and the last row is looked
						// up again on every pass.
						if (filter_start >= ExcelHelper.Ref2Col(sheet.Range[last.GetReference(sheet, ColDef.ColRef)].Column))	// well ref column, go with one below
						{
							if (last.MakeHeaderVisible(true))
								levels.ApplyHidden(ExcelHelper.GetLastRow(sheet, Consts.ColIndex, Consts.StartRow), true);
						}
						else
						{
							if (last.MakeHeaderVisible(true))
								for (int r = filter_start; r <= ExcelHelper.GetLastRow(sheet, Consts.ColIndex, Consts.StartRow); r++)
								{
									if (sheet.Rows[r, System.Reflection.Missing.Value] is Microsoft.Office.Interop.Excel.Range RS
										&& RS.Hidden == false)
									{
										levels.ApplyHidden(r, true);
									}
								}
						}
					}
					reader.Dispose();
				}, false, true, false);
			}
		}

		public static void CreateGlobal(_Workbook sourceBook, List<ReportItem> listReports)
		{
			var activeWindow = WinAPI.GetActiveWindow();
			_Application xlApp = sourceBook.Application; 
			
			// A header that fails validateHeader stops the method before any workbook is created.
			var header = GetHeader(sourceBook);
			// rewrite header in case of no value, global value title only
			if (!validateHeader(header)) return;

			SetQuietMode(xlApp, delegate ()
			{
				// The local report: a new workbook holding a copy of each report the licence tier
				// allows, filled as ShowReport fills it (ik), and the header on its first sheet
				// (DetailsSheetBuilder), which saves it under "Local Reports".
				ih att = new ih { xlApp = xlApp, sourceBook = sourceBook, header = header };
				ExcelHelper.NewWorkbook(xlApp, wb =>
				{
					ij atv = new ij { att = att, wb = wb };
					DetailsSheetBuilder builder = new DetailsSheetBuilder { parent = atv, detailsSheet = (_Worksheet)wb.Worksheets[1] };
					// A null list is treated as empty, and disabled items are skipped.
					foreach (ReportItem reportItem in listReports ?? new List<ReportItem>())
					{
						if (!reportItem.Enabled) continue;
						ik report = new ik { reportItem = reportItem, atv = atv };
						if (string.Compare(reportItem.ID, "Heatmap", true) == 0)
						{
							ExcelHelper.GetWorkSheet(sourceBook, "Assessment", sheet =>
							{
								// Before the Heatmap template is copied, ReadWriteMatrix runs over
								// AS11:AT down to the last used row of column A on "Assessment".
								ExcelHelper.GetRange(sheet, $"AS11:AT{ExcelHelper.GetLastRow(sheet, "A")}", riskRange => ReadWriteMatrix(sourceBook, riskRange));
							});
						}
						ExcelHelper.GetWorkSheet(sourceBook, reportItem.ID, template =>
						{
							// The template is recalculated and made visible so the copy can be
							// made. Its own visibility is then restored, and its chart specs are
							// read before the copied sheet is prepared.
							template.Calculate();
							XlSheetVisibility visibility = template.Visible;
							template.Visible = XlSheetVisibility.xlSheetVisible;
							ExcelHelper.CopyWorkSheet(wb, template, System.Reflection.Missing.Value);
							template.Visible = visibility;
							report.charts = ExtractChartParams(template);
							ExcelHelper.GetActiveSheet(wb, report.PrepareReportSheet);
						});
					}
					ExcelHelper.GetWorkSheet(sourceBook, "Assessment", builder.FillDetails);
					// The new workbook is closed without saving here, after FillDetails has run.
					wb.Close(false, Type.Missing, Type.Missing);
				}, false);
			}, true, true, false);
		}

		internal static List<ChartParams> ExtractChartParams(_Worksheet templateSheet)
		{
			// Each cell whose formula holds INSERTCHART gives one chart (ChartParamsCollector).
			ChartParamsCollector collector = new ChartParamsCollector();
			Range refRange = templateSheet.Cells;
			// Searches all cells by rows for "INSERTCHART" as part of a formula. The collector
			// receives each hit, and the cells range is released afterwards.
			ExcelHelper.Find(refRange, "INSERTCHART", XlSearchDirection.xlNext, XlLookAt.xlPart, XlFindLookIn.xlFormulas, XlSearchOrder.xlByRows,
				collector.CollectChart);
			Marshal.ReleaseComObject(refRange);
			return collector.result;
		}

		/// <summary>
		/// The version that ProgramData!A1 of a workbook must carry: the add-in's own assembly
		/// version as major.minor, so version 1.2.0.0 asks for 1.2.
		/// </summary>
		public static readonly double PrrogamVersion = GetProgramVersion(typeof(GRCTools).Assembly.GetName().Version);

		internal static double GetProgramVersion(Version version)
		{
			// InvariantCulture makes "2.5" parse as 2.5 even where the decimal mark is a comma.
			return double.Parse($"{version.Major}.{version.Minor}", System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The text of a file the user keeps in the add-in's data folder, else of the one shipped
		/// beside the add-in; null when neither exists or it cannot be read.
		/// </summary>
		public static string LoadImage(string fileName)
		{
			// The user data folder comes first, so a user copy overrides the shipped one.
			// GetUserDataLocation also creates that folder when it is missing.
			string[] folders =
			{
				GetUserDataLocation("GRC Playbook Limited", "Assessment Runtime Engine"),
				Path.GetDirectoryName(typeof(GRCTools).Assembly.Location)
			};
			foreach (string folder in folders)
			{
				string path = Path.Combine(folder ?? string.Empty, fileName);
				try
				{
					// A read error is ignored and the next folder is tried.
					if (File.Exists(path))
						return File.ReadAllText(path);
				}
				catch (Exception)
				{
				}
			}
			return null;
		}

		/// <summary>
		/// Calls mark with the 0-based position of each row of values (first column) whose text
		/// (empty for no value) matches value, a term of a mask rule (wildcards as in StrMatch).
		/// </summary>
		public static void PrepMask(object[,] values, object value, Action<int> mark)
		{
			if (values == null) return;
			// A null value gives a null term, which StrMatch never matches, so nothing is marked.
			string term = ExcelHelper.ConvertValue<string>(value)?.Trim();
			// Works with any lower bounds, but only the first column is compared. Rows "Pay",
			// empty and "Tax" with term "P*" call mark(0) only.
			int first = values.GetLowerBound(0), column = values.GetLowerBound(1);
			for (int i = first; i <= values.GetUpperBound(0); i++)
			{
				if (StrMatch(ExcelHelper.ConvertValue<string>(values[i, column]) ?? string.Empty, term))
					mark(i - first);
			}
		}

		/// <summary>
		/// Calls mark with the 0-based position of each value that matches one of the terms (wildcards
		/// as in StrMatch).
		/// </summary>
		public static void PrepMask(object[] values, string[] terms, Action<int> mark)
		{
			if (values == null || terms == null) return;
			for (int i = 0; i < values.Length; i++)
			{
				string text = ExcelHelper.ConvertValue<string>(values[i]);
				// Null entries are skipped and each term is trimmed. Any means an entry is marked
				// once even when several terms match.
				if (text != null && terms.Any(term => term != null && StrMatch(text, term.Trim())))
					mark(i);
			}
		}

		/// <summary>
		/// True when value matches pattern, ignoring case, where "*" stands for any text and "?"
		/// for one character: "Pay*" matches "Payroll".
		/// </summary>
		public static bool StrMatch(string value, string pattern)
		{
			if (value == null || pattern == null) return false;
			// Escapes the pattern, then turns the escaped "*" and "?" back into ".*" and ".". The
			// anchors force a whole-value match: "Pay*" becomes "^Pay.*$". Singleline lets "*"
			// span line breaks.
			string rx = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
			return Regex.IsMatch(value, rx, RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}
	}
}
