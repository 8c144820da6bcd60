/*
 * Reads a worksheet range, turns each text cell that parses as a merge marker into a MergeMethod
 * tagged with its position in the range, and records the range's sheet, address and top-left cell.
 * Merge later gets a context for that sheet from the master and the lookup workbook. It runs the
 * methods in the row-by-row order they were found and writes the master's values back with one
 * Update call.
 */
using System;
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;

namespace SelteTra {
    internal class MergeArea {
        #region properties
        public int Row { get; private set; }
        public int Column { get; private set; }
        public string Address { get; private set; }
        public string SheetName { get; private set; }
        public List<MergeMethod> Methods { get; private set; }
        #endregion

        private MergeArea() { }

        public void Merge(MergeWorkbook wbMaster, MergeWorkbook wbLookup) {
            var master = wbMaster.GetContext(this);
            var lookup = wbLookup.GetContext(this);
            // Nothing runs and nothing is written unless both workbooks yield a context with a
            // worksheet for this area's sheet name.
            if (master != null && master.IsValid && lookup != null && lookup.IsValid) {
                foreach (MergeMethod method in Methods) {
                    method.Apply(master, lookup);
                }
                master.Update();
            }
        }

        public override string ToString() {
            if (string.IsNullOrEmpty(SheetName)) return "<empty>";
            return string.Format("{0}!{1}", SheetName, Address);
        }

        public static MergeArea Create(Excel.Range range, bool clearValues) {
            object[,] values = ExcelHelper.GetValues(range);
            // extractMethods sets each marker cell in values to null in place, so values now holds
            // the range without its markers.
            var methods = extractMethods(values, null);

            var app = range.Application;

            var result = new MergeArea {
                Row = range.Row,
                Column = range.Column,
                Address = range.get_Address(),
                Methods = methods,
            };
            ExcelHelper.GetWorkSheet(range, delegate (Excel._Worksheet sheet) {
                result.SheetName = sheet.Name;
            });

            // Writing the stripped array back erases the marker text from the sheet; when no
            // markers were found the range is left as it was.
            if (clearValues && methods != null && methods.Count > 0) range.Value = values;
            return result;
        }

        private static List<MergeMethod> extractMethods(object[,] values, object clearValue) {
            var methods = new List<MergeMethod>();
            // The loops start at 1 and run up to GetLength, so they assume a 1-based array.
            for (int r = 1; r <= values.GetLength(0); r++)
                for (int c = 1; c <= values.GetLength(1); c++) {
                    object value = values[r, c];
                    if (value is string) {
                        MergeMethod mm = MergeMethod.Parse((string)value);
                        if (mm != null) {
                            mm.Row = r;
                            mm.Column = c;
                            methods.Add(mm);
                            values[r, c] = clearValue;
                        }
                    }
                }
            return methods;
        }
    }
}
