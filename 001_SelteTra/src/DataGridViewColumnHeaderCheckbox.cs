/*
 * A header cell showing a tri-state checkbox. Clicks toggle it through GridViewCheckbox; every
 * state change repaints the header, and unless suppressed by SetCheckedState it is reported
 * through DataGridViewEx.ColumnHeaderCheckedChanged.
 */
using System.Windows.Forms;

namespace SelteTra
{
    public class DataGridViewColumnHeaderCheckbox : DataGridViewColumnHeaderCellEx
    {
        private GridViewCheckbox checkbox;

        /// <summary>
        /// Falls back to Indeterminate when there is no checkbox.
        /// </summary>
        public CheckState CheckedState
        {
            get
            {
                if (checkbox == null)
                    return CheckState.Indeterminate;
                else return checkbox.CheckedState;
            }
        }

        public DataGridViewColumnHeaderCheckbox()
        {
            checkbox = new GridViewCheckbox();
            checkbox.ViewStateChanged = cb =>
            {
                if (DataGridView != null)
                    DataGridView.InvalidateCell(ColumnIndex, -1);
            };
            checkbox.CheckedCanged = cb =>
            {
                OnCheckedChanged();
            };
            Button = checkbox;
        }

        private bool raiseEvent = true;

        /// <summary>
        /// raiseEvent defaults to false so code setting the state does not trigger the grid event;
        /// the finally block restores true even if the setter throws, so later user clicks still
        /// report.
        /// </summary>
        public void SetCheckedState(CheckState state, bool raiseEvent = false)
        {
            try
            {
                this.raiseEvent = raiseEvent;
                if (Button is GridViewCheckbox)
                    (Button as GridViewCheckbox).CheckedState = state;
            }
            finally
            {
                this.raiseEvent = true;
            }
        }

        private void OnCheckedChanged()
        {
            if (raiseEvent)
            {
                if (DataGridView is DataGridViewEx)
                {
                    (DataGridView as DataGridViewEx).OnColumnHeaderCheckedChanged(this);
                }
            }
        }
    }
}
