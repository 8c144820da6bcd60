using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace SelteTra
{
	/// <summary>
	/// Main window: the local reports of a folder, one row per report file, to tag for the global
	/// report.
	/// </summary>
	internal partial class MainForm : Form
	{
		private const string SelectedColumn = "selected";

		private readonly DataTable table = new DataTable();
		private readonly DataView view;
		private string reportDir;
		private string reportType;
		private bool updating;
		private Excel._Application xlApp;

		/// <summary>
		/// Excel is started on first use, hidden, and quits with the window.
		/// </summary>
		private Excel._Application ExcelApp
		{
			get
			{
				if (xlApp == null) xlApp = new Excel.Application { DisplayAlerts = false };
				return xlApp;
			}
		}

		public MainForm()
		{
			InitializeComponent();
			foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(typeof(TableData)))
			{
				table.Columns.Add(prop.Name, prop.PropertyType);
				// [Bindable(false)] fields (the report's file) stay out of the grid.
				var bindable = (BindableAttribute)Attribute.GetCustomAttribute(typeof(TableData).GetProperty(prop.Name), typeof(BindableAttribute));
				if (bindable != null && !bindable.Bindable) continue;
				DataGridViewColumn column;
				if (prop.PropertyType == typeof(bool))
				{
					column = new DataGridViewCheckBoxColumn { HeaderCell = new DataGridViewColumnHeaderCheckbox(), Width = 32,
						AutoSizeMode = DataGridViewAutoSizeColumnMode.None, SortMode = DataGridViewColumnSortMode.NotSortable };
				}
				else
				{
					column = new DataGridViewTextBoxColumnEx { HeaderCell = new DataGridViewFilterColumnHeaderCell(), ReadOnly = true };
				}
				column.Name = prop.Name;
				column.DataPropertyName = prop.Name;
				column.HeaderText = prop.DisplayName;
				grid.Columns.Add(column);
			}
			view = new DataView(table);
			grid.DataSource = view;
			grid.UpdateFilter += (sender, filter) => view.RowFilter = filter ?? string.Empty;
			grid.ColumnHeaderCheckedChanged += on_ColumnHeaderCheckedChanged;
			grid.ColumnHeaderMouseClick += on_ColumnHeaderMouseClick;
			grid.CurrentCellDirtyStateChanged += (sender, e) =>
			{
				if (grid.IsCurrentCellDirty) grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
			};
			// Mono's check box cell never raises CurrentCellDirtyStateChanged: a click's tick is taken here.
			grid.CellContentClick += (sender, e) => grid.EndEdit();
			table.ColumnChanged += (sender, e) =>
			{
				if (!updating && e.Column.ColumnName == SelectedColumn) updateHeaderCheckbox();
			};

			if (!Options.Instance.FormSize.IsEmpty) Size = Size.Round(Options.Instance.FormSize);
			checkFilter.Checked = Options.Instance.EnableFilter;
		}

		/// <summary>
		/// Started by the user: the last chosen folder, centred on the screen.
		/// </summary>
		public static MainForm ShowCenter()
		{
			var form = new MainForm();
			form.ShowReports(Options.Instance.ReportDir);
			form.Show();
			return form;
		}

		/// <summary>
		/// Started by the add-in with its local reports folder (spaces arrive as "&amp;nbsp;"), the
		/// Excel window and the report type to preselect.
		/// </summary>
		public static MainForm Show(string folder, IntPtr excelWindow, string reportType)
		{
			var form = new MainForm();
			form.reportType = reportType;
			form.ShowReports(folder?.Replace("&nbsp;", " "));
			form.Show();
			return form;
		}

		/// <summary>
		/// Lists the *.xlsx files of the folder whose names TableData accepts.
		/// </summary>
		internal void ShowReports(string dir)
		{
			reportDir = dir;
			linkFolder.Text = string.IsNullOrEmpty(dir) ? Strings.SelectFolder : dir;
			updating = true;
			table.Rows.Clear();
			if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
			{
				foreach (var file in Directory.GetFiles(dir, "*.xlsx").OrderBy(f => f))
				{
					var data = TableData.FromName(Path.GetFileNameWithoutExtension(file));
					if (data == null) continue;
					data.tag = file;
					table.Rows.Add(data.GetValues());
				}
			}
			updating = false;
			grid.ResetFilter();
			view.RowFilter = string.Empty;
			foreach (DataGridViewColumn column in grid.Columns)
				(column.HeaderCell as DataGridViewFilterColumnHeaderCell)?.SetFilterState(grid.EnableFilter ? FilterState.Available : FilterState.Hidden);
			updateHeaderCheckbox();

			var types = table.Rows.Cast<DataRow>().Select(r => r["dataInputType"] as string).Distinct().OrderBy(t => t).ToArray();
			comboType.Items.Clear();
			comboType.Items.AddRange(types);
			if (types.Length > 0) comboType.SelectedItem = types.Contains(reportType) ? reportType : types[0];
		}

		private void on_LinkFolderClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			using (var dialog = new FolderBrowserDialog())
			{
				dialog.Description = Strings.LocalReportsFolder;
				if (!string.IsNullOrEmpty(reportDir)) dialog.SelectedPath = reportDir;
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					Options.Instance.ReportDir = dialog.SelectedPath;
					ShowReports(dialog.SelectedPath);
				}
			}
		}

		private void on_CheckFilterChanged(object sender, EventArgs e)
		{
			Options.Instance.EnableFilter = checkFilter.Checked;
			grid.EnableFilter = checkFilter.Checked;
		}

		/// <summary>
		/// The header check box ticks or unticks every row that the filter shows.
		/// </summary>
		private void on_ColumnHeaderCheckedChanged(object sender, EventArgs e)
		{
			var cell = sender as DataGridViewColumnHeaderCheckbox;
			if (cell == null || cell.CheckedState == CheckState.Indeterminate) return;
			grid.EndEdit();
			updating = true;
			foreach (DataRowView row in view) row[SelectedColumn] = cell.CheckedState == CheckState.Checked;
			updating = false;
			grid.Invalidate();
		}

		private void updateHeaderCheckbox()
		{
			var cell = grid.Columns[SelectedColumn].HeaderCell as DataGridViewColumnHeaderCheckbox;
			int count = view.Cast<DataRowView>().Count(r => true.Equals(r[SelectedColumn]));
			cell.SetCheckedState(count == 0 ? CheckState.Unchecked : count == view.Count ? CheckState.Checked : CheckState.Indeterminate);
		}

		/// <summary>
		/// A click on a header sorts by that column, a second click the other way; a click on the
		/// filter button only opens the filter. Mono's grid never calls the header cell's own mouse
		/// handlers: under Mono the click presses the header's button (tick-all box or filter) here.
		/// </summary>
		private void on_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			var column = grid.Columns[e.ColumnIndex];
			var button = (column.HeaderCell as DataGridViewColumnHeaderCellEx)?.HitTest(e.X, e.Y) as GridViewButton;
			if (button != null && e.Button == MouseButtons.Left && Type.GetType("Mono.Runtime") != null)
				foreach (var state in new[] { ControlState.isFocused, ControlState.isPressed, ControlState.isFocused, ControlState.isUp })
					button.ViewState = state;
			if (column.SortMode != DataGridViewColumnSortMode.Programmatic) return;
			if (button != null) return;
			var direction = grid.SortedColumn == column && grid.SortOrder == SortOrder.Ascending
				? ListSortDirection.Descending : ListSortDirection.Ascending;
			grid.Sort(column, direction);
		}

		private void on_GenerateClick(object sender, EventArgs e)
		{
			Cursor = Cursors.WaitCursor;
			string message;
			try
			{
				message = GenerateReport();
			}
			finally
			{
				Cursor = Cursors.Default;
			}
			MessageBox.Show(this, message, Consts.ProductName);
		}

		/// <summary>
		/// Merges the tagged reports of the selected type into a new workbook made from the type's
		/// template and saves it in the Global Report folder beside the local reports folder.
		/// Gives the message for the user.
		/// </summary>
		internal string GenerateReport()
		{
			grid.EndEdit();
			var reports = table.Rows.Cast<DataRow>().Select(r => TableData.FromValues(r.ItemArray)).Where(r => r.selected).ToList();
			if (reports.Count == 0) return Strings.NoReportTagged;
			var type = comboType.SelectedItem as string;
			if (reports.Any(r => r.dataInputType != type)) return Strings.OnlyOnePlaybookTypeMaybeProcessed;

			var templateName = string.Format(Consts.GlobalReportTemplateFileName, type);
			var template = Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), templateName);
			if (!File.Exists(template)) return string.Format(Strings.TemplateNotFound, templateName);

			var dir = Path.Combine(Path.GetDirectoryName(reportDir.TrimEnd(Path.DirectorySeparatorChar)), Consts.GlobalReportDir);
			string fileName = null;
			ExcelHelper.AddWorkbook(ExcelApp, template, delegate (Excel._Workbook wb)
			{
				var master = new MergeWorkbook(wb, new TableData { dataInputType = type });
				var areas = new List<MergeArea>();
				ExcelHelper.EnumWorksheets(wb, delegate (Excel._Worksheet sheet)
				{
					ExcelHelper.FindArea(sheet, Consts.MethodPrefix, Excel.XlLookAt.xlPart,
						range => areas.Add(MergeArea.Create(range, true)));
					return true;
				});
				foreach (var report in reports)
				{
					ExcelHelper.OpenWorkbook(ExcelApp, report.tag, delegate (Excel._Workbook reportBook)
					{
						var lookup = new MergeWorkbook(reportBook, report);
						foreach (var area in areas) area.Merge(master, lookup);
						lookup.Dispose();
						reportBook.Close(false);
					}, false);
				}
				master.Dispose();
				Directory.CreateDirectory(dir);
				fileName = Utils.GetFileName(Path.Combine(dir, Consts.GlobalReportFileName(type) + ".xlsx"));
				wb.SaveAs(fileName);
				wb.Close(false);
			});
			return string.Format(Strings.GlobalReportSaved, fileName);
		}

		private void on_AboutClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			using (var about = new AboutBox(ExcelApp))
			{
				about.SetAboutText(Strings.AboutText);
				about.ShowDialog(this);
			}
		}

		private void on_InstructionsClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				Process.Start(Consts.InstructionForUseUrl);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, Consts.ProductName);
			}
		}

		/// <summary>
		/// A second start of the program broadcasts GRC_COMMAND with wParam 2: this window comes to
		/// the front.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if ((uint)m.Msg == Consts.BroadcastMessageID && m.WParam.ToInt32() == 2)
			{
				if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
				Activate();
			}
			base.WndProc(ref m);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (WindowState == FormWindowState.Normal) Options.Instance.FormSize = Size;
			base.OnFormClosing(e);
		}

		/// <summary>
		/// Program runs its message loop without a form, so closing the window ends the program.
		/// </summary>
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			Options.Instance.Save();
			IconLib.Instance.Save();
			xlApp?.Quit();
			Application.Exit();
		}
	}
}
