/*
 * Excel add-in logic for the playbook workbooks: reports, links, task panes, revision updates and
 * the add-in's start and shutdown. A report opens by copying a template sheet in the workbook and
 * renaming the copy. The copy is recorded in the `openedReports` queue until `RemoveOpenedReports`
 * deletes the copies that belong to a workbook. Much of the work is deferred through
 * `PostCallback` to `asyncDispatcher`, mostly passing a workbook name that is looked up again when
 * the callback runs. `OnAddinInitialize` must create the dispatcher, update checker and log before
 * it replays workbook opening. `OnAddinBeginShutdown` disposes and nulls them, after which posted
 * callbacks are dropped.
 */
using System;
using SelteTra.Properties;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.Extensions;
using AddinExpress.MSO;
using AddinExpress.XL;
using EliteSoft.Licensing;
using Microsoft.Office.Interop.Excel;
using Form = System.Windows.Forms.Form;
using Ionic.Zip;
using System.Security.Cryptography;


namespace SelteTra
{
    public partial class AddinModule : ADXAddinModule
    {
		/// <summary>
		/// Opens a report as a fresh copy of the worksheet whose name is the report ID, then names
		/// the copy after the report. Nothing is done for a null item, or when `openedReports`
		/// already holds an entry with this report name for this workbook.
		/// </summary>
		private void ShowReport(Microsoft.Office.Interop.Excel._Workbook wb, ReportItem reportItem)
        {
            if (reportItem != null)
            {
                // `rn` is only used to test the lookup for null; a match means the report is
                // already open in this workbook.
                ReportName rn;
                if (openedReports != null && ((rn = openedReports.FirstOrDefault(r => r.SheetName == reportItem.Name && r.BookName == wb.Name)) != null))
                    return;
                GRCTools.SetQuietMode(ExcelApp, () =>
                {
                    // The workbook's Saved flag is captured here and restored at the end, so
                    // adding the report sheet leaves the workbook's saved or unsaved state as it
                    // was before.
                    bool saved = wb.Saved;
                    MakeRowsFilter(false);
                    // 1. Heatmap Report
                    if (string.Compare(reportItem.ID, "Heatmap", true) == 0)
                    {
                        // Heatmap only: before the template is copied, the matrix is rebuilt from
                        // columns AS:AT of Assessment. It runs from row 11 to the last used row in
                        // column A; for example, a last row of 40 gives AS11:AT40.
                        ExcelHelper.GetWorkSheet(wb, "Assessment", (sourceSheet) =>
                        {
                            int lastRow = ExcelHelper.GetLastRow(sourceSheet, "A");
                            ExcelHelper.GetRange(sourceSheet, $"AS11:AT{lastRow}", (Microsoft.Office.Interop.Excel.Range riskRange) =>
                            {
                                GRCTools.ReadWriteMatrix(wb, riskRange);
                            });
                        });
                    }
                    lastSheetName = null;
                    List<ChartParams> charts = null;
                    // Works on the template sheet: it is recalculated, then copied directly after
                    // itself. The chart settings are read from the template so they can be applied
                    // to the copy.
                    ExcelHelper.GetWorkSheet(wb, reportItem.ID, (sheet) =>
                    {
                        sheet.Calculate();

                        Microsoft.Office.Interop.Excel.XlSheetVisibility visibility = sheet.Visible;
                        // The template is made visible only for the copy and then put back to its
                        // previous visibility, so a hidden template stays hidden.
                        sheet.Visible = Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetVisible;
                        sheet.Copy(Missing.Value, sheet);
                        sheet.Visible = visibility;

                        // `charts` is filled inside this callback and read by the next one; if the
                        // template sheet is not found it stays null and no charts are drawn.
                        charts = GRCTools.ExtractChartParams(sheet);
                    });
                    // Excel activates a newly copied sheet, so the active sheet is expected to be
                    // the copy. Its name starts with the report ID because Excel names a copy
                    // after its source. If that test fails, nothing further happens to the active
                    // sheet.
                    ExcelHelper.GetActiveSheet(wb, (Action<Microsoft.Office.Interop.Excel._Worksheet>)(sheet =>
                    {
                        // 2. Other Reports
                        if (sheet.Name.StartsWith(reportItem.ID))
                        {
                            // The copy is unprotected so the steps below can change it.
                            sheet.Unprotect();

                            // The name actually given is recorded, since `RenameSheet` returns it
                            // and it may differ from the report name. This entry is what
                            // `RemoveOpenedReports` later deletes and what `IsReportSheet`
                            // matches.
                            string sheetName = ExcelHelper.RenameSheet(wb, sheet, reportItem.Name);
                            openedReports.Enqueue(new ReportName(wb.Name, sheetName));

                            // These four report IDs are built as risk-register layouts; every
                            // other report only has its used columns auto-fitted.
                            switch (reportItem.ID)
                            {
                                case "riskregister":
                                case "rcm_deficiency":
                                case "diagreview_gap":
                                case "controlscan_gap":

                                    GRCTools.CreateRiskRegister(wb, sheet);
                                    break;

                                default:
                                    ExcelHelper.GetUsedRange(sheet, c => { c.EntireColumn.AutoFit(); });
                                    break;
                            }

                            if (charts != null && charts.Count > 0)
                                GRCTools.ShowCharts(ExcelApp, sheet, charts);

                            ExcelHelper.GetRange(sheet, "B1", (Microsoft.Office.Interop.Excel.Range cell) =>
                            {
                                cell.Activate();
                                cell.Select();
                            });
                        }
                    }));
                    wb.Saved = saved;

                    // The Insert ribbon tab is invalidated so its controls are refreshed, then
                    // brought to the front.
                    ribbonTabInsert.Invalidate();
                    ribbonTabInsert.Activate();
                }, true, true, false);
            }
        }

        /// <summary>
        /// Shows the Heatmap report for the workbook that owns `range`. Returns false when the
        /// report list is missing or empty, or has no enabled Heatmap entry. It returns true once
        /// the report is requested, even if `ShowReport` then returns early because it is already
        /// open.
        /// </summary>
        internal bool ShowHeatmapReport(Microsoft.Office.Interop.Excel.Range range)
        {
            ReportItem report = (reporstList != null && reporstList.Count > 0) ? reporstList.Find(r => r.ID == "Heatmap") : null;
            // As in the Status menu, a report the licence tier does not allow is not shown.
            if (report != null && report.Enabled)
            {
                ExcelHelper.GetWorkbook(range, (Microsoft.Office.Interop.Excel._Workbook wb) =>
                {
                    ShowReport(wb, report);
                });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes every report sheet recorded for this workbook. Returns false only when no
        /// reports are recorded at all. With `async`, the deletion is posted 50 ms later by
        /// workbook name and true is returned at once. The posted call finds the workbook again and
        /// repeats this method without `async`.
        /// </summary>
        private bool RemoveOpenedReports(Microsoft.Office.Interop.Excel._Workbook wb, bool async = false)
        {
            if (openedReports != null && openedReports.Count > 0)
            {
                if (async)
                {
                    PostCallback(param =>
                    {
                        ExcelHelper.GetWorkbook(ExcelApp, param, workbook =>
                        {
                            RemoveOpenedReports(workbook, false);
                        });
                    }, wb.Name, 50);
                    return true;
                }

                GRCTools.SetQuietMode(ExcelApp, () =>
                {
                    bool saved = wb.Saved;

                    // The queue is rotated exactly once: each entry is dequeued and either deleted
                    // or put back at the end. This keeps other workbooks' entries in order.
                    // `count` stops the loop from cycling over the entries it re-enqueues. For
                    // example, [A:r1, B:r2, A:r3] with workbook A deletes r1 and r3 and leaves
                    // [B:r2].
                    int count = openedReports.Count;
                    while (count > 0 && openedReports.Count > 0)
                    {
                        count--;

                        ReportName rn = openedReports.Dequeue();
                        if (rn.BookName == wb.Name)
                        {
                            ExcelHelper.GetWorkSheet(wb, rn.SheetName, (sheet) =>
                            {
                                sheet.Delete();
                            });
                        }
                        else
                        {
                            openedReports.Enqueue(rn);
                        }
                    }

                    wb.Saved = saved;

                }, true, true, true);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches on sheet name alone, whichever workbook the sheet is in. It is false for a null
        /// name or an empty queue.
        /// </summary>
        private bool IsReportSheet(string sheetName)
        {
            bool ret = false;
            if (sheetName != null && openedReports.Count > 0)
            {
                ret = (openedReports.FirstOrDefault(r => r.SheetName == sheetName) != null);
            }
            return ret;
        }

        /// <summary>
        /// Queues `callback` to run with `param` after `delay`. When the dispatcher is null, before
        /// initialisation or after shutdown, the callback is silently dropped.
        /// </summary>
        internal void PostCallback(AsyncHandler callback, object param, int delay)
        {
            if (asyncDispatcher != null)
            {
                asyncDispatcher.PostCallback(callback, param, delay);
            }
        }

        /// <summary>
        /// Same as above, but passes `callbackID` to the dispatcher; the selection and sheet change
        /// notifications below each post under their own ID.
        /// </summary>
        internal void PostCallback(int callbackID, AsyncHandler callback, object param, int delay)
        {
            if (asyncDispatcher != null)
            {
                asyncDispatcher.PostCallback(callbackID, callback, param, delay);
            }
        }

        /// <summary>
        /// Activates the window, its workbook's Assessment sheet, and either the entire row
        /// `rowIndex` or, for zero or a negative value, the current active cell. `rangeUpdating` is
        /// set for the whole call so the selection changes made here do not post
        /// `SheetSelectionChange` notifications. The `finally` block clears it even if a step
        /// throws.
        /// </summary>
        internal void SelectRow(int rowIndex, IntPtr hostWindow)
        {
            rangeUpdating = true;
            try
            {
                ExcelHelper.GetWindowByHandle(ExcelApp, hostWindow, (window) =>
                {
                    window.Activate();
                    ExcelHelper.GetWorkbook(window, wb =>
                    {
                        ExcelHelper.GetWorkSheet(wb, "Assessment", (sheet) =>
                        {
                            sheet.Activate();

                            if (rowIndex > 0)
                            {
                                ExcelHelper.GetEntireRow(sheet, rowIndex, 1, (range) =>
                                {
                                    range.Select();
                                });
                            }
                            else
                            {
                                ExcelHelper.GetActiveCell(ExcelApp, ((cell) =>
                                {
                                    cell.Select();
                                }));
                            }

                        });
                    });
                });
            }
            finally
            {
                rangeUpdating = false;
            }
        }

        /// <summary>
        /// Returns the links manager for `wbName`, creating and storing one on first request, so
        /// each name has at most one. It returns null only after shutdown has cleared the list.
        /// Note that the window overload below keys it by the workbook's full path.
        /// </summary>
        internal LinksManager GetLinksManager(string wbName)
        {
            if (linksManagerList != null)
            {
                LinksManager lm = (linksManagerList.Count > 0) ? linksManagerList.Find(m => m.WorkbookName == wbName) : null;
                if (lm == null)
                {
                    lm = new LinksManager(ExcelApp, wbName);
                    linksManagerList.Add(lm);
                }
                return lm;
            }
            return null;
        }

        /// <summary>
        /// Returns null when no window matches the handle, or when the window's parent is not a
        /// workbook.
        /// </summary>
        internal LinksManager GetLinksManager(IntPtr hostWindow)
        {
            LinksManager ret = null;
            ExcelHelper.GetWindowByHandle(ExcelApp, hostWindow, (window) =>
            {
                Microsoft.Office.Interop.Excel._Workbook wb = window.Parent as Microsoft.Office.Interop.Excel._Workbook;
                if (wb != null)
                {
                    ret = GetLinksManager(wb.FullName);
                }
            });
            return ret;
        }

        /// <summary>
        /// Returns 0 when no window matches the handle.
        /// </summary>
        internal int GetActiveRow(IntPtr hostWindow)
        {
            int activeRow = 0;
            ExcelHelper.GetWindowByHandle(ExcelApp, hostWindow, (window) =>
            {
                activeRow = ExcelHelper.GetActiveRow(window);
            });
            return activeRow;
        }

        /// <summary>
        /// Removes the manager for the name from the list before disposing it, so later lookups
        /// create a new one.
        /// </summary>
        private void RemoveLinksManager(string wbName)
        {
            if (linksManagerList != null && linksManagerList.Count > 0)
            {
                LinksManager lm = linksManagerList.Find(m => m.WorkbookName == wbName);
                if (lm != null)
                {
                    linksManagerList.Remove(lm);
                    lm.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs `action` on every task pane instance whose host is `activeWindow`; that can be
        /// none, one or several.
        /// </summary>
        internal void GetTaskpane(IntPtr activeWindow, Action<XlTaskPane> action)
        {
            for (int i = 0; i < xlTaskPanesCollectionItem1.TaskPaneInstances.Count; i++)
            {
                XlTaskPane pane = xlTaskPanesCollectionItem1.TaskPaneInstances[i] as XlTaskPane;
                if (pane != null)
                {
                    if (pane.CheckHost(activeWindow))
                    {
                        action(pane);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cached events object for a book type, creating it on first use. Type one
        /// gets `Playbook1_WorksheetEvents` and type two gets `Playbook2_WorksheetEvents`. For any
        /// other type, null is returned and nothing is cached. The cached objects are disposed at
        /// shutdown.
        /// </summary>
        internal Playbook_WorksheetEvents GetWorksheetEvents(string bookType)
        {
            Playbook_WorksheetEvents ret = null;
            if (bookType != null)
            {
                worksheetEvents.TryGetValue(bookType, out ret);
            }
            if (ret == null)
            {
                if (GRCTools.IsSelteTra(bookType))
                    ret = new Playbook1_WorksheetEvents();
                else if (GRCTools.IsSelteTra2(bookType))
                    ret = new Playbook2_WorksheetEvents();
                if (ret != null)
                {
                    worksheetEvents.Add(bookType, ret);
                }
            }
            return ret;
        }

        internal void ShowTaskPane(IntPtr activeWindow)
        {
            GetTaskpane(activeWindow, (pane) =>
            {
                pane.Show();
            });
        }

        internal void HideTaskPane(IntPtr activeWindow)
        {
            GetTaskpane(activeWindow, (pane) =>
            {
                pane.Hide();
            });
        }

        /// <summary>
        /// Decides which downloaded revisions apply, and is handed to the update checker as
        /// `GetNewRevisions`. It only returns a list when the active sheet is Assessment in a
        /// type-one workbook. In every other case, including missing input or an empty book type,
        /// it returns null.
        /// </summary>
        private List<Revision> GetNewRevisions(List<Revision> revisions)
        {
            List<Revision> ret = null;
            if (revisions != null && revisions.Count > 0)
            {
                ExcelHelper.GetActiveSheet(ExcelApp, sheet =>
                {
                    if (sheet.Name == "Assessment")
                    {
                        ExcelHelper.GetWorkbook(sheet, wb =>
                        {
                            if (GRCTools.IsSelteTra(wb))
                            {
                                // The workbook name is stored for the later apply and completion
                                // handlers, which look the workbook up by it.
                                updatedWorkbook = wb.Name;
                                // The book type is read from cell I8 (row 8, column I). It is
                                // matched case-insensitively after trimming; for example, " X "
                                // matches revisions of type "x".
                                string bookType = ExcelHelper.GetCellValue<string>(sheet, 8, ColumnIndex.FromLetter("I"));
                                if (!string.IsNullOrEmpty(bookType))
                                {
                                    List<Revision> Revisions = revisions
                                        .Where(r => String.Compare(r.BookType, bookType.Trim(), true) == 0).ToList();
                                    if (Revisions.Count > 0)
                                    {
                                        // Only the newest matching revision by `Date` is flagged
                                        // to update reports. It is flagged even if the history
                                        // step below then drops it as already applied.
                                        Revision latest = (Revisions.Count == 1) ? Revisions[0] :
                                            Revisions.OrderBy(r => r.Date).Last();
                                        if (latest != null)
                                            latest.UpdateReports = true;
                                    }
                                    List<Revision> history = GRCTools.GetRevisionHistory(wb);
                                    if (history != null && history.Count > 0)
                                    {
                                        // Revisions already in the workbook's history are removed
                                        // using `RevisionComparer`. For example, matches {R1, R2}
                                        // with history {R1} return [R2]; without any history, all
                                        // matches are returned.
                                        ret = Revisions.Except(history, new RevisionComparer()).ToList();
                                    }
                                    else
                                        ret = Revisions;
                                }
                            }
                        });
                    }
                });
            }
            return ret;
        }

        /// <summary>
        /// Shows the add-new-item button only when the cell's column is one of `addNewItemColumns`
        /// and the cell's data validation has a first formula. Any exception while reading
        /// `Formula1`, as Excel raises when the cell has no validation, counts as disabled.
        /// </summary>
        internal void UpdateValidationMenu(Microsoft.Office.Interop.Excel.Range activeCell)
        {
            bool enabled = false;

            if (addNewItemColumns.Contains(activeCell.Column))
            {
                Microsoft.Office.Interop.Excel.Validation v = activeCell.Validation;
                if (v != null)
                {
                    try
                    {
                        enabled = (v.Formula1 != null);
                    }
                    catch (Exception xe)
                    {
                        enabled = false;
                    }
					// The Validation COM object is released as soon as it has been read.
					Marshal.ReleaseComObject(v);
                }
            }

            addNewValidationButton.Visible = enabled;
        }

        /// <summary>
        /// Compares the program version number in A1 of the ProgramData sheet with
        /// `GRCTools.PrrogamVersion`. On a mismatch it returns true and posts the workbook to close
        /// 50 ms later, quitting Excel if no workbooks remain. The deferral lets the current call
        /// return before the workbook goes. A missing sheet or a non-numeric A1 gives false.
        /// </summary>
        private bool integrityWarning(Microsoft.Office.Interop.Excel._Workbook wb)
        {
            bool warning = false;
            ExcelHelper.GetWorkSheet(wb, "ProgramData", ws =>
            {
                object val = ws.Cells[1, 1].Value;
                if (val is Double)
                {
                    double programFileVersion = (double)val;
                    if (programFileVersion != GRCTools.PrrogamVersion)
                    {
                        PostCallback(param =>
                        {
                            ExcelHelper.GetWorkbook(ExcelApp, param, (workbook) =>
                            {
                                workbook.Close();
                                if (ExcelHelper.GetWorkbooksCount(ExcelApp) <= 0)
                                    ExcelApp.Quit();
                            });
                        }, wb.Name, 50);
                        warning = true;
                    }
                }
            });
            return warning;
        }

        /// <summary>
        /// Saves the workbook by name after `delay`, and with `close` also closes it, quitting
        /// Excel if it was the last one. The add-in's save and close flags are raised only for the
        /// posted work. They are reset in `finally` even if saving or closing fails.
        /// </summary>
        internal void SaveWorkbookAsync(Microsoft.Office.Interop.Excel._Workbook wb, bool close, int delay)
        {
            PostCallback(param =>
            {
                Tuple<string, bool> p = param as Tuple<string, bool>;
                if (p != null)
                {
                    ignoreCloseEvent = p.Item2;
                    ignoreSaveEvent = true;
                    try
                    {
                        ExcelHelper.GetWorkbook(ExcelApp, p.Item1, (workbook) =>
                        {
                            workbook.Save();

                            if (p.Item2)
                            {
                                workbook.Close();
                                if (ExcelHelper.GetWorkbooksCount(ExcelApp) <= 0)
                                    ExcelApp.Quit();
                            }

                        });
                    }
                    finally
                    {
                        ignoreSaveEvent = false;
                        ignoreCloseEvent = false;
                    }
                }
            }, new Tuple<string, bool>(wb.Name, close), delay);
        }

        private void InsertNewRows(bool below = true)
        {
            int row = GRCTools.CopyRows(ExcelApp, (msg) =>
            {
                MessageBox.Show(msg, "Assessment Runtime Engine", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }, below);

            if (row > 0)
            {
                PostCallback(param =>
                {
                    ExcelHelper.GetRange(ExcelApp, (string)param, range =>
                    {
                        range.Select(); //!!! Select row of the new added "name"

                        // Raised here because a programmatic selection does not go through the
                        // usual change path, and the validation button depends on it.
                        DoSheetChange(range);   //for validation menu support
                    });
                    CheckRowsLimit();
                }, $"I{row}", 20);
            }
        }

        /// <summary>
        /// Inserts rows only when the active workbook is type one. The result lets the key handler
        /// mark Ctrl+Up or Ctrl+Down as handled only when rows were actually inserted.
        /// </summary>
        private bool TryInsertNewRows(bool bellow)
        {
            bool ret = false;
            ExcelHelper.GetActiveWorkbook(ExcelApp, wb =>
            {
                if (GRCTools.IsSelteTra(wb))
                {
                    InsertNewRows(bellow);
                    ret = true;
                }
            });
            return ret;
        }

        /// <summary>
        /// Opens the report assigned to the double-clicked column. Returns true when an enabled
        /// report exists for that column, regardless of whether `ShowReport` then finds it already
        /// open.
        /// </summary>
        internal bool ShowReportByDoubleClick(int column)
        {
            bool result = false;
            if (reporstList != null && reporstList.Count > 0)
            {
                ReportItem report = reporstList.Find(r => r.Column == column);
                if (report != null && report.Enabled)
                {
                    result = true;
                    ExcelHelper.GetActiveWorkbook(ExcelApp, wb =>
                    {
                        ShowReport(wb, report);
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Returns 0 when no window matches the handle; otherwise it returns the result of the
        /// window overload.
        /// </summary>
        internal int AddLink(IntPtr hostWindow)
        {
            int resultCode = 0;
            ExcelHelper.GetWindowByHandle(ExcelApp, hostWindow, (wnd) =>
            {
                resultCode = AddLink(wnd);
            });
            return resultCode;
        }

        internal int AddLink(Window window)
        {
            // When the dialog is cancelled or the link fails fatally, the call returns Failed.
            int resultCode = LinksManager.ErrorCode.Failed;
            Utils.ShowOpenFileDialog((lfileName) =>
            {
                // Fatal codes are shown in an error box and leave `resultCode` at Failed. Any
                // other code is returned to the caller.
                int resultCode0 = GRCTools.AddAssessmentLink(ExcelApp, window, lfileName);
                if (GRCTools.IsResultFatal(resultCode0))
                {
                    MessageBox.Show(GRCTools.GetMessage(resultCode0), "Assessment Runtime Engine", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    resultCode = resultCode0;
                    // Setting up the second workbook kind waits 5 ms, so the linked file has
                    // opened before the workbook is looked up by name; PreparePlaybook2Async
                    // prepares it only when it is a risk profile.
                    PostCallback(new AsyncHandler(param =>
                    {
                        ExcelHelper.GetWorkbook(ExcelApp, Path.GetFileName((string)param), workbook =>
                        {
                            PreparePlaybook2Async(workbook);
                        });
                    }), lfileName, 5);
                }
            });

            return resultCode;
        }

        /// <summary>
        /// Notifies `SheetSelectionChange` 200 ms later with the target's external A1 address,
        /// which includes the workbook and sheet names. Nothing is posted while `SelectRow` is
        /// changing the selection, or when no handler is attached.
        /// </summary>
        internal void DoSheetSelectionChange(Microsoft.Office.Interop.Excel.Range target)
        {
            if (SheetSelectionChange != null && !rangeUpdating)
            {
                PostCallback(SelectionChangeCallbackId, p =>
                {
                    SheetSelectionChange?.Invoke(p.ToString());
                }, target.Address[Missing.Value, Missing.Value, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, true], 200);
            }
        }

        /// <summary>
        /// Notifies `SheetChange` with the name of the target's sheet, posted with no delay so the
        /// handler runs outside the current Excel event.
        /// </summary>
        internal void DoSheetChange(Microsoft.Office.Interop.Excel.Range target)
        {
            if (SheetChange != null)
            {
                ExcelHelper.GetWorkSheet(target, sheet =>
                {
                    PostCallback(SheetChangeCallbackId, p =>
                    {
                        SheetChange?.Invoke(p.ToString());
                    }, sheet.Name, 0);
                });
            }
        }

		#region AddinExpress event handlers

        private void OnAddinInitialize(object sender, EventArgs e)
		{
            // The dispatcher is created first because the workbook-open replay at the end of this
            // method can post callbacks, and `PostCallback` drops them while the dispatcher is
            // null.
            asyncDispatcher = new AsyncDispatcher();

            progress = new MessageInfo();
			updates = new CheckForUpdates(progress);
			updates.AddinVersionReceived += OnUpdatesAddinVersionReceived;
			updates.ApplyRevision += OnUpdatesApplyRevision;
			updates.ApplyRevisionsCompleted += OnUpdatesApplyRevisionsCompleted;
			updates.GetNewRevisions = GetNewRevisions;

            string dir = Path.Combine(GRCTools.GetUserDataLocation("GRC Playbook Limited", "Assessment Runtime Engine"), "Logs");
            // Text log files in the Logs folder under the user data location are deleted once they
            // are more than a month old, before logging starts.
            Utils.DeleteOldFiles(dir, "*.txt", DateTime.Today.AddMonths(-1));
            Log.Init(dir);

            InitCommandBarState();

            // Calendar display is debounced through a 250 ms deferred timer.
            showCalendarTimer = new DeferredTimer(250, () =>
            {
                ShowCalendar();
            });

            // Any licence answer other than exactly "Premium" or "Standard" falls back to "Basic".
            string liceneseType = GRCTools.GetLicenseInfo();
            if (liceneseType == "Premium")
            {
                limitedVersion = "Premium";
            }
            else if (liceneseType == "Standard")
            {
                limitedVersion = "Standard";
            }
            else
            {
                limitedVersion = "Basic";
            }

            // A supported workbook that is already open at load time will not raise an open event,
            // so each gets here what opening it gives; the active one last, as the one opened last.
            foreach (Microsoft.Office.Interop.Excel._Workbook wb in ExcelApp.Workbooks)
            {
                if (wb.Name != ExcelApp.ActiveWorkbook.Name)
                    OnWorkbookOpen(this, wb);
            }
            ExcelHelper.GetActiveWorkbook(ExcelApp, wb =>
            {
                OnWorkbookOpen(this, wb);
            });

            IconLib.Instance.SetDefaultIcon(Images.default_file);
        }

        private void OnAddinStartupComplete(object sender, System.EventArgs e)
        {
            Log.AddMessage("Add-in StartupComplete", false);
        }

        /// <summary>
        /// Disposes every long-lived helper and sets each field to null. Afterwards, `PostCallback`
        /// drops work and `GetLinksManager` returns null. The icon cache is saved and the log
        /// flushed last, so the shutdown message is written.
        /// </summary>
        private void OnAddinBeginShutdown(object sender, System.EventArgs e)
        {
            ResetCommandBars(false);

    		if (worksheetEvents != null)
    		{
                foreach(var we in worksheetEvents)
    			{
                    we.Value.Dispose();
                }
                worksheetEvents = null;
            }

            if (showCalendarTimer != null)
            {
                showCalendarTimer.Dispose();
                showCalendarTimer = null;
            }

    		if (calendar != null)
            {
                calendar.Dispose();
                calendar = null;
            }

    		if (asyncDispatcher != null)
    		{
                asyncDispatcher.Dispose();
                asyncDispatcher = null;
            }

            if (linksManagerList != null)
    		{
                linksManagerList.ForEach(m => m.Dispose());
                linksManagerList.Clear();
                linksManagerList = null;
            }

            if (updates != null)
            {
                updates.Dispose();
                updates = null;
            }

            if (progress != null)
    		{
                progress.Dispose();
                progress = null;
            }

            IconLib.Instance.Save();

            Log.AddMessage("Add-in BeginShutdown", false);
            Log.Flush();
        }

        private void OnAddinRibbonLoaded(object sender, AddinExpress.MSO.IRibbonUI ribbon)
        {
            SelteTraRibbon = ribbon;
        }

        private void OnAddinRibbonBeforeCreate(object sender, string ribbonId)
        {
            // Major version 12 is Excel 2007; on it, or anything older, the add-in's components
            // are removed before the ribbon is created.
            if (HostMajorVersion <= 12)
            {
                MessageBox.Show("Sorry, Assessment Runtime Engine does not support Excel 2007");
                RemoveComponents();
            }
        }

        private void OnAddinSendMessage(object sender, AddinExpress.MSO.ADXSendMessageEventArgs e)
        {
        }

        /// <summary>
        /// Escape hides the calendar, and Ctrl+Shift+H merges and fits the active cell after 10 ms.
        /// Ctrl+Down inserts rows below and Ctrl+Up above, each only in a type-one workbook. Shift
        /// is not checked for the arrow keys, so Ctrl+Shift+Down or Ctrl+Shift+Up also insert.
        /// </summary>
        private void OnAddinKeyDown(object sender, ADXKeyDownEventArgs e)
        {
            //ADXKeys.VK_ESCAPE
            if (e.VirtualKey == 0x1B)
            {
                HideCalendar();
            }
            else
            {
                //ADXKeys.VK_H
                if (e.Ctrl && e.Shift && e.VirtualKey == 0x48)
                {
                    ExcelHelper.GetActiveCell(ExcelApp, (cell) =>
                    {
                        MergeAndFitAsync(cell, 10);
                    });
                }
                else
                //ADXKeys.VK_DOWN
                if (e.Ctrl && e.VirtualKey == 0x28)
                {
                    if (TryInsertNewRows(true))
                    {
                        e.Handled = true;
                    }
                }
                else
                //ADXKeys.VK_UP
                if (e.Ctrl && e.VirtualKey == 0x26)
                {
                    if (TryInsertNewRows(false))
                    {
                        e.Handled = true;
                    }
                }

            }
        }

        private void OnCalendarDateSelected(object sender, System.Windows.Forms.DateRangeEventArgs e)
        {
            ExcelHelper.GetActiveCell(ExcelApp, (cell) =>
            {
                // The selection start is written to the active cell as a local-time DateTime,
                // keeping its date and time down to seconds.
                cell.Value = new DateTime(e.Start.Year, e.Start.Month, e.Start.Day, e.Start.Hour, e.Start.Minute, e.Start.Second, DateTimeKind.Local);
            });
        }

        /// <summary>
        /// Applies one revision to the workbook recorded by `GetNewRevisions`, with the close-event
        /// flag raised while it runs. A revision counts as applied only when it added rows. Its
        /// source file is deleted either way, and a failed delete is ignored. Returns the number of
        /// new rows.
        /// </summary>
        private int OnUpdatesApplyRevision(object sender, Revision revision)
        {
            ignoreCloseEvent = true;
            int newRows = 0;

            try
            {
                updatedRevisionID = revision.ID;

                newRows = GRCTools.UpdatePlaybook(ExcelApp, updatedWorkbook, revision, progress);
                if (newRows > 0)
                {
                    revisionsApplied.Add(revision);
                }

                try
                {
                    File.Delete(revision.SourceFile);
                }
                catch(Exception e)
                {
                    //skip
                }
            }
            finally
            {
                ignoreCloseEvent = false;
            }
            return newRows;
        }

        /// <summary>
        /// Runs after all revisions. It reloads the report list from Choice Lists and disables the
        /// Status menu when no reports are listed. It then writes `revisionsApplied` into the
        /// workbook's revision history and activates Assessment.
        /// </summary>
        private void OnUpdatesApplyRevisionsCompleted(object sender, int newRows)
        {
            GRCTools.SetQuietMode(ExcelApp, () =>
            {
                ExcelHelper.GetWorkbook(ExcelApp, updatedWorkbook, wb =>
                {
                    ExcelHelper.GetWorkSheet(wb, "Choice Lists", sheet =>
                    {
                        reporstList = GRCTools.GetReportsList(sheet);
                    });
                    if (reporstList == null || reporstList.Count <= 0)
                        ribbonMenuStatus.Enabled = false;

                    ExcelHelper.GetWorkSheet(wb, "Assessment", sheet =>
                    {
                        GRCTools.SetRevisionHistory(wb, revisionsApplied);
                        sheet.Activate();
                    });
                });
            }, true, true, false);

            // When rows were added, cell C8 of Assessment is passed to `SetClipboardValue` 10 ms
            // later. The row count itself is then used as the row to select in column G, so 12 new
            // rows selects G12.
            if (newRows > 0)
            {
                PostCallback(p =>
                {
                    ExcelHelper.GetWorkbook(ExcelApp, updatedWorkbook, wb =>
                    {
                        ExcelHelper.GetWorkSheet(wb, "Assessment", sh =>
                        {
                            ExcelHelper.GetCell(sh, 8, ColumnIndex.FromLetter("C"), SetClipboardValue);
                            ExcelHelper.GetCell(sh, (int)p, ColumnIndex.FromLetter("G"), cell =>
                            {
                                cell.Select();
                            });
                        });
                    });
                }, newRows, 10);
            }
        }

        private void OnUpdatesAddinVersionReceived(object sender, Version version)
        {
            // The received version is compared with this assembly's version; only a strictly
            // greater version is reported as new.
            Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            if (version > currentVersion)
            {
                progress?.SetMessage($"A new version {version.ToString()} of Assessment Runtime Engine is available\r\nfor download from our secure website.");
            }
            else
            {
                progress?.SetMessage($"You are using the latest version of Assessment Runtime Engine.");
            }
        }
     
        private void OnAddNewValidationButtonClick(object sender)
        {
            ExcelHelper.GetActiveCell(ExcelApp, (cell) =>
            {
                // AddNewValidationItem asks for the new item itself; it is given the cell's
                // current value, which decides whether the list is extended.
                GRCTools.AddNewValidationItem(ExcelApp, cell, (validationRange) =>
                    ExcelHelper.ConvertValue<string>(validationRange.get_Value(Type.Missing)));
            });
        }

        #endregion

    }
}
