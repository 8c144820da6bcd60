/*
 * An Excel task pane that lists documents linked to rows of the host workbook and tracks the
 * active sheet row. Show lets the pane appear, and while it is visible the pane listens to the
 * module's sheet events and its LinksManager's load, delete and new-entry events. Hiding the pane
 * removes these handlers. In "show all" mode every link is listed and the active row's items are
 * selected; otherwise the list is filtered to the active row. The list and the sheet selection
 * drive each other through ActiveRow.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

using AddinExpress.XL;

using SelteTra.Dialogs;

using Microsoft.Office.Interop.Excel;

namespace SelteTra
{
    /// <summary>
    /// Represents the XL Task Pane of Add-in Express Add-in Module.
    /// </summary>
    public partial class XlTaskPane : ADXExcelTaskPane
    {
        /// <summary>
        /// Gate read by OnBeforeTaskPaneShow; it is true only during Show, so the pane becomes
        /// visible only through that method.
        /// </summary>
        bool visibility;
        LinksManager linksManager;
        /// <summary>
        /// Zero or negative means unknown; the ActiveRow getter then asks the module for the
        /// current row.
        /// </summary>
        int activeRow;
        AddinModule module = AddinModule.CurrentInstance;

        public int ActiveRow
        {
            get
            {
                // Lazy fetch, so a row of 0 or below is treated as not yet read and queried from
                // the host window.
                if (activeRow <= 0)
                {
                    activeRow = module.GetActiveRow(HostHandle);
                }
                return activeRow;
            }
            set
            {
                // An unchanged row does nothing, so repeated selection events in the same row do
                // not refresh the list.
                if (activeRow != value)
                {
                    activeRow = value;
                    if (ShowAll)
                    {
                        linkedDocs.SelectItemsByRow(activeRow);
                    }
                    else
                    {
                        RefreshItems(activeRow);
                    }
                }
            }
        }

        internal bool ShowAll
        {
            get
            {
                // Counts as "show all" until the list control and its checkbox exist.
                if (linkedDocs == null || linkedDocs.cbShowAll == null) return true;
                return linkedDocs.cbShowAll.Checked;
            }
        }

        public XlTaskPane()
        {
            InitializeComponent();
            // The list control gets the pane's DPI, link opening and deletion through delegates;
            // opening does nothing while no LinksManager is attached.
            this.linkedDocs.GetDPI = () => DPI;
            this.linkedDocs.OpenLink = (DocumentListboxItem item) => linksManager?.OpenDocument(item.LinkFile);
            this.linkedDocs.DeleteItems = DeleteItems;
            this.linkedDocs.ShowAllChecked += OnShowAllChecked;
            this.linkedDocs.ListSelectionChanged += OnListSelectionChanged;
        }

        private void OnListSelectionChanged(LinkedDocs sender, DocumentListboxItem selectedItem)
        {
            if (ShowAll)
            {
                module.SelectRow(selectedItem.TargetRow, HostHandle);
                // The field is written directly, not ActiveRow, so the setter does not reselect
                // list items while the user is changing the list selection.
                activeRow = selectedItem.TargetRow;
            }
        }

        private void OnShowAllChecked(LinkedDocs sender, bool checkState)
        {
            // Reapplies the filter for the new mode first; in "show all" mode it then also selects
            // the active row's items.
            RefreshItems(ActiveRow);
            if (checkState)
            {
                linkedDocs.SelectItemsByRow(ActiveRow);
            }
        }

        private void InitItems(List<LinkedRow> linkRows)
        {
            // Rebuilds the whole list from the given rows; null gives an empty list, and the
            // filter and selection are then applied again.
            linkedDocs.Items.Clear();
            if (linkRows != null)
            {
                linkRows.ForEach((LinkedRow linkRow) => linkedDocs.Items.Add(new DocumentListboxItem(linkedDocs.listBox, linkRow)));
            }
            RefreshItems(ActiveRow);
            if (ShowAll)
            {
                linkedDocs.SelectItemsByRow(ActiveRow);
            }
        }

        /// <summary>
        /// Copies new target rows onto items with the same Index and returns true if any changed.
        /// Rows with no matching item are skipped, and an empty list returns false.
        /// </summary>
        private bool UpdateItems(List<LinkedRow> linkRows)
        {
            bool result = false;
            linkRows.ForEach((LinkedRow link) =>
            {
                var found = linkedDocs.Items.Find((item) => item.Index == link.Index);
                if (found != null)
                {
                    if (found.TargetRow != link.Row)
                    {
                        found.TargetRow = link.Row;
                        result = true;
                    }
                }
            });
            return result;
        }

        private void RefreshItems(int row)
        {
            if (ShowAll)
            {
                // A null filter lists every item.
                linkedDocs.ShowFiltered(null);
            }
            else
            {
                linkedDocs.ShowFiltered((DocumentListboxItem item) => item.TargetRow == row);
            }
        }

        private void DeleteItems(List<LinkedRow> links)
        {
            // Deletion goes ahead only after the user confirms. The Delete button is disabled
            // first, and each workbook the manager reports is saved asynchronously; the list is
            // rebuilt later by OnLinksManagerDeleteComplete.
            if (module.ShowWarning("Remove documents.", "All selected links will be deleted permanently.\r\nAre you sure you want to continue?") == DialogResult.OK)
            {
                linkedDocs.btnDelete.Enabled = false;
                linksManager.DeleteLinkedRows(links, (_Workbook wb) =>
                {
                    module.SaveWorkbookAsync(wb, false, 50);
                });
            }
        }

        private void OnBeforeTaskPaneShow(object sender, ADXBeforeTaskPaneShowEventArgs e)
        {
            // Hides the pane unless the show request comes from Show.
            this.Visible = visibility;
        }

        private void OnAfterTaskPaneShow(object sender, ADXAfterTaskPaneShowEventArgs e)
        {
            // A pane without a LinksManager for its host window attaches no handlers and stays
            // empty.
            linksManager = module.GetLinksManager(HostHandle);
            if (linksManager != null)
            {
                module.SheetSelectionChange += OnSheetSelectionChange;
                module.SheetChange += OnSheetChange;
                linksManager.LoadComplete += OnLinksManagerLoadComplete;
                linksManager.DeleteComplete += OnLinksManagerDeleteComplete;
                linksManager.NewEntry += OnLinksManagerNewEntry;
                // Entries that are not loaded yet are loaded first, and the list is filled in
                // OnLinksManagerLoadComplete; entries already loaded fill the list at once.
                if (linksManager.Entries == null)
                {
                    linksManager.LoadInfo();
                }
                else
                {
                    InitItems(linksManager.GetLinkedRows());
                }
            }
        }

        private void OnSheetChange(string sheetName)
        {
            // Only edits on the "Assessment" sheet can move linked rows, so other sheets are
            // ignored.
            if (linksManager != null && sheetName == "Assessment")
            {
                if (UpdateItems(linksManager.GetLinkedRows()))
                {
                    if (ShowAll)
                    {
                        linkedDocs.SelectItemsByRow(ActiveRow);
                    }
                    else
                    {
                        RefreshItems(ActiveRow);
                    }
                }
            }
        }

        private void OnSheetSelectionChange(string cellAddress)
        {
            ExcelHelper.ParseAddress(cellAddress, (wbName, sheetName, address) =>
            {
                // Selections in other workbooks are ignored, so only this pane's workbook moves
                // its active row.
                if (wbName == linksManager.WorkbookShortName)
                {
                    ExcelHelper.ParseReference(address, (col1, row1, _, _1) =>
                    {
                        // Goes through the setter, so the list is filtered or reselected for the
                        // new row.
                        ActiveRow = row1;
                    });
                }
            });
        }

        private void OnLinksManagerNewEntry(LinksManager manager, LinkFile link, int row)
        {
            // A link already listed for the same row is not added again; the same link on another
            // row is a separate item.
            var itm = linkedDocs.Items.Find((DocumentListboxItem item) => item.LinkFile.Id == link.Id && item.TargetRow == row);
            if (itm == null)
            {
                // The new item's index is one past the current count; with 3 items it gets index
                // 4.
                linkedDocs.Items.Add(new DocumentListboxItem(linkedDocs.listBox, new LinkedRow(linkedDocs.Items.Count + 1, row, link.Id, link)));
                RefreshItems(ActiveRow);
                if (ShowAll)
                {
                    linkedDocs.SelectItemsByRow(ActiveRow);
                }
            }
        }

        private void OnLinksManagerLoadComplete(LinksManager manager, LinkFile entry)
        {
            InitItems(manager.GetLinkedRows());
        }

        private void OnLinksManagerDeleteComplete(LinksManager manager)
        {
            InitItems(manager.GetLinkedRows());
        }

        private void OnAfterTaskPaneHide(object sender, ADXAfterTaskPaneHideEventArgs e)
        {
            if (linksManager != null)
            {
                // Resets the manager and undoes every subscription made in OnAfterTaskPaneShow, so
                // a hidden pane gets no sheet or link events.
                linksManager.Reset();
                module.SheetSelectionChange -= OnSheetSelectionChange;
                module.SheetChange -= OnSheetChange;
                linksManager.LoadComplete -= OnLinksManagerLoadComplete;
                linksManager.DeleteComplete -= OnLinksManagerDeleteComplete;
                linksManager.NewEntry -= OnLinksManagerNewEntry;
                linksManager = null;
            }
        }

        internal bool CheckHost(IntPtr wnd)
        {
            // Tells whether this pane belongs to the given Excel window handle.
            return wnd == HostHandle;
        }

        public new void Show()
        {
            visibility = true;
            base.Show();
            // The flag stays true only while base.Show runs, so later show requests from elsewhere
            // are blocked by OnBeforeTaskPaneShow.
            visibility = false;
        }

        protected override void OnADXDPIChanged(int dpi, float dpiFactor)
        {
            // The base class handles the DPI change first, then this pane's controls are rescaled
            // and the list control gets the new DPI.
            base.OnADXDPIChanged(dpi, dpiFactor);
            Utils.UpdateDPI(this, dpi, dpiFactor);
            linkedDocs.DoDPIChanged(dpi);
        }

        /// <summary>
        /// Gets the type of the container control associated with the user control.
        /// </summary>
        protected override Type GetContainerControlType()
        {
            // Hosts the pane in XLCustomTaskpane, which sets the DPI-scaled right padding and
            // drawing.
            return typeof(XLCustomTaskpane);
        }

        private void OnLoad(object sender, EventArgs e)
        {
            // The Add button is wired here on load, not in the designer.
            this.linkedDocs.btnAdd.Click += new System.EventHandler(this.OnButtonAddClick);
        }

        private void OnButtonAddClick(object sender, EventArgs e)
        {
            // Only the "already linked" result is reported to the user; any other result code
            // shows nothing here.
            if (module.AddLink(HostHandle) == LinksManager.ErrorCode.AlreadyLinked)
            {
                module.ShowMessage("Documentary Evidence", "The document has already been added to this line.");
            }
        }
    }
}
