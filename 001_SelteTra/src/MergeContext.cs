/*
 * Binds one worksheet of a workbook to a merge area and keeps two pieces of state: a cached copy
 * of the area's values and a row offset. GetValues reads the area lazily, shifted down by the
 * offset, and methods edit that array in place. Update writes it back and drops the cache so the
 * next read goes to the sheet again. CopyRows and Update(newLines) grow the offset, so later reads
 * and writes land below earlier output.
 */
using System;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;

namespace SelteTra {
    class MergeContext {
        #region property
        private Excel._Worksheet worksheet;
        public Excel._Worksheet Worksheet {
            get { return worksheet; }
            set {
                // Assigning a new sheet, or null from Dispose, releases the previous COM
                // reference.
                if (worksheet != null) Marshal.ReleaseComObject(worksheet);
                worksheet = value;
            }
        }

        public bool IsValid {
            get { return Worksheet != null; }
        }
        #endregion
        #region public
        public readonly MergeArea Area;

        public MergeContext(MergeWorkbook owner, MergeArea area) {
            this.owner = owner;
            Area = area;
            try {
                // A missing sheet name makes the lookup throw; the catch leaves worksheet null,
                // which IsValid reports as false.
                worksheet = owner.Workbook.Worksheets[area.SheetName];
            }
            catch (Exception) { worksheet = null; }
        }

        public object[,] GetValues() {
            if (values == null) getRange(Area.Address, delegate (Excel.Range range) {
                values = ExcelHelper.GetValues(range);
            });
            return values;
        }

        private void getRange(string address, Action<Excel.Range> action) {
            ExcelHelper.GetRange(Worksheet, Area.Address, delegate (Excel.Range range) {
                // With a positive offset the area is read or written that many rows further down,
                // and the shifted range is released after the action.
                if (offsetRows > 0) {
                    Excel.Range nextRange = range.Offset[offsetRows];
                    action.Invoke(nextRange);
                    Marshal.ReleaseComObject(nextRange);
                }
                else action.Invoke(range);
            });
        }

        public void CopyRows(MergeContext source, int startRow, int count = 0) {
            int sourceRowCount = count;
            if (count <= 0) // rows in source worksheet is used when count <= 0
            {
                Excel.Range rng = source.Worksheet.Cells;
                // When no count is given, it comes from the row of the cell the backward search
                // for "*" reports: with startRow 5 and that row 12 the count is 8.
                ExcelHelper.Find(rng, "*", Excel.XlSearchDirection.xlPrevious, Excel.XlLookAt.xlPart, delegate (Excel.Range found) {
                    sourceRowCount = found.Row - startRow + 1;
                    return false;
                });
                Marshal.ReleaseComObject(rng);
            }

            ExcelHelper.GetEntireRow(source.Worksheet, startRow, sourceRowCount,
                delegate (Excel.Range sourceRange) {
                    ExcelHelper.GetEntireRow(Worksheet, startRow + offsetRows, sourceRowCount,
                        delegate (Excel.Range range) {
                            // Entire rows are inserted in this sheet first, so content below is
                            // pushed down rather than overwritten by the copy.
                            range.Insert(Type.Missing, Type.Missing);

                            ExcelHelper.GetEntireRow(Worksheet, startRow + offsetRows, 1,
                                delegate (Excel.Range destRange) {
                                    sourceRange.Copy(destRange);
                                });
                        });
                });

            // The offset grows by the copied rows plus one, so 8 copied rows move later reads and
            // writes 9 rows down.
            offsetRows += sourceRowCount + 1;
        }

        public object GetDetails(string key) {
            switch (key) {
                case "pb_id": return owner.Details.playbookID;
                case "pb_type": return owner.Details.dataInputType;
                case "pb_entity": return owner.Details.entityName;
                case "pb_country": return owner.Details.country;
                case "pb_city": return owner.Details.city;
                case "pb_division": return owner.Details.division;
                default: return null;
            }
        }

        public void Update(int newLines, string numberFormat = null) {
            Update(numberFormat);
            // The offset changes only after the write, so the pending values still go to the
            // current position.
            offsetRows += newLines;
        }

        public void Update(string numberFormat = null) {
            if (values != null) {
                getRange(Area.Address, delegate (Excel.Range range) {
                    if (!string.IsNullOrEmpty(numberFormat)) {
                        range.NumberFormat = numberFormat;
                    }
                    range.Value = values;
                });

                // Clearing the cache makes the next GetValues read the sheet again at the current
                // offset; with no cached values nothing is written.
                values = null;
            }
        }

        public void Dispose() {
            Worksheet = null;
        }
        #endregion
        #region private
        private MergeWorkbook owner;
        private object[,] values = null;
        private int offsetRows = 0;
        #endregion
    }
}
