using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelteTra
{
    /// <summary>
    /// A part of a list item that reacts to the mouse on its own (such as a button drawn in it).
    /// </summary>
    public class StateElement
    {
        public Rectangle Bounds { get; set; }
        public ControlState State { get; set; }
    }
}

namespace SelteTra.Dialogs
{
    /// <summary>
    /// Owner-drawn list box whose items (IListboxItem) draw themselves at the list's DPI; the item
    /// under the mouse is highlighted.
    /// </summary>
    class CustomListBox : ListBox
    {
        private IListboxItem highlighted;

        public int DPI { get; set; } = 96;

        public void ResetHighlight()
        {
            if (highlighted != null)
                highlighted.Highlighted = false;
            highlighted = null;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (e.Index >= 0 && e.Index < Items.Count && Items[e.Index] is IListboxItem item)
                item.DrawItem(e);
            else
                base.OnDrawItem(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int index = IndexFromPoint(e.Location);
            var item = index >= 0 && index < Items.Count ? Items[index] as IListboxItem : null;
            if (item != highlighted)
            {
                ResetHighlight();
                if (item != null)
                    item.Highlighted = true;
                highlighted = item;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            ResetHighlight();
            Invalidate();
        }
    }

    /// <summary>
    /// The "Show All" check box of the linked documents pane.
    /// </summary>
    class CheckBoxEx : CheckBox
    {
    }
}
