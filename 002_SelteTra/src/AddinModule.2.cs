/*
 * An Excel add-in module that registers itself for COM through the Add-in Express base class and
 * works on the host Excel application it exposes. Dialogs for cells, a date calendar and a row
 * filter are opened from posted callbacks that run after a short delay, and any value they need is
 * captured when the call is made. When a workbook is prepared, its custom properties set the
 * ribbon toggles, its "Choice Lists" sheet supplies the reports menu, calculation is turned off on
 * each report sheet, and the "Assessment" row filter is built. The needUpdateFilter flag makes
 * sure that filter is built once. InitCommandBarState must run before DisableCommandBars or
 * ResetCommandBars, since those two change only the command bars and controls recorded in the two
 * state lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml;
using AddinExpress.MSO;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using AddinExpress.XL;
using Ionic.Zip;
using Microsoft.Win32;

namespace SelteTra {
    public partial class AddinModule : ADXAddinModule {

        /// <summary>
        /// Enabled state of the "Row" and "Column" command bars, recorded once by
        /// InitCommandBarState. ResetCommandBars re-enables these bars whatever state was recorded.
        /// </summary>
        private List<BarState> commandBarState = new List<BarState>();
        /// <summary>
        /// Enabled state of single controls on the "Cell" command bar, each keyed by bar name and
        /// control ID. ResetCommandBars gives each control back the state recorded here.
        /// </summary>
        private List<BarState> barControlState = new List<BarState>();
        private Queue<ReportName> openedReports = new Queue<ReportName>();
        /// <summary>
        /// Starts true, so the first MakeRowsFilter call builds the filter. Once it is false,
        /// MakeRowsFilter does nothing.
        /// </summary>
        internal bool needUpdateFilter = true;
        private List<Revision> revisionsApplied = new List<Revision>();

        private ColumnChain addNewItemColumns = new ColumnChain("W").Add("X").Add("CD").Add("CK");

        private List<LinksManager> linksManagerList = new List<LinksManager>();

        /// <summary>
        /// Visual styles are turned on before InitializeComponent, so forms created after this draw
        /// with them.
        /// </summary>
        public AddinModule() {
            System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeComponent();
        }

        /// <summary>
        /// The designer container is created on first use. The buttons built by InitReportsMenu are
        /// added to it, and RemoveComponents empties it.
        /// </summary>
        public override IContainer GetContainer() {
            if (null == this.components)
                this.components = new Container();
            return this.components;
        }

        /// <summary>
        /// The ComRegisterFunction attribute makes COM registration call this method, which hands
        /// the type to the Add-in Express registration.
        /// </summary>
        [ComRegisterFunction()]
        public static void AddinRegister(System.Type t) {
            ADXAddinModule.ADXRegister(t);
        }

        [ComUnregisterFunction()]
        public static void AddinUnregister(System.Type t) {
            ADXAddinModule.ADXUnregister(t);
        }

        public override void UninstallControls() {
            base.UninstallControls();
        }

        /// <summary>
        /// The "as" cast gives null when the current module is not an AddinModule.
        /// </summary>
        public static AddinModule CurrentInstance {
            get {
                return ADXAddinModule.CurrentInstance as AddinModule;
            }
        }

        /// <summary>
        /// The "as" cast gives null when the host is not Excel.
        /// </summary>
        public Microsoft.Office.Interop.Excel._Application ExcelApp {
            get {
                return this.HostApplication as Microsoft.Office.Interop.Excel._Application;
            }
        }

        /// <summary>
        /// Excel is asked for the active sheet only while the cached name is null or empty. After
        /// that, the cached value is returned each time without another call to Excel.
        /// </summary>
        internal string LastSheetName {
            get {
                if (string.IsNullOrEmpty(lastSheetName))
                    ExcelHelper.GetActiveSheet(ExcelApp, sheet => {
                        lastSheetName = sheet.Name;
                    });
                return lastSheetName;
            }
        }

        internal event Action<string> SheetSelectionChange;

        internal event Action<string> SheetChange;

        /// <summary>
        /// Each tab is invalidated, so the ribbon asks again for its callback-driven state when it
        /// is next drawn.
        /// </summary>
        private void ActivatePlaybookRibbon() {
            this.ribbonTabGRC.Invalidate();
            this.ribbonTabInsert.Invalidate();
            this.ribbonTabFormulas.Invalidate();
            this.ribbonTabData.Invalidate();
            this.ribbonTabReview.Invalidate();
            this.ribbonTabDeveloper.Invalidate();
            this.ribbonTabHelp.Invalidate();
            this.ribbonTabFile.Invalidate();
            this.ribbonTabVRA.Invalidate();
        }

        /// <summary>
        /// The target's value is read now and handed to the callback, which runs 20 ms later. A
        /// non-empty selection is written into the cell that is active when the dialog closes, and
        /// that cell need not be the original target.
        /// </summary>
        public void ShowAccountsAffected(Microsoft.Office.Interop.Excel.Range target) {
            PostCallback(param => {
                AccountsAffected accountsAffected = new AccountsAffected(ExcelApp, ExcelHelper.ConvertValue<string>(param));
                accountsAffected.ShowDialog();
                if (accountsAffected.ItemSelected != string.Empty)
                    ExcelHelper.GetActiveCell(ExcelApp, cell => cell.set_Value(System.Type.Missing, accountsAffected.ItemSelected));
                accountsAffected.Dispose();
            }, target.get_Value(System.Type.Missing), 20);
        }

        /// <summary>
        /// One Calendar form is reused. HandleDestroyed clears the field, so the next call builds a
        /// new one. The calendar appears only when the active cell's NumberFormat is listed in
        /// Consts.DateFormats.
        /// </summary>
        public void ShowCalendar() {
            if (null == calendar) {
                calendar = new Calendar();
                calendar.HandleDestroyed += (sender, e) => {
                    calendar = null;
                };
                calendar.DateSelected += OnCalendarDateSelected;
            }
            ExcelHelper.GetActiveCell(ExcelApp, (Microsoft.Office.Interop.Excel.Range target) => {
                if (Array.IndexOf(Consts.DateFormats, target.NumberFormat) >= 0) {
                    ExcelHelper.GetActiveWindow(ExcelApp, (Window window, Microsoft.Office.Interop.Excel.Pane pane) => {
                        int leftScreenPixel = pane.PointsToScreenPixelsX(Convert.ToInt32(target.Left));
                        int topScreenPixel = pane.PointsToScreenPixelsY(Convert.ToInt32(target.Top));
                        if (!calendar.IsHandleCreated)
                            calendar.NeedCreateHandle();
                        // The calendar sits 80 px left of the cell and ends 10 px above the cell's
                        // top. Example: the cell is at screen (500, 300) and the calendar is 180
                        // px high, so the location is (420, 110).
                        calendar.Location = new System.Drawing.Point(leftScreenPixel - 80, topScreenPixel - calendar.Height - 10);
                        calendar.Show();
                        // The owner is set after Show, to the window that is active at that
                        // moment. HideCalendar clears it again.
                        calendar.SetOwner(WinAPI.GetActiveWindow());
                    });
                }
            });
        }

        /// <summary>
        /// Nothing happens while the timer field is null.
        /// </summary>
        public void ShowCalendarAsync() {
            if (showCalendarTimer != null)
                showCalendarTimer.DoAction();
        }

        /// <summary>
        /// The filter dialog opens only for workbooks that pass IsSelteTra, and only when the
        /// active sheet's name compares equal to "Assessment". The level tree is read from column
        /// A, starting at Consts.StartRow.
        /// </summary>
        public void ShowFilter() {
            ExcelHelper.GetActiveWorkbook(ExcelApp, (Microsoft.Office.Interop.Excel._Workbook wb) => {
                string bookType = GRCTools.GetPlaybookType(wb);
                if (GRCTools.IsSelteTra(bookType)) {
                    ExcelHelper.GetActiveSheet(wb, (Microsoft.Office.Interop.Excel._Worksheet activeSheet) => {
                        if (string.Compare(activeSheet.Name, "Assessment") == 0) {
                            LevelTree<int> levels = GRCTools.GetLevels(activeSheet, "A", Consts.StartRow);
                            // The using block disposes the dialog once ShowDialog returns.
                            using (SelectFilter filter = new SelectFilter(ExcelApp, bookType)) {
                                // The loader handed to the dialog returns the values of a given
                                // sheet name and address. It returns null unless the helpers find
                                // both the sheet and the range and run their callbacks.
                                filter.InitTree(levels, (sheetName, colAddress) => {
                                    object[,] values = null;
                                    ExcelHelper.GetWorkSheet(wb, sheetName, sheet => {
                                        ExcelHelper.GetRange(sheet, colAddress, (Microsoft.Office.Interop.Excel.Range range) => {
                                            values = ExcelHelper.GetValues(range);
                                        });
                                    });
                                    return values;
                                });
                                filter.ShowDialog();
                            }
                        }
                    });
                }
            });
        }

        /// <summary>
        /// The owner is cleared before hiding. The form is kept, so ShowCalendar can show it again.
        /// </summary>
        public void HideCalendar() {
            if (calendar != null) {
                calendar.SetOwner(IntPtr.Zero);
                calendar.Hide();
            }
        }

        /// <summary>
        /// This follows the same capture-then-post pattern as ShowAccountsAffected, with the
        /// RootCause dialog.
        /// </summary>
        public void ShowRootCause(Microsoft.Office.Interop.Excel.Range target) {
            PostCallback(param => {
                RootCause rootCause = new RootCause(ExcelApp, ExcelHelper.ConvertValue<string>(param));
                rootCause.ShowDialog();
                if (rootCause.ItemSelected != string.Empty)
                    ExcelHelper.GetActiveCell(ExcelApp, cell => cell.set_Value(System.Type.Missing, rootCause.ItemSelected));
                rootCause.Dispose();
            }, target.get_Value(System.Type.Missing), 20);
        }

        /// <summary>
        /// The result is whichever button was chosen in the progress form's ok-cancel dialog.
        /// </summary>
        internal DialogResult ShowWarning(string title, string msg) {
            return progress.ShowDialog(title, msg, "ok-cancel");
        }

        internal void ShowMessage(string title, string message) {
            progress.ShowMessage(title, message);
        }

        /// <summary>
        /// This runs 300 ms after the call. The used range's row count starts at the first used
        /// row, so header rows count toward Consts.LimitRows.
        /// </summary>
        internal void CheckRowsLimit() {
            PostCallback(param => {
                ExcelHelper.GetWorkSheet(ExcelApp, "Assessment", sheet => {
                    ExcelHelper.GetUsedRange(sheet, usedRnge => {
                        if (usedRnge.Rows.Count > Consts.LimitRows) {
                            progress.ShowMessage("Rows limit exceeded.", string.Format("The number of rows in this Assessment has reached the maximum allowed for in the report formulas and the Conditional Formatting rule.\r\nContact {0}.", "Sample Advisory Ltd"));
                        }
                    });
                });
            }, null, 300);
        }

        /// <summary>
        /// A risk profile (VRA) workbook gets what opening one gives it: its sheet events and the
        /// protected "Inherent Risk Profile" sheet (OnWorkbookOpen), once the current event is done.
        /// </summary>
        private void PreparePlaybook2Async(Microsoft.Office.Interop.Excel._Workbook wb) {
            // Only the workbook's name is carried across the 150 ms delay. The workbook is looked
            // up again by name when the callback runs, and its type is checked at that time.
            PostCallback(param => {
                ExcelHelper.GetWorkbook(ExcelApp, param, (Microsoft.Office.Interop.Excel._Workbook workbook) => {
                    if (GRCTools.IsSelteTra2(GRCTools.GetPlaybookType(workbook)))
                        OnWorkbookOpen(this, workbook);
                });
            }, wb.Name, 150);
        }

        /// <summary>
        /// Two callbacks are posted, at 150 ms and 300 ms. The later one marks the workbook Saved,
        /// after the setup callback has changed calculation flags and the filter.
        /// </summary>
        private void PreparePlaybookAsync(Microsoft.Office.Interop.Excel._Workbook wb) {
            PostCallback(param => {
                ExcelHelper.GetWorkbook(ExcelApp, param, (Microsoft.Office.Interop.Excel._Workbook workbook) => {
                    CheckRowsLimit();
                    // Each toggle button is pressed only when its custom property equals
                    // Toggle.On.
                    ribbonButtonOutline.Pressed = ExcelHelper.GetCustomProperty(workbook, "GroupMode") == Toggle.On;
                    ribbonButtonToggleColumn.Pressed = ExcelHelper.GetCustomProperty(workbook, "ToggleFreeze") == Toggle.On;
                    List<ReportItem> list = null;
                    ExcelHelper.GetWorkSheet(workbook, "Choice Lists", sheet => {
                        list = GRCTools.GetReportsList(sheet);
                    });
                    // The reports and the status menu are those of the active workbook (activation
                    // sets them for a workbook that becomes active later). The status menu is
                    // disabled when the "Choice Lists" sheet yields no reports.
                    if (workbook.Name == ExcelApp.ActiveWorkbook.Name) {
                        reporstList = list;
                        ribbonMenuStatus.Enabled = null != list && list.Count > 0;
                    }
                    // These three buttons are enabled for every workbook prepared here, whether or
                    // not it is the active one.
                    ribbonButtonFilter.Enabled = true;
                    ribbonButtonGlobalReport.Enabled = true;
                    ribbonButtonImport.Enabled = true;

                    if (null != list && list.Count > 0)
                        foreach (ReportItem item in list) {
                            // Each report's Enabled flag comes from IsReportLimited with
                            // limitedVersion. Calculation is turned off on the sheet named by the
                            // report's ID, if one exists.
                            item.Enabled = GRCTools.IsReportLimited(item.ID, limitedVersion);
                            ExcelHelper.GetWorkSheet(workbook, item.ID, sheet => {
                                sheet.EnableCalculation = false;
                            });
                        }

                    // The integrity warning is posted 1000 ms after this setup callback runs.
                    if (integrityWarning(workbook))
                        PostCallback(p => {
                            MessageBox.Show("If you add or delete rows in this Assessment without using the 'Add Item(s)' or 'Delete Item(s)' on the Assessment ribbon, \r\nor you add or delete a column, you will have destroyed its integrity and you will have corrupted this Assessment.", "Assessment Runtime Engine", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }, null, 1000);

                    // The filter is built here directly and the flag is cleared, so later
                    // MakeRowsFilter calls skip the rebuild.
                    ExcelHelper.GetWorkSheet(workbook, "Assessment", sheet => {
                        GRCTools.MakeRowsFilter(sheet);
                        needUpdateFilter = false;
                    });
                });
            }, wb.Name, 150);
            PostCallback(param => {
                ExcelHelper.GetWorkbook(ExcelApp, param, (Microsoft.Office.Interop.Excel._Workbook workbook) => {
                    workbook.Saved = true;
                });
            }, wb.Name, 300);
        }

        /// <summary>
        /// The address always uses column J of the target's row, so target D12 gives "J12". Screen
        /// updating is off while the merge area is fitted, and the merge-area COM object is
        /// released once that is done.
        /// </summary>
        internal void MergeAndFitAsync(Microsoft.Office.Interop.Excel.Range target, int delay = 100) {
            PostCallback(param => {
                ExcelHelper.GetRange(ExcelApp, (string)param, (Microsoft.Office.Interop.Excel.Range range) => {
                    Microsoft.Office.Interop.Excel.Range mergedAreaRange = range.MergeArea;
                    if (null != mergedAreaRange) {
                        ExcelHelper.SetScreenUpdating(ExcelApp, false, () => GRCTools.MergeAndFit(mergedAreaRange));
                        Marshal.ReleaseComObject(mergedAreaRange);
                    }
                });
            }, string.Format("J{0}", target.Row), delay);
        }

        /// <summary>
        /// Components are removed from the last index down, so each removal leaves the indices
        /// still to be visited unchanged.
        /// </summary>
        private void RemoveComponents() {
            for (int i = components.Components.Count - 1; i >= 0; i--)
                components.Remove(components.Components[i]);
        }

        /// <summary>
        /// The "SelteTraType" custom property found by the helper gets GRCtype as its value.
        /// </summary>
        private void SetCustomProperty(Microsoft.Office.Interop.Excel.Workbook wb, string GRCtype) {
            ExcelHelper.GetCustomProperty(wb, "SelteTraType", prop => prop.Value = GRCtype);
        }

        /// <summary>
        /// Any existing connection is removed first, so the handler is never connected twice; the
        /// handlers of the other book types of the same kind are removed too, as a workbook whose
        /// type the work mode changed would otherwise keep its former type's handler as well. An
        /// assessment's handler and a risk profile's stay apart. A null sheet leaves the events
        /// disconnected.
        /// </summary>
        private void ConnectSheetEvents(Microsoft.Office.Interop.Excel._Worksheet sheet, Playbook_WorksheetEvents events) {
            if (null != events) {
                foreach (var other in worksheetEvents.Values)
                    if (other != events && other.GetType() == events.GetType()) other.RemoveConnection();
                events.RemoveConnection();
                if (null != sheet)
                    events.ConnectTo(sheet, true);
            }
        }

        /// <summary>
        /// RemoveConnection is called only while the events are connected. A null argument does
        /// nothing.
        /// </summary>
        private void DisconnectSheetEvents(Playbook_WorksheetEvents events) {
            if (null != events && events.IsConnected)
                events.RemoveConnection();
        }

        /// <summary>
        /// Each list is filled only while it is empty. The original enabled states are therefore
        /// recorded once, before DisableCommandBars changes them, and a later call cannot overwrite
        /// them with disabled states.
        /// </summary>
        private void InitCommandBarState() {
            if (barControlState.Count <= 0) {
                barControlState.Add(new BarState("Cell", 295));
                barControlState.Add(new BarState("Cell", 292));
                barControlState.Add(new BarState("Cell", 31402));
                barControlState.Add(new BarState("Cell", 31435));
                barControlState.Add(new BarState("Cell", 1966));
                barControlState.Add(new BarState("Cell", 13380));
                foreach (BarState bs in barControlState)
                    ExcelHelper.FindCommandBarControl(ExcelApp, bs.Name, bs.ID, true, c => {
                        bs.Enabled = c.Enabled;
                    });
            }
            if (commandBarState.Count <= 0) {
                commandBarState.Clear();
                commandBarState.Add(new BarState("Row"));
                commandBarState.Add(new BarState("Column"));
                foreach (BarState bs in commandBarState)
                    ExcelHelper.GetCommandBar(ExcelApp, bs.Name, bar => bs.Enabled = bar.Enabled);
            }
        }

        /// <summary>
        /// Only the controls and bars already recorded are disabled, and alerts are off while this
        /// runs. Empty lists leave everything unchanged.
        /// </summary>
        private void DisableCommandBars() {
            ExcelHelper.SetDisplayAlerts(ExcelApp, false, () => {
                foreach (BarState bs in barControlState)
                    ExcelHelper.FindCommandBarControl(ExcelApp, bs.Name, bs.ID, true, c => {
                        c.Enabled = false;
                    });
                foreach (BarState bs in commandBarState)
                    ExcelHelper.GetCommandBar(ExcelApp, bs.Name, bar => bar.Enabled = false);
            });
        }

        /// <summary>
        /// Nothing happens when both lists are empty. DisplayAlerts is restored in the finally
        /// block, even if a command bar call throws. Passing false leaves DisplayAlerts untouched.
        /// </summary>
        private void ResetCommandBars(bool disableAlerts = true) {
            if ((barControlState.Count > 0) || (commandBarState.Count > 0)) {
                bool savedDisableAlerts = ExcelApp.DisplayAlerts;
                if (disableAlerts)
                    ExcelApp.DisplayAlerts = false;
                try {
                    foreach (BarState bs in barControlState) {
                        ExcelHelper.FindCommandBarControl(ExcelApp, bs.Name, bs.ID, true, c => {
                            c.Enabled = bs.Enabled;
                            c.Reset();
                        });
                    }
                    foreach (BarState bs in commandBarState)
                        ExcelHelper.GetCommandBar(ExcelApp, bs.Name, bar => {
                            bar.Enabled = true;
                            bar.Reset();
                        });
                }
                finally {
                    if (disableAlerts)
                        ExcelApp.DisplayAlerts = savedDisableAlerts;
                }
            }
        }

        /// <summary>
        /// One button is built per report. Its Id comes from a GUID in "N" format, which is 32 hex
        /// digits without hyphens, so every Id is distinct. Tag2 holds the ReportItem for the click
        /// handler. A null or empty list adds no buttons.
        /// </summary>
        private void InitReportsMenu(Microsoft.Office.Interop.Excel._Workbook wb, Action<ADXRibbonCustomControl> addControl) {
            if (null != reporstList && reporstList.Count > 0)
                foreach (ReportItem item in reporstList) {
                    ADXRibbonButton button = new ADXRibbonButton(this.components);
                    button.Id = "menuButton_" + Guid.NewGuid().ToString("N");
                    button.Caption = item.Description;
                    button.Enabled = item.Enabled;
                    button.Tag = item.Tag;
                    button.Tag2 = item;
                    button.Ribbons = ADXRibbons.msrExcelWorkbook;
                    button.OnClick += OnRibbonReportItemClick;
                    if (null != addControl)
                        addControl(button);
                }
        }

        /// <summary>
        /// The async path posts a callback that runs the sync path 100 ms later. The flag is
        /// checked again at that time, so a build done in the meantime is not repeated.
        /// </summary>
        internal void MakeRowsFilter(bool async) {
            if (needUpdateFilter)
                if (async)
                    PostCallback(param => MakeRowsFilter(false), null, 100);
                else {
                    ExcelHelper.GetWorkSheet(ExcelApp, "Assessment", sheet => {
                        GRCTools.MakeRowsFilter(sheet);
                    });
                    needUpdateFilter = false;
                }
        }
    }
}
