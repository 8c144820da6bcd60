/*
 * A column header cell that can host one GridViewButton painted over the normal header. Its mouse
 * handlers move the button's ViewState between up, focused and pressed; GridViewButton turns a
 * press released inside into a Click. When the cell joins a grid it takes that window's DPI (or
 * waits for the handle) and listens to ColumnWidthChanged, so setClientRect can keep the button's
 * bounds aligned with the header. Subclasses assign Button.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SelteTra
{
    public class DataGridViewColumnHeaderCellEx : DataGridViewColumnHeaderCell
    {
        /// <summary>
        /// Set only after base disposal; the width handler and Paint check it so a disposed cell
        /// neither recomputes bounds nor draws.
        /// </summary>
        protected bool disposed = false;

        public GridViewButton Button { get; set; }

        #region DPI awareness

        /// <summary>
        /// Starts at 96, is replaced by the system DPI in the constructor, then by the grid
        /// window's own DPI once its handle exists.
        /// </summary>
        protected int dpi = 96; // DPI value

        #endregion

        /// <summary>
        /// The grid whose column widths the cell follows.
        /// </summary>
        private DataGridView widthSource;

        public DataGridViewColumnHeaderCellEx()
        {
            dpi = DPIAwareAPI.GetDpiForSystem();  // system DPI
        }

        /// <summary>
        /// x and y are relative to the cell, because they are tested against ClientRectangle rather
        /// than Bounds.
        /// </summary>
        public object HitTest(int x, int y)
        {
            if (Button != null)
            {
                if (Button.ClientRectangle.Contains(x, y))
                    return Button;
            }
            return null;
        }

        /// <summary>
        /// Row index -1 asks the grid for the header cell's rectangle; without a grid or button
        /// nothing is updated.
        /// </summary>
        protected void setClientRect()
        {
            if (DataGridView == null) return;
            if (Button != null)
            {
                Button.UpdateBounds(
                    DataGridView.GetCellDisplayRectangle(ColumnIndex, -1, false), dpi);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            disposed = true;
        }

        protected override void OnLeave(int rowIndex, bool throughMouseClick)
        {
            base.OnLeave(rowIndex, throughMouseClick);
            if (Button != null)
                Button.ViewState = ControlState.isUp;
        }

        protected override void OnMouseLeave(int rowIndex)
        {
            base.OnMouseLeave(rowIndex);
            if (Button != null)
                Button.ViewState = ControlState.isUp;
        }

        /// <summary>
        /// Hover tracking runs only while no mouse button is held, so dragging does not overwrite a
        /// pressed state.
        /// </summary>
        protected override void OnMouseMove(DataGridViewCellMouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == MouseButtons.None)
            {
                if (Button != null)
                    Button.ViewState = Button.ClientRectangle.Contains(e.Location)
                        ? ControlState.isFocused : ControlState.isUp;
            }
        }

        /// <summary>
        /// A press counts for the button only if the pointer was already hovering it; the base
        /// handler is then skipped, so the grid does not also react to that press.
        /// </summary>
        protected override void OnMouseDown(DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left &&
                Button != null && Button.ViewState == ControlState.isFocused)
            {
                Button.ViewState = ControlState.isPressed;
            }
            else base.OnMouseDown(e);
        }

        /// <summary>
        /// Releasing inside the button sets focused, which turns a pressed button into a Click, and
        /// the grid's own mouse-up is skipped; releasing outside cancels the press without a click.
        /// </summary>
        protected override void OnMouseUp(DataGridViewCellMouseEventArgs e)
        {
            if (Button != null)
            {
                if (Button.ClientRectangle.Contains(e.Location))
                {
                    Button.ViewState = ControlState.isFocused;
                    return;
                }
                Button.ViewState = ControlState.isUp;
            }
            base.OnMouseUp(e);
        }

        protected override void OnDataGridViewChanged()
        {
            base.OnDataGridViewChanged();
            // The old grid's handler is removed before switching, so a cell moved between grids
            // does not keep updating from the previous one.
            if (widthSource != null) widthSource.ColumnWidthChanged -= on_DataGridViewColumnWidthChanged;
            widthSource = DataGridView;
            if (DataGridView != null)
            {
                if (DataGridView.IsHandleCreated)
                {
                    dpi = DPIAwareAPI.GetDpiForWindow(DataGridView.Handle); // DPI
                }
                else
                {
                    // Without a handle the window DPI cannot be read yet;
                    // on_DataGridViewHandleCreated reads it later and unsubscribes itself.
                    DataGridView.HandleCreated += on_DataGridViewHandleCreated; // DPI
                }
                setClientRect();
                // The previous grid's subscription was dropped above, so only this grid is followed.
                DataGridView.ColumnWidthChanged += on_DataGridViewColumnWidthChanged;
            }
        }

        /// <summary>
        /// Any column's width change triggers this, since widening an earlier column also shifts
        /// where this header is displayed.
        /// </summary>
        private void on_DataGridViewColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            if (!disposed) setClientRect();
        }

        private void on_DataGridViewHandleCreated(object sender, System.EventArgs e) // DPI
        {
            dpi = DPIAwareAPI.GetDpiForWindow(DataGridView.Handle);
            DataGridView.HandleCreated -= on_DataGridViewHandleCreated;
        }

        /// <summary>
        /// The base header is painted first so the button image lands on top of it.
        /// </summary>
        protected override void Paint(Graphics graphics, Rectangle clipBounds,
            Rectangle cellBounds, int rowIndex, DataGridViewElementStates dataGridViewElementState,
            object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle,
            DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            if (disposed) return;
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value,
                formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
            if (Button != null)
                Button.Draw(graphics, dpi);
        }
    }
}
