using System;
using System.Linq;
using System.Reflection;
using Excel = Microsoft.Office.Interop.Excel;

namespace SelteTra
{
	/// <summary>
	/// Helpers of the add-in for the Excel it runs in.
	/// </summary>
	static partial class ExcelHelper
	{
		public static string GetCustomProperty(Excel._Workbook wb, string propName)
		{
			return GetCustomProperty(wb, propName, null);
		}

		public static T GetCellValue<T>(Excel.Range range)
		{
			return (range != null) ? ConvertValue<T>(range.Value) : default(T);
		}

		public static T GetCellValue<T>(Excel._Worksheet sheet, int row, string columnID)
		{
			object result = null;
			GetRange(sheet, columnID + row.ToString(), (Excel.Range c) => result = c.Value);
			return ConvertValue<T>(result);
		}

		/// <summary>
		/// Hands the cell's value, converted as GetCellValue does, to the action.
		/// </summary>
		public static void GetCellValue<T>(Excel._Worksheet sheet, int row, int column, Action<T> action)
		{
			T value = GetCellValue<T>(sheet, row, column);
			action?.Invoke(value);
		}

		/// <summary>
		/// Last filled row of the column, as GetLastRow(sheet, columnID) finds it; startRow - 1 when
		/// nothing below the header rows (above startRow) is filled.
		/// </summary>
		public static int GetLastRow(Excel._Worksheet sheet, int column, int startRow)
		{
			int lastRow = GetLastRow(sheet, ColumnIndexToColumnLetter(column));
			if (lastRow < startRow)
			{
				return startRow - 1;
			}
			return lastRow;
		}

		/// <summary>
		/// Column letters of a column number: 28 gives "AB".
		/// </summary>
		public static string Col2Ref(int column)
		{
			return ColumnIndexToColumnLetter(column);
		}

		/// <summary>
		/// Column number of a column reference: a number is taken as it is; letters ("AB"), a cell
		/// ("$AB$12") or a reference with its sheet ("'Sheet 1'!AB12") give the number of their
		/// column. 0 when there is no column in it.
		/// </summary>
		public static int Ref2Col(object reference)
		{
			if (reference == null)
			{
				return 0;
			}
			if (reference is int || reference is double || reference is short || reference is long || reference is float)
			{
				return Convert.ToInt32(reference);
			}

			string text = reference.ToString();
			int sheetEnd = text.LastIndexOf('!');
			if (sheetEnd >= 0)
			{
				text = text.Substring(sheetEnd + 1);
			}

			string letters = new string(text.Replace("$", string.Empty).Trim().TakeWhile(char.IsLetter).ToArray());
			return ColumnIndex.FromLetter(letters);
		}

		/// <summary>
		/// Copies the sheet into the workbook before the given sheet (a sheet, or its name or number
		/// in that workbook); with none given, after the workbook's last sheet.
		/// </summary>
		public static void CopyWorkSheet(Excel._Workbook wb, Excel._Worksheet sheet, object before)
		{
			if (wb == null || sheet == null)
			{
				return;
			}

			if (before == null || before is Missing)
			{
				Excel.Sheets sheets = wb.Worksheets;
				dynamic last = sheets[sheets.Count];
				sheet.Copy(Type.Missing, last);
				Marshal.ReleaseComObject(last);
				Marshal.ReleaseComObject(sheets);
			}
			else if (before is Excel._Worksheet)
			{
				sheet.Copy(before, Type.Missing);
			}
			else
			{
				GetWorkSheet(wb, before, (Excel._Worksheet beforeSheet) => sheet.Copy(beforeSheet, Type.Missing));
			}
		}

		/// <summary>
		/// Hands the validation of each block of validated cells on the sheet to the action. A sheet
		/// without validation (SpecialCells throws then) gives no call.
		/// </summary>
		public static void ForEachValidation(Excel._Worksheet sheet, Action<Excel.Validation> action)
		{
			Excel.Range cells = null;
			try
			{
				cells = sheet.Cells.SpecialCells(Excel.XlCellType.xlCellTypeAllValidation);
			}
			catch (Exception)
			{
				cells = null;
			}

			if (cells != null)
			{
				foreach (Excel.Range area in cells.Areas)
				{
					GetValidation(area, action);
					Marshal.ReleaseComObject(area);
				}
				Marshal.ReleaseComObject(cells);
			}
		}

		/// <summary>
		/// The date as the add-in writes dates into cells (see GRCTools.CheckDate): month/day/year.
		/// </summary>
		public static string FormatDate(DateTime date)
		{
			return date.ToString("M/d/yyyy");
		}

		/// <summary>
		/// Runs modify on the sheet's active cell with Excel's events and screen updating off, so the
		/// change raises no Change event of its own. A cell that already holds value is left alone.
		/// Nothing happens when the sheet is not the active one.
		/// </summary>
		public static void QuietlyModifyRange(Excel._Worksheet sheet, object value, Action<Excel.Range> modify)
		{
			if (sheet == null || modify == null)
			{
				return;
			}

			Excel._Application xlApp = sheet.Application;
			GetActiveCell(xlApp, (Excel.Range cell, Excel._Worksheet activeSheet) =>
			{
				if (string.Compare(activeSheet.Name, sheet.Name) != 0)
				{
					return;
				}
				if (value != null && Equals(ConvertValue<string>(cell.Value), ConvertValue<string>(value)))
				{
					return;
				}

				bool oldEvents = xlApp.EnableEvents;
				xlApp.EnableEvents = false;
				try
				{
					SetScreenUpdating(xlApp, false, () => modify(cell));
				}
				finally
				{
					xlApp.EnableEvents = oldEvents;
				}
			});
		}

		/// <summary>
		/// Gives the range a drop-down list validation from formula1 ("=ListName", "=$A$1:$A$5" or
		/// "a,b,c"); null or empty removes the range's validation.
		/// </summary>
		public static void SetDataValidation(Excel.Range range, string formula1)
		{
			if (range == null)
			{
				return;
			}

			Excel.Validation validation = range.Validation;
			if (validation != null)
			{
				validation.Delete();
				if (!string.IsNullOrEmpty(formula1))
				{
					validation.Add(Excel.XlDVType.xlValidateList, Excel.XlDVAlertStyle.xlValidAlertStop, Excel.XlFormatConditionOperator.xlBetween, formula1, Type.Missing);
					validation.InCellDropdown = true;
				}
				Marshal.ReleaseComObject(validation);
			}
		}

		/// <summary>
		/// Shows or hides a sheet of a workbook: a workbook, or a name or number in the Workbooks of
		/// the Excel the add-in runs in; 0 or null is that Excel's active workbook. Hiding makes the
		/// sheet very hidden (not listed by Excel's Unhide) when veryHidden is set.
		/// </summary>
		public static void SetSheetVisible(object workbook, string sheetName, bool visible, bool veryHidden)
		{
			Action<Excel._Workbook> setVisible = (Excel._Workbook wb) =>
			{
				GetWorkSheet(wb, sheetName, (Excel._Worksheet sheet) =>
				{
					sheet.Visible = visible ? Excel.XlSheetVisibility.xlSheetVisible
						: (veryHidden ? Excel.XlSheetVisibility.xlSheetVeryHidden : Excel.XlSheetVisibility.xlSheetHidden);
				});
			};

			if (workbook is Excel._Workbook)
			{
				setVisible((Excel._Workbook)workbook);
				return;
			}

			Excel._Application xlApp = AddinModule.CurrentInstance?.ExcelApp;
			if (xlApp == null)
			{
				return;
			}
			if (workbook == null || workbook is Missing || (workbook is int && (int)workbook == 0))
			{
				GetActiveWorkbook(xlApp, setVisible);
			}
			else
			{
				GetWorkbook(xlApp, workbook, setVisible);
			}
		}

		/// <summary>
		/// The cells of range (a range of any sheet, e.g. a whole row) on the given sheet.
		/// </summary>
		public static void GetRange(Excel._Worksheet sheet, Excel.Range range, Action<Excel.Range> action)
		{
			if (sheet != null && range != null)
			{
				GetRange(sheet, range.get_Address(), action);
			}
		}

		/// <summary>
		/// Draws the cell grid of the range again: thin continuous lines in the automatic colour.
		/// </summary>
		public static void SetBorder(this Excel.Range range)
		{
			Excel.Borders borders = range.Borders;
			if (borders != null)
			{
				borders.LineStyle = Excel.XlLineStyle.xlContinuous;
				borders.Weight = Excel.XlBorderWeight.xlThin;
				borders.ColorIndex = Excel.XlColorIndex.xlColorIndexAutomatic;
				Marshal.ReleaseComObject(borders);
			}
		}

		/// <summary>
		/// Gives the range's text the colour of the palette index (GRCColor).
		/// </summary>
		public static void SetColor(this Excel.Range range, int colorIndex)
		{
			Excel.Font font = range.Font;
			if (font != null)
			{
				font.ColorIndex = colorIndex;
				Marshal.ReleaseComObject(font);
			}
		}

		/// <summary>
		/// The integrity mode of the sheet's workbook: its IntegrityFlag custom property as a number
		/// (1 to 3 ask for the integrity checks); 0 when the workbook has none.
		/// </summary>
		public static int GetIntegrity(this Excel._Worksheet sheet)
		{
			int result = 0;
			GetWorkbook(sheet, (Excel._Workbook wb) =>
			{
				// Read here rather than through GetCustomProperty, which gives the value as text.
				dynamic props = wb.CustomDocumentProperties;
				if (props != null)
				{
					try
					{
						dynamic prop = props[CustomProperty.IntegrityFlag];
						if (prop != null)
						{
							result = ConvertValue<int>((object)prop.Value, 0);
							Marshal.ReleaseComObject(prop);
						}
					}
					catch (Exception)
					{
						result = 0;
					}
					Marshal.ReleaseComObject(props);
				}
			});
			return result;
		}

		public static void SetValues(Excel.Range range, object[,] values)
		{
			if (range != null && values != null)
			{
				range.Value = values;
			}
		}
	}
}
