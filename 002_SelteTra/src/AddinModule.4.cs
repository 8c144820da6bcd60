/*
 * Handles Excel host events and ribbon callbacks for the add-in, branching on the playbook type
 * read from each workbook. Workbooks of the first type, built around an "Assessment" sheet, get
 * command bars disabled, the playbook ribbon, sheet event wiring, integrity indexes and a work
 * mode; the second type, built around an "Inherent Risk Profile" sheet, gets event wiring and
 * sheet protection. Save and close pass an integrity check, then either start an asynchronous save
 * that cancels Excel's own or run a plain save guarded by the ignoreSaveEvent flag that the
 * before-save handler reads. Ribbon visibility handlers decide per window which tabs and groups
 * appear, and sheets found in reporstList have calculation switched on when activated and off when
 * left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using EliteLicenser;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using AddinExpress.XL;
using System.Media;
using Microsoft.Win32;
using Office = Microsoft.Office.Core;

namespace SelteTra
{
    public partial class AddinModule : ADXAddinModule
    {
        #region ADXAddInModule events

        /// <summary>
        /// This function examines whether an event is fired or not and calls callback function.
        /// </summary>
        private void OnWorkbookOpen(object sender, object hostObj)
        {
            var wb = hostObj as Microsoft.Office.Interop.Excel._Workbook;
            // The playbook type chooses the branch below and also which worksheet event set is
            // wired.
            var playbookType = GRCTools.GetPlaybookType(wb);
            var workSheetEvents = GetWorksheetEvents(playbookType);

            if (GRCTools.IsSelteTra(playbookType))
            {
                DisableCommandBars();
                ActivatePlaybookRibbon();
                        
                // The active sheet is renamed before the events are connected, because the lookup
                // on the next line asks for "Assessment" by name and would miss a sheet still
                // called "GRC Playbook".
                if (String.Compare(wb.ActiveSheet.Name, "GRC Playbook") == 0)
                {
                    wb.ActiveSheet.Name = "Assessment";
                }

                ConnectSheetEvents(wb != null ? wb.Worksheets["Assessment"] : null, workSheetEvents);
                PreparePlaybookAsync(wb);

                // Every column is shown before the work mode hides its own, not after it.
                ExcelHelper.GetWorkSheet(wb, "Assessment", GRCTools.SetIntegrityIndexes);
                ModeView.Instance.Init(wb, limitedVersion);
            }
            else if (GRCTools.IsSelteTra2(playbookType))
            {
                // Inherent Risk Profile
                DisableCommandBars();
                ActivatePlaybookRibbon();
                // The second playbook type skips the rename, the asynchronous preparation and the
                // work mode, and only wires its events and protection.
                ConnectSheetEvents(wb != null ? wb.Worksheets["Inherent Risk Profile"] : null, workSheetEvents);
                
                ExcelHelper.GetWorkSheet(wb, "Inherent Risk Profile", sheet =>
                {
                    // Protect warrants that the sheet is always protected first.
                    if (sheet.ProtectionMode == false)
                    {
                        // The fifth argument is Excel's UserInterfaceOnly flag, so the sheet is
                        // locked against the user while code can still write to it.
                        sheet.Protect("<SHEET_PROTECTION_PASSWORD>", Type.Missing, Type.Missing, Type.Missing,
                            true, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing,Type.Missing, Type.Missing, Type.Missing);
                    }
                });
            }
        }

        /// <summary>
        /// This function is to save when the file is manually saved
        /// This function is callback function and fired when users manually save the file
        /// </summary>
        private void OnWorkbookBeforeSave(object sender, ADXHostBeforeSaveEventArgs e)
        {
            // The handler returns at once when the flag is raised, the host object is not a
            // workbook, or the workbook is not of the first playbook type.
            var wb = e.HostObject as Microsoft.Office.Interop.Excel._Workbook;

            // ignoreSaveEvent is set to True when the Auto Save (through process)
            // This is just for the check flow through GRC Playbook logic.
            if (ignoreSaveEvent || wb == null || GRCTools.IsSelteTra(wb) == false)
            {
                return;
            }

            // A workbook that needs its integrity fixed is not saved at all, since the save is
            // cancelled.
            if (GRCTools.CheckIntegrity(wb) == CheckIntegrityLevel.NeedFix)
            {
                e.Cancel = true;
            }
            else
            {
                // When RemoveOpenedReports returns true, the save is handed to SaveWorkbookAsync
                // and Excel's own save is cancelled; when it returns false, Excel saves normally.
                if (RemoveOpenedReports(wb, false))
                {
                    SaveWorkbookAsync(wb, false, 10);

                    // Cancel the actual Excel save process
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// This function is to save when the file is manually closed.
        /// This function is callback function and fired when users manually close the file.
        /// </summary>
        private void OnWorkbookBeforeClose(object sender, ADXHostBeforeActionEventArgs e)
        {
            var wb = e.HostObject as Microsoft.Office.Interop.Excel._Workbook;
            // wb is checked for null here, so a closing host object that is not a workbook yields
            // a null playbook type.
            var playbookType = wb != null ? GRCTools.GetPlaybookType(wb) : null;
            var workSheetEvents = GetWorksheetEvents(playbookType);
            
            // Exit if it is not SelteTra
            if (GRCTools.IsSelteTra(playbookType) == false ||
                ignoreCloseEvent || wb.Saved == true)
            {
                return;
            }

            // The handler asks its own Yes/No/Cancel question and goes no further when the
            // workbook is already marked saved.
            DialogResult result = MessageBox.Show("Would you like to save your Assessment?", "Assessment Runtime Engine", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            switch (result)
            {
                case DialogResult.Yes:
                    // As on save, a workbook that needs its integrity fixed stays open, because
                    // the close is cancelled.
                    if (GRCTools.CheckIntegrity(wb) == CheckIntegrityLevel.NeedFix)
                    {
                        e.Cancel = true;
                    }
                    else
                    {
                        // Sheet events, the task pane for the Excel main window and the links
                        // manager keyed by the file's full name are all torn down before the
                        // workbook is saved and closed.
                        DisconnectSheetEvents(workSheetEvents);
                        HideTaskPane(new IntPtr(ExcelApp.Hwnd));
                        RemoveLinksManager(wb.FullName);
                        if (RemoveOpenedReports(wb, false))
                        {
                            // Unlike the before-save path, SaveWorkbookAsync is passed true here;
                            // both paths pass 10.
                            SaveWorkbookAsync(wb, true, 10);

                            // Cancel the actual Excel save process
                            e.Cancel = true;
                        }
                        else
                        {
                            // Save the Workbook here (overwrite) if there were no reports to remove
                            // ignoreSaveEvent is set to True used to prevent neighborhood Assessment save event
                            ignoreSaveEvent = true;
                            // If Excel raises its before-save event for this call,
                            // OnWorkbookBeforeSave sees the raised flag and returns early; finally
                            // lowers the flag again even when Save throws.
                            try
                            {
                                wb.Save();
                            }
                            finally
                            {
                                ignoreSaveEvent = false;
                            }
                        }
                    }
                    break;

                case DialogResult.No:
                    // Marking the workbook saved keeps Excel from asking its own save question
                    // after the user has already answered No.
                    wb.Saved = true;
                    DisconnectSheetEvents(workSheetEvents);

                    HideTaskPane(new IntPtr(ExcelApp.Hwnd));
                    RemoveLinksManager(wb.FullName);
                    break;

                case DialogResult.Cancel:
                    // Cancel keeps the workbook open with nothing torn down.
                    e.Cancel = true;
                    break;
            }
        }

        /// <summary>
        /// This function is to activate window
        /// This function is callback function and fired when users activate window
        /// </summary>
        private void OnWindowActivate(object sender, object hostObj, object window)
        {
            // Command bars are disabled and the playbook ribbon shown only for windows of the
            // first playbook type.
            if (GRCTools.IsSelteTra(window as Microsoft.Office.Interop.Excel.Window))
            {
                DisableCommandBars();
                ActivatePlaybookRibbon();
            }
        }

        /// <summary>
        /// This function is to deactivate window
        /// </summary>
        private void OnWindowDeactivate(object sender, object hostObj, object window)
        {
            // Command bars are reset on every window deactivation, whatever the type, which undoes
            // DisableCommandBars when another window takes focus.
            ResetCommandBars(true);
            HideCalendar();
        }

        /// <summary>
        /// This function is to activate work book
        /// </summary>
        private void OnWorkbookActivate(object sender, object hostObj)
        {
            var wb = hostObj as Microsoft.Office.Interop.Excel._Workbook;
            var playbookType = GRCTools.GetPlaybookType(wb);
            var worksheetEvents = GetWorksheetEvents(playbookType);

            if (GRCTools.IsSelteTra(playbookType))
            {
                // Events are wired again on each activation, so the active workbook's Assessment
                // sheet is the one that raises them.
                ConnectSheetEvents(wb != null ? wb.Worksheets["Assessment"] : null, worksheetEvents);

                // The reports (and the Status menu) are those of the workbook now active.
                List<ReportItem> list = new List<ReportItem>();
                // The list starts empty, so if the callback is not invoked, Count stays 0 and the
                // Status menu is disabled.
                ExcelHelper.GetWorkSheet(wb, "Choice Lists", sheet => list = GRCTools.GetReportsList(sheet));
                // Each item's Enabled flag comes from GRCTools.IsReportLimited with the item ID
                // and limitedVersion.
                list.ForEach(item => item.Enabled = GRCTools.IsReportLimited(item.ID, limitedVersion));
                reporstList = list;
                ribbonMenuStatus.Enabled = list.Count > 0;
            }
            else if (GRCTools.IsSelteTra2(playbookType))
            {
                ConnectSheetEvents(wb != null ? wb.Worksheets["Inherent Risk Profile"] : null, worksheetEvents);
            }
        }

        /// <summary>
        /// This function is to activate "Before Print" event
        /// </summary>
        private void OnWorkbookBeforePrint(object sender, ADXHostBeforeActionEventArgs e)
        {
            var wb = e.HostObject as Microsoft.Office.Interop.Excel._Workbook;

            if (wb != null && GRCTools.IsSelteTra(wb))
            {
                // Page setup is applied before any print of a first-type workbook; the preview
                // button does the same before its command.
                GRCTools.PageSetup(wb);
            }
        }

        /// <summary>
        /// This function is to activate sheet
        /// </summary>
        private void OnSheetActivate(object sender, object hostObj)
        {
            var sheet = hostObj as Microsoft.Office.Interop.Excel._Worksheet;
            
            if (sheet != null)
            {
                if (sheet.Name == "Assessment")
                {
                    HideCalendar();
                    // Returning to the Assessment sheet hides the calendar and calls
                    // RemoveOpenedReports on its workbook with true, where the save paths pass
                    // false.
                    ExcelHelper.GetWorkbook(sheet, wb => RemoveOpenedReports(wb, true));
                }
                else if (reporstList != null && reporstList.Find(s => s.Name == sheet.Name) != null)
                {
                    // Sheets found by name in reporstList calculate only while active;
                    // OnSheetDeactivate turns calculation off again.
                    sheet.EnableCalculation = true;
                }

                if (ribbonTabInsert.Visible)
                {
                    // Invalidating the Insert tab makes its property handlers below run again for
                    // the newly active sheet.
                    ribbonTabInsert.Invalidate();
                }
            }
        }

        /// <summary>
        /// This function is to deactivate sheet
        /// </summary>
        private void OnSheetDeactivate(object sender, object hostObj)
        {
            // lastSheetName is cleared on every sheet switch, before the report check.
            lastSheetName = null;
            var sheet = hostObj as Microsoft.Office.Interop.Excel._Worksheet;

            if (sheet != null && ((reporstList != null) && (reporstList.Find(s => s.Name == sheet.Name) != null)))
            {
                sheet.EnableCalculation = false;
            }
        }

        /// <summary>
        /// This function is to create menu status
        /// </summary>
        private void OnRibbonMenuStatusCreate(object sender, ADXRibbonCreateMenuEventArgs e)
        {
            // The menu is cleared before InitReportsMenu adds controls, so each opening builds the
            // list afresh.
            e.Clear(true);

            ExcelHelper.GetWorkbook(e.Control?.Context as Microsoft.Office.Interop.Excel.Window, wb => InitReportsMenu(wb, control => e.AddControl(control)));
        }

        /// <summary>
        /// This function is to click report item
        /// </summary>
        private void OnRibbonReportItemClick(object sender, IRibbonControl control, bool pressed)
        {
            var button = sender as ADXRibbonCustomControl;
            if (button != null && control != null)
            {

                    // The report comes from the button's Tag2; if Tag2 is not a ReportItem,
                    // ShowReport receives null.
                    ExcelHelper.GetWorkbook(control.Context as Microsoft.Office.Interop.Excel.Window, wb => ShowReport(wb, button.Tag2 as ReportItem));
            }
        }

        /// <summary>
        /// This function is to save
        /// </summary>
        private void OnRibbonButtonSaveClick(object sender, IRibbonControl control, bool pressed)
        {
            // Running the built-in command sends the save through Excel, so OnWorkbookBeforeSave
            // still applies its checks.
            ExcelApp.CommandBars.ExecuteMso("FileSave");
        }

        /// <summary>
        /// This function is to save as
        /// </summary>
        private void OnRibbonButtonSaveAsClick(object sender, IRibbonControl control, bool pressed)
        {
            ExcelApp.CommandBars.ExecuteMso("FileSaveAs");
        }

        /// <summary>
        /// This function is to print
        /// </summary>
        private void OnRibbonButtonPrintClick(object sender, IRibbonControl control, bool pressed)
        {
            ExcelApp.CommandBars.ExecuteMso("FilePrint");
        }

        /// <summary>
        /// This function is to preview
        /// </summary>
        private void OnRibbonButtonPreviewClick(object sender, IRibbonControl control, bool pressed)
        {
            ExcelHelper.GetActiveWorkbook(ExcelApp, wb =>
            {
                GRCTools.PageSetup(wb);
            });
            ExcelApp.CommandBars.ExecuteMso("FilePrintPreview");
        }

        /// <summary>
        /// This function is to select view
        /// </summary>
        private void OnRibbonButtonSelectClick(object sender, IRibbonControl control, bool pressed)
        {
            // The chosen mode is applied only when the active sheet is named "Assessment",
            // compared without regard to case; the report group is invalidated after any OK.
            var modeView = new SelectView();

            if (modeView.ShowDialog() == DialogResult.OK)
            {
                ExcelHelper.GetActiveWorkbook(ExcelApp, wb => ExcelHelper.GetActiveSheet(wb, sheet =>
                {
                    if (String.Compare(sheet.Name, "Assessment", true) == 0)
                    {
                        ModeView.Instance.SetWorkMode(wb, modeView.SelectedView);
                    }
                }));

                ribbonGroupReport.Invalidate();
            }
        }

        private void OnRibbonButtonAddItemsClick(object sender, IRibbonControl control, bool pressed)
        {
            // AddItems passes true and AddItemsAbove passes false to the shared InsertNewRows.
            InsertNewRows(true);
        }

        private void OnRibbonButtonAddItemsAboveClick(object sender, IRibbonControl control, bool pressed)
        {
            InsertNewRows(false);
        }

        private void OnRibbonButtonDeleteItemsClick(object sender, IRibbonControl control, bool pressed)
        {
            LinksManager manager = null;

            // The links manager is looked up by the workbook's full name; it stays null when no
            // workbook is found for the window.
            ExcelHelper.GetWorkbook(control.Context as Microsoft.Office.Interop.Excel.Window, wb => manager = GetLinksManager(wb.FullName));

            GRCTools.DeleteRows(ExcelApp,
              msg =>
              {
                  progress.ShowMessage("Delete Item(s)", msg);
              },

              (startRow, rowsCount) =>
              {
                  // The check covers rows startRow through startRow + rowsCount - 1, so startRow
                  // 15 with 3 rows checks 15 to 17; a missing manager counts as links found.
                  bool b = (manager != null ? manager.CheckLinksExist(startRow, startRow + rowsCount - 1) : true);

                  if (b == true)
                  {
                      progress.ShowMessage("Delete Item(s)", "The row(s) you are intending to delete contain linked documents.\r\nDelete the linked documents in the Document Evidence side panel before continuing the delete process.");
                  }

                  // The callback returns true only when no linked documents were found in the
                  // range.
                  return (b == false);
              });

            // After deletion, DoSheetChange runs for the active cell.
            ExcelHelper.GetActiveCell(ExcelApp, cell => DoSheetChange(cell));
        }

        private void OnRibbonButtonShowLinksClick(object sender, IRibbonControl control, bool pressed)
        {
            ShowTaskPane(new IntPtr(ExcelApp.Hwnd));
        }

        private void OnRibbonButtonAddLinkClick(object sender, IRibbonControl control, bool pressed)
        {
            // AlreadyLinked means the document is already linked to this row.
            if (AddLink(control.Context as Microsoft.Office.Interop.Excel.Window) == LinksManager.ErrorCode.AlreadyLinked)
            {
                ShowMessage("Documentary Evidence", "The document has already been added to this line.");
            }
        }

        private void OnRibbonButtonAboutClick(object sender, IRibbonControl control, bool pressed)
        {
            AboutBox MyAbout = new AboutBox(ExcelApp);
            // The about box is built with the Excel application and shown modally with fixed text.
            MyAbout.SetAboutText("The purpose of this Assessment is to facilitate a ControlSCAN (Gap Analysis), a more in-depth DiagnosticREVIEW, or a full scale Risk and Control Matrix Assessment. Select the mode view that you wish to work in from the Select Work Mode icon on the Assessment ribbon above.");
            MyAbout.ShowDialog();
        }

        private void OnRibbonButtonUndoClick(object sender, IRibbonControl control, bool pressed)
        {
            // Undo and Redo run Excel's built-in commands.
            ExcelApp.CommandBars.ExecuteMso("Undo");
        }

        private void OnRibbonButtonRedoClick(object sender, IRibbonControl control, bool pressed)
        {
            ExcelApp.CommandBars.ExecuteMso("Redo");
        }

        private void OnRibbonButtonFilterClick(object sender, IRibbonControl control, bool pressed)
        {
            ShowFilter();
        }

        private void OnRibbonButtonToggleColumnClick(object sender, IRibbonControl control, bool pressed)
        {
            // Screen updating is off while the selection jumps around, and the user's selection is
            // captured first so it can be restored.
            ExcelHelper.SetScreenUpdating(ExcelApp, false, () =>
           {
               var selection = ExcelApp.Selection as Microsoft.Office.Interop.Excel.Range;

               ExcelHelper.GetActiveContext(ExcelApp, (window, wb, sheet) =>
              {
                  if (pressed)
                  {
                      // Excel freezes above and left of the active cell, so selecting row 10,
                      // column 12 freezes rows 1 to 9 and columns A to K when the button is
                      // pressed.
                      window.FreezePanes = false;
                      ExcelHelper.GetCell(sheet, 10, 12, cell => cell.Select());
                      window.FreezePanes = true;
                  }
                  else
                  {
                      window.FreezePanes = false;
                      // Selecting the whole of row 10 instead freezes rows 1 to 9 only, with no
                      // frozen columns.
                      ExcelHelper.GetEntireRow(sheet, 10, 1, row => row.Select());
                      window.FreezePanes = true;

                  }
                  if (selection != null)
                  {
                      selection.Select();
                  }

                  // The pressed state is saved in the workbook's ToggleFreeze custom property as
                  // Toggle.On or Toggle.Off.
                  ExcelHelper.AddCustomProperty(wb, "ToggleFreeze", Office.MsoDocProperties.msoPropertyTypeString, pressed ? Toggle.On : Toggle.Off);
              });

               if (selection != null)
               {
                   // The captured Range is a COM object and is released once the selection has
                   // been restored.
                   Marshal.ReleaseComObject(selection);
               }
           });
        }

        private void OnRibbonTabPropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Visible)
            {
                // This tab shows only for windows that are not of the first playbook type.
                e.Value = (GRCTools.IsSelteTra(e.Context as Microsoft.Office.Interop.Excel.Window) == false);
            }
        }

        /// <summary>
        /// This function is to show/hide buttons according to file types 
        /// </summary>
        private void OnRibbonTabGRCPropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Visible)
            {
                var playbook = GRCTools.GetPlaybookType(e.Context as Microsoft.Office.Interop.Excel.Window);
                // The GRC tab is visible only for first-type playbooks.
                e.Value = GRCTools.IsSelteTra(playbook);
            }
        }

        /// <summary>
        /// This function is to show/hide buttons tabs according to file types 
        /// </summary>
        private void OnRibbonTabVRA_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Visible)
            {
                var playbook = GRCTools.GetPlaybookType(e.Context as Microsoft.Office.Interop.Excel.Window);
                // The VRA tab is visible only for second-type playbooks.
                e.Value = GRCTools.IsSelteTra2(playbook);
            }
        }

        private void OnRibbonTabInsertPropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Visible)
            {
                // For a first-type workbook on a report sheet, the tab is visible, the insert
                // group is hidden and the clipboard group is shown; on its Assessment sheet the
                // tab is hidden; for other workbooks the tab and group show and the clipboard
                // group does not.
                e.Value = (GRCTools.IsSelteTra(e.Context as Microsoft.Office.Interop.Excel.Window) == false)
                  || IsReportSheet(LastSheetName);
            }
        }

        private void OnRibbonTabInsertGroupPropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Visible)
            {
                // The insert group hides only in first-type workbooks while the last sheet is a
                // report sheet.
                e.Value = (GRCTools.IsSelteTra(e.Context as Microsoft.Office.Interop.Excel.Window) == false)
                  || (IsReportSheet(LastSheetName) == false);
            }
        }

        private void OnRibbonTabInsertClipboardGroupPropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Visible)
            {
                // The clipboard group is the reverse of the insert group: visible only in
                // first-type workbooks on a report sheet.
                e.Value = GRCTools.IsSelteTra(e.Context as Microsoft.Office.Interop.Excel.Window)
                  && IsReportSheet(LastSheetName);
            }
        }

        /// <summary>
        /// This function is to show/hide buttons according to Inherent Risk Profile tab activities 
        /// </summary>
        private void OnRibbonEdit2Controls_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Enabled)
            {
                // With no active worksheet, e.Value is left unchanged.
                var sheet = (e.Context as Microsoft.Office.Interop.Excel.Window)?.ActiveSheet as Microsoft.Office.Interop.Excel._Worksheet;

                if (sheet != null)
                {
                    // The controls are enabled only while the active sheet is named "Inherent Risk
                    // Profile", and the sheet COM object is released right after.
                    e.Value = (sheet.Name == "Inherent Risk Profile");
                    Marshal.ReleaseComObject(sheet);
                }
            }
        }


        #endregion
    }
}
