/*
 * Keeps documents linked to a workbook inside a zip archive in the workbook's folder, and maps
 * rows of the workbook's link-settings range to entries in that archive. Archive reads and writes
 * run on thread-pool threads through getZip, which opens the archive, or creates it when allowed,
 * for one action and disposes it afterwards. The cached entry list is shared with callers under
 * entriesLock. Results reach the add-in as AsyncDispatcher callbacks that raise LoadComplete,
 * NewEntry or DeleteComplete. The link-settings Range is cached as a COM object and released by
 * Reset, so it is read again after each add or delete.
 */
using Ionic.Zip;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace SelteTra
{
    class LinksManager
    {
        /// <summary>
        /// Results of linking a document (GRCTools.AddAssessmentLink, AddinModule.AddLink).
        /// </summary>
        public static class ErrorCode
        {
            public const int Success = 0;
            public const int Failed = 10001;
            public const int AlreadyLinked = 10002;
            public const int NotAssessment = 10003;
            public const int NoItemRow = 10004;
            public const int FileNotFound = 10005;
        }

        /// <summary>
        /// Carries results back from pool threads; Dispose sets it to null, after which
        /// postCallback drops every callback without raising anything.
        /// </summary>
        AsyncDispatcher asyncDispatcher;
        /// <summary>
        /// The archive sits beside the workbook: for Book.xlsx in folder D it is D\Book.001.zip.
        /// </summary>
        string zipFileName;
        _Application xlApp;

        /// <summary>
        /// Lazily filled by getLinkSettingsRef and released by Reset and Dispose; between those
        /// calls the same COM range object is reused.
        /// </summary>
        Range linkSettingsRef = null;

        public string WorkbookName { get; private set; }
        public string WorkbookShortName { get; private set; }

        /// <summary>
        /// Null until a load, an add or a delete has run; each item's Id equals the comment of its
        /// zip entry.
        /// </summary>
        List<LinkFile> entries = null;

        object entriesLock = new object();

        /// <summary>
        /// Hands out the shared list itself, so a caller reading it outside entriesLock can see it
        /// change while a pool thread adds an entry.
        /// </summary>
        public List<LinkFile> Entries { get { return entries; } }

        public event Action<LinksManager> DeleteComplete;

        public event Action<LinksManager, LinkFile> LoadComplete;
        /// <summary>
        /// The int is the worksheet row that was passed to AddEntry.
        /// </summary>
        public event Action<LinksManager, LinkFile, int> NewEntry;

        public LinksManager(_Application xlApp, string wbName)
        {
            this.WorkbookName = wbName;
            this.WorkbookShortName = Path.GetFileName(wbName);
            this.xlApp = xlApp;
            this.asyncDispatcher = new AsyncDispatcher();
            string dir = System.IO.Path.GetDirectoryName(wbName);
            zipFileName = System.IO.Path.Combine(dir, System.IO.Path.GetFileNameWithoutExtension(wbName) + ".001.zip");
        }

        public void Dispose()
        {
            if (asyncDispatcher != null)
                asyncDispatcher.Dispose();
            asyncDispatcher = null;
            if (linkSettingsRef != null)
                Marshal.ReleaseComObject(linkSettingsRef);
            linkSettingsRef = null;
        }


        /// <summary>
        /// Delay is passed on to the dispatcher unchanged; with no dispatcher the callback is
        /// silently skipped.
        /// </summary>
        private void postCallback(AsyncHandler callback, object param, int delay = 0)
        {
            if (asyncDispatcher != null)
                asyncDispatcher.PostCallback(callback, param, delay);
        }

        /// <summary>
        /// With create false and no archive on disk, the action never runs. A newly created archive
        /// exists only in memory until the action calls Save.
        /// </summary>
        private void getZip(Action<ZipFile> action, FileAccess fa, bool create = true)
        {
                if (System.IO.File.Exists(zipFileName))
                {
                    var zip = ZipFile.Read(zipFileName);
                    // Names that do not fit the default encoding are stored as UTF-8, so file
                    // names outside that code page survive a round trip.
                    zip.AlternateEncodingUsage = ZipOption.AsNecessary;
                    zip.AlternateEncoding = Encoding.UTF8;
                    try
                    {
                        action(zip);
                    }
                    finally
                    {
                        // The archive is disposed after each action, so every operation reopens
                        // the file from disk and sees the latest saved state.
                        zip.Dispose();
                    }
                }
                else if (create)
                {
                    var zip = new ZipFile(zipFileName, Encoding.UTF8);
                    zip.AlternateEncodingUsage = ZipOption.AsNecessary;
                    zip.AlternateEncoding = Encoding.UTF8;
                    zip.Comment = "Documentary Evidence";
                    try
                    {
                        action(zip);
                    }
                    finally
                    {
                        zip.Dispose();
                    }
                }
        }

        /// <summary>
        /// Each entry comment becomes the LinkFile id, and the path is cut to its last segment, so
        /// an entry stored as "id/Report.pdf" maps back to "Report.pdf".
        /// </summary>
        private List<LinkFile> fromEntries(ICollection<ZipEntry> entries)
        {
            if (entries == null)
                return new List<LinkFile>();
            return entries.Select(entry => new LinkFile(entry.Comment, Path.GetFileName(entry.FileName), entry.UncompressedSize, entry.ModifiedTime)).ToList();
        }

        /// <summary>
        /// Runs on a pool thread with the archive path as state; the entry list is replaced whole,
        /// and LoadComplete is then raised through the dispatcher with a null file.
        /// </summary>
        private void loadAsync()
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                if (System.IO.File.Exists(state.ToString()))
                {
                    getZip((zip) =>
                    {
                        lock (entriesLock)
                        {
                            entries = fromEntries(zip.Entries);
                        }
                        postCallback(p =>
                        {
                            LoadComplete?.Invoke(this, null);
                        }, null);
                    }, FileAccess.Read);
                }
                else
                {
                    // A missing archive gives an empty list rather than null, so callers can tell
                    // that the load has finished.
                    lock (entriesLock)
                    {
                        entries = new List<LinkFile>();
                    }
                    postCallback(p =>
                    {
                        LoadComplete?.Invoke(this, null);
                    }, null);
                }
            }, zipFileName);
        }

        internal LinkFile FindFile(FileInfo fi)
        {
            // This reads entries under the lock, as a pool thread may be adding to them, and it
            // returns null until a load has finished.
            lock (entriesLock)
            {
                if (entries != null && entries.Count > 0)
                {
                    // All three of name, length and last write time must match; any change to the
                    // file on disk makes this return null.
                    return entries.Find(entry => entry.FileName == fi.Name && entry.FileSize == fi.Length && entry.ModifyTime == fi.LastWriteTime);
                }
            }
            return null;
        }

        public void LoadInfo()
        {
            loadAsync();
        }

        /// <summary>
        /// Hashing, zip writing and saving happen on a pool thread; the archive is created if it
        /// does not exist yet.
        /// </summary>
        public void AddEntry(FileInfo fi, int row)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                FileInfo info = state as FileInfo;
                LinkFile lf = new LinkFile(info);
                getZip((zip) =>
                {
                    lock (entriesLock)
                    {
                        // When no load has run yet, the list is built from the archive first, so
                        // the duplicate check below sees files already stored.
                        if (entries == null)
                        {
                             entries = fromEntries(zip.Entries);
                        }

                         // The id is a hash of name, size and last write time, so adding the same
                         // unchanged file twice stores it once; a changed copy with the same name
                         // gets a new id and is stored in a folder named by that id.
                         var f = entries.Find(entry => entry.Id == lf.Id);
                        if (f == null)
                        {
                            // The first Report.pdf is stored at the archive root; a later changed
                            // Report.pdf with id H2 goes into folder H2 as "H2/Report.pdf". Either
                            // way the entry comment is set to the id.
                            zip.AddFile(info.FullName, zip.ContainsEntry(info.Name) ? lf.Id : string.Empty).Comment = lf.Id;
                            // Saving comes before the in-memory add, so if Save throws, the list
                            // never holds a file that is not in the archive.
                            zip.Save();
                            entries.Add(lf);
                            postCallback(p =>
                            {
                                IconLib.Instance.AddIcon(p as string);
                            }, info.FullName, 100);
                        }
                    }
                }, FileAccess.ReadWrite );
                // Posted even when the file was already stored, so NewEntry fires for duplicates
                // too. Its delay is longer than the icon callback's, and Reset makes the next read
                // of the link table fetch a fresh range.
                postCallback(p =>
                {
                        Reset();
                        NewEntry?.Invoke(this, p as LinkFile, row);                    
                }, lf, 200);
            }, fi);
        }

        /// <summary>
        /// Each id removes the first zip entry whose comment equals it, and ids with no match are
        /// ignored. No archive is created when none exists, and DeleteComplete is posted in every
        /// case.
        /// </summary>
        public void DeleteEntriesById(List<string> ids)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                getZip((zip) =>
                {
                    List<string> itemsToDelete = state as List<string>;
                    lock (entriesLock)
                    {
                        // This local shadows the field; the field is rebuilt from the archive only
                        // when something was removed.
                        ICollection<ZipEntry> entries = zip.Entries;
                        List<ZipEntry> remove = new List<ZipEntry>();
                        itemsToDelete.ForEach(item =>
                        {
                            var entry = entries.FirstOrDefault(e => e.Comment == item);
                            if (entry != null)
                                remove.Add(entry);
                        });
                        if (remove.Count > 0)
                        {
                            zip.RemoveEntries(remove);
                            zip.Save();
                            this.entries = fromEntries(zip.Entries);
                        }
                    }
                }, FileAccess.ReadWrite, false);
                postCallback(p =>
                {
                    Reset();
                    DeleteComplete?.Invoke(this);
                }, null, 100);
            }, ids);
        }

        /// <summary>
        /// Extracts the entry whose comment equals the file's id into a temp folder, overwriting a
        /// copy left by an earlier open, then starts it with the program the shell associates with
        /// its type.
        /// </summary>
        public void OpenDocument(LinkFile likFile)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                string entryId = state as string;
                getZip((zip) =>
                {
                    var zipEntry = zip.Entries.FirstOrDefault(e => e.Comment == entryId);
                    if (zipEntry != null)
                    {
                        string appLocation = Utils.GetTempFolder("Northwind Assurance", "Assessment Runtime Engine");
                        // Extraction keeps the entry's folder, so "H2/Report.pdf" lands in
                        // subfolder H2, which is the same path that is combined for Process.Start
                        // below.
                        zipEntry.Extract(appLocation, ExtractExistingFileAction.OverwriteSilently);
                        try
                        {
                            System.Diagnostics.Process.Start(System.IO.Path.Combine(appLocation, zipEntry.FileName));
                        }
                        catch (Exception ex)
                        {
                            // No program to open it: the user is told on the add-in's thread.
                            postCallback(p => System.Windows.Forms.MessageBox.Show((string)p, "Assessment Runtime Engine", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error), zipEntry.FileName + "\r\n" + ex.Message);
                        }
                    }
                }, FileAccess.Read, false);
            }, likFile.Id);
        }

        public void Reset()
        {
            if (linkSettingsRef != null)
                Marshal.ReleaseComObject(linkSettingsRef);
            linkSettingsRef = null;
        }

        /// <summary>
        /// If GetLinksSettings gives null, the field stays null and the lookup is tried again on
        /// the next call.
        /// </summary>
        private Range getLinkSettingsRef()
        {
            if (linkSettingsRef == null)
            {
                ExcelHelper.GetWorkbook(xlApp, Path.GetFileName(WorkbookName), wb =>
                {
                    linkSettingsRef = GRCTools.GetLinksSettings(wb);
                });
            }
            return linkSettingsRef;
        }

        /// <summary>
        /// Index is the 1-based table row and Row the value from column 1, since LinkedRow takes
        /// index first. Once entries are loaded, rows whose id is not in the archive are dropped;
        /// before that, every row with an id is kept with a null Link.
        /// </summary>
        internal List<LinkedRow> GetLinkedRows()
        {
            List<LinkedRow> linkedRows = null;
            linkedRows = new List<LinkedRow>();
            // Column 1 holds the row number, column 3 the link id; no table (ProgramData's mode cell
            // neither Letter nor Name) or fewer than three columns yields an empty list.
            object[,] data = ExcelHelper.GetValues(getLinkSettingsRef());
            if (data != null && data.GetLength(1) >= 3)
            {
                                for (int row = 1; row <= data.GetLength(0); row++)
                                {
                                    int idx = ExcelHelper.ConvertValue<int>(data[row, 1], 0);
                                    // Every negative value becomes -1, which DeleteLinkedRows
                                    // writes back as a #REF! formula.
                                    if (idx < 0)
                                        idx = -1;
                                    string id = ExcelHelper.ConvertValue<string>(data[row, 3], null);
                                    LinkFile lf = null;
                                    if (entries != null)
                                    {
                                        lock (entriesLock)
                                            lf = entries.Find(entry => entry.Id == id);
                                        if (lf != null)
                                            linkedRows.Add(new LinkedRow(row, idx, id, lf));
                                    }
                                    else if (id != null)
                                        linkedRows.Add(new LinkedRow(row, idx, id, null));
                                }
            }
            return linkedRows;
        }

        /// <summary>
        /// The bounds are inclusive: with startRow 5, endRow 7 and a link on sheet row 7, this
        /// returns true.
        /// </summary>
        internal bool CheckLinksExist(int startRow, int endRow)
        {
            List<LinkedRow> linkedRows = GetLinkedRows();
            if (linkedRows != null)
            {
                foreach (var item in linkedRows)
                {
                    if (item.Row >= startRow && item.Row <= endRow)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Rewrites the link table without the deleted rows, runs action, then queues removal of
        /// archive entries that no remaining row uses.
        /// </summary>
        internal void DeleteLinkedRows(List<LinkedRow> deleteLinks, Action<_Workbook> action)
        {
            ExcelHelper.GetWorkbook(xlApp, WorkbookShortName, wb =>
            {
                List<LinkedRow> linkedRows = GetLinkedRows();
                object[,] oldData = ExcelHelper.GetValues(getLinkSettingsRef());
                List<LinkedRow> indexList = new List<LinkedRow>();
                foreach (var item in linkedRows)
                {
                    // Rows are matched by table position, so two rows sharing one link id are told
                    // apart.
                    if (deleteLinks.Find(p => p.Index == item.Index) == null) 
                        indexList.Add(item);
                }
                // Built 1-based, count × 3, to match the layout Excel uses for Range values and
                // formulas.
                object[,] data = (object[,])Array.CreateInstance(typeof(object), new int[] { indexList.Count, 3 }, new int[] { 1, 1 });
                for (int i = 1; i <= indexList.Count; i++)
                {
                    // A ROW formula is written so the stored row number follows the Assessment row
                    // when rows are inserted or deleted; a row of -1 is written back as a #REF!
                    // reference.
                    if(indexList[i-1].Row < 0)
                        data[i, 1] = string.Format("=ROW('{0}'!#REF!)", "Assessment");
                    else
                        data[i, 1] = string.Format("=ROW('{0}'!A{1})", "Assessment", indexList[i - 1].Row);
                    // A row whose link is not loaded yet keeps the file name it had.
                    data[i, 2] = indexList[i - 1].Link?.FileName ?? oldData[indexList[i - 1].Index, 2];
                    data[i, 3] = indexList[i - 1].LinkId;
                }

                var ls = getLinkSettingsRef();
                ExcelHelper.GetWorkSheet(ls, sheet =>
                {
                    // Protection state is read first and restored after the write; Unprotect with
                    // Type.Missing passes no password.
                    bool protectedSheet = sheet.ProtectContents;

                    if (protectedSheet)
                        sheet.Unprotect(Type.Missing);

                    // The old range is cleared before the shorter table is written at the same
                    // top-left cell, so no stale rows remain below it.
                    ls.Clear();
                    ExcelHelper.GetRange(sheet, ls.Row, ls.Column, data.GetLength(0), data.GetLength(1), c =>
                    {
                        c.Formula = data;
                    });
                    if (protectedSheet)
                        sheet.Protect(DrawingObjects: Type.Missing, Contents: Type.Missing, Scenarios: Type.Missing, AllowFiltering: Type.Missing, AllowFormattingCells: Type.Missing, AllowFormattingColumns: Type.Missing, AllowFormattingRows: Type.Missing, AllowInsertingColumns: Type.Missing, AllowInsertingRows: Type.Missing, AllowInsertingHyperlinks: Type.Missing, AllowDeletingColumns: Type.Missing, AllowDeletingRows: Type.Missing, AllowSorting: Type.Missing, AllowUsingPivotTables: Type.Missing);
                });
                    // The caller's action runs after the table is rewritten and before the archive
                    // deletion is queued.
                    if(action != null)
                        action(wb);

                List<LinkedRow> remLinkedRows = new List<LinkedRow>();
                foreach (var item in deleteLinks)
                {
                    // Only ids that no kept row still uses are removed: if rows 2 and 4 share id X
                    // and only row 2 is deleted, X stays in the archive.
                    if (indexList.Find(p => p.LinkId == item.LinkId) == null) remLinkedRows.Add(item);
                }
                // Grouping by LinkId drops duplicate ids before they are passed on.
                DeleteEntriesById(remLinkedRows.GroupBy(e => e.LinkId).Select(group => group.Key).ToList() );
            });
        }
    }

    class LinkFile
    {

        public string Id { get; private set; }
        public string FileName { get; private set; }
        public long FileSize { get; private set; }
        public DateTime ModifyTime { get; private set; }

        public LinkFile(FileInfo fi)
        {
            // The id is a hash of name, length and last write time, and is the value AddEntry and
            // FindFile rely on to spot an unchanged file.
            this.Id = Utils.ComputeHash(new string[] { fi.Name, fi.Length.ToString(), fi.LastWriteTime.ToString() });
            this.FileName = fi.Name;
            this.FileSize = fi.Length;
            this.ModifyTime = fi.LastWriteTime;
        }

        /// <summary>
        /// Used when reading the archive: the id comes from the entry comment, not from hashing.
        /// </summary>
        public LinkFile(string id, string name, long size, DateTime modifyTime)
        {
            this.Id = id;
            this.FileName = name;
            this.FileSize = size;
            this.ModifyTime = modifyTime;
        }
    }

    class LinkedRow
    {
        /// <summary>
        /// As filled by GetLinkedRows: the 1-based position in the link-settings table.
        /// </summary>
        public int Index { get; private set;  }
        /// <summary>
        /// The worksheet row read from the table's first column, or -1 when that value was
        /// negative.
        /// </summary>
        public int Row { get; private set; }
        public string LinkId { get; private set; }
        public LinkFile Link { get; private set; }

        public LinkedRow(int index, int row, string linkId, LinkFile link)
        {
            this.Index = index;
            this.Row = row;
            this.LinkId = linkId;
            this.Link = link;
        }

    }

    /// <summary>
    /// Equality comes from the given predicate while the hash uses LinkId only, so the predicate
    /// must treat rows with different LinkIds as unequal for hashed collections to group them
    /// correctly.
    /// </summary>
    class LinkedRowComparer : IEqualityComparer<LinkedRow>
    {
        Func<LinkedRow, LinkedRow, bool> predicate;

        public LinkedRowComparer(Func<LinkedRow, LinkedRow, bool> predicate) {
            this.predicate = predicate;
        }
        public bool Equals(LinkedRow x, LinkedRow y)
        {
            // A null on either side counts as unequal, even when both are null.
            if (x == null || y == null) return false;
            return predicate(x, y);
        }

        public int GetHashCode(LinkedRow obj)
        {
            if (obj == null) return 0;
            return obj.LinkId.GetHashCode();
        }

    }
}
