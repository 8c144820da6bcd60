/*
 * Handles the add-in's ribbon buttons plus a few dialog and event callbacks for Excel. Each
 * handler gets a window, workbook, sheet or active cell through ExcelHelper and hands it to
 * GRCTools, the updates object or a modal dialog. Several handlers share module state:
 * ignoreCloseEvent is raised for the length of the import, revisionsApplied is cleared before
 * revisions are checked, and the import then runs OnWorkbookActivate again. The outline toggle
 * also stores its state in a workbook custom property, and the two selection callbacks write the
 * item picked in a dialog back into the active cell.
 */
namespace SelteTra
{
    using AddinExpress.MSO;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.Excel;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.Remoting.Contexts;
    using System.Windows.Forms;

    using Window = Microsoft.Office.Interop.Excel.Window;
    using Workbook = Microsoft.Office.Interop.Excel._Workbook;
    using Worksheet = Microsoft.Office.Interop.Excel._Worksheet;

    /// <summary>
    /// Represents the entry point for the GRC Playbook add-in project implementation
    /// </summary>
    public partial class AddinModule : ADXAddinModule
    {
        /// <summary>
        /// The two ids sit next to each other near the top of the int range: Int32.MaxValue - 255
        /// is 2147483392 and Int32.MaxValue - 254 is 2147483393.
        /// </summary>
        public static int SelectionChangeCallbackId = Int32.MaxValue - 255;
        public static int SheetChangeCallbackId = Int32.MaxValue - 254;

        #region Ribbon Callbacks

        private void OnRibbonButtonOutlineClick(object sender, IRibbonControl control, bool pressed)
        {
            // Pressing the toggle builds the outline and reports any problem in a warning box;
            // releasing it resets the outline.
            if (pressed)
                GRCTools.CreateOutline(ExcelApp,
                    msg => MessageBox.Show(msg, "Assessment Runtime Engine", MessageBoxButtons.OK, MessageBoxIcon.Warning));
            else
                GRCTools.ResetOutline(ExcelApp);

            // This runs in both branches, so the GroupMode property always matches the new toggle
            // state: On when pressed, Off when released.
            ExcelHelper.GetWorkbook(control.Context as Window,
                wb => ExcelHelper.AddCustomProperty(wb, "GroupMode", MsoDocProperties.msoPropertyTypeString, pressed ? Toggle.On : Toggle.Off));
        }

        private void OnRibbonButtonAutoFitClick(object sender, IRibbonControl control, bool pressed)
        {
            // The pressed flag is ignored here; only the active cell is passed on.
            ExcelHelper.GetActiveCell(ExcelApp,
                cell => this.MergeAndFitAsync(cell, 10));
        }

        private void OnRibbonButtonGlobalReportClick(object sender, IRibbonControl control, bool pressed)
        {
            // The global report is built from the workbook behind the ribbon's window, together
            // with the module's reporstList.
            ExcelHelper.GetWorkbook(control.Context as Window,
                sourceBook => GRCTools.CreateGlobal(sourceBook, reporstList));
        }

        private void OnRibbonButtonImportClick(object sender, IRibbonControl control, bool pressed)
        {
            try
            {
                // The flag is cleared in the finally block, so a failing import cannot leave close
                // events ignored.
                ignoreCloseEvent = true;
                GRCTools.ImportReports(ExcelApp);
                // The import runs with events off: the reports (and the Status menu) are read
                // again as activation reads them, since the import changed this workbook's list.
                ExcelHelper.GetActiveWorkbook(ExcelApp, wb => OnWorkbookActivate(this, wb));
            }
            finally
            {
                ignoreCloseEvent = false;
            }
        }

        private void OnRibbonButtonExportClick(object sender, IRibbonControl control, bool pressed)
        {
            Window window = control.Context as Window;
            // If the ribbon context is not a Window, or its parent is not a workbook, wb is null
            // and nothing is exported.
            Workbook wb = window?.Parent as Workbook;

            if (wb != null)
            {
                GRCTools.CopyActiveSheet(this.ExcelApp,
                    (sheet) =>
                    {
                        string assessmentFile = wb.FullName;
                        string timestamp = DateTime.Now.ToString("yyyyMMdd");
                        // Only the workbook's path sets the name; the sheet argument is not used.
                        // For example, C:\Work\Plan.xlsm gives C:\Work\Plan_ followed by eight
                        // digits (year, month, day) and .xlsx.
                        return $"{Path.Combine(Path.GetDirectoryName(assessmentFile), Path.GetFileNameWithoutExtension(assessmentFile))}_{timestamp}.xlsx";
                    });

                // The workbook COM reference is released once CopyActiveSheet has returned.
                Marshal.ReleaseComObject(wb);
            }
        }

        private void OnRibbonButtonCheckRevisionsClick(object sender, IRibbonControl control, bool pressed)
        {
            ExcelHelper.GetActiveWorkbook(this.ExcelApp, wb => 
            {
                ExcelHelper.GetActiveSheet(wb, sheet => 
                {
                    // String.Compare here is case-sensitive, so a sheet named "assessment" still
                    // counts as a different sheet and Assessment is activated.
                    if(String.Compare(sheet.Name, "Assessment") != 0)
                    {
                        ExcelHelper.GetWorkSheet(wb, "Assessment", sh => sh.Activate());
                    }
                });
            });

            // The applied list is emptied first, so the check starts from an empty list. The row
            // limit is checked only after the revisions have been checked.
            if (revisionsApplied != null) revisionsApplied.Clear();
            updates.CheckRevisions();
            this.CheckRowsLimit();
        }

        private void OnRibbonButtonCheckAddinVersionClick(object sender, IRibbonControl control, bool pressed)
        {
            updates.CheckVersion();
        }

        private void OnRibbonButtonLaunchAppClick(object sender, IRibbonControl control, bool pressed)
        {
            ExcelHelper.GetActiveWorkbook(this.ExcelApp, (wb) =>
            {
                // The executable is looked up in the folder of the add-in assembly, not in the
                // user's profile.
                string userFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // A "Local Reports" folder next to the workbook is created if it does not exist
                // yet.
                string localDumpFolder = Path.Combine(Path.GetDirectoryName(wb.FullName), "Local Reports");

                if (!Directory.Exists(localDumpFolder))
                {
                    Directory.CreateDirectory(localDumpFolder);
                }

                string dataCell = null;

                // If there is no Assessment sheet, dataCell stays null and null is passed to
                // ParseDataType. Otherwise the value comes from row 8, column I.
                ExcelHelper.GetWorkSheet(wb, "Assessment",
                    (sheet) => dataCell = ExcelHelper.GetCellValue<string>(sheet, 8, ColumnIndex.FromLetter("I")));

                // The three arguments are separated by spaces. Spaces in the folder path are
                // therefore replaced with "&nbsp;" so the path stays one argument, followed by the
                // active window handle and the parsed data type.
                Process.Start(
                    Path.Combine(userFolder, "GlobalReportApp.exe"),
                    String.Format("{0} {1} {2}", localDumpFolder.Replace(" ", "&nbsp;"), WinAPI.GetActiveWindow(), GRCTools.ParseDataType(dataCell)));
            });
        }

        private void OnRibbonButtonAddCategoryClick(object sender, IRibbonControl control, bool pressed)
        {
            // These four handlers differ only in which GRCTools method they call and in the final
            // flag, which is true for the Below buttons.
            ExcelHelper.GetActiveCell(ExcelApp, (range, sheet) => GRCTools.InsertRowFromLibrary(range, sheet, ExcelApp, false));
        }

        private void OnRibbonButtonAddCategoryBelowClick(object sender, IRibbonControl control, bool pressed)
        {
            ExcelHelper.GetActiveCell(ExcelApp, (range, sheet) => GRCTools.InsertRowFromLibrary(range, sheet, ExcelApp, true));
        }

        private void OnRibbonButtonAddCategoryItemClick(object sender, IRibbonControl control, bool pressed)
        {
            ExcelHelper.GetActiveCell(ExcelApp, (range, sheet) => GRCTools.InsertSubRowFromLibrary(range, sheet, ExcelApp, false));
        }

        private void OnRibbonButtonAddCategoryItemBelowClick(object sender, IRibbonControl control, bool pressed)
        {
            ExcelHelper.GetActiveCell(ExcelApp, (range, sheet) => GRCTools.InsertSubRowFromLibrary(range, sheet, ExcelApp, true));
        }

        private void OnRibbonButtonDeleteCategoryClick(object sender, IRibbonControl control, bool pressed)
        {
            // A category with rows under it is deleted only when the user confirms with OK in the
            // ok-cancel dialog.
            ExcelHelper.GetActiveCell(ExcelApp, (range, sheet) => GRCTools.DeleteSubRowFromLibrary(range, sheet, ExcelApp,
                (title, msg) => progress.ShowDialog(title, msg, "ok-cancel", 0, -1) == DialogResult.OK));
        }
        #endregion

        #region Selection Changed Callbacks

        private void OnAccountsAffectedCallback(object param)
        {
            // The callback parameter is converted to a string and passed to the dialog.
            var accountsAffected = new AccountsAffected(ExcelApp, ExcelHelper.ConvertValue<string>(param));
            accountsAffected.ShowDialog();

            // The active cell is left unchanged when the dialog reports an empty selection.
            if (accountsAffected.ItemSelected != string.Empty)
            {
                ExcelHelper.GetActiveCell(ExcelApp, cell => cell.Value = accountsAffected.ItemSelected);
            }

            // Forms shown with ShowDialog are not disposed when they close, so each callback
            // disposes its dialog itself.
            accountsAffected.Dispose();
        }

        private void OnRootCauseCallback(object param)
        {
            var rootCause = new RootCause(ExcelApp, ExcelHelper.ConvertValue<string>(param));
            rootCause.ShowDialog();

            if (rootCause.ItemSelected != string.Empty)
            {
                ExcelHelper.GetActiveCell(ExcelApp, cell => cell.Value = rootCause.ItemSelected);
            }

            rootCause.Dispose();
        }
        #endregion

        #region Events Callbacks

        private void OnActiveSheetSelectionChanged(object parameter)
        {
            // The event is raised only when it has subscribers, and receives the parameter as
            // text.
            this.SheetSelectionChange?.Invoke(parameter.ToString());
        }

        private void SetClipboardValue(Range cell)
        {
            // The cell receives the stored updatedRevisionID, whatever the method name suggests.
            cell.Value = this.updatedRevisionID;
        }
        #endregion
    }
}
