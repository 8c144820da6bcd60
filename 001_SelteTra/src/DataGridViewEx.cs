/*
 * A grid that joins per-column filter expressions from its DataGridViewFilterColumnHeaderCell
 * headers into one string passed through UpdateFilter, and relays header checkbox changes through
 * ColumnHeaderCheckedChanged. Header cells call back into OnFilterChanged and
 * OnColumnHeaderCheckedChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SelteTra
{
    public class DataGridViewEx : DataGridView
    {

        public DataGridViewEx()
        {
        }

        public event EventHandler ColumnHeaderCheckedChanged; // filter
        public event Action<object, string> UpdateFilter; // filter

        private bool enableFilter=false; // filter
        /// <summary>
        /// Toggling shows or hides every filter header's corner button: Hidden when off, otherwise
        /// Filtered if the cell already holds a filter and Available if not. Cells are updated
        /// without their own repaints, then one combined UpdateFilter and one Invalidate follow.
        /// </summary>
        public bool EnableFilter // filter
        {
            get { return enableFilter; }
            set
            {
                if (enableFilter != value)
                {
                    enableFilter = value;
                    foreach (var c in this.Columns)
                    {
                        var cell = ((DataGridViewColumn)c).HeaderCell as DataGridViewFilterColumnHeaderCell;
                        if (cell != null)
                        {
                            var state = enableFilter ? (string.IsNullOrEmpty(cell.Filter) ? FilterState.Available : FilterState.Filtered) : FilterState.Hidden;
                            cell.SetFilterState(state, false);
                        }
                    }
                    OnFilterChanged(-1, null);
                    this.Invalidate(false);
                }
            }
        }

        /// <summary>
        /// Clears each cell's stored filter and cached items directly, so neither UpdateFilter nor
        /// the corner button's filtered look is changed here.
        /// </summary>
        public void ResetFilter()
        {
            foreach (var c in this.Columns)
            {
                var cell = ((DataGridViewColumn)c).HeaderCell as DataGridViewFilterColumnHeaderCell;
                if (cell != null)
                {
                    cell.ResetFilter();
                }
            }
            this.Invalidate(false);
        }

        /// <summary>
        /// The arguments are not read: the whole expression is rebuilt from every column. Example:
        /// filters "A='x'" and "B='y' or B='z'" give "(A='x') and (B='y' or B='z')"; no filters
        /// give an empty string, and a disabled filter sends null.
        /// </summary>
        internal void OnFilterChanged(int columnIndex, string filter)
        {
            if (UpdateFilter != null)
            {
                if (EnableFilter)
                {
                    var filters = new List<string>();
                    foreach (var c in this.Columns)
                    {
                        var cell = ((DataGridViewColumn)c).HeaderCell as DataGridViewFilterColumnHeaderCell;
                        if (cell != null && !string.IsNullOrEmpty(cell.Filter))
                        {
                            filters.Add(cell.Filter);
                        }
                    }
                    UpdateFilter(this, string.Join(" and ", filters.Select(f => string.Format("({0})", f))));
                }
                else UpdateFilter(this, null);
            }
        }

        /// <summary>
        /// The header cell is passed as sender and the event args are null.
        /// </summary>
        internal void OnColumnHeaderCheckedChanged(DataGridViewColumnHeaderCell cell)
        {
            if (ColumnHeaderCheckedChanged != null)
                ColumnHeaderCheckedChanged(cell, null);
        }

    }
}
