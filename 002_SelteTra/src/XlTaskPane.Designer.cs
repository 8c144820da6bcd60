namespace SelteTra
{
    partial class XlTaskPane
    {
        private System.ComponentModel.IContainer components = null;
        private SelteTra.Dialogs.LinkedDocs linkedDocs;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(XlTaskPane));
            this.linkedDocs = new SelteTra.Dialogs.LinkedDocs();
            this.SuspendLayout();
            // 
            // linkedDocs
            // 
            this.linkedDocs.BackColor = System.Drawing.Color.White;
            this.linkedDocs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.linkedDocs.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.linkedDocs.Location = new System.Drawing.Point(0, 0);
            this.linkedDocs.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.linkedDocs.Name = "linkedDocs";
            this.linkedDocs.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.linkedDocs.Size = new System.Drawing.Size(216, 338);
            this.linkedDocs.TabIndex = 0;
            // 
            // XlTaskPane
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(216, 338);
            this.Controls.Add(this.linkedDocs);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "XlTaskPane";
            this.Text = "Documentary Evidence";
            this.ADXBeforeTaskPaneShow += new AddinExpress.XL.ADXBeforeTaskPaneShowEventHandler(this.OnBeforeTaskPaneShow);
            this.ADXAfterTaskPaneShow += new AddinExpress.XL.ADXAfterTaskPaneShowEventHandler(this.OnAfterTaskPaneShow);
            this.ADXAfterTaskPaneHide += new AddinExpress.XL.ADXAfterTaskPaneHideEventHandler(this.OnAfterTaskPaneHide);
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);
        }
    }
}
