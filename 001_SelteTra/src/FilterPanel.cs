using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SelteTra
{
    /// <summary>
    /// One distinct value of a column in the filter drop-down.
    /// </summary>
    public class FilterItem
    {
        public string Value { get; set; }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// Drop-down content of a filter header: the column's values to tick and a Clear button.
    /// SelectionChanged gives the ticked values, an empty list when none is ticked.
    /// </summary>
    public class FilterPanel : UserControl
    {
        public event EventHandler ClearClick;
        public event Action<object, List<string>> SelectionChanged;

        private readonly CheckedListBox list;
        private readonly Button clearButton;
        private bool updating;

        public FilterPanel()
        {
            Size = new Size(200, 240);
            list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
            clearButton = new Button { Dock = DockStyle.Bottom, Text = "Clear filter" };
            list.ItemCheck += on_ItemCheck;
            clearButton.Click += on_ClearClick;
            Controls.Add(list);
            Controls.Add(clearButton);
        }

        /// <summary>
        /// Setting the items keeps the ticks of the values that are still listed.
        /// </summary>
        public List<FilterItem> Items
        {
            get { return list.Items.Cast<FilterItem>().ToList(); }
            set
            {
                var ticked = GetSelection();
                updating = true;
                list.Items.Clear();
                if (value != null)
                    foreach (var item in value)
                        list.Items.Add(item, ticked.Contains(item.Value));
                updating = false;
            }
        }

        private List<string> GetSelection()
        {
            return list.CheckedItems.Cast<FilterItem>().Select(i => i.Value).ToList();
        }

        private void on_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (updating) return;
            // ItemCheck comes before the change, so the new state is applied to the list here.
            var selection = GetSelection();
            var value = ((FilterItem)list.Items[e.Index]).Value;
            if (e.NewValue == CheckState.Checked) { if (!selection.Contains(value)) selection.Add(value); }
            else selection.Remove(value);
            SelectionChanged?.Invoke(this, selection);
        }

        private void on_ClearClick(object sender, EventArgs e)
        {
            updating = true;
            for (int i = 0; i < list.Items.Count; i++) list.SetItemChecked(i, false);
            updating = false;
            SelectionChanged?.Invoke(this, new List<string>());
            ClearClick?.Invoke(this, e);
        }
    }
}
