/*
 * Wraps Excel COM interop in callback helpers. Most methods get one COM object (cell, range,
 * sheet, workbook, window, name, document property, shape or chart), hand it to a caller's
 * delegate, and then free it with Marshal.ReleaseComObject, so the object is only valid inside the
 * callback. The few methods that return a Range, Name or Worksheet leave the release to the
 * caller. Many lookups catch COM exceptions and treat them as "not found", which can also hide
 * exceptions thrown by the callback. Composite helpers such as FindArea, GetIntersect and
 * CopyValues chain these primitives, and the object[,] extensions and address parsers work on the
 * 1-based arrays and A1 strings those calls produce.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Core;

namespace SelteTra
{
    static partial class ExcelHelper
    {
        /// <summary>
        /// Win32 call that fills POINT with the mouse position in screen coordinates;
        /// CellUnderCursor uses it through the public parameterless wrapper at the end of the
        /// class.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetCursorPos")]
        private static extern bool GetCursorPos(out POINT lpPoint);

		/// <summary>
		/// ActiveSheet is cast with "as", so when a chart sheet is active the cast gives null and
		/// the action never runs; the sheet is released after the worksheet overload has finished
		/// with the cell.
		/// </summary>
		public static void GetCell(Excel._Application xlApp, int row, int column, Action<Excel.Range> action)
        {
			Excel._Worksheet sheet = xlApp.ActiveSheet as Excel._Worksheet;
			if (sheet != null)
			{
				GetCell(sheet, row, column, action);
				Marshal.ReleaseComObject(sheet);
			}
		}

        /// <summary>
        /// Row and column are 1-based sheet coordinates. The cell is released as soon as the action
        /// returns, so the action must not keep the Range for later use.
        /// </summary>
        public static void GetCell(Excel._Worksheet sheet, int row, int column, Action<Excel.Range> action)
        {
			if (sheet != null)
			{
				dynamic cell = sheet.Cells[row, column];
				if (cell != null)
				{
					if (action != null)
					{
						action(cell);
					}
					Marshal.ReleaseComObject(cell);
				}
			}
		}

        public static void GetCell(Excel._Worksheet sheet, CellAddress cell, Action<Excel.Range> action)
        {
			GetCell(sheet, cell.Row, cell.Column, action);
		}

		/// <summary>
		/// Cells[1, 1] is relative to the range, so for B3:D5 the action gets B3; unlike GetCell, a
		/// null action is not checked here.
		/// </summary>
		public static void GetTopCell(Excel.Range range, Action<Excel.Range> action)
		{
			dynamic cell = (range != null) ? range.Cells[1, 1] : null;
			if (cell != null)
			{
				action(cell);
				Marshal.ReleaseComObject(cell);
			}
		}

		/// <summary>
		/// The lambda writes into the captured local, so the result stays null when the sheet is
		/// null or the cell is empty.
		/// </summary>
		public static object GetCellValue(Excel._Worksheet sheet, int row, int column)
		{
			object result = null;
			GetCell(sheet, row, column, (Excel.Range c) => result = c.Value);
			return result;
		}

		/// <summary>
		/// The address may cover several cells, in which case Value comes back as a 1-based
		/// object[,] rather than a scalar; the sheet is not null-checked.
		/// </summary>
		public static object GetCellValue(Excel._Worksheet sheet, string cellAddr)
		{
			object result = null;
			dynamic item = sheet.Range[cellAddr, Type.Missing];
			if (item != null)
			{
				result = item.Value;
				Marshal.ReleaseComObject(item);
			}
			return result;
		}

		/// <summary>
		/// Row and column are relative to the given range, not to the sheet. ConvertValue turns a
		/// failed conversion into default(T): for example, the text "abc" read as int gives 0.
		/// </summary>
		public static T GetCellValue<T> (Excel.Range range, int row, int column)
		{
			T result = default(T);
			Excel.Range item = range.Cells[row, column] as Excel.Range;
			if (item != null)
			{
				result = ExcelHelper.ConvertValue<T>(item.Value);
				Marshal.ReleaseComObject(item);
			}
			return result;
		}

		/// <summary>
		/// The raw value is copied out first and converted only after GetCell has released the
		/// cell.
		/// </summary>
		public static T GetCellValue<T>(Excel._Worksheet sheet, int row, int column)
		{
			object result = null;
			GetCell(sheet, row, column, (Excel.Range c) => result = c.Value);

			return ExcelHelper.ConvertValue<T>(result);
		}

		public static T GetCellValue<T>(Excel._Worksheet sheet, CellAddress cell)
		{
			object result = null;
			GetCell(sheet, cell.Row, cell.Column, (Excel.Range c) => result = c.Value);

			return ExcelHelper.ConvertValue<T>(result);
		}

		/// <summary>
		/// Range.Value gives an object[,] for a multi-cell range but a bare scalar for a single
		/// cell. The scalar is wrapped in a 1x1 array so callers can always index from [1, 1]; for
		/// example, A1 holding 5 gives an array whose [1, 1] is 5. Only a null range gives null.
		/// </summary>
		public static object[,] GetValues(Excel.Range range)
        {
			object[,] result = null;
			if (range != null)
			{
				object value = range.Value;
				if (value is object[,])
				{
					result = (object[,])value;
				}
				else
				{
					// Lower bounds of 1 match the arrays Excel returns, so loops from 1 to
					// GetLength work the same on both shapes.
					result = (object[,])Array.CreateInstance(typeof(object), new int[] { 1, 1 }, new int[] { 1, 1 });
					result.SetValue(value, 1, 1);
				}
			}
			return result;
		}

		
		/// <summary>
		/// Same shape rule as GetValues, applied to Range.Formula: one cell's formula text is
		/// wrapped in a 1x1 array with lower bounds 1.
		/// </summary>
		public static object[,] GetFormulas(Excel.Range range)
		{
			object[,] result = null;
			if (range != null)
			{
				object formula = range.Formula;
				if (formula is object[,])
				{
					result = (object[,])formula;
				}
				else
				{
					result = (object[,])Array.CreateInstance(typeof(object), new int[] { 1, 1 }, new int[] { 1, 1 });
					result.SetValue(formula, 1, 1);
				}
			}
			return result;
		}
		/// <summary>
		/// Visits cells row by row: a 2x3 range goes (1,1), (1,2), (1,3), (2,1) and so on. Each
		/// cell is released right after the callback. The Count values are read late-bound on every
		/// pass of the loops.
		/// </summary>
		public static void EnumCells (Excel.Range range, Action<Excel.Range> getCell)
        {
			dynamic cells = range.Cells;
			if (cells != null)
			{
				dynamic rows = range.Rows;
				dynamic columns = range.Columns;

				for (int r = 1; r <= rows.Count; r++)
				{
					for (int c = 1; c <= columns.Count; c++)
					{
						dynamic cell = range.Cells[r, c];
						if (cell != null)
						{
							getCell(cell);
							Marshal.ReleaseComObject(cell);
						}
					}
				}
				Marshal.ReleaseComObject(cells);
			}
		}

		/// <summary>
		/// SpecialCells throws when no cell of the requested type exists, and the empty catch turns
		/// that into a call that does nothing. Otherwise the action gets the EntireRow of every
		/// matched cell together, which may be several areas.
		/// </summary>
		public static void GetSpecialRows (Excel.Range range, Excel.XlCellType cellType, Action<Excel.Range> action)
        {
			Excel.Range item = null;
			try
			{
				item = range.SpecialCells(cellType);
				if (item != null)
				{
					dynamic row = item.EntireRow;
					if (row != null)
					{
						action(row);
						Marshal.ReleaseComObject(row);
					}
					Marshal.ReleaseComObject(item);
				}
			}
			catch(Exception)
            {
            }
		}


		/// <summary>
		/// Same as GetSpecialRows, but the action gets the matched cells themselves instead of
		/// their whole rows.
		/// </summary>
		public static void GetSpecialCells(Excel.Range range, Excel.XlCellType cellType, Action<Excel.Range> action)
		{
			Excel.Range item = null;
			try
			{
				item = range.SpecialCells(cellType);
				if (item != null)
				{
					action(item);
					Marshal.ReleaseComObject(item);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// An unqualified address is resolved by Application.Range against the active sheet. A bad
		/// address and any exception from the action are both swallowed.
		/// </summary>
		public static void GetRange(Excel._Application xlApp, string address, Action<Excel.Range> action)
        {
			Excel.Range item = null;
			try
			{
				item = xlApp.Range[address];
				if (item != null)
				{
					action(item);
					Marshal.ReleaseComObject(item);
				}
			}
			catch(Exception)
            {
            }
		}

		/// <summary>
		/// A multi-area address such as "A1:B2,D4" is split through Areas into one Range per block,
		/// two here. The list goes to the action once, and every area is released after it returns,
		/// so the ranges must not be kept.
		/// </summary>
		public static void GetRanges (Excel._Application xlApp, string address, Action<List<Excel.Range>> action)
        {
			Excel.Range range = null;
			try
			{
				range = xlApp.Range[address];
				if (range != null)
				{
					List<Excel.Range> result = new List<Excel.Range>();
					Excel.Areas areas = range.Areas;
					if (areas != null)
					{
						foreach(Excel.Range r in areas)
                        {
							result.Add(r);
                        }

						action(result);

						foreach (var r in result)
                        {
							Marshal.ReleaseComObject(r);
                        }

						Marshal.ReleaseComObject(areas);
					}
					Marshal.ReleaseComObject(range);
				}
			}
			catch (Exception)
			{
			}
		}


        /// <summary>
        /// The action may be null; the Interior is still fetched and released.
        /// </summary>
        public static void GetInterior(Excel.Range range, Action<Excel.Interior> action)
        {
			if (range != null)
			{
				dynamic interior = range.Interior;
				if (interior != null)
				{
					action?.Invoke(interior);
					Marshal.ReleaseComObject(interior);
				}
			}
		}

		/// <summary>
		/// The range's values go through GetValues and Match with baseIndex 1, so a hit in a single
		/// column returns its 1-based row within the range, and a miss returns -1.
		/// </summary>
		public static int MatchItem (Excel._Application xlApp, string address, object value)
        {
			int result = -1;

			dynamic item = xlApp.Range[address];
			if (item != null)
			{
				result = Match(ExcelHelper.GetValues(item), value, 1);
				Marshal.ReleaseComObject(item);
			}
			return result;
		}

		/// <summary>
		/// Works on an array the caller already holds, with the same 1-based position and -1 result
		/// as the overload that reads the range itself.
		/// </summary>
		public static int MatchItem(object[,] values, object value)
		{
			int result = -1;

			if (values != null)
			{
				result = Match(values, value, 1);

			}
			return result;
		}

		/// <summary>
		/// Uses Excel's own MATCH with match type 0, so the comparison follows Excel's rules (for
		/// example, number against number) instead of .NET Equals.
		/// </summary>
		public static int MatchItem2(Excel._Application xlApp, string address, object value)
		{
			int result = -1;

			Excel.Range range = xlApp.Range[address];
			if (range != null)
			{
				// WorksheetFunction.Match throws when the value is not found; the result then stays
				// -1.
				try
				{
					// MATCH returns a double position, such as 3.0 for the third cell, which is
					// cast to int.
					result = (int)xlApp.WorksheetFunction.Match(value, range, 0);
				}
				catch (Exception)
				{
				}
				Marshal.ReleaseComObject(range);
			}
			return result;
		}

		/// <summary>
		/// The inner finally releases the range even when the action throws; the outer catch then
		/// swallows that exception together with address errors.
		/// </summary>
		public static void GetRange(Excel._Worksheet sheet, string address, Action<Excel.Range> action)
        {
			if (sheet != null)
			{
				try
				{
					Excel.Range item = sheet.Range[address];
					if (item != null)
					{
						try
						{
							if (action != null)
							{
								action(item);
							}
						}
						finally
						{
							Marshal.ReleaseComObject(item);
						}
					}
				}
				catch(Exception)
                {
                }
			}
		}

		/// <summary>
		/// When both counts are 1 or less, the single cell itself is passed. Otherwise Resize grows
		/// the range from the top-left cell: row 2, column 3 with 4 rows and 2 columns gives C2:D5.
		/// </summary>
		public static void GetRange (Excel._Worksheet sheet, int row, int column, int rowCount, int columnCount, Action<Excel.Range> action)
        {
			if (sheet != null)
			{
				try
				{

					Excel.Range cell = sheet.Cells[row, column] as Excel.Range;
					if (cell != null)
					{
						if (rowCount > 1 || columnCount > 1)
						{
							Excel.Range range = cell.Resize[rowCount, columnCount];
							if (range != null)
							{
								if (action != null)
								{
									action(range);
								}
								Marshal.ReleaseComObject(range);
							}
						}
						else
						{
							if (action != null)
							{
								action(cell);
							}
						}
						Marshal.ReleaseComObject(cell);
					}
				}
				catch(Exception)
                {
                }
			}
		}

		/// <summary>
		/// Same sizing rule, but the top-left cell is given as an address: "B2" with 3 rows and 1
		/// column gives B2:B4.
		/// </summary>
		public static void GetRange(Excel._Worksheet sheet, string topLeft, int rowCount, int columnCount, Action<Excel.Range> action)
		{
			if (sheet != null)
			{
				try
				{

					Excel.Range cell = sheet.Range[topLeft];
					if (cell != null)
					{
						if (rowCount > 1 || columnCount > 1)
						{
							Excel.Range range = cell.Resize[rowCount, columnCount];
							if (range != null)
							{
								if (action != null)
								{
									action(range);
								}
								Marshal.ReleaseComObject(range);
							}
						}
						else
						{
							if (action != null)
							{
								action(cell);
							}
						}
						Marshal.ReleaseComObject(cell);
					}
				}
				catch (Exception)
				{
				}
			}
		}


		/// <summary>
		/// The returned Range is not released here, so the caller owns it and must release it. The
		/// result is null when the sheet is null or the address does not resolve.
		/// </summary>
		public static Excel.Range GetRange(Excel._Worksheet sheet, string address)
        {
			Excel.Range result = null;
			if (sheet != null)
			{
				try
				{
					result = sheet.Range[address];
				}
				catch (Exception)
                {
					result = null;
                }
			}
			return result;
		}

        /// <summary>
        /// Returns 0 only when the Workbooks collection cannot be had; otherwise it returns the
        /// count of open workbooks.
        /// </summary>
        public static int GetWorkbooksCount(Excel._Application xlApp)
        {
			int  result = 0;

			Excel.Workbooks workbooks = xlApp.Workbooks;
			if (workbooks != null)
			{
				result = workbooks.Count;
				Marshal.ReleaseComObject(workbooks);
			}
			return result;
        }
        /// <summary>
        /// The index is a 1-based column number. The null-conditional operator yields null when
        /// sheet is null, so the action is skipped.
        /// </summary>
        public static void GetColumn(Excel._Worksheet sheet, int index, Action<Excel.Range> action)
		{
			dynamic column = sheet?.Columns[index];
			if (column != null)
			{
				action(column);
				Marshal.ReleaseComObject(column);
			}
		}

		/// <summary>
		/// Intersect returns null when the ranges do not overlap, in which case the action is not
		/// called.
		/// </summary>
		public static void GetIntersect(Excel._Application xlApp, Excel.Range range1, Excel.Range range2, Action<Excel.Range> action)
		{
			Excel.Range result = xlApp.Intersect(range1, range2);
			if (result != null)
			{
				action(result);
				Marshal.ReleaseComObject(result);
			}
		}

		/// <summary>
		/// The second address is resolved on range1's own sheet, not on the active sheet, so "A:A"
		/// means column A of that sheet. Errors inside the action are swallowed by GetRange.
		/// </summary>
		public static void GetIntersect(Excel._Application xlApp, Excel.Range range1, string range2Address, Action<Excel.Range> action)
		{
			Excel.Worksheet sheet = range1.Worksheet;
			if (sheet != null)
			{
				ExcelHelper.GetRange(sheet, range2Address, (Excel.Range range2)=> 
				{
					ExcelHelper.GetIntersect(xlApp, range1, range2, action);
				});
				Marshal.ReleaseComObject(sheet);
			}
		}

		/// <summary>
		/// A Window's Parent is its workbook; the action is skipped when the cast fails.
		/// </summary>
		public static void GetWorkbook(Excel.Window window, Action<Excel._Workbook> getWorkbook)
		{
			if (window != null)
			{
				Excel._Workbook wb = window.Parent as Excel._Workbook;
				if (wb != null)
				{
					if (getWorkbook != null)
					{
						getWorkbook(wb);
					}
					Marshal.ReleaseComObject(wb);
				}
			}
		}
		
		/// <summary>
		/// Gets the owning workbook from the sheet's Parent; the sheet itself is not released here
		/// because it belongs to the caller.
		/// </summary>
		public static void GetWorkbook(Excel._Worksheet sheet, Action<Excel._Workbook> getWorkbook)
		{
			if (sheet != null)
			{
				Excel._Workbook wb = sheet.Parent as Excel._Workbook;
				if (wb != null)
				{
					if (getWorkbook != null)
					{
						getWorkbook(wb);
					}
					Marshal.ReleaseComObject(wb);
				}
			}
		}


		/// <summary>
		/// Goes range, then worksheet, then workbook, and releases the worksheet and the workbook
		/// in reverse order after the action.
		/// </summary>
		public static void GetWorkbook(Excel.Range range, Action<Excel._Workbook> action)
		{
			Excel.Worksheet sheet = range.Worksheet;
			if (sheet != null)
			{
				Excel._Workbook wb = sheet.Parent as Excel._Workbook;
				if (wb != null)
				{
					if (action != null)
					{
						action(wb);
					}
					Marshal.ReleaseComObject(wb);
				}
				Marshal.ReleaseComObject(sheet);
			}
		}

		/// <summary>
		/// The index is a workbook name or a 1-based position. An index that does not exist makes
		/// Workbooks throw, and that is turned into a skipped action.
		/// </summary>
		public static void GetWorkbook(Excel._Application xlApp, object index, Action<Excel._Workbook> action)
        {
			Excel.Workbook wb = null;
			try
			{
				wb = xlApp.Workbooks[index];
			}
			catch(Exception)
            {
				wb = null;
            }

			if (wb != null)
			{
				action(wb);
				Marshal.ReleaseComObject(wb);
			}
		}

		/// <summary>
		/// Same lookup as GetWorkbook, but it only reports whether it worked and releases the
		/// workbook at once.
		/// </summary>
		public static bool IsWorkbookExists(Excel._Application xlApp, object index)
		{
			bool result = false;

			Excel.Workbook wb = null;
			try
			{
				wb = xlApp.Workbooks[index];
			}
			catch (Exception)
			{
				wb = null;
			}

			if (wb != null)
			{
				result = true;
				Marshal.ReleaseComObject(wb);
			}
			return result;
		}

		/// <summary>
		/// The template is passed straight to Workbooks.Add, so it can be a file name, a template
		/// constant or Type.Missing. The finally releases the new workbook even when the action
		/// throws.
		/// </summary>
		public static void AddWorkbook(Excel._Application xlApp, object template, Action<Excel._Workbook> action)
        {
			Excel.Workbooks workbooks = xlApp.Workbooks;
			if (workbooks != null)
			{
				Excel.Workbook wb = workbooks.Add(template);
				if (wb != null)
				{
					try
					{
						action(wb);
					}
					finally
                    {
						Marshal.ReleaseComObject(wb);
					}
				}
			}
		}

		/// <summary>
		/// Open's positional arguments are UpdateLinks false, ReadOnly, Format left missing and
		/// Password. The Workbooks collection is released before the action runs. When visible is
		/// false, the first window is hidden and stays hidden after this method returns.
		/// </summary>
		public static void OpenWorkbook (Excel._Application xlApp, string fileName, bool openReadonly, string psw, Action<Excel._Workbook> action, bool visible = true)
        {
			Excel.Workbooks workbooks = xlApp.Workbooks;
			if (workbooks != null)
			{
				Excel.Workbook wb = workbooks.Open(fileName, false, openReadonly, Type.Missing, psw);
				Marshal.ReleaseComObject(workbooks);
				if (wb != null)
				{
					if (!visible)
					{
						Excel.Window window = wb.Windows[1];
						if (window != null)
						{
							window.Visible = false;
							Marshal.ReleaseComObject(window);
						}
					}
					try
					{
						action(wb);
					}
					finally
					{
						Marshal.ReleaseComObject(wb);
					}
				}
			}
		}

		/// <summary>
		/// Same flow as the overload above, but it opens the file with Excel's default options.
		/// </summary>
		public static void OpenWorkbook(Excel._Application xlApp, string fileName, Action<Excel._Workbook> action, bool visible = true)
		{
			Excel.Workbooks workbooks = xlApp.Workbooks;
			if (workbooks != null)
			{
				Excel.Workbook wb = workbooks.Open(fileName);
				Marshal.ReleaseComObject(workbooks);
				if (wb != null)
				{
					if (!visible)
					{
						Excel.Window window = wb.Windows[1];
						if (window != null)
						{
							window.Visible = false;
							Marshal.ReleaseComObject(window);
						}
					}
					try
					{
						action(wb);
					}
					finally
					{
						Marshal.ReleaseComObject(wb);
					}
				}
			}
		}

		/// <summary>
		/// SheetsInNewWorkbook is set to 1 for the duration of Add so the new book has one sheet,
		/// and the finally restores the user's setting even if Add or the action throws. For
		/// example, with a setting of 3 the book gets one sheet and the setting goes back to 3.
		/// </summary>
		public static void NewWorkbook(Excel._Application xlApp, Action<Excel._Workbook> action, bool visible = true)
        {
			Excel.Workbooks workbooks = xlApp.Workbooks;
			if (workbooks != null)
			{
				int nSheets = xlApp.SheetsInNewWorkbook;
				xlApp.SheetsInNewWorkbook = 1;

				try
				{

					Excel.Workbook wb = workbooks.Add();
					if (wb != null)
					{
						if (!visible)
						{
							Excel.Window window = wb.Windows[1];
							if (window != null)
							{
								window.Visible = false;
								Marshal.ReleaseComObject(window);
							}
						}
						action(wb);
						Marshal.ReleaseComObject(wb);
					}
				}
				finally
                {
					xlApp.SheetsInNewWorkbook = nSheets;
				}
				Marshal.ReleaseComObject(workbooks);
			}
		}

		/// <summary>
		/// The callback is optional; the active workbook is fetched and released either way, and
		/// nothing happens when no workbook is open.
		/// </summary>
		public static void GetActiveWorkbook(Excel._Application xlApp, Action<Excel._Workbook> getWorkBook)
		{
			Excel.Workbook workbook = xlApp.ActiveWorkbook;
			if (workbook != null)
			{
				if (getWorkBook != null)
				{
					getWorkBook(workbook);
				}
				Marshal.ReleaseComObject(workbook);
			}
		}

		/// <summary>
		/// The action gets the active window and its active pane. The pane is released before its
		/// window, and nothing runs when either one is missing.
		/// </summary>
		public static void GetActiveWindow(Excel._Application xlApp, Action<Excel.Window, Excel.Pane> action)
        {
			Excel.Window window = xlApp.ActiveWindow;
			if (window != null)
			{
				Excel.Pane pane = window.ActivePane;
				if (pane != null)
				{
					action(window, pane);
					Marshal.ReleaseComObject(pane);
				}
				Marshal.ReleaseComObject(window);
			}
		}
  
		/// <summary>
		/// Hwnd is read through late-bound reflection and compared as a 64-bit value against the
		/// handle. Every window is checked, so the action could run once per match, and each window
		/// is released after its check.
		/// </summary>
		public static void GetWindowByHandle (Excel._Application xlApp, IntPtr hwnd, Action<Excel.Window> action)
        {
			Excel.Windows windows = xlApp.Windows;
			if (windows != null)
			{
				for(int n = 1; n <= windows.Count; n++)
                {
					Excel.Window window = windows[n];
					if (window != null)
					{
						if (Convert.ToInt64(window.GetType().InvokeMember("Hwnd", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty, null, window, null)) == hwnd.ToInt64())
                        {
							action(window);
						}
						Marshal.ReleaseComObject(window);
					}
				}
				Marshal.ReleaseComObject(windows);
			}
		}

		/// <summary>
		/// The active cell belongs to the active window and is released after the action; nothing
		/// runs when there is none, such as when a chart is selected.
		/// </summary>
		public static void GetActiveCell(Excel._Application xlApp, Action<Excel.Range> action)
        {
			Excel.Range cell = xlApp.ActiveCell;
			if (cell != null)
			{
				action(cell);
				Marshal.ReleaseComObject(cell);
			}
		}

		/// <summary>
		/// Returns 0 when the window has no active cell.
		/// </summary>
		public static int GetActiveRow(Excel.Window window)
		{
			int result = 0;

			Excel.Range cell = window.ActiveCell;
			if (cell != null)
			{
				result = cell.Row;
				Marshal.ReleaseComObject(cell);
			}
			return result;
		}

		/// <summary>
		/// Adds the cell's worksheet to the callback and releases that worksheet once the action
		/// returns; the cell itself is released by the outer GetActiveCell.
		/// </summary>
		public static void GetActiveCell(Excel._Application xlApp, Action<Excel.Range, Excel._Worksheet> action)
		{
			GetActiveCell(xlApp, (range)=> 
			{
				Excel.Worksheet sheet = range.Worksheet;
				action(range, sheet);
				Marshal.ReleaseComObject(sheet);
			});
        }

		/// <summary>
		/// Names are visited by 1-based index, and each one is released after its callback.
		/// </summary>
		public static void EnumNames (Excel._Workbook wb, Action<Excel.Name> getName)
        {
			Excel.Names names = wb.Names;
			if (names != null)
			{
				for(int n = 1; n <= names.Count; n++)
                {
					Excel.Name xlName = names.Item(n);
					if (xlName != null)
					{
						getName(xlName);
						Marshal.ReleaseComObject(xlName);
					}
                }

				Marshal.ReleaseComObject(names);
			}
        }

		/// <summary>
		/// Deleting a name moves the later names down, so n only advances when a name is kept
		/// (hidden) or cannot be read. Trace: visible A, hidden B, visible C gives: A deleted and n
		/// stays 1; B kept and n becomes 2; C deleted; Count is now 1, so the loop ends. Moving
		/// past a name that throws keeps the loop from repeating on it for ever.
		/// </summary>
		public static void ClearNames(Excel._Workbook wb)
		{
			Excel.Names names = wb.Names;
			if (names != null)
			{
				int n = 1;
				while (n <= names.Count)
				{
					try
					{
						Excel.Name xlName = names.Item(n);
						if (xlName != null)
						{
							if (xlName.Visible)
							{
								xlName.Delete();
							}
							else
							{
								++n;
							}
							Marshal.ReleaseComObject(xlName);
						}
					}
					catch(Exception)
                    {
						++n;
                    }
				}

				Marshal.ReleaseComObject(names);
			}
		}

		/// <summary>
		/// The index is a name or a 1-based position; Names.Item throws for one that does not
		/// exist, and that is turned into a skipped action.
		/// </summary>
		public static void GetName (Excel._Workbook wb, object index, Action<Excel.Name> getName)
        {
			Excel.Names names = wb.Names;
			if (names != null)
			{
				Excel.Name item = null;
				try
				{
					item = names.Item(index);
				}
				catch (Exception)
				{
					item = null;
				}

				if (item != null)
				{
					getName(item);
					Marshal.ReleaseComObject(item);
				}
				Marshal.ReleaseComObject(names);
			}
			
		}

		/// <summary>
		/// Uses Application.Names, which refers to the names of the active workbook.
		/// </summary>
		public static void GetName(Excel._Application xlApp, object index, Action<Excel.Name> getName)
		{
			Excel.Names names = xlApp.Names;
			if (names != null)
			{
				Excel.Name item = null;
				try
				{
					item = names.Item(index);
				}
				catch (Exception)
				{
					item = null;
				}

				if (item != null)
				{
					getName(item);
					Marshal.ReleaseComObject(item);
				}
				Marshal.ReleaseComObject(names);
			}
		}
        /// <summary>
        /// The returned Name is not released here; the caller owns it. A missing name gives null.
        /// </summary>
        public static Excel.Name GetName (Excel._Application xlApp, object index)
        {
			Excel.Name result = null;

			Excel.Names names = xlApp.Names;
			if (names != null)
			{
				try
				{
					result = names.Item(index);
				}
				catch (Exception)
				{
					result = null;
				}

				Marshal.ReleaseComObject(names);
			}
			return result;
		}

		/// <summary>
		/// Reading Operator can throw for a range without a rule; the value then stays -1. The
		/// action runs only when Operator reads as a positive number.
		/// </summary>
		public static void GetValidation (Excel.Range range, Action<Excel.Validation> action)
        {
			dynamic validation = range.Validation;
			if (validation != null)
			{
				int result = -1;
				try
				{
					result = validation.Operator;
				}
				catch(Exception)
                {

                }
				if (result > 0)
				{
					action(validation);
				}
				Marshal.ReleaseComObject(validation);
			}
		}

        /// <summary>
        /// Passes Missing for type and tag, so FindControl matches by id and visibility only.
        /// </summary>
        public static void FindCommandBarControl (Excel._Application xlApp, string barName, object id, object visible, Action<Microsoft.Office.Core.CommandBarControl> action)
        {
			FindCommandBarControl(xlApp, barName, System.Reflection.Missing.Value, id, System.Reflection.Missing.Value, visible, action);
		}

		/// <summary>
		/// FindControl returns the first control that matches all the given criteria, or null. The
		/// control and the bar are released after the action.
		/// </summary>
		public static void FindCommandBarControl (Excel._Application xlApp, string barName, object type, object id, object tag, object visible, Action<Microsoft.Office.Core.CommandBarControl> action)
		{
			Microsoft.Office.Core.CommandBar bar = xlApp.CommandBars[barName];
			if (bar != null)
			{
				Microsoft.Office.Core.CommandBarControl control = bar.FindControl(type, id, tag, visible);
				if (control != null)
				{
					if (action != null)
					{
						action(control);
					}
					Marshal.ReleaseComObject(control);
				}

				Marshal.ReleaseComObject(bar);
			}
		}

		public static void GetCommandBar(Excel._Application xlApp, string barName, Action<Microsoft.Office.Core.CommandBar> action)
		{
			Microsoft.Office.Core.CommandBar bar = xlApp.CommandBars[barName];
			if (bar != null)
			{
				if (action != null)
				{
					action(bar);
				}
				Marshal.ReleaseComObject(bar);
			}
		}


		/// <summary>
		/// The name indexer throws for a property that does not exist, which gives null. The
		/// callback sees the property before its Value is read.
		/// </summary>
		public static string GetCustomProperty(Excel._Workbook wb, string propName, Action<Microsoft.Office.Core.DocumentProperty> getProperty)
        {
			string result = null;
			dynamic props = wb.CustomDocumentProperties;
			if (props != null)
			{
				dynamic prop = null;
				try
				{
					prop = props[propName];
				}
				catch (Exception)
				{
					prop = null;
				}

				if (prop != null)
				{
					if (getProperty != null)
					{
						getProperty(prop);
					}
					// A value that is not a string (number, date, yes or no) is given as its text.
					result = Convert.ToString(prop.Value);
					Marshal.ReleaseComObject(prop);
				}
				Marshal.ReleaseComObject(props);
			}
			return result;
		}

		/// <summary>
		/// An existing property only gets its Value changed, and propType is ignored; a missing one
		/// is added with LinkToContent false. The returned string is never assigned and stays null.
		/// </summary>
		public static string AddCustomProperty(Excel._Workbook wb, string propName, MsoDocProperties propType, object value)
		{
			string result = null;
			dynamic props = wb.CustomDocumentProperties;
			if (props != null)
			{
				dynamic prop = null;
				try
				{
					prop = props[propName];
				}
				catch (Exception)
				{
					prop = null;
				}

				if (prop != null)
				{
					prop.Value = value;
				}
				else
				{
					prop = props.Add(propName, false, propType, value);
				}
				if (prop != null)
				{
					Marshal.ReleaseComObject(prop);
				}

				Marshal.ReleaseComObject(props);
			}
			return result;
		}


		/// <summary>
		/// Does a linear search by Name with a case-sensitive compare, instead of the indexer
		/// GetCustomProperty uses. It stops at the first match, and each property it passes is
		/// released.
		/// </summary>
		public static string GetCustomProperty2(Excel._Workbook wb, string propName, Action<Microsoft.Office.Core.DocumentProperty> getProperty)
		{
			string result = null;
			dynamic props = wb.CustomDocumentProperties;
			if (props != null)
			{
				for(int n = 1; n <= props.Count; n++)
                {
					bool found = false;
					dynamic prop = props[n];
					if (prop != null)
					{
						if (prop.Name == propName)
						{
							found = true;
							if (getProperty != null)
							{
								getProperty(prop);
							}
							result = Convert.ToString(prop.Value);
						}
						Marshal.ReleaseComObject(prop);
					}
					if (found)
					{
						break;
                    }
				}
				Marshal.ReleaseComObject(props);
			}
			return result;
		}

		/// <summary>
		/// The callback returns false to stop; a null callback returns before the collection is
		/// touched.
		/// </summary>
		public static void EnumProperties(Excel._Workbook wb, Func<Microsoft.Office.Core.DocumentProperty, bool> getProperty)
		{
			if (getProperty == null)
			{
				return;
			}
			dynamic props = wb.CustomDocumentProperties;
			if (props != null)
			{
				for (int n = 1; n <= props.Count; n++)
				{
					bool brk = false;
					dynamic prop = props[n];
					if (prop != null)
					{
						brk = !getProperty(prop);
						Marshal.ReleaseComObject(prop);
					}
					if (brk)
					{
						break;
					}
				}
				Marshal.ReleaseComObject(props);
			}
		}
		/// <summary>
		/// ActiveSheet of the application, cast with "as", so the action is skipped when a chart
		/// sheet is active; the sheet is released afterwards.
		/// </summary>
		public static void GetActiveSheet(Excel._Application xlApp, Action<Excel._Worksheet> action)
        {
			Excel._Worksheet sheet = xlApp.ActiveSheet as Excel._Worksheet;
			if (sheet != null)
			{
				if (action != null)
				{
					action(sheet);
				}
				Marshal.ReleaseComObject(sheet);
			}
		}

		/// <summary>
		/// Same as the application overload, but it reads the given workbook's active sheet.
		/// </summary>
		public static void GetActiveSheet(Excel._Workbook wb, Action<Excel._Worksheet> action)
		{
			Excel._Worksheet sheet = wb.ActiveSheet as Excel._Worksheet;
			if (sheet != null)
			{
				if (action != null)
				{
					action(sheet);
				}
				Marshal.ReleaseComObject(sheet);
			}
		}
		/// <summary>
		/// Sheets covers chart sheets as well as worksheets. A missing name throws, and that gives
		/// false.
		/// </summary>
		public static bool IsSheetExists(Excel._Workbook wb, string sheetName)
        {
			bool result = false;

			try
			{
				dynamic sheet = wb.Sheets[sheetName];
				if (sheet != null)
				{
					result = true;
					Marshal.ReleaseComObject(sheet);
				}
			}
			catch(Exception)
            {
			}

			return result;
		}
		/// <summary>
		/// Same existence test against a Worksheets collection the caller already holds.
		/// </summary>
		public static bool IsSheetExists(Excel.Worksheets sheets, string sheetName)
		{
			bool result = false;

			try
			{
				dynamic sheet = sheets[sheetName];
				if (sheet != null)
				{
					result = true;
					Marshal.ReleaseComObject(sheet);
				}
			}
			catch (Exception)
			{
			}

			return result;
		}

		/// <summary>
		/// Tries the name, then "name (1)", "name (2)" and so on until no other worksheet holds it.
		/// For example, when other sheets are "Data" and "Data (1)", the sheet becomes "Data (2)".
		/// Only Worksheets is searched, so chart sheet names are not checked.
		/// </summary>
		public static string RenameSheet (Excel._Workbook wb, Excel._Worksheet sheet, string name)
        {
			int n = 1;
			string result = name;
			Excel._Worksheet item;

			for (; ; )
			{
				try
				{
					item = wb.Worksheets[result];
				}
				catch (Exception)
				{
					item = null;
				}

				if (item != null && item.Name == sheet.Name)
				{
					// The sheet itself holds the name, which is no clash.
					Marshal.ReleaseComObject(item);
					item = null;
				}
				if (item == null)
				{
					break;
				}
				// Each candidate is built from the original name, not from the last candidate, so
				// the suffixes never stack.
				result = $"{name} ({n})";
				n++;
				Marshal.ReleaseComObject(item);
			}
			
			// A sheet that already has the requested name keeps it.
			sheet.Name = result;
			return result;
		}

		/// <summary>
		/// Returns null when no worksheet is active, for example when a chart sheet is in front.
		/// </summary>
		public static string GetActiveSheetName(Excel._Application xlApp)
        {
			string result = null;

			Excel._Worksheet sheet = xlApp.ActiveSheet as Excel._Worksheet;
			if (sheet != null)
			{
				result = sheet.Name;
				Marshal.ReleaseComObject(sheet);
			}
			return result;
        }

		/// <summary>
		/// Walks active window, then its workbook, then that workbook's active sheet. All three are
		/// released from the inside out, and the action is skipped when the active sheet is not a
		/// worksheet.
		/// </summary>
		public static void GetActiveContext (Excel._Application xlApp, Action<Excel.Window, Excel._Workbook, Excel._Worksheet> action)
		{
			Excel.Window window = xlApp.ActiveWindow;
			if (window != null)
			{
				Excel._Workbook wb = window.Parent as Excel._Workbook;
				if (wb != null)
				{
					Excel._Worksheet sheet = wb.ActiveSheet as Excel._Worksheet;
					if (sheet != null)
					{
						if (action != null)
						{
							action(window, wb, sheet);
						}
						Marshal.ReleaseComObject(sheet);
					}
					Marshal.ReleaseComObject(wb);
				}
				Marshal.ReleaseComObject(window);
			}
		}

		/// <summary>
		/// The old state is restored in finally, so an exception in the action still leaves
		/// DisplayAlerts as it was.
		/// </summary>
		public static void SetDisplayAlerts (Excel._Application xlapp, bool state, Action action)
        {
			bool oldState = xlapp.DisplayAlerts;
			xlapp.DisplayAlerts = state;
			try
			{
				action?.Invoke();
			}
			finally
            {
				xlapp.DisplayAlerts = oldState;
            }
        }


		/// <summary>
		/// Same save, set and restore pattern as SetDisplayAlerts, for ScreenUpdating.
		/// </summary>
		public static void SetScreenUpdating(Excel._Application xlapp, bool state, Action action)
		{
			bool oldState = xlapp.ScreenUpdating;
			xlapp.ScreenUpdating = state;
			try
			{
				action?.Invoke();
			}
			finally
			{
				xlapp.ScreenUpdating = oldState;
			}
		}

		/// <summary>
		/// Any address works, because EntireColumn widens it: "C1" hides column C, and "C1:E1"
		/// hides C to E.
		/// </summary>
		public static void HideSheetColumn (Excel._Worksheet sheet, string address, bool hiddenState)
        {
			Excel.Range range = sheet.Range[address];
			if (range != null)
			{
				Excel.Range entireCol = range.EntireColumn;
				if (entireCol != null)
				{
					entireCol.Hidden = hiddenState;
					Marshal.ReleaseComObject(entireCol);
				}
				Marshal.ReleaseComObject(range);
			}
		}

		/// <summary>
		/// Calls HideSheetColumn for each address in turn; a null or empty array does nothing.
		/// </summary>
		public static void HideSheetColumns(Excel._Worksheet sheet, string[] addresses, bool hiddenState)
		{
			if (addresses != null && addresses.Length > 0)
			{
				foreach(string addr in addresses)
                {
					HideSheetColumn(sheet, addr, hiddenState);
				}
			}
		}

		/// <summary>
		/// Same loop on the active sheet, which is released afterwards; the loop is skipped when no
		/// worksheet is active.
		/// </summary>
		public static void HideSheetColumns(Excel._Application xlApp, string[] addresses, bool hiddenState)
		{
			Excel._Worksheet sheet = xlApp.ActiveSheet as Excel._Worksheet;
			if (sheet != null)
			{
				if (addresses != null && addresses.Length > 0)
				{
					foreach (string addr in addresses)
					{
						HideSheetColumn(sheet, addr, hiddenState);
					}
				}

				Marshal.ReleaseComObject(sheet);
			}
		}


		/// <summary>
		/// Cells.EntireColumn covers every column of the sheet, so one assignment unhides them all;
		/// a failure to unhide is ignored.
		/// </summary>
		public static void ShowAllColumns (Excel._Worksheet sheet)
        {
			if (sheet != null)
			{
				Excel.Range range = sheet.Cells;
				if (range != null)
				{
					Excel.Range entireCol = range.EntireColumn;
					{
						if (entireCol != null)
						{
							try
							{
								entireCol.Hidden = false;
							}
							catch(Exception)
                            {
                            }
							Marshal.ReleaseComObject(entireCol);
						}
						Marshal.ReleaseComObject(range);
					}
				}
			}
		}

		/// <summary>
		/// Rows.EntireRow covers every row, so one assignment unhides them all; a failure is
		/// ignored.
		/// </summary>
		public static void ShowAllRows(Excel._Worksheet sheet)
		{
			if (sheet != null)
			{
				Excel.Range range = sheet.Rows;
				if (range != null)
				{
					Excel.Range entireRow = range.EntireRow;
					if (entireRow != null)
					{
						try
						{
							entireRow.Hidden = false;
						}
						catch (Exception)
						{
						}
						Marshal.ReleaseComObject(entireRow);
					}
					Marshal.ReleaseComObject(range);
				}
			}
		}


		/// <summary>
		/// rowIndex is a 1-based sheet row; the sheet is not null-checked.
		/// </summary>
		public static void HideRow (Excel._Worksheet sheet, int rowIndex)
        {
			Excel.Range row = sheet.Rows[rowIndex] as Excel.Range;
			if (row != null)
			{
				row.Hidden = true;
				Marshal.ReleaseComObject(row);
			}
		}

        public static void GetEntireRow(Excel.Range range, Action<Excel.Range> action)
        {
			Excel.Range row = (range != null) ? range.EntireRow : null;
			if (row != null)
			{
				action(row);
				Marshal.ReleaseComObject(row);
			}
		}
		/// <summary>
		/// Resize grows the start row downwards: startRow 5 with rowsCount 3 gives rows 5:7. A
		/// count of 1 or less passes the single row.
		/// </summary>
		public static void GetEntireRow(Excel._Worksheet sheet, int startRow, int rowsCount, Action<Excel.Range> action)
		{
			Excel.Range row = sheet.Rows[startRow] as Excel.Range;
			if (row != null)
			{
				if (rowsCount > 1)
				{
					Excel.Range res = row.Resize[rowsCount];
					if (res != null)
					{
						action(res);
						Marshal.ReleaseComObject(res);
					}
				}
				else
				{
					action(row);
				}
				Marshal.ReleaseComObject(row);
			}
		}

		/// <summary>
		/// Passes the whole column or columns of the range; for B2:C4 the action gets B:C.
		/// </summary>
		public static void GetEntireColumn (Excel.Range range, Action<Excel.Range> action)
        {
			Excel.Range column = (range != null) ? range.EntireColumn : null;
			if (column != null)
			{
				action(column);
				Marshal.ReleaseComObject(column);
			}
		}

        /// <summary>
        /// The action gets the range's worksheet, which is released after it returns.
        /// </summary>
        public static void GetWorkSheet(Excel.Range range, Action<Excel._Worksheet> action)
        {
			Excel._Worksheet sheet = (range != null) ? range.Worksheet : null;
			if (sheet != null)
			{
				action(sheet);
				Marshal.ReleaseComObject(sheet);
			}
		}
		/// <summary>
		/// sheetIndex is a name or a 1-based position. A missing sheet and any exception from the
		/// action are both swallowed.
		/// </summary>
		public static void GetWorkSheet(Excel._Workbook wb, object sheetIndex, Action<Excel._Worksheet> action)
        {
			try
			{
				dynamic sheet = wb.Worksheets[sheetIndex];
				if (sheet != null)
				{
					action?.Invoke(sheet);
					Marshal.ReleaseComObject(sheet);
				}
			}
			catch(Exception)
            {
            }
		}

		/// <summary>
		/// Nests the workbook lookup by name and the sheet lookup; each level releases its own
		/// object, and a miss at either level skips the action.
		/// </summary>
		public static void GetWorkSheet(Excel._Application xlApp, string bookName, object sheetIndex, Action<Excel._Worksheet> action)
        {
			GetWorkbook(xlApp, bookName, (Excel._Workbook wb) =>
			{
				GetWorkSheet(wb, sheetIndex, (Excel._Worksheet sheet) =>
				{
					action(sheet);
				});
			});
        }

		/// <summary>
		/// The returned worksheet is not released here; the caller owns it. A missing sheet gives
		/// null.
		/// </summary>
		public static Excel._Worksheet GetWorkSheet(Excel._Workbook wb, object sheetIndex)
        {
			Excel._Worksheet result = null;
			try
			{
				result = wb.Worksheets[sheetIndex];
			}
			catch (Exception)
			{
				result = null;
            }

			return result;
		}

		/// <summary>
		/// The bool passed to the action is true when a worksheet with this name already existed,
		/// and false when a new one was made. A new sheet is named and given the visibility; an
		/// existing sheet keeps its visibility.
		/// </summary>
		public static void AddWorkSheet(Excel._Workbook wb, string sheetName, Excel.XlSheetVisibility visibility, Action<Excel._Worksheet, bool> action)
		{
			bool addNew = false;
			try
			{
				dynamic sheet1 = wb.Worksheets[sheetName];
				if (sheet1 != null)
				{
					addNew = true;
					action?.Invoke(sheet1, addNew);
					Marshal.ReleaseComObject(sheet1);
				}
			}
			catch (Exception)
			{
			}

			if (!addNew)
            {
				Excel.Sheets sheets = wb.Worksheets;
				if (sheets != null)
				{
					dynamic sheet2 = sheets[sheets.Count];

					// Before is missing and After is the current last sheet, so the new sheet goes
					// at the end.
					dynamic sheet = sheets.Add(Type.Missing, sheet2) as Excel._Worksheet;
					if (sheet != null)
					{
						sheet.Name = sheetName;
						sheet.Visible = visibility;
						action?.Invoke(sheet, addNew);
						Marshal.ReleaseComObject(sheet);
					}

					Marshal.ReleaseComObject(sheet2);
					Marshal.ReleaseComObject(sheets);
				}
			}
		}

		/// <summary>
		/// Application.Worksheets refers to the active workbook; a missing sheet and errors from
		/// the action are swallowed.
		/// </summary>
		public static void GetWorkSheet(Excel._Application xlApp, object sheetIndex, Action<Excel._Worksheet> action)
        {
			try
			{
				dynamic sheet = xlApp.Worksheets[sheetIndex];
				if (sheet != null)
				{
					action?.Invoke(sheet);
					Marshal.ReleaseComObject(sheet);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The count is read once before the loop, and the callback returns false to stop early;
		/// each sheet is released before the break.
		/// </summary>
		public static void EnumWorksheets(Excel._Workbook wb, Func<Excel._Worksheet, bool> action)
        {
			Excel.Sheets sheets = wb.Worksheets;
			if (sheets != null)
			{
				int count = sheets.Count;
				bool brk = false;
				for(int n = 1; n <= count; n++)
                {
					dynamic sheet = sheets[n];
					if (sheet != null)
					{
						if (!action(sheet))
                        {
							brk = true;
                        }
						Marshal.ReleaseComObject(sheet);
					}
					if (brk)
                    {
						break;
                    }
				}
				Marshal.ReleaseComObject(sheets);
			}
		}
		/// <summary>
		/// Acts like pressing Ctrl+Up from the bottom cell: columnID is letters such as "C", so the
		/// start is C plus the sheet's row count, and End(xlUp) lands on the last cell in use above
		/// it. An empty column lands on row 1.
		/// </summary>
		public static int GetLastRow (Excel._Worksheet sheet, string columnID)
        {
			if (sheet == null)
			{
				return 0;
			}

			int lastRow = sheet.Rows.Count;

			dynamic range = sheet.Range[columnID + lastRow.ToString()];
			if (range != null)
			{
				dynamic range1 = range.End[Excel.XlDirection.xlUp];
				if (range1 != null)
				{
					lastRow = range1.Row;
					Marshal.ReleaseComObject(range1);
				}
				Marshal.ReleaseComObject(range);
			}

			return lastRow;
		}

		/// <summary>
		/// With After missing, a backward search by rows wraps round to the last match, a partial
		/// match on formula text. The method returns true and passes that cell when a match exists.
		/// </summary>
		public static bool FindLastRow(Excel.Range range, string what, Action<Excel.Range> action)
        {
			Excel.Range result = range.Find(what, Type.Missing, Excel.XlFindLookIn.xlFormulas, Excel.XlLookAt.xlPart, Excel.XlSearchOrder.xlByRows, Excel.XlSearchDirection.xlPrevious);
			if (result != null)
			{
				action(result);
				Marshal.ReleaseComObject(result);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The used range's last row is Row + Rows.Count - 1, so B3:F10 gives 3 + 8 - 1 = 10. The
		/// column's cells from row 1 to that row are then scanned upward. If rows 9 and 10 are
		/// blank the result is 8, and a blank column gives 0.
		/// </summary>
		public static int GetLastRow2 (Excel._Worksheet sheet, string columnID)
        {
			if (sheet == null)
			{
				return 0;
			}

			int lastRow = 1;
			Excel.Range usedRang = sheet.UsedRange;
			if (usedRang != null)
            {
				lastRow = usedRang.Rows.Count + usedRang.Row - 1;
				GetRange(sheet, $"{columnID}{1}:{columnID}{lastRow}", (Excel.Range range)=> 
				{
					var values = ExcelHelper.GetValues(range);
					// Walks up from the bottom and counts down for each blank cell until the first
					// non-empty one.
					for (int n = values.GetLength(0); n > 0; n--)
					{
						if (!string.IsNullOrEmpty(Convert.ToString(values[n, 1])))
						{
							break;
						}
						lastRow--;
					}
				});
				Marshal.ReleaseComObject(usedRang);
			}

			return lastRow;
		}
		/// <summary>
		/// Uses only the used range's bottom row, so trailing blanks in a given column are not
		/// trimmed; 1 is returned when UsedRange is not available.
		/// </summary>
		public static int GetLastRow(Excel._Worksheet sheet)
		{
			if (sheet == null)
			{
				return 0;
			}

			int lastRow = 1;
			Excel.Range usedRang = sheet.UsedRange;
			if (usedRang != null)
			{
				lastRow = usedRang.Rows.Count + usedRang.Row - 1;
				Marshal.ReleaseComObject(usedRang);
			}

			return lastRow;
		}

		/// <summary>
		/// Offset comes before Resize: from A1, an offset of (1, 2) and a size of (3, 1) gives
		/// C2:C4. The arguments are objects, so Type.Missing can keep the current offset or size.
		/// </summary>
		public static void GetResizeRange (Excel.Range range, object rowOffset, object columnOffset, object rows, object columns, Action<Excel.Range> action)
        {
			Excel.Range offsetRange = range.Offset[rowOffset, columnOffset];
			if (offsetRange != null)
			{
				Excel.Range resRange = offsetRange.Resize[rows, columns];
				if (resRange != null)
				{
					action(resRange);
					Marshal.ReleaseComObject(resRange);
				}
				Marshal.ReleaseComObject(offsetRange);
			}
		}

		/// <summary>
		/// The used range is the block Excel reports as used on the sheet; it is released after the
		/// action.
		/// </summary>
		public static void GetUsedRange (Excel._Worksheet sheet, Action<Excel.Range> action)
        {
			if (sheet == null)
			{
				return;
			}

			Excel.Range range = sheet.UsedRange;
			if (range != null)
            {
				action(range);
				Marshal.ReleaseComObject(range);
			}
		}

		/// <summary>
		/// Clips the source to the used range; when they do not overlap, Intersect returns null and
		/// the action is skipped.
		/// </summary>
		public static void GetUsedRange (Excel._Worksheet sheet, Excel.Range source, Action<Excel.Range> action)
		{
			if (sheet == null)
			{
				return;
			}

			Excel.Range usedRange = sheet.UsedRange;
			if (usedRange != null)
			{
				Excel._Application xlApp = sheet.Application;

				Excel.Range range = xlApp.Intersect(source, usedRange);
				if (range != null)
				{
					action(range);
					Marshal.ReleaseComObject(range);
				}
				Marshal.ReleaseComObject(usedRange);
			}
		}

		/// <summary>
		/// columnID counts from the used range's first column, so in a used range starting at
		/// column C, index 1 is column C.
		/// </summary>
		public static void GetUsedRangeColumn (Excel._Worksheet sheet, object columnID, Action<Excel.Range> action)
        {
			if (sheet == null)
			{
				return;
			}

			Excel.Range usedRang = sheet.UsedRange;
			if (usedRang != null)
            {
				dynamic column = usedRang.Columns[columnID];
				if (column != null)
				{
					action(column);
					Marshal.ReleaseComObject(column);
				}
				Marshal.ReleaseComObject(usedRang);
			}
		}

		/// <summary>
		/// Row and column are relative to the range. The finally releases whichever of the two was
		/// obtained, even when the action throws; the exception still reaches the caller.
		/// </summary>
		public static void GetRowColumn (Excel.Range range, int rowIndex, int columnIndex, Action<Excel.Range, Excel.Range> action)
        {
			Excel.Range row = null;
			Excel.Range column = null;
			try
			{
				row = range.Rows[rowIndex];
				column = range.Columns[columnIndex];
				action(row, column);
			}
			finally
			{
				if (row != null)
                {
					Marshal.ReleaseComObject(row);
				}
				if (column != null)
				{
					Marshal.ReleaseComObject(column);
				}
			}
		}

		/// <summary>
		/// DPIAwareAPI.SetThreadDPIContext is called with Excel's main window handle before the
		/// cursor position is read.
		/// </summary>
		public static void CellUnderCursor (Excel._Application xlApp, Action<Excel.Range> action)
        {
			DPIAwareAPI.SetThreadDPIContext(new IntPtr(xlApp.Hwnd));
			ExcelHelper.POINT p = GetCursorPos();

			Excel.Window window = xlApp.ActiveWindow;
			if (window != null)
			{
				// RangeFromPoint takes screen coordinates; the "as" cast turns anything that is
				// not a Range into null, and the action is skipped.
				Excel.Range mouseCell = window.RangeFromPoint(p.X, p.Y) as Excel.Range;
				if (mouseCell != null)
				{
					// MergeArea widens a merged cell to its whole block: the cursor over B2 in
					// merged B2:D3 gives B2:D3, while an unmerged cell gives just itself.
					Excel.Range mergedRange = mouseCell.MergeArea;
					action(mergedRange != null ? mergedRange : mouseCell);

					if (mergedRange != null)
                    {
						Marshal.ReleaseComObject(mergedRange);
					}
					Marshal.ReleaseComObject(mouseCell);
				}
				Marshal.ReleaseComObject(window);
			}
		}

		/// <summary>
		/// Shapes.Item throws for a missing name, and the exception is not caught here.
		/// </summary>
		public static void GetShape(Excel._Worksheet sheet, string shapeName, Action<Excel.Shape> action)
		{
			Excel.Shape shape = sheet.Shapes.Item(shapeName);
			if (shape != null)
			{
				action(shape);
				Marshal.ReleaseComObject(shape);
			}
		}

		/// <summary>
		/// The action gets the cells currently shown in the active window, released once it
		/// returns; nothing runs without an active window.
		/// </summary>
		public static void GetVisibleRange (Excel._Application xlApp, Action<Excel.Range> action)
        {
			Excel.Window window = xlApp.ActiveWindow;
			if (window != null)
			{
				Excel.Range range = window.VisibleRange;
				if (range != null)
				{
					action(range);
					Marshal.ReleaseComObject(range);
				}
				Marshal.ReleaseComObject(window);
			}
		}

		/// <summary>
		/// Searches row by row by default.
		/// </summary>
		public static void Find (Excel.Range range, object value, Excel.XlSearchDirection direction, Excel.XlLookAt lookAt, Func<Excel.Range, bool> action)
        {
			Find(range, value, direction, lookAt, Excel.XlSearchOrder.xlByRows, action);
		}

		/// <summary>
		/// Searches cell values by default, not formula text.
		/// </summary>
		public static void Find(Excel.Range range, object value, Excel.XlSearchDirection direction, Excel.XlLookAt lookAt, Excel.XlSearchOrder searchOrder, Func<Excel.Range, bool> action)
		{
			Find(range, value, direction, lookAt, Excel.XlFindLookIn.xlValues, searchOrder, action);
		}

		/// <summary>
		/// Find wraps round the range, so the loop stops when a hit repeats the first address or
		/// when the callback returns false. With matches at A2 and C5: A2 is handled and recorded,
		/// C5 is handled, then A2 comes back and the loop ends.
		/// </summary>
		public static void Find(Excel.Range range, object value, Excel.XlSearchDirection direction, Excel.XlLookAt lookAt, Excel.XlFindLookIn lookIn, Excel.XlSearchOrder searchOrder, Func<Excel.Range, bool> action)
		{
			string adrFirst = null;
			Excel.Range rangeFound = range.Find(value, Type.Missing, lookIn, lookAt, searchOrder, direction);
			while (rangeFound != null)
			{
				if (adrFirst == rangeFound.Address)
				{
					break;
				}
				if (!action(rangeFound))
                {
					break;
                }
				// The first address is recorded only after the first callback, so the first match
				// is never compared against itself.
				if (adrFirst == null)
				{
					adrFirst = rangeFound.Address;
				}

				Excel.Range rangeTemp = rangeFound;
				rangeFound = range.FindNext(rangeFound);
				Marshal.ReleaseComObject(rangeTemp);
			}
			// After a break, rangeFound still holds the last match, which is released here.
			if (rangeFound != null)
			{
				Marshal.ReleaseComObject(rangeFound);
			}
		}

		/// <summary>
		/// Four searches give a bounding box: the first hit by rows is the top row, the first by
		/// columns the left column, the last by rows the bottom row, and the last by columns the
		/// right column. With matches at B3 and D6 the box is row 3, column 2, 4 rows and 3
		/// columns, which is B3:D6 and may include cells that do not match.
		/// </summary>
		public static bool FindArea (Excel.Range range, object value, Excel.XlLookAt lookAt, Action<Excel.Range> action)
		{
			bool result = false;

			int row = 0;
			int column = 0;
			int rowCount = 0;
			int columnCount = 0;

			Find(range, value, Excel.XlSearchDirection.xlNext, lookAt, Excel.XlSearchOrder.xlByRows, (Excel.Range found) => 
			{
				result = true;
				row = found.Row;
				return false;
			});
			if (result)
			{
				Find(range, value, Excel.XlSearchDirection.xlNext, lookAt, Excel.XlSearchOrder.xlByColumns, (Excel.Range found) =>
				{
					column = found.Column;
					return false;
				});
				Find(range, value, Excel.XlSearchDirection.xlPrevious, lookAt, Excel.XlSearchOrder.xlByRows, (Excel.Range found) =>
				{
					rowCount = found.Row - row + 1;
					return false;
				});
				Find(range, value, Excel.XlSearchDirection.xlPrevious, lookAt, Excel.XlSearchOrder.xlByColumns, (Excel.Range found) =>
				{
					columnCount = found.Column - column + 1;
					return false;
				});
			}

			if (result)
            {
				GetWorkSheet(range, (Excel._Worksheet sheet) => 
				{
					// A one-cell box is passed as that cell, and a larger box through GetRange.
					if (rowCount == 1 && columnCount == 1)
                    {
						GetCell(sheet, row, column, (Excel.Range cell) => 
						{
							action(cell);
						});
					}
					else
                    {
						GetRange(sheet, row, column, rowCount, columnCount, (Excel.Range _range) =>
						{
							action(_range);
						});
                    }
				});
            }

			return result;
		}

		/// <summary>
		/// Searches the whole sheet through Cells, which is released after the search.
		/// </summary>
		public static bool FindArea(Excel._Worksheet sheet, object value, Excel.XlLookAt lookAt, Action<Excel.Range> action)
		{
			Excel.Range range = sheet.Cells;
			bool result = FindArea(range, value, lookAt, action);
			Marshal.ReleaseComObject(range);
			return result;
		}


		/// <summary>
		/// Converts to Excel's bijective base 26. For 28: mod 1 gives "B", div becomes 1; mod 0
		/// gives "A", so the result is "AB". For 26: mod 25 gives "Z" and div becomes 0, so the
		/// result is "Z". Zero or negative input gives an empty string.
		/// </summary>
		public static string ColumnIndexToColumnLetter(int colIndex)
        {
			int div = colIndex;
			string colLetter = String.Empty;
			int mod = 0;

			while (div > 0)
			{
				mod = (div - 1) % 26;
				colLetter = (char)(65 + mod) + colLetter;
				div = (int)((div - mod) / 26);
			}
			return colLetter;
		}

		/// <summary>
		/// Adds up the Width, in points, of each column in the cell's merge area, so a merged B2:D3
		/// gives the widths of B, C and D together.
		/// </summary>
		public static double GetColumnWidth (Excel.Range sourceCell)
        {
			if (sourceCell == null)
			{
				return 0;
			}

			double result = 0;

			Excel.Range mergeArea = sourceCell.MergeArea;
			if (mergeArea != null)
            {
				Excel.Range columns = mergeArea.Columns;
				if (columns != null)
                {
					for(int n = 1; n <= columns.Count; n++)
                    {
						Excel.Range column = columns[n, Type.Missing] as Excel.Range;
						if (column != null)
						{
							result += (double)column.Width;
							Marshal.ReleaseComObject(column);
                        }
					}
					Marshal.ReleaseComObject(columns);
                }
				Marshal.ReleaseComObject(mergeArea);
            }
            else
            {
				GetEntireColumn(sourceCell, (Excel.Range col)=> 
				{
					result += (double)col.Width;
				});
			}
			return result;
		}

		/// <summary>
		/// ColumnWidth is in character units and Width in points. Setting 100 characters and
		/// reading the points gives a ratio. For example, 525 points gives 5.25 per character, so a
		/// request for 105 points sets 20 characters. On failure the old width is put back.
		/// </summary>
		public static void SetColumnWidth(Excel.Range column, double width)
        {
			if (column == null)
			{
				return;
			}

			double oldWidth = (double)column.ColumnWidth;
			try
			{
				column.ColumnWidth = 100;
				double w100 = (double)column.Width;
				var kf = w100 / (double)column.ColumnWidth;
				column.ColumnWidth = width / kf;

			}
			catch(Exception)
            {
				column.ColumnWidth = oldWidth;
            }
        }

		/// <summary>
		/// A null value gives default(T), not defvalue, and only a failed conversion returns
		/// defvalue. Convert.ChangeType rounds to the nearest value, so 3.7 as int gives 4.
		/// </summary>
		public static T ConvertValue<T>(object value, T defvalue = default (T))
        {
			T result;
			try
			{
				result = (value != null) ? (T)Convert.ChangeType(value, typeof(T)) : default(T);
				return result;
			}
			catch (Exception)
			{
				return defvalue;
			}
		}

		/// <summary>
		/// Expects lower bounds of 1 in both dimensions, as with the arrays from GetValues.
		/// </summary>
		public static void Clear (this object[,] arr)
        {
			int countRow = arr.GetLength(0);
			int countCol = arr.GetLength(1);
			for (int r = 1; r <= countRow; r++)
			{
				for (int c = 1; c <= countCol; c++)
				{
					arr[r, c] = null;
				}
			}
		}

		/// <summary>
		/// Returns a column-major position. In a 3x2 array with lower bounds 1, a hit at [2, 2]
		/// gives (2-1)*3 + (2-1) + 1 = 5. Equals is strict about type, so the int 5 does not match
		/// the double 5.0 Excel stores for a number.
		/// </summary>
		public static int Match(this object[,] arr, object item, int baseIndex = 0)
		{
			int countRow = arr.GetLength(0);
			int countCol = arr.GetLength(1);
			for (int r = 1; r <= countRow; r++)
			{
				for (int c = 1; c <= countCol; c++)
				{
					if ((item == null && arr[r, c] == null) ||
						(item != null && item.Equals(arr[r, c])))
					{
						return ((c - arr.GetLowerBound(1)) * arr.GetLength(0)) + (r - arr.GetLowerBound(0)) + baseIndex;
					}
				}
			}
			return -1;

		}

		/// <summary>
		/// A column index outside 1 to the column count does nothing.
		/// </summary>
		public static void SetColumnValue(this object[,] arr, int colIndex, object value)
		{
			if (colIndex >= 1 && colIndex <= arr.GetLength(1))
			{
				int countRow = arr.GetLength(0);
				for (int r = 1; r <= countRow; r++)
				{
					arr[r, colIndex] = value;
				}
			}
		}

		/// <summary>
		/// Only the first source and target columns are range-checked. Rows past the target's row
		/// count are skipped, and checkValue, when given, transforms each value before it is
		/// stored.
		/// </summary>
		public static void CopyColumns(this object[,] arrFrom, int columnFrom, object[,] arrTo, int columnTo, int columnCount = 1, Func<object, object> checkValue = null)
		{
			if (columnFrom >= 1 && columnFrom <= arrFrom.GetLength(1) &&
				columnTo >= 1 && columnTo <= arrTo.GetLength(1))
			{
				int countRowFrom = arrFrom.GetLength(0);
				int countRowTo = arrTo.GetLength(0);
				for (int r = 1; r <= countRowFrom; r++)
				{
					if (r <= countRowTo)
					{
						for (int n = 0; n < columnCount; n++)
						{
							object    v = arrFrom[r, columnFrom + n];
							arrTo[r, columnTo + n] = (checkValue != null) ? checkValue(v) : v;
						}
					}
				}
			}
		}

		/// <summary>
		/// Every cell in the block must hold a string or null, because the cast to string throws on
		/// other types. Array.IndexOf compares with Equals, so the match is case-sensitive.
		/// </summary>
		public static bool ReplaceColumnValues(this object[,] arr, int startColumn, int columnCount, string[] whatFind, object newValue)
        {
			bool replaced = false;
			int endColumn = startColumn + columnCount - 1;

			if (startColumn >= 1 && endColumn <= arr.GetLength(1))
			{
				int countRow = arr.GetLength(0);
				for (int r = 1; r <= countRow; r++)
				{
					for (int c = startColumn; c <= endColumn; c++)
					{
						string value = (string)arr[r, c];
						if (Array.IndexOf(whatFind, value) >= 0)
						{
							arr[r, c] = newValue;
							replaced = true;
						}
					}
				}
			}
			return replaced;
		}

		/// <summary>
		/// Copies values only, not formulas or formats, through a single Value read and write; both
		/// blocks use the same row and column counts.
		/// </summary>
		public static void CopyValues (Excel._Worksheet sheet1, string cellAddr1, Excel._Worksheet sheet2, string cellAddr2, int rowCount, int columnCount)
        {
			GetRange(sheet1, cellAddr1, rowCount, columnCount, (Excel.Range range1) => 
			{
				GetRange(sheet2, cellAddr2, rowCount, columnCount, (Excel.Range range2) => 
				{
					range2.Value = range1.Value;
				});
			});
		}

		/// <summary>
		/// The target is sized from the source's Rows.Count and Columns.Count, taken from the
		/// top-left address on the second sheet.
		/// </summary>
		public static void CopyValues(Excel._Worksheet sheet1, string rangeAddr, Excel._Worksheet sheet2, string topLeftAddr)
		{
			GetRange(sheet1, rangeAddr, (Excel.Range range) =>
			{
				GetRange(sheet2, topLeftAddr, range.Rows.Count, range.Columns.Count, (Excel.Range range2) =>
				{
					range2.Value = range.Value;
				});
			});
		}

		/// <summary>
		/// The "as" cast makes non-string cells give null, so they match only when whatFind
		/// contains null. The whole array is written back in one COM call, and only when something
		/// changed.
		/// </summary>
		public static bool ReplaceValues (Excel._Worksheet sheet, string address, string[] whatFind, object newValue)
        {
			bool changed = false;
			GetRange(sheet, address, (Excel.Range range) =>
			{
				object[,] range_values = ExcelHelper.GetValues(range);
				for(int n = 1; n <= range_values.GetLength(0); n++)
                {
					for(int j = 1; j <= range_values.GetLength(1); j++)
                    {
						string value = range_values[n, j] as string;
						if (Array.IndexOf(whatFind, value) >= 0)
						{
							range_values[n, j] = newValue;
							changed = true;
						}
					}
				}
				if (changed)
				{
					range.Value = range_values;
				}
			});
			return changed;
		}

		/// <summary>
		/// The pattern takes an optional "[file]", then an optional "sheet!", then the rest. Groups
		/// that do not match give empty strings, not null, so "A1" gives an empty file, an empty
		/// sheet and "A1".
		/// </summary>
		static Regex rxParseAddress = new Regex(@"(?:\[(.+)\])*(?:(.+)!)*(.*)");
		public static bool ParseAddress (string address, Action<string, string, string> getParts)
        {
			bool parsed = false;
			if (string.IsNullOrEmpty(address))
			{
				return parsed;
			}

            // Quotes and spaces are trimmed at the ends of the whole string; the quote that closes a
            // quoted sheet name before the "!" is trimmed off the sheet name.
            Match match = rxParseAddress.Match(address.Trim('\'', ' '));
            if (match != null && match.Success)
			{
                GroupCollection members = match.Groups;
                if (members != null && members.Count > 1)
                {
					string fileName = (members.Count > 1) ? members[1].Value : null;
					// For "'[Book1.xlsx]Sheet 1'!A1:B2" the leading quote is trimmed first, then
					// the groups give "Book1.xlsx", "Sheet 1'" (trimmed to "Sheet 1") and "A1:B2".
					string sheetName = (members.Count > 2) ? members[2].Value.TrimEnd('\'') : null;
					string cellAddr = (members.Count > 3) ? members[3].Value : null;
					if (cellAddr != null)
					{
						parsed = true;
						getParts(fileName, sheetName, cellAddr);
					}
				}
			}
			return parsed;
		}

		/// <summary>
		/// Dollar signs are removed first, so "$B$2:$D$10" gives B, 2, D, 10. For a single cell
		/// "B2", the second column group does not match, so columnID2 is an empty string and row2
		/// is 0.
		/// </summary>
		static Regex  rxParseA1 = new Regex(@"([A-Za-z]*)(\d+)(?:\:([A-Za-z]*)(\d+))*");
		public static bool ParseReference(string reference, Action<string, int, string, int> getParts)
		{
			if (string.IsNullOrEmpty(reference))
			{
				return false;
			}

			bool parsed = false;
			Match match = rxParseA1.Match(reference.Replace("$", string.Empty));
			if (match != null && match.Success)
			{
				GroupCollection members = match.Groups;
				if (members != null && members.Count > 1)
				{
					string columnID1 = (members.Count > 1) ? members[1].Value : null;
					int row1 = 0;
					int.TryParse((members.Count > 2) ? members[2].Value : "0", out row1);
					string columnID2 = (members.Count > 3) ? members[3].Value : columnID1;
					int row2 = 0;
					if (members.Count > 4)
					{
						int.TryParse(members[4].Value, out row2);
					}

					parsed = true;
					getParts(columnID1, row1, columnID2, row2);
				}
			}
			return parsed;
		}


		/// <summary>
		/// HasChart is a tri-state, converted to int; msoTrue is -1, so any non-zero value counts
		/// as a chart.
		/// </summary>
		public static void EnumCharts(Excel._Worksheet sheet, Action<Excel.Chart> action)
		{
			dynamic shapes = sheet.Shapes;
			if (shapes.Count > 0)
			{
				for (int n = 1; n <= shapes.Count; n++)
				{
					dynamic shape = shapes.Item(n);
					// Chart is read only from a shape that has one, since a picture or text box throws.
					Excel.Chart chart = Convert.ToInt32(shape.HasChart) != 0 ? shape.Chart as Excel.Chart : null;
					if (chart != null)
					{
						action(chart);
						Marshal.ReleaseComObject(chart);
					}
					Marshal.ReleaseComObject(shape);
				}
			}
			Marshal.ReleaseComObject(shapes);
		}

		/// <summary>
		/// Returning true from the callback goes on to the next shape, and returning false stops
		/// the loop; each shape is released first.
		/// </summary>
		public static void EnumShapes(Excel._Worksheet sheet, Func<Excel.Shape, bool> action)
		{
			Excel.Shapes shapes = sheet.Shapes;
			if (shapes.Count > 0)
			{
				for (int n = 1; n <= shapes.Count; n++)
				{
					bool brk = false;
					Excel.Shape shape = shapes.Item(n);
					if (shape != null)
					{
						brk = action(shape);
						Marshal.ReleaseComObject(shape);
					}
					if (!brk)
                    {
						break;
                    }
				}
			}
			Marshal.ReleaseComObject(shapes);
		}


		/// <summary>
		/// The greedy group runs from the "(" after the function name to the last ")".
		/// "=SUM(A1,B2)" gives "A1" and "B2", splitting on commas or semicolons. No match gives
		/// null.
		/// </summary>
		public static string[] ExtractFormulaParams (string formula)
        {
			Match m = Regex.Match(formula, @"=\w+\((.+)\)");
			Group g = (m != null && m.Groups.Count > 1) ? m.Groups[1] : null;
			if (g != null && !string.IsNullOrEmpty(g.Value))
            {
				return g.Value.Split(new char[] { ',', ';' });
			}
			return null;
		}

		/// <summary>
		/// Calling SeriesCollection() with no argument gives the whole collection; each series is
		/// released after its callback.
		/// </summary>
		public static void EnumChartSeries(Excel.Chart chart, Action<Excel.Series> action)
		{
			Excel.SeriesCollection series = chart.SeriesCollection();
			if (series.Count > 0)
			{
				for (int n = 1; n <= series.Count; n++)
				{
					Excel.Series s = series.Item(n);
					action(s);
					Marshal.ReleaseComObject(s);
				}
			}
			Marshal.ReleaseComObject(series);
		}

		/// <summary>
		/// Walks the shapes from the last one back and stops at the first shape that has a chart,
		/// so the action gets the chart that comes last in shape order. Both msoTrue and msoCTrue
		/// count as true.
		/// </summary>
		public static void GetLastChart (Excel._Worksheet sheet, Action<Excel.Shape, Excel.Chart> action)
        {
			Excel.Shapes shapes = sheet.Shapes;
			if (shapes != null)
			{
				for (int n = shapes.Count; n >= 1; n--)
				{
					bool brk = false;
					Excel.Shape shape = shapes.Item(n);
					if (shape.HasChart == MsoTriState.msoCTrue ||
						shape.HasChart == MsoTriState.msoTrue)
					{
						brk = true;
						Excel.Chart chart = shape.Chart;
						if (chart != null)
                        {
							action(shape, chart);
							Marshal.ReleaseComObject(chart);
						}
					}
					Marshal.ReleaseComObject(shape);
					if (brk)
                    {
						break;
                    }
				}
				Marshal.ReleaseComObject(shapes);
			}
		}
        /// <summary>
        /// Hands over the shape's chart and releases it afterwards; the shape stays with the
        /// caller.
        /// </summary>
        public static void GetChart(Excel.Shape shape, Action<Excel.Chart> action)
        {
			Excel.Chart chart = shape.Chart;
			if (chart != null)
            {
				action(chart);
				Marshal.ReleaseComObject(chart);
			}
		}
		/// <summary>
		/// Saves the shape's chart as a chart template at fileName.
		/// </summary>
		public static void InitChartTemplate (Excel.Shape shape, string fileName)
        {
			Excel.Chart chart = shape.Chart;
			if (chart != null)
			{
				chart.SaveChartTemplate(fileName);
				Marshal.ReleaseComObject(chart);
			}
		}

		/// <summary>
		/// Points with a missing index gives the whole collection, which is walked 1-based.
		/// </summary>
		public static void EnumSeriesPoints (Excel.Series series, Action<Excel.Point> action)
        {
			Excel.Points points = series.Points(Type.Missing);
			if (points.Count > 0)
			{
				for (int n = 1; n <= points.Count; n++)
				{
					Excel.Point point = points.Item(n);
					action(point);
					Marshal.ReleaseComObject(point);
				}
			}
			Marshal.ReleaseComObject(points);
		}

		/// <summary>
		/// Row and column are relative to the range; the interior and the cell are released in that
		/// order.
		/// </summary>
		public static void GetCellInterior(Excel.Range range, int row, int column, Action<Excel.Interior> action)
		{
			dynamic cell = range.Cells[row, column] as Excel.Range;
			if (cell != null)
			{
				dynamic interior = cell.Interior;
				if (interior != null)
				{
					action(interior);
					Marshal.ReleaseComObject(interior);
				}
				Marshal.ReleaseComObject(cell);
			}
		}


        /// <summary>
        /// Sequential layout of two 32-bit ints matches the native POINT that GetCursorPos fills.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;

        }
        /// <summary>
        /// The native call's bool result is not checked; the struct is returned as filled.
        /// </summary>
        public static ExcelHelper.POINT GetCursorPos()
        {
            ExcelHelper.POINT point;
            GetCursorPos(out point);
            return point;
        }
    }
}
