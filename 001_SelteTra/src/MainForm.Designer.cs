namespace SelteTra
{
	partial class MainForm
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label labelFolder;
		private System.Windows.Forms.LinkLabel linkFolder;
		private System.Windows.Forms.CheckBox checkFilter;
		private System.Windows.Forms.Label labelType;
		private System.Windows.Forms.ComboBox comboType;
		private DataGridViewEx grid;
		private System.Windows.Forms.Button buttonGenerate;
		private System.Windows.Forms.LinkLabel linkAbout;
		private System.Windows.Forms.LinkLabel linkInstructions;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.labelFolder = new System.Windows.Forms.Label();
			this.linkFolder = new System.Windows.Forms.LinkLabel();
			this.checkFilter = new System.Windows.Forms.CheckBox();
			this.labelType = new System.Windows.Forms.Label();
			this.comboType = new System.Windows.Forms.ComboBox();
			this.grid = new SelteTra.DataGridViewEx();
			this.buttonGenerate = new System.Windows.Forms.Button();
			this.linkAbout = new System.Windows.Forms.LinkLabel();
			this.linkInstructions = new System.Windows.Forms.LinkLabel();
			((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
			this.SuspendLayout();
			// 
			// labelFolder
			// 
			this.labelFolder.AutoSize = true;
			this.labelFolder.Location = new System.Drawing.Point(12, 12);
			this.labelFolder.Name = "labelFolder";
			this.labelFolder.Text = Strings.LocalReportsFolder;
			// 
			// linkFolder
			// 
			this.linkFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.linkFolder.AutoEllipsis = true;
			this.linkFolder.Location = new System.Drawing.Point(12, 32);
			this.linkFolder.Name = "linkFolder";
			this.linkFolder.Size = new System.Drawing.Size(560, 20);
			this.linkFolder.TabIndex = 0;
			this.linkFolder.TabStop = true;
			this.linkFolder.Text = Strings.SelectFolder;
			this.linkFolder.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.on_LinkFolderClicked);
			// 
			// checkFilter
			// 
			this.checkFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.checkFilter.AutoSize = true;
			this.checkFilter.Location = new System.Drawing.Point(640, 32);
			this.checkFilter.Name = "checkFilter";
			this.checkFilter.TabIndex = 1;
			this.checkFilter.Text = Strings.EnableFilters;
			this.checkFilter.CheckedChanged += new System.EventHandler(this.on_CheckFilterChanged);
			// 
			// labelType
			// 
			this.labelType.AutoSize = true;
			this.labelType.Location = new System.Drawing.Point(12, 64);
			this.labelType.Name = "labelType";
			this.labelType.Text = Strings.SelectReportType;
			// 
			// comboType
			// 
			this.comboType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboType.Location = new System.Drawing.Point(260, 60);
			this.comboType.Name = "comboType";
			this.comboType.Size = new System.Drawing.Size(120, 24);
			this.comboType.TabIndex = 2;
			// 
			// grid
			// 
			this.grid.AllowUserToAddRows = false;
			this.grid.AllowUserToDeleteRows = false;
			this.grid.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.grid.AutoGenerateColumns = false;
			this.grid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.grid.Location = new System.Drawing.Point(12, 96);
			this.grid.Name = "grid";
			this.grid.RowHeadersVisible = false;
			this.grid.Size = new System.Drawing.Size(760, 404);
			this.grid.TabIndex = 3;
			// 
			// buttonGenerate
			// 
			this.buttonGenerate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonGenerate.Location = new System.Drawing.Point(652, 512);
			this.buttonGenerate.Name = "buttonGenerate";
			this.buttonGenerate.Size = new System.Drawing.Size(120, 32);
			this.buttonGenerate.TabIndex = 4;
			this.buttonGenerate.Text = Strings.Generate;
			this.buttonGenerate.Click += new System.EventHandler(this.on_GenerateClick);
			// 
			// linkAbout
			// 
			this.linkAbout.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.linkAbout.AutoSize = true;
			this.linkAbout.Location = new System.Drawing.Point(12, 520);
			this.linkAbout.Name = "linkAbout";
			this.linkAbout.TabIndex = 5;
			this.linkAbout.TabStop = true;
			this.linkAbout.Text = Strings.About;
			this.linkAbout.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.on_AboutClicked);
			// 
			// linkInstructions
			// 
			this.linkInstructions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.linkInstructions.AutoSize = true;
			this.linkInstructions.Location = new System.Drawing.Point(100, 520);
			this.linkInstructions.Name = "linkInstructions";
			this.linkInstructions.TabIndex = 6;
			this.linkInstructions.TabStop = true;
			this.linkInstructions.Text = Strings.InstructionsForUse;
			this.linkInstructions.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.on_InstructionsClicked);
			// 
			// MainForm
			// 
			this.ClientSize = new System.Drawing.Size(784, 561);
			this.Controls.Add(this.labelFolder);
			this.Controls.Add(this.linkFolder);
			this.Controls.Add(this.checkFilter);
			this.Controls.Add(this.labelType);
			this.Controls.Add(this.comboType);
			this.Controls.Add(this.grid);
			this.Controls.Add(this.buttonGenerate);
			this.Controls.Add(this.linkAbout);
			this.Controls.Add(this.linkInstructions);
			this.MinimumSize = new System.Drawing.Size(600, 400);
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = Consts.ProductName;
			((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
