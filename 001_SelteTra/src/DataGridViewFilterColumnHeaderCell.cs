/*
 * A header cell whose corner button opens a drop-down FilterPanel listing the column's distinct
 * values. Choosing values builds a filter expression in Filter, whose setter tells the
 * DataGridViewEx to recombine all columns. The button exists only after SetFilterState with a
 * state other than Hidden, since the constructor does not assign Button. While the drop-down is
 * open the grid window is disabled and re-enabled when it closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SelteTra
{
    public class DataGridViewFilterColumnHeaderCell : DataGridViewColumnHeaderCellEx
    {
        private GridViewFilterCorner filterbox;
        private ToolStripDropDown dropPopup;
        private FilterPanel filterControl;

        private string filter;
        /// <summary>
        /// The setter acts only on a real change: it makes the grid rebuild the combined filter and
        /// switches the corner button's filtered look.
        /// </summary>
        public string Filter
        {
            get { return filter; }
            private set
            {
                if (filter != value)
                {
                    filter = value;
                    var dgv = DataGridView as DataGridViewEx;
                    if (dgv != null)
                    {
                        dgv.OnFilterChanged(ColumnIndex, filter);
                    }
                    if (filterbox != null)
                    {
                        filterbox.FilterOn = !string.IsNullOrEmpty(filter);
                    }
                }
            }
        }

        private List<FilterItem> filterItems;
        /// <summary>
        /// Built on first read and cached until ResetFilter, so values added to the grid later are
        /// not listed before a reset.
        /// </summary>
        internal List<FilterItem> FilterItems
        {
            get
            {
                if (filterItems == null) filterItems = getFilterItems();
                return filterItems;
            }
        }

        public DataGridViewFilterColumnHeaderCell()
        {
            filterbox = new GridViewFilterCorner();
            // During SetFilterState raiseEvent is false, so the state changes made there do not
            // each invalidate the header.
            filterbox.ViewStateChanged = cb =>
            {
                if (raiseEvent)
                {
                    if (DataGridView != null)
                    {
                        DataGridView.InvalidateCell(ColumnIndex, -1);
                    }
                }
            };
            filterbox.Click = btn =>
            {
                showPopup();
            };
        }

        protected override void OnDataGridViewChanged()
        {
            base.OnDataGridViewChanged();
        }

        private bool raiseEvent = true;

        /// <summary>
        /// Hidden sets Button to null, so the base cell neither hit-tests nor paints a button;
        /// otherwise the corner is attached and setClientRect places it for the current cell.
        /// </summary>
        internal void SetFilterState(FilterState state, bool raiseEvent = false)
        {
            try
            {
                this.raiseEvent = raiseEvent;
                Button = state == FilterState.Hidden ? null : filterbox;
                if (filterbox != null)
                {
                    filterbox.FilterOn = state == FilterState.Filtered;
                }
                setClientRect();
            }
            finally
            {
                this.raiseEvent = true;
            }
        }

        /// <summary>
        /// Writes the backing fields directly, which skips the Filter setter and its notifications.
        /// </summary>
        internal void ResetFilter()
        {
            this.filterItems = null;
            this.filter = null;
        }

        /// <summary>
        /// Keying a SortedList by each value's text drops duplicates and sorts them; null cells are
        /// skipped. Example: values "b", "a", "b" yield items "a" and "b".
        /// </summary>
        private List<FilterItem> getFilterItems()
        {
            var rows = DataGridView.Rows;
            if (rows != null)
            {
                var values = new SortedList<string, string>();
                foreach (DataGridViewRow row in rows)
                {
                    var value = row.Cells[ColumnIndex]?.Value;
                    if (value != null)
                    {
                        values[value.ToString()] = value.ToString();
                    }
                }
                if (values != null)
                {
                    return values.Select(s => new FilterItem { Value = s.Value }).ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// Any open drop-down is closed first; the panel and drop-down are created once and reused
        /// on later openings.
        /// </summary>
        private void showPopup()
        {
            closePopup();

            if (filterControl == null)
            {
                filterControl = new FilterPanel();
                filterControl.ClearClick += on_ClearFilterClick;
                filterControl.SelectionChanged += on_FilterControl_SelectionChanged;
            }

            if (dropPopup == null)
            {
                dropPopup = new ToolStripDropDown();
                // No child of the window: it goes with the grid, or Mono's finalizer fails on it at exit.
                DataGridView.Disposed += (sender, e) => dropPopup.Dispose();
                // hide margins and paddings
                dropPopup.Margin = Padding.Empty;
                dropPopup.Padding = Padding.Empty;
                dropPopup.DropShadowEnabled = true;
                dropPopup.Opened += on_Popup_Opened;
                dropPopup.Closed += on_Popup_Closed;
                dropPopup.AutoClose = true;
                var controlHost = new ToolStripControlHost(filterControl);
                controlHost.Margin = Padding.Empty;
                controlHost.Padding = Padding.Empty;
                controlHost.AutoSize = false;
                controlHost.Size = filterControl.Size;
                dropPopup.Items.Add(controlHost);
            }

            // The drop-down is shown in grid client coordinates, just below the header near its
            // right edge, with offsets scaled to the window's DPI.
            var cellRect = DataGridView.GetCellDisplayRectangle(ColumnIndex, -1, false);
            var dpi = DPIAwareAPI.GetDpiForWindow(DataGridView.Handle); // DPI

            dropPopup.Show(DataGridView,
                new Point(cellRect.Right - Utils.GetDPISize(16, dpi), cellRect.Height + Utils.GetDPISize(3, dpi)));
        }

        private void on_FilterControl_SelectionChanged(object sender, List<string> items)
        {
            if (items != null && items.Count > 0)
            {
                var colname = OwningColumn.Name;
                // Example: column "City" with "O'Hare" and "Rome" selected gives "City='O''Hare'
                // or City='Rome'", single quotes doubled; an empty selection clears the filter.
                Filter = string.Join(" or ", items.Select(s => string.Format("{0}='{1}'", colname, s == null ? s : s.Replace("'", "''"))));
            }
            else Filter = null;
        }

        /// <summary>
        /// Clearing only closes the drop-down here; any filter change comes through
        /// SelectionChanged.
        /// </summary>
        private void on_ClearFilterClick(object sender, EventArgs e)
        {
            closePopup();
        }

        private void closePopup()
        {
            if (dropPopup != null)
                dropPopup.Close();
        }

        private void on_CheckedChanged()
        {
            if (raiseEvent)
            {
                if (DataGridView is DataGridViewEx)
                {
                    (DataGridView as DataGridViewEx).OnColumnHeaderCheckedChanged(this);
                }
            }
        }

        /// <summary>
        /// Items are handed to the panel on each opening; the grid window is disabled so it takes
        /// no input while the drop-down is up, and on_Popup_Closed enables it again.
        /// </summary>
        private void on_Popup_Opened(object sender, EventArgs e)
        {
            if (filterControl != null) filterControl.Items = FilterItems;
            WinAPI.EnableWindow(this.DataGridView.Handle, false);
        }

        private void on_Popup_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            WinAPI.EnableWindow(this.DataGridView.Handle, true);
        }
    }
}
