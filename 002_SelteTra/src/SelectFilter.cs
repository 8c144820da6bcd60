/*
 * Lets the user hide the rows of the active "Assessment" worksheet that do not match one chosen
 * value, and lets them undo that. InitTree fills a tree with one top-level node per worksheet
 * column, chosen by the playbook type. Each of these nodes is tagged with a FilterParam and holds
 * the de-duplicated values read through the supplied callback. On OK, ApplyFilter runs the chosen
 * action in quiet mode, and DoFilterRow walks the stored LevelTree to hide whole row blocks.
 * SetFilterOn then marks row 8 of the filtered column and saves that cell's former contents on the
 * ProgramData sheet. ResetFilterOn runs before each new filter and from "Unhide all rows", and
 * copies the saved cell back.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SelteTra
{
	/// <summary>
	/// InitTree has to run before any button is used, because it builds the tree and supplies the
	/// row hierarchy that DoFilterRow reads.
	/// </summary>
	public class SelectFilter : Form
	{
		/// <summary>
		/// Used to reach the active sheet, the ProgramData sheet and the regional list separator.
		/// </summary>
		private readonly _Application xlApp;
		/// <summary>
		/// Chooses which column set InitTree offers; a value other than "DRQ", "RBA", "RCM" or
		/// "CPT" leaves the tree empty and the label unchanged.
		/// </summary>
		private readonly string playbookType;
		/// <summary>
		/// Row hierarchy of the assessment sheet, with each node's Value used as a row number;
		/// while it is null, OK hides nothing.
		/// </summary>
		private LevelTree<int> levels;

		private IContainer components;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonCancel;
		private TreeView treeView;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button buttonUnhideAll;

		public SelectFilter(_Application ExcelApp, string SelteTraType)
		{
			xlApp = ExcelApp;
			playbookType = SelteTraType;

			InitializeComponent();
		}

		/// <summary>
		/// Rebuilds the tree from scratch and stores the levels. Each category node carries a
		/// FilterParam made of a column letter and a level, and that level is the hierarchy depth
		/// DoFilterRow later filters at. Values from the callback are wrapped in a
		/// List&lt;object&gt; so that the de-duplicating list overload of GetNodes handles both
		/// sheet ranges and literal values. All four branches start with the same four columns (M,
		/// N, Q, R); RBA adds S and T, CPT adds S, T, BP and BY, and RCM adds many more.
		/// </summary>
		internal void InitTree(LevelTree<int> levels, Func<string, string, object[,]> getValues)
		{
			this.levels = levels;
			treeView.Nodes.Clear();

			TreeNode[] nodes = null;
			if (playbookType == "DRQ")
			{
				label1.Text = "ControlSCAN (Gap Analysis)";
				nodes = GetNodes(new List<object>() { getValues("ProgramData", "D21:D24") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("In-scope", new FilterParam("M", 3), nodes));

				nodes = GetNodes(new List<object>() { "Yes", "No", "N/A" });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Key Controls", new FilterParam("N", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("Choice Lists", "BE2:BE100") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Control Process Maturity", new FilterParam("Q", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("Choice Lists", "AF3:AF100") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Control Question Response", new FilterParam("R", 5), nodes));
			}
			else if (playbookType == "RBA")
			{
				label1.Text = "DiagnosticREVIEW";
				nodes = GetNodes(new List<object>() { getValues("ProgramData", "D21:D24") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("In-scope", new FilterParam("M", 3), nodes));

				nodes = GetNodes(new List<object>() { "Yes", "No", "N/A" });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Key Controls", new FilterParam("N", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("Choice Lists", "BE2:BE100") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Control Process Maturity", new FilterParam("Q", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("Choice Lists", "AF3:AF100") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Control Question Response", new FilterParam("R", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("Choice Lists", "AL3:AL9") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Assessed Rating", new FilterParam("S", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("Choice Lists", "AR3:AR10") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Validation Methodology", new FilterParam("T", 5), nodes));
			}
			else if (playbookType == "RCM")
			{
				label1.Text = "Risk and Control Matrix Assessment";
				nodes = GetNodes(new List<object>() { getValues("ProgramData", "D21:D24") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("In-scope", new FilterParam("M", 3), nodes));

				nodes = GetNodes(new List<object>() { "Yes", "No", "N/A" });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Key Controls", new FilterParam("N", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("Choice Lists", "BE2:BE100") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Control Process Maturity", new FilterParam("Q", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("Choice Lists", "AF3:AF100") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Control Question Response", new FilterParam("R", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("Choice Lists", "AL3:AL9") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Assessed Rating", new FilterParam("S", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("Choice Lists", "AR3:AR10") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Validation Methodology", new FilterParam("T", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("ProgramData", "D12:D17") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Inherent Risk Rating", new FilterParam("AS", 4), nodes));

				nodes = GetNodes(new List<object>() { getValues("ProgramData", "D3:D8") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Control Failure Risk", new FilterParam("AT", 4), nodes));

				nodes = GetNodes(new List<object>() { "Very Low", "Low", "Moderate", "High", "Very High" });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Residual Risk Rating", new FilterParam("AU", 4), nodes));

				nodes = GetNodes(new List<object>() { getValues("Choice Lists", "B3:B100") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Control Frequency", new FilterParam("BA", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("Choice Lists", "D3:D100") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Control Type", new FilterParam("BB", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("Choice Lists", "F3:F100") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Control Category", new FilterParam("BC", 5), nodes));

				// "TOD" and "TOE" are passed to the callback in the same place as the A1 ranges
				// used elsewhere.
				nodes = GetNodes(new List<object>() { getValues("ProgramData", "TOD") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Design and Implementation Test Results", new FilterParam("BP", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("Choice Lists", "J3:J100") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Operating Effectiveness Test Selection Method", new FilterParam("BU", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("Choice Lists", "L3:L11") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Operating Effectiveness Validation Method", new FilterParam("BW", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("ProgramData", "TOE") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Operating Effectiveness Test Results", new FilterParam("BY", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("Choice Lists", "R3:R9") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Assessed Remediation Priority", new FilterParam("CE", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("ProgramData", "B3:B9") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Test of Design Implementation", new FilterParam("CQ", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("ProgramData", "B15:B21") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Test of Operational Effectiveness", new FilterParam("CV", 5), nodes));
			}
			else if (playbookType == "CPT")
			{
				label1.Text = "Comparison of Preliminary and Tested Assessment Results";
				nodes = GetNodes(new List<object>() { getValues("ProgramData", "D21:D24") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("In-scope", new FilterParam("M", 3), nodes));

				nodes = GetNodes(new List<object>() { "Yes", "No", "N/A" });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Key Controls", new FilterParam("N", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("Choice Lists", "BE2:BE100") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Control Process Maturity", new FilterParam("Q", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("Choice Lists", "AF3:AF100") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Control Question Response", new FilterParam("R", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("Choice Lists", "AL3:AL9") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Assessed Rating", new FilterParam("S", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("Choice Lists", "AR3:AR10") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Validation Methodology", new FilterParam("T", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("ProgramData", "TOD") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Design and Implementation Test Results", new FilterParam("BP", 5), nodes));

				nodes = GetNodes(new List<object>() { getValues("ProgramData", "TOE") });
				treeView.Nodes.Add(GetTreeNodeWithColumn("Operating Effectiveness Test Results", new FilterParam("BY", 5), nodes));
			}
		}

		/// <summary>
		/// Converts one 2-D cell array into leaf nodes, returning null when the array is null or
		/// gives no usable text.
		/// </summary>
		private TreeNode[] GetNodes(object[,] values)
		{
			List<string> uniqueValues = GetUniqueValues(values);
			if (uniqueValues != null && uniqueValues.Count > 0)
			{
				return uniqueValues.Select<string, TreeNode>(v => { return new TreeNode(v); }).ToArray();
			}

			return null;
		}

		/// <summary>
		/// One BinarySearchTree is shared across every entry, so a value repeated between two
		/// arrays, or between an array and a literal, appears once. Keys are lowercased, so "Yes"
		/// and "yes" collapse and the first spelling seen is kept. An entry is added only when Add
		/// accepts its lowercased key. Null, empty and whitespace-only values are skipped, and the
		/// result is null when nothing remains.
		/// </summary>
		private TreeNode[] GetNodes(List<object> valuesList)
		{
			TreeNode[] nodes = null;
			if (valuesList != null)
			{
				List<string> uniqueValues = new List<string>();
				BinarySearchTree<string> bsearch = new BinarySearchTree<string>();
				foreach (object values in valuesList)
				{
					if (values is object[,])
					{
						List<string> vlist = GetUniqueValues(values as object[,], bsearch);
						uniqueValues.AddRange(vlist);
					}
					else
					{
						if (values != null)
						{
							string value = ExcelHelper.ConvertValue<string>(values, null);
							if (!string.IsNullOrEmpty(value) && value.Trim() != string.Empty && bsearch.Add(value.ToLower()))
							{
								uniqueValues.Add(value);
							}
						}
					}
				}

				if (uniqueValues != null && uniqueValues.Count > 0)
				{
					nodes = uniqueValues.Select<string, TreeNode>(v => { return new TreeNode(v); }).ToArray();
				}
			}

			return nodes;
		}

		/// <summary>
		/// Reads only the first column, from index 1 to GetLength(0), which matches the 1-based
		/// arrays Excel returns. If a tree is passed in, keys from earlier calls still count as
		/// duplicates. For example, {"Yes", "yes", " ", "No"} gives ["Yes", "No"]. A null array
		/// gives null rather than an empty list.
		/// </summary>
		private List<string> GetUniqueValues(object[,] values, BinarySearchTree<string> bsearch = null)
		{
			if (values == null)
			{
				return null;
			}

			List<string> uniqueValues = new List<string>();
			int n = values.GetLength(0);
			BinarySearchTree<string> bsearch1 = bsearch != null ? bsearch : new BinarySearchTree<string>();
			for (int i = 1; i <= n; i++)
			{
				string value = ExcelHelper.ConvertValue<string>(values[i, 1], null);
				if (!string.IsNullOrEmpty(value) && value.Trim() != string.Empty && bsearch1.Add(value.ToLower()))
				{
					uniqueValues.Add(value);
				}
			}

			return uniqueValues;
		}

		/// <summary>
		/// Restores the saved marker cell, then shows every row. The dialog closes with OK even
		/// when the active sheet is not "Assessment" and nothing was done.
		/// </summary>
		private void OnButtonUnhideAllClick(object sender, EventArgs e)
		{
			ApplyFilter((sheet) =>
			{
				ResetFilterOn(sheet);
				ExcelHelper.ShowAllRows(sheet);
			});

			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// The action needs a selected value node under a category node. If nothing is selected,
		/// reading Parent throws, and ApplyFilter turns that into the "not selected" message. If a
		/// category node itself is selected, it has no FilterParam parent, so the action returns,
		/// ApplyFilter still reports success and the dialog closes unchanged. Before hiding, every
		/// row is shown and the old marker is restored, so filters never stack.
		/// </summary>
		private void OnButtonOkClick(object sender, EventArgs e)
		{
			bool ok = ApplyFilter((sheet) =>
			{
				TreeNode selectedNode = treeView.SelectedNode;
				TreeNode parentNode = selectedNode.Parent;
				FilterParam param = parentNode != null ? parentNode.Tag as FilterParam : null;
				if (param == null)
				{
					return;
				}

				int colIndex = ColumnIndex.FromLetter(param.ColumnID);
				ExcelHelper.ShowAllRows(sheet);
				ResetFilterOn(sheet);
				if (selectedNode.Text == "Not yet assessed (?)")
				{
					// The predicate returns true for rows to hide. Here, rows whose cell is null,
					// empty, a single space or "?" stay visible.
					DoFilterRow(sheet, param.Level, colIndex, value => value != null && value != "" && value != " " && value != "?");
				}
				else
				{
					// The comparison ignores case, as the listed values were de-duplicated
					// ignoring case, so a cell that differs from the chosen value only in case is
					// kept.
					DoFilterRow(sheet, param.Level, colIndex, value => value?.ToLower() != selectedNode.Text.ToLower());
				}
			});

			// DialogResult.None keeps the modal form open, for example when the active sheet is
			// not "Assessment" or the action failed.
			DialogResult = ok ? DialogResult.OK : DialogResult.None;
		}

		/// <summary>
		/// The ProgramData cell at FilterRow holds the address of the marked cell, and the cell
		/// below it holds the copy saved by SetFilterOn. When an address is present, the copy is
		/// pasted back there, and then the ProgramData range is cleared and given the "Filter On
		/// reserved" text. The sheet is unprotected only while these writes run, and only if it was
		/// protected.
		/// </summary>
		private void ResetFilterOn(_Worksheet sheet)
		{
			ExcelHelper.GetWorkSheet(xlApp, "ProgramData", (programDataSheet) =>
			{
				bool protectContents = programDataSheet.ProtectContents;
				if (protectContents)
				{
					programDataSheet.Unprotect(Type.Missing);
				}

				string filterCell = ExcelHelper.GetCellValue<string>(programDataSheet, ProgramData.FilterRow.Row, ProgramData.FilterRow.Column);
				if (!string.IsNullOrEmpty(filterCell))
				{
					ExcelHelper.GetRange(sheet, filterCell, (cellTo) =>
					{
						ExcelHelper.GetCell(programDataSheet, ProgramData.FilterRow.Row + 1, ProgramData.FilterRow.Column, (cellFrom) =>
						{
							cellFrom.Copy(cellTo);
						});
					});
				}

				ExcelHelper.GetRange(programDataSheet, ProgramData.FilterRow.Row, ProgramData.FilterRow.Column, 2, 1, cellFrom =>
				{
					cellFrom.Clear();
					cellFrom.Value = "Filter On reserved";
				});

				if (protectContents)
				{
					programDataSheet.Protect(Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
				}
			});
		}

		/// <summary>
		/// Saves the target cell's address and a copy of its contents on ProgramData, then
		/// overwrites the cell with a bold red "Filter On". ResetFilterOn later undoes these steps
		/// in reverse.
		/// </summary>
		private void SetFilterOn(_Worksheet sheet, int columnIndex)
		{
			ExcelHelper.GetWorkSheet(xlApp, "ProgramData", (programDataSheet) =>
			{
				bool protectContents = programDataSheet.ProtectContents;
				if (protectContents)
				{
					programDataSheet.Unprotect(Type.Missing);
				}

				// The marker always goes in row 8 of the filtered column.
				CellAddress filterCell = new CellAddress(8, columnIndex);
				ExcelHelper.GetRange(sheet, filterCell.Address, (cellFrom) =>
				{
					ExcelHelper.GetCell(programDataSheet, ProgramData.FilterRow.Row, ProgramData.FilterRow.Column, (cellTo) =>
					{
						cellTo.Value = filterCell.Address;
					});

					ExcelHelper.GetCell(programDataSheet, ProgramData.FilterRow.Row + 1, ProgramData.FilterRow.Column, (cellTo) =>
					{
						cellFrom.Copy(cellTo);
					});

					cellFrom.Value = "Filter On";
					cellFrom.Font.Bold = true;
					cellFrom.Font.Color = ColorTranslator.ToOle(Color.Red);
				});

				if (protectContents)
				{
					programDataSheet.Protect(Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
				}
			});
		}

		/// <summary>
		/// Runs the action only when the active sheet is named exactly "Assessment", which is a
		/// case-sensitive comparison. Any exception is caught, so ok stays false and the caller
		/// keeps the dialog open. The boolean arguments are passed to SetQuietMode as they stand.
		/// </summary>
		private bool ApplyFilter(Action<_Worksheet> filterAction)
		{
			bool ok = false;
			ExcelHelper.GetActiveSheet(xlApp, (sheet) =>
			{
				if (string.Equals(sheet.Name, "Assessment"))
				{
					GRCTools.SetQuietMode(xlApp, () =>
					{
						try
						{
							filterAction?.Invoke(sheet);
							ok = true;
						}
						catch (Exception ex)
						{
							// Only the missing selection is reported as such; any other error is shown as it is.
							if (treeView.SelectedNode == null)
								MessageBox.Show("You have not selected a filter option.", "Select a Filter Option", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							else
								MessageBox.Show(ex.Message, "Select a Filter Option", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}, true, true, false);
				}
			});

			return ok;
		}

		/// <summary>
		/// Hierarchy depths below 3 are ignored. For each child of a scope one level above the
		/// requested level, the cell at that child's row in colIndex is tested. A match queues the
		/// child's whole block, from its own row to the row of its last descendant. For example, a
		/// child at row 20 whose last descendant is at row 27 adds "20:27".
		/// </summary>
		private void DoFilterRow(_Worksheet sheet, int level, int colIndex, Func<string, bool> checkValue)
		{
			List<string> filterRows;
			if (levels != null && level >= 3)
			{
				// filterRows stays null when no scope sits at that depth, and then nothing is
				// hidden and no marker is set.
				filterRows = null;

				// Lay danh sach ranh can filter
				levels.EnumLevels((scope) =>
				{
					if (scope.Level == (level - 1))
					{
						if (filterRows == null)
						{
							filterRows = new List<string>();
						}

						foreach (LevelTree<int> child in scope.Nodes)
						{
							string value = Convert.ToString(ExcelHelper.GetCellValue(sheet, child.Value, colIndex));
							if (checkValue(value))
							{
								LevelTree<int> last = child.LastOf(true);
								filterRows.Add(string.Format("{0}:{1}", child.Value, last.Value));
							}
						}
						// Stop
						return false;
					}
					// Continue
					return true;
				});

				// Join separator by regional setting
				string listSeparator = xlApp.International[XlApplicationInternational.xlListSeparator];
				// SplitByParts groups the block addresses using the limit 240 and the separator,
				// and each group is joined into one multi-area range that is hidden in a single
				// call.
				List<List<string>> parts = filterRows != null && filterRows.Count > 0 ? Utils.SplitByParts(filterRows, 240, listSeparator) : null;
				if (parts != null && parts.Count > 0)
				{
					foreach (List<string> part in parts)
					{
						// Filter => Hide rows
						ExcelHelper.GetRange(sheet, string.Join(listSeparator, part), range =>
						{
							ExcelHelper.GetEntireRow(range, row =>
							{
								row.Hidden = true;
							});
						});
					}

					// Mark once, so the saved original is the column's own cell
					SetFilterOn(sheet, colIndex);
				}
			}
		}

		/// <summary>
		/// Reads the workbook's "FilterOn" custom property as semicolon-separated column numbers.
		/// Parts that do not parse as integers are skipped, so a missing or empty value gives an
		/// empty list.
		/// </summary>
		private List<int> GetFilterColumns(_Worksheet sheet)
		{
			List<int> filterColumns = new List<int>();
			ExcelHelper.GetWorkbook(sheet, wb =>
			{
				ExcelHelper.GetCustomProperty(wb, "FilterOn", prop =>
				{
					string filters = ((string)prop.Value) ?? string.Empty;
					string[] parts = filters.Split(';');
					if (parts.Length > 0)
					{
						foreach (string part in parts)
						{
							int col;
							if (int.TryParse(part, out col))
							{
								filterColumns.Add(col);
							}
						}
					}
				});
			});

			return filterColumns;
		}

		/// <summary>
		/// Writes the list back in the format GetFilterColumns reads: [3, 7] becomes "3;7", and a
		/// null or empty list becomes an empty string.
		/// </summary>
		private void SetFilterColumns(_Worksheet sheet, List<int> filterColumns)
		{
			ExcelHelper.GetWorkbook(sheet, wb =>
			{
				string value = filterColumns != null && filterColumns.Any() ? string.Join(";", filterColumns) : string.Empty;
				ExcelHelper.AddCustomProperty(wb, "FilterOn", Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, value);
			});
		}

		/// <summary>
		/// The designer also gives this button DialogResult.Cancel, and the form uses it as its
		/// CancelButton, so Esc takes the same path.
		/// </summary>
		private void OnButtonCancelClick(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// The column letter is appended to the caption. For example, "Key Controls" with column N
		/// becomes "Key Controls (Column N)". The FilterParam is kept in Tag, where OnButtonOkClick
		/// reads it back from the selected node's parent.
		/// </summary>
		private TreeNode GetTreeNodeWithColumn(string nodeText, FilterParam fp, TreeNode[] nodes)
		{
			TreeNode node = new TreeNode($"{nodeText} (Column {fp.ColumnID})");
			// An empty list range gives no value nodes.
			if (nodes != null)
				node.Nodes.AddRange(nodes);
			node.Tag = fp;
			return node;
		}

		/// <summary>
		/// Disposes the designer container when one exists, then lets the base form release its own
		/// resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. Enter triggers OK through AcceptButton, the tree grows with the window,
		/// and the buttons stay anchored to the bottom corners.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonOk = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.treeView = new TreeView();
			this.label1 = new System.Windows.Forms.Label();
			this.buttonUnhideAll = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// buttonOk
			// 
			this.buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonOk.Font = new System.Drawing.Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.buttonOk.Location = new System.Drawing.Point(376, 605);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(75, 23);
			this.buttonOk.TabIndex = 1;
			this.buttonOk.Text = "OK";
			this.buttonOk.UseVisualStyleBackColor = true;
			this.buttonOk.Click += new EventHandler(this.OnButtonOkClick);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Font = new System.Drawing.Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.buttonCancel.Location = new System.Drawing.Point(295, 605);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new EventHandler(this.OnButtonCancelClick);
			// 
			// treeView
			// 
			this.treeView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.treeView.Font = new System.Drawing.Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.treeView.Location = new System.Drawing.Point(23, 34);
			this.treeView.Margin = new Padding(0);
			this.treeView.Name = "treeView";
			this.treeView.Size = new System.Drawing.Size(428, 558);
			this.treeView.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.label1.Location = new System.Drawing.Point(20, 14);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 15);
			this.label1.TabIndex = 4;
			this.label1.Text = "PlaybookType";
			// 
			// buttonUnhideAll
			// 
			this.buttonUnhideAll.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.buttonUnhideAll.Font = new System.Drawing.Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.buttonUnhideAll.Location = new System.Drawing.Point(23, 605);
			this.buttonUnhideAll.Name = "buttonUnhideAll";
			this.buttonUnhideAll.Size = new System.Drawing.Size(99, 23);
			this.buttonUnhideAll.TabIndex = 5;
			this.buttonUnhideAll.Text = "Unhide all rows";
			this.buttonUnhideAll.UseVisualStyleBackColor = true;
			this.buttonUnhideAll.Click += new EventHandler(this.OnButtonUnhideAllClick);
			// 
			// SelectFilter
			// 
			this.AcceptButton = this.buttonOk;
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(474, 639);
			this.Controls.Add(this.buttonUnhideAll);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.treeView);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOk);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectFilter";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Select response to filter on";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
