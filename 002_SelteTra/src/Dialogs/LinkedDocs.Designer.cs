using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SelteTra.Dialogs
{
    public class LinkedDocs : UserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Panel bottomPanel;
        private System.Windows.Forms.Panel topPanel;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label lbCopyright;
        private System.Windows.Forms.Panel panel1;

        internal CustomListBox listBox;
        internal Button btnAdd;
        internal CheckBoxEx cbShowAll;
        internal Button btnDelete;

        private IntPtr thisHandle = IntPtr.Zero;

        // All items, including filtered items
        internal List<DocumentListboxItem> Items = new List<DocumentListboxItem>();
        
        internal Func<int> GetDPI = () => DPIAwareAPI.GetDpiForSystem();

        public LinkedDocs()
        {
            InitializeComponent();

            cbShowAll.Cursor = Utils.SystemHandCursor;
        }

        internal event Action<LinkedDocs, bool> ShowAllChecked;
        internal event Action<LinkedDocs, DocumentListboxItem> ListSelectionChanged;

        private void OnLisViewDrawItem(object sender, DrawListViewItemEventArgs e)
        {
            Pen noBorderPen = new Pen(Color.DarkGray);
            Rectangle bounds = e.Bounds;

            bounds.Inflate(-1, -1);

            if ((e.State & ListViewItemStates.Focused) > 0)
            {
                SolidBrush brush = new SolidBrush(Color.Azure);
                e.Graphics.FillRectangle(brush, bounds);
                brush.Dispose();
            }

            e.Graphics.DrawRectangle(noBorderPen, bounds);

            noBorderPen.Dispose();
        }

        internal const int ListBoxItemHeight = 46;

        private void OnLoad(object sender, EventArgs e)
        {
            var dir = new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
            var files = dir.GetFiles();

            listBox.DPI = GetDPI.Invoke();
            listBox.ItemHeight = Utils.GetDPISize(ListBoxItemHeight, GetDPI.Invoke());
        }

        internal void ShowFiltered(Func<DocumentListboxItem, bool> filterAction = null)
        {
            listBox.BeginUpdate();

            try
            {
                if (Items != null)
                {
                    listBox.ResetHighlight();
                    listBox.Items.Clear();

                    Items.ForEach(item =>
                    {
                        if (filterAction == null || filterAction(item))
                        {
                            listBox.Items.Add(item);
                        }
                    });

                    btnDelete.Enabled = false;
                }
            }
            finally
            {
                listBox.EndUpdate();
            }
        }

        // Flag to notify internally.
        private bool selectionChanging = false;

        internal void SelectItemsByRow(int targetRow)
        {
            selectionChanging = true;

            try
            {
                listBox.SelectedItems.Clear();

                var selItems = new List<object>();

                foreach (DocumentListboxItem item in listBox.Items)
                {
                    if (item.TargetRow == targetRow)
                    {
                        selItems.Add(item);
                    }
                }

                if (selItems.Count > 0)
                {
                    selItems.ForEach(item =>
                    {
                        listBox.SelectedItems.Add(item);
                    });
                }

                btnDelete.Enabled = selItems.Count > 0;
            }
            finally
            {
                selectionChanging = false;
            }
        }

        internal void DoDPIChanged(int dpi)
        {
            listBox.DPI = dpi;
            listBox.ItemHeight = Utils.GetDPISize(ListBoxItemHeight, dpi);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            thisHandle = this.Handle;
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            thisHandle = IntPtr.Zero;
            base.OnHandleDestroyed(e);
        }

        private void OnPanelPaint(object sender, PaintEventArgs e)
        {
            Pen borderPen = new Pen(Color.FromArgb(140, 140, 140));
            Rectangle r = (sender as Panel).ClientRectangle;
            Padding padding = (sender as Panel).Padding;

            // Top
            e.Graphics.DrawLine(borderPen, r.Left + padding.Left, r.Top, r.Right - padding.Right, r.Top);

            // Bottom
            e.Graphics.DrawLine(borderPen, r.Left + padding.Left, r.Bottom - 1, r.Right - padding.Right, r.Bottom - 1);

            borderPen.Dispose();
        }

        private void OnShowAllCheckedChanged(object sender, EventArgs e)
        {
            ShowAllChecked?.Invoke(this, cbShowAll.Checked);
        }

        private void OnListboxSelectedIndexChanged(object sender, EventArgs e)
        {
            if (selectionChanging) return;

            int selIndex = listBox.SelectedIndex;

            if (selIndex >= 0 && selIndex < listBox.Items.Count)
            {
                ListSelectionChanged?.Invoke(this, listBox.Items[selIndex] as DocumentListboxItem);
            }

            var selItems = listBox.SelectedIndices;
            btnDelete.Enabled = (selItems != null && selItems.Count > 0);
        }

        private void OnMouseDoubleClick(object sender, MouseEventArgs e)
        {
            DocumentListboxItem targetItem = (listBox.SelectedItem as DocumentListboxItem);
            if (targetItem != null)
            {
                OpenLink?.Invoke(targetItem);
            }
        }

        internal Action<DocumentListboxItem> OpenLink;

        private void OnButtonDeleteClick(object sender, EventArgs e)
        {
            var selItems = listBox.SelectedItems;
            if (selItems != null && selItems.Count > 0)
            {
                var items2Delete = new List<LinkedRow>();

                foreach (var item in selItems)
                {
                    var listViewItem = item as DocumentListboxItem;
                    if (listViewItem != null)
                    {
                        items2Delete.Add(listViewItem.ToLinkedRow());
                    }
                }

                DeleteItems?.Invoke(items2Delete);
            }
        }

        internal Action<List<LinkedRow>> DeleteItems;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.bottomPanel = new System.Windows.Forms.Panel();
            this.btnDelete = new System.Windows.Forms.Button();
            this.lbCopyright = new System.Windows.Forms.Label();
            this.btnAdd = new System.Windows.Forms.Button();
            this.cbShowAll = new SelteTra.Dialogs.CheckBoxEx();
            this.topPanel = new System.Windows.Forms.Panel();
            this.labelTitle = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.listBox = new SelteTra.Dialogs.CustomListBox();
            this.bottomPanel.SuspendLayout();
            this.topPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(32, 32);
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // bottomPanel
            // 
            this.bottomPanel.Controls.Add(this.btnDelete);
            this.bottomPanel.Controls.Add(this.lbCopyright);
            this.bottomPanel.Controls.Add(this.btnAdd);
            this.bottomPanel.Controls.Add(this.cbShowAll);
            this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomPanel.Location = new System.Drawing.Point(3, 627);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Size = new System.Drawing.Size(464, 253);
            this.bottomPanel.TabIndex = 1;
            // 
            // btnDelete
            // 
            this.btnDelete.Enabled = false;
            this.btnDelete.Location = new System.Drawing.Point(197, 83);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(166, 51);
            this.btnDelete.TabIndex = 12;
            this.btnDelete.Text = "Delete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.OnButtonDeleteClick);
            // 
            // lbCopyright
            // 
            this.lbCopyright.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lbCopyright.AutoEllipsis = true;
            this.lbCopyright.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(42)))), ((int)(((byte)(42)))), ((int)(((byte)(42)))));
            this.lbCopyright.Location = new System.Drawing.Point(13, 205);
            this.lbCopyright.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lbCopyright.Name = "lbCopyright";
            this.lbCopyright.Size = new System.Drawing.Size(419, 30);
            this.lbCopyright.TabIndex = 11;
            this.lbCopyright.Text = "Copyright © Example Software Ltd.";
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(18, 83);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(166, 51);
            this.btnAdd.TabIndex = 1;
            this.btnAdd.Text = "Add New";
            this.btnAdd.UseVisualStyleBackColor = true;
            // 
            // cbShowAll
            // 
            this.cbShowAll.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cbShowAll.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(42)))), ((int)(((byte)(42)))), ((int)(((byte)(42)))));
            this.cbShowAll.Location = new System.Drawing.Point(18, 16);
            this.cbShowAll.Name = "cbShowAll";
            this.cbShowAll.Size = new System.Drawing.Size(175, 36);
            this.cbShowAll.TabIndex = 0;
            this.cbShowAll.Text = "Show All";
            this.cbShowAll.UseVisualStyleBackColor = true;
            this.cbShowAll.CheckedChanged += new System.EventHandler(this.OnShowAllCheckedChanged);
            // 
            // topPanel
            // 
            this.topPanel.Controls.Add(this.labelTitle);
            this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.topPanel.Location = new System.Drawing.Point(3, 3);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(464, 82);
            this.topPanel.TabIndex = 2;
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(42)))), ((int)(((byte)(42)))), ((int)(((byte)(42)))));
            this.labelTitle.Location = new System.Drawing.Point(13, 43);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(214, 32);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Linked Documents";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.listBox);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 85);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(16, 6, 16, 6);
            this.panel1.Size = new System.Drawing.Size(464, 542);
            this.panel1.TabIndex = 3;
            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPanelPaint);
            // 
            // listBox
            // 
            this.listBox.BackColor = System.Drawing.Color.White;
            this.listBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBox.DPI = 192;
            this.listBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.listBox.FormattingEnabled = true;
            this.listBox.IntegralHeight = false;
            this.listBox.ItemHeight = 52;
            this.listBox.Location = new System.Drawing.Point(16, 6);
            this.listBox.Margin = new System.Windows.Forms.Padding(5);
            this.listBox.Name = "listBox";
            this.listBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listBox.Size = new System.Drawing.Size(432, 530);
            this.listBox.TabIndex = 0;
            this.listBox.SelectedIndexChanged += new System.EventHandler(this.OnListboxSelectedIndexChanged);
            this.listBox.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnMouseDoubleClick);
            // 
            // LinkedDocs
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.topPanel);
            this.Controls.Add(this.bottomPanel);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Name = "LinkedDocs";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(470, 883);
            this.Load += new System.EventHandler(this.OnLoad);
            this.bottomPanel.ResumeLayout(false);
            this.topPanel.ResumeLayout(false);
            this.topPanel.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
