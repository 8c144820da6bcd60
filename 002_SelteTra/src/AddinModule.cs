/*
 * Declares the Add-in Express module for Excel as a COM-visible class with a fixed GUID and
 * ProgID, holding a designer component container and the fields for its ribbon tabs, groups,
 * buttons, split buttons and menus, a cell context menu, an Excel application events component and
 * an Excel task pane manager. A second set of ribbon fields, mostly suffixed with 2, repeats the
 * file, edit, clipboard, font, proofing and about groups under another tab. The module also keeps
 * private state: worksheet event objects keyed by string, a report list, one-shot flags for
 * skipping the next close or save event, update-check results and a selection recursion guard. The
 * only method shown is Dispose, and it touches only the component container.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Excel = Microsoft.Office.Interop.Excel;
using AddinExpress.MSO;
using AddinExpress.XL;
using MSOffice = Microsoft.Office.Core;
using System.Linq;
using static System.Math;
using XlFileFormat = Microsoft.Office.Interop.Excel.XlFileFormat;

namespace SelteTra
{
    #region Class AddinModule
    /// <summary>
    /// Add-in Express Add-in Module class
    /// </summary>
    [GuidAttribute("F8612AC6-4CBB-45E0-89A1-BBAD85E69CB8"),
    ProgIdAttribute("SelteTraCOM.AddinModule")]
    public partial class AddinModule : ADXAddinModule
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Components are released only on the explicit Dispose(true) path, not from a
            // finalizer, where other managed objects may already be gone; the null check covers a
            // module whose designer never created a container.
            if (disposing && (components != null))
            {
                // Disposing the container also disposes every component the designer added to it.
                components.Dispose();
            }
            // The base call runs whether or not disposing is true, so ADXAddinModule always gets
            // to release its own resources after the container is handled.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Ribbon controls from here on are declared with no initializer, so each stays null until
        /// something assigns it.
        /// </summary>
        private AddinExpress.MSO.ADXRibbonTab ribbonTabGRC;
        private AddinExpress.MSO.ADXRibbonGroup ribbonGroupFile;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonSave;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonPrint;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonPreview;
        private AddinExpress.MSO.ADXRibbonGroup ribbonGroupEdit;
        private AddinExpress.MSO.ADXRibbonGroup ribbonGroupWorkMode;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonSelect;
        private AddinExpress.MSO.ADXRibbonGroup ribbonGroupEditAndDisplay;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonDeleteSelected;
        private AddinExpress.MSO.ADXRibbonGroup ribbonGroupClipboard;
        private AddinExpress.MSO.ADXRibbonGroup ribbonGroupFont;
        private AddinExpress.MSO.ADXRibbonGroup ribbonGroupProofing;
        private AddinExpress.MSO.ADXRibbonGroup ribbonGroupAbout;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonAbout;
        private AddinExpress.MSO.ADXRibbonTab ribbonTabInsert;
        private AddinExpress.MSO.ADXRibbonTab ribbonTabFormulas;
        private AddinExpress.MSO.ADXRibbonTab ribbonTabData;
        private AddinExpress.MSO.ADXRibbonTab ribbonTabReview;
        private AddinExpress.MSO.ADXRibbonTab ribbonTabDeveloper;
        private AddinExpress.MSO.ADXRibbonTab ribbonTabHelp;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonUndo;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonRedo;
        /// <summary>
        /// Component that delivers Excel application-level events to the module, as distinct from
        /// the per-worksheet handlers kept in worksheetEvents.
        /// </summary>
        private AddinExpress.MSO.ADXExcelAppEvents adxExcelAppEvents;
        private AddinExpress.MSO.ADXRibbonTab ribbonTabFile;
        private AddinExpress.MSO.ADXRibbonGroup ribbonGroupReport;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonFilter;
        private AddinExpress.MSO.ADXRibbonGroup ribbonGroupInfo;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonShowLinks;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonToggleColumn;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonOutline;
        private AddinExpress.MSO.ADXRibbonGroup ribbonGroupHeight;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonRowAutoFit;
        /// <summary>
        /// Declared as a menu, not a button, so it is a drop-down holding further controls.
        /// </summary>
        private AddinExpress.MSO.ADXRibbonMenu ribbonMenuStatus;
        private AddinExpress.MSO.ADXRibbonGroup adxRibbonGroup1;
        private AddinExpress.MSO.ADXRibbonGroup adxRibbonGroup2;
        private AddinExpress.MSO.ADXRibbonGroup adxRibbonGroup3;
        private AddinExpress.MSO.ADXRibbonGroup adxRibbonGroup4;
        private AddinExpress.MSO.ADXRibbonGroup adxRibbonGroup5;
        private AddinExpress.MSO.ADXRibbonSplitButton adxRibbonSplitButton1;
        private AddinExpress.MSO.ADXRibbonMenu adxRibbonMenu1;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton1;
        private AddinExpress.MSO.ADXRibbonSplitButton adxRibbonSplitButton2;
        private AddinExpress.MSO.ADXRibbonMenu adxRibbonMenu2;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton2;
        /// <summary>
        /// Despite the Button in its name, this field is a split button, which pairs a main action
        /// with an attached drop-down menu.
        /// </summary>
        private AddinExpress.MSO.ADXRibbonSplitButton ribbonButtonCopySelected;
        private AddinExpress.MSO.ADXRibbonMenu ribbonMenuAddItems;
        private AddinExpress.MSO.ADXRibbonButton ribbonMenuAddBelow;
        private AddinExpress.MSO.ADXRibbonButton ribbonMenuAddAbove;
        /// <summary>
        /// Declared as a menu, unlike most fields named ribbonButton, so it can hold the two check
        /// buttons that follow.
        /// </summary>
        private AddinExpress.MSO.ADXRibbonMenu ribbonButtonCheckUpdates;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonCheckRevisions;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonCheckAddinVersion;
        private AddinExpress.MSO.ADXRibbonSplitButton ribbonButtonGlobalReport;
        private AddinExpress.MSO.ADXRibbonMenu adxRibbonMenu3;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonLocalReport;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonLaunchApp;
        /// <summary>
        /// Context menu built from command bar controls rather than ribbon controls;
        /// addNewValidationButton below is a command bar button.
        /// </summary>
        private AddinExpress.MSO.ADXContextMenu cellContextMenu;
        private AddinExpress.MSO.ADXCommandBarButton addNewValidationButton;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonSaveAs;
        private AddinExpress.MSO.ADXRibbonSplitButton ribbonButtonReports;
        private AddinExpress.MSO.ADXRibbonMenu ribbonMenuReports;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonExport;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonImport;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonAddLink;
        /// <summary>
        /// Manager for Excel task panes; the collection item after it is one pane entry within it.
        /// </summary>
        private AddinExpress.XL.ADXExcelTaskPanesManager xlTaskPanesManager;
        private AddinExpress.XL.ADXExcelTaskPanesCollectionItem xlTaskPanesCollectionItem1;
        /// <summary>
        /// Second tab; the ribbonGroup and ribbonButton fields ending in 2 that follow carry the
        /// same names as the first tab's controls.
        /// </summary>
        private AddinExpress.MSO.ADXRibbonTab ribbonTabVRA;
        private AddinExpress.MSO.ADXRibbonGroup ribbonGroupEditAndDisplay2;
        private AddinExpress.MSO.ADXRibbonGroup ribbonGroupAbout2;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonAbout2;
        private AddinExpress.MSO.ADXRibbonSplitButton ribbonButtonAddCategoryItem;
        private AddinExpress.MSO.ADXRibbonMenu adxRibbonMenu5;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonDeleteCategory;
        private AddinExpress.MSO.ADXRibbonGroup ribbonGroupClipboard2;
        private AddinExpress.MSO.ADXRibbonGroup ribbonGroupFont2;
        private AddinExpress.MSO.ADXRibbonGroup ribbonGroupProofing2;
        /// <summary>
        /// The field name is spelled ribbont here and must be used exactly so.
        /// </summary>
        private AddinExpress.MSO.ADXRibbonSplitButton ribbontButtonAddCategory;
        private AddinExpress.MSO.ADXRibbonMenu adxRibbonMenu4;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonAddCategoryAbove;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonAddCategoryBelow;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonAddCategoryItemAbove;
        /// <summary>
        /// This field name starts with a capital R, unlike the other ribbon fields.
        /// </summary>
        private AddinExpress.MSO.ADXRibbonButton RibbonButtonAddCategoryItemBelow;
        private AddinExpress.MSO.ADXRibbonGroup ribbonGroupFile2;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonSave2;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonSaveAs2;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonPrint2;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonPrintPreview2;
        private AddinExpress.MSO.ADXRibbonGroup ribbonGroupEdit2;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonUndo2;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonRedo2;

        #region Add-in custom private data fields
        /// <summary>
        /// Created at construction so lookups and inserts never meet a null dictionary; a string
        /// key holds at most one Playbook_WorksheetEvents object, and adding a second entry under
        /// the same key with Add throws.
        /// </summary>
        private Dictionary<string, Playbook_WorksheetEvents> worksheetEvents = new Dictionary<string, Playbook_WorksheetEvents>();
        /// <summary>
        /// Null until assigned.
        /// </summary>
        private IRibbonUI SelteTraRibbon;
        private Calendar calendar;
        private DeferredTimer showCalendarTimer;
        private AsyncDispatcher asyncDispatcher;
        /// <summary>
        /// Created empty at construction; the field name is spelled reporstList and must be
        /// referenced exactly so.
        /// </summary>
        private List<ReportItem> reporstList = new List<ReportItem>();  // list of available reports
        /// <summary>
        /// Both ignore flags default to false, so close and save events are not skipped until one
        /// is set.
        /// </summary>
        private bool ignoreCloseEvent;    // ignore next Workbook_BeforeClose() event
        private bool ignoreSaveEvent;    // ignore next Workbook_BeforeSave() event
        /// <summary>
        /// Stays null until an update check assigns it, so code reading it needs a null check.
        /// </summary>
        private CheckForUpdates updates = null;
        /// <summary>
        /// Null until assigned.
        /// </summary>
        private MessageInfo progress; // for threaded checking for latest versions of addin and revision
        /// <summary>
        /// limitedVersion, updatedRevisionID and updatedWorkbook all start as null, which is the
        /// state before any update callback has passed a value.
        /// </summary>
        private string limitedVersion;   // addin name of limited version (passed from RequestAddinUpdate() callback)
        private string updatedRevisionID;   // revision ID of available update (passed from RequestRevisionUpdate() callback)
        private string updatedWorkbook;   // workbook name of available update (passed from RequestRevisionUpdate() callback)
        /// <summary>
        /// Defaults to false.
        /// </summary>
        private bool rangeUpdating;  // used to stop recursion in OnSheetSelectionChanged()
        /// <summary>
        /// Starts as null, so no earlier sheet name is recorded before the first assignment.
        /// </summary>
        private string lastSheetName;  // used so I can see if we're moving into one or out of one
        #endregion

    }
    #endregion

}
