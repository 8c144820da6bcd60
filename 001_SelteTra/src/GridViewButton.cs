/*
 * Lightweight buttons that are not controls and are drawn inside header cells. The hosting header
 * cell's mouse handlers set ViewState; a change from pressed to focused raises Click, and every
 * state change raises ViewStateChanged so the owner can repaint. GridViewCheckbox centres a square
 * that toggles on click, and GridViewFilterCorner sits at the right edge and shows a filtered
 * look. Each subclass sizes itself in UpdateBounds and draws images from DpiImages for the given
 * DPI.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelteTra
{
    public class GridViewButton
    {
        public Action<GridViewButton> ViewStateChanged;
        public Action<GridViewButton> Click;

        /// <summary>
        /// Bounds is in grid coordinates and used for drawing; ClientRectangle is relative to the
        /// cell and used for hit tests.
        /// </summary>
        public Rectangle Bounds { get; protected set; }
        public Rectangle ClientRectangle { get; protected set; }

        protected ControlState viewState = ControlState.isUp;

        /// <summary>
        /// Click fires before the new state is stored or announced, so handlers still see
        /// isPressed; only pressed to focused clicks, while pressed to up cancels.
        /// </summary>
        internal ControlState ViewState
        {
            get { return viewState; }
            set
            {
                if (viewState != value)
                {
                    if (viewState == ControlState.isPressed && value == ControlState.isFocused)
                    {
                        OnClick();
                    }
                    viewState = value;
                    OnViewStateChanged();
                }
            }
        }

        protected virtual void OnClick()
        {
            if (Click != null) Click(this);
        }

        protected virtual void OnViewStateChanged()
        {
            if (ViewStateChanged != null) ViewStateChanged(this);
        }

        /// <summary>
        /// The base keeps empty rectangles, so a plain GridViewButton is never hit and draws
        /// nothing.
        /// </summary>
        internal virtual void UpdateBounds(Rectangle cellBounds, int dpi)
        {
        }

        public virtual void Draw(Graphics graphics, int dpi)
        {
        }
    }

    public class GridViewCheckbox : GridViewButton
    {
        /// <summary>
        /// Raised before ViewStateChanged, so listeners react before the repaint request.
        /// </summary>
        public Action<GridViewCheckbox> CheckedCanged;

        private CheckState checkedState = CheckState.Unchecked;
        public CheckState CheckedState
        {
            get { return checkedState; }
            set
            {
                if (checkedState != value)
                {
                    checkedState = value;
                    if (CheckedCanged != null) CheckedCanged(this);
                    OnViewStateChanged();
                }
            }
        }

        private int sideSize = 13;

        public GridViewCheckbox()
        {
            Bounds = new Rectangle(0, 0, sideSize, sideSize);
        }

        /// <summary>
        /// Checked goes to Unchecked, Unchecked to Checked, Indeterminate to Unchecked; a click
        /// never yields Indeterminate.
        /// </summary>
        protected override void OnClick()
        {
            switch (checkedState)
            {
                case CheckState.Checked:
                    CheckedState = CheckState.Unchecked;
                    break;
                case CheckState.Unchecked:
                    CheckedState = CheckState.Checked;
                    break;
                case CheckState.Indeterminate:
                    CheckedState = CheckState.Unchecked;
                    break;
            }
        }

        /// <summary>
        /// Centres a DPI-scaled square. Example: cell 100×24 with scaled size 13 gives client
        /// offset ((100-13)/2, (24-13)/2) = (43, 5), and Bounds adds the cell's Left and Top.
        /// </summary>
        internal override void UpdateBounds(Rectangle cellBounds, int dpi) // DPI
        {
            int size = Utils.GetDPISize(sideSize, dpi); // DPI
            var sz = cellBounds.Size;
            this.Bounds = new Rectangle(
                cellBounds.Left + (sz.Width - size) / 2,
                cellBounds.Top + (sz.Height - size) / 2, size, size);
            this.ClientRectangle = new Rectangle((sz.Width - size) / 2,
                (sz.Height - size) / 2, size, size);
        }

        /// <summary>
        /// The frame (image 0, by view state) is always drawn; a check (1) or indeterminate mark
        /// (2) is overlaid at the same spot, and Unchecked draws only the frame.
        /// </summary>
        public override void Draw(Graphics graphics, int dpi)
        {
            var sz = DpiImages.CheckBox.GetImageRect(0, ViewState, dpi);
            var bitmap = DpiImages.CheckBox.GetImage(dpi);

            graphics.DrawImage(bitmap, Bounds.Left, Bounds.Top, sz, GraphicsUnit.Pixel);

            var r = Rectangle.Empty;
            switch (CheckedState)
            {
                case CheckState.Checked:
                    r = DpiImages.CheckBox.GetImageRect(1, ViewState, dpi);
                    break;
                case CheckState.Indeterminate:
                    r = DpiImages.CheckBox.GetImageRect(2, ViewState, dpi);
                    break;
            }

            if (!r.IsEmpty)
                graphics.DrawImage(bitmap, Bounds.Left, Bounds.Top, r, GraphicsUnit.Pixel);
        }
    }
}

namespace SelteTra
{
    /// <summary>
    /// Filter drop-down button in the right corner of a header cell; FilterOn shows the filtered
    /// look.
    /// </summary>
    public class GridViewFilterCorner : GridViewButton
    {
        private bool filterOn;
        public bool FilterOn
        {
            get { return filterOn; }
            set
            {
                if (filterOn != value)
                {
                    filterOn = value;
                    OnViewStateChanged();
                }
            }
        }

        /// <summary>
        /// Right-aligned with a scaled margin and vertically centred, sized from the unpressed
        /// plain image. Example: cell width 120, image width 16, margin 3 gives left 101.
        /// </summary>
        internal override void UpdateBounds(Rectangle cellBounds, int dpi)
        {
            var r = DpiImages.FilterBox.GetImageRect(0, ControlState.isUp, dpi);
            int margin = Utils.GetDPISize(3, dpi);
            int left = cellBounds.Width - r.Width - margin;
            int top = (cellBounds.Height - r.Height) / 2;
            this.Bounds = new Rectangle(cellBounds.Left + left, cellBounds.Top + top, r.Width, r.Height);
            this.ClientRectangle = new Rectangle(left, top, r.Width, r.Height);
        }

        public override void Draw(Graphics graphics, int dpi)
        {
            // Image 1 is the filtered look and image 0 the plain one, each chosen for the current
            // view state.
            var r = DpiImages.FilterBox.GetImageRect(FilterOn ? 1 : 0, ViewState, dpi);
            graphics.DrawImage(DpiImages.FilterBox.GetImage(dpi), Bounds.Left, Bounds.Top, r, GraphicsUnit.Pixel);
        }
    }
}
