/*
 * Pairs an open workbook with its TableData details and hands out one MergeContext per sheet name.
 * Each is created on first request and reused afterwards, so all areas on a sheet share cached
 * values and a row offset.
 */
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;

namespace SelteTra {
    class MergeWorkbook {
        #region public
        public readonly Excel._Workbook Workbook;
        public readonly TableData Details;

        public MergeWorkbook(Excel._Workbook wb, TableData details) {
            Workbook = wb;
            Details = details;
            cache = new Dictionary<string, MergeContext>();
        }

        public MergeContext GetContext(MergeArea area) {
            MergeContext result = null;
            // The key is the sheet name alone, so a reused context keeps the area it was first
            // created with.
            if (!cache.TryGetValue(area.SheetName, out result)) {
                result = new MergeContext(this, area);
                cache.Add(area.SheetName, result);
            }
            return result;
        }

        public void Dispose() {
            foreach (var kv in cache) kv.Value.Dispose();
            cache.Clear();
        }
        #endregion
        #region private
        private Dictionary<string, MergeContext> cache;
        #endregion
    }
}
