using System;
using System.Collections.Generic;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;

namespace SelteTra
{
	/// <summary>
	/// A rule of the rows filter: decides whether an item with the cell text v is shown. parent is
	/// the item's parent row (null for a top item), u the rule's terms (u[0] the rule's name qq, u[1]
	/// the first pattern), nn the rule's further terms.
	/// </summary>
	delegate bool ChooseMarkToLoweLevel(ref LevelTree<int>.LevelItem parent, bool deepCheck, string v, string[] u, string qq, ref string[] nn);

	/// <summary>
	/// The add-in's levels of the Assessment sheet: each node is an item row (Value is its row
	/// number, Level the level in column A). The rows filter decides here which rows are shown and
	/// then applies that to the sheet the tree was read from.
	/// Arrays handed to the filter hold columns read from row 1: their first element is row 1 and
	/// their first column is column 1, whatever the array's lower bounds.
	/// </summary>
	partial class LevelTree<T>
	{
		/// <summary>
		/// A row as a filter rule sees it: its number and its cells (values[0] is column A).
		/// </summary>
		public class LevelItem
		{
			public int row;
			public object[] values;

			public LevelItem(int row, object[] values)
			{
				this.row = row;
				this.values = values;
			}
		}

		/// <summary>
		/// The cells of the node's row (values[0] is column A), read from the sheet by GetValue.
		/// </summary>
		public object[] values;

		/// <summary>
		/// Visibility the filter decided: true hidden, false shown, null not decided (left as it is).
		/// </summary>
		bool? hidden;

		/// <summary>
		/// Whether a level-3 row's answer matches the mask rule being read; null while no rule is read.
		/// </summary>
		bool? picked;

		/// <summary>
		/// The sheet the tree's rows are on, kept by the root.
		/// </summary>
		Excel._Worksheet worksheet;

		/// <summary>
		/// The node's row.
		/// </summary>
		public int index => Convert.ToInt32(Value);

		public bool HasChildren => Nodes != null && Nodes.Count > 0;

		public List<LevelTree<T>> Children => Nodes ?? new List<LevelTree<T>>();

		/// <summary>
		/// Depth of the node in the tree whatever its Level: a top node is 1, its children 2.
		/// </summary>
		public int AbsoluteIndex
		{
			get
			{
				int depth = 0;
				for (var node = this; node.Parent != null; node = node.Parent)
					depth++;
				return depth;
			}
		}

		/// <summary>
		/// firstChild false gives the node itself, the first row of its block; otherwise the first
		/// row below it, as FirstOf(true). A node without children gives itself.
		/// </summary>
		public LevelTree<T> FirstOf(bool? firstChild = null)
		{
			return (firstChild ?? true) ? FirstOf(true) : this;
		}

		/// <summary>
		/// The last row of the node's block (its deepest last descendant, as LastOf(true)); either
		/// argument false gives its last direct child instead, as LastOf(false).
		/// </summary>
		public LevelTree<T> LastOf(bool? isLastNeighbor = null, bool? firstChild = null)
		{
			return LastOf(isLastNeighbor ?? firstChild ?? true);
		}

		/// <summary>
		/// The next node under the same parent, or null for the last one.
		/// </summary>
		public LevelTree<T> NextNode()
		{
			if (Parent == null || Parent.Nodes == null)
				return null;
			int i = Parent.Nodes.IndexOf(this);
			return (i >= 0 && i + 1 < Parent.Nodes.Count) ? Parent.Nodes[i + 1] : null;
		}

		/// <summary>
		/// Reads the levels of the used cells of a column from startRow down; a cell that is not a
		/// number gets defaultLevel (0 adds it beside the row before). An empty column gives an
		/// empty tree.
		/// </summary>
		public static LevelTree<T> ReadWorksheetColumn(Excel._Worksheet sheet, object columnID, int startRow, int defaultLevel)
		{
			var tree = new LevelTree<T>();
			tree.worksheet = sheet;
			ExcelHelper.GetUsedRangeColumn(sheet, columnID, column =>
			{
				var cells = ExcelHelper.GetValues(column);
				if (cells == null)
					return;
				for (int i = cells.GetLowerBound(0); i <= cells.GetUpperBound(0); i++)
				{
					int row = i - cells.GetLowerBound(0) + column.Row;
					object cell = cells[i, cells.GetLowerBound(1)];
					if (row >= startRow && cell != null)
						tree.Add(ExcelHelper.ConvertValue<int>(cell, defaultLevel), (T)Convert.ChangeType(row, typeof(T)));
				}
			});
			return tree;
		}

		/// <summary>
		/// Values of the sheet: column letters ("B") mean this node's cell in that column, whole
		/// columns ("M:P") those columns from row 1 to this node's row, anything else is an address. Several cells come as Excel gives them (an array from [1, 1]); one
		/// cell comes in a 1x1 array from [1, 1] too. Reading the node's cell also reads its row into values.
		/// </summary>
		public object GetValue(Excel._Worksheet sheet, string reference)
		{
			Root.worksheet = sheet;
			if (string.IsNullOrEmpty(reference))
				return null;

			string address = reference;
			if (reference.All(char.IsLetter))
			{
				address = reference + index.ToString();
				if (values == null)
					values = rowValues();
			}
			else if (System.Text.RegularExpressions.Regex.IsMatch(reference, "^[A-Za-z]+:[A-Za-z]+$"))
				address = reference.Replace(":", "1:") + index.ToString();

			object result = null;
			ExcelHelper.GetRange(sheet, address, (Excel.Range range) => result = range.Value);
			if (result is object[,])
				return result;
			var one = (object[,])Array.CreateInstance(typeof(object), new[] { 1, 1 }, new[] { 1, 1 });
			one[1, 1] = result;
			return one;
		}

		/// <summary>
		/// Address of this node's cell in the column (letters or number; none means column A),
		/// e.g. "H120".
		/// </summary>
		public string GetReference(Excel._Worksheet sheet, object column)
		{
			Root.worksheet = sheet;
			int col = ExcelHelper.Ref2Col(column);
			return ExcelHelper.Col2Ref(col > 0 ? col : 1) + index.ToString();
		}

		/// <summary>
		/// Starts a mask rule from the column that the caller filled: the rule read before is decided
		/// (RuleDecided), then each level-3 row of levels (deep: all, otherwise its direct children)
		/// up to this node's row matches where the column holds true or FormatTrue. True when every
		/// one matches.
		/// </summary>
		public bool MakeVisible(LevelTree<T> levels, bool deep, int column, object[,] values)
		{
			return StartRule(levels, deep, node => tryCell(values, node.index, column, out object cell)
				&& (cell is bool ? (bool)cell : string.Compare(cell as string, Consts.FormatTrue, true) == 0));
		}

		/// <summary>
		/// As MakeVisible with cell values, from a mask: a row matches where it holds true. True when
		/// every row matches, so the rule's other terms can change nothing.
		/// </summary>
		public bool MakeVisible(LevelTree<T> levels, bool deep, int column, bool?[,] mask)
		{
			return StartRule(levels, deep, node => tryCell(mask, node.index, column, out bool? mark) && mark == true);
		}

		/// <summary>
		/// The other terms n of the rule q being read: each level-3 row of levels (deep: all,
		/// otherwise its direct children) up to this node's row that matches no term yet matches
		/// when choose, given the row's parent (null for a top row) with the parent's values read,
		/// its text v in the column and the rule with one term (u = { q, term }), picks it for one
		/// of the terms; without choose its text must equal a term. A choose that picks with
		/// neither a row nor a text tells no rows apart, so it picks none. True when a row was picked.
		/// </summary>
		public bool MakeVisible(LevelTree<T> levels, bool deep, string q, ref string[] n, ChooseMarkToLoweLevel choose, int column, object[,] values)
		{
			LevelTree<int>.LevelItem none = null;
			if (choose != null && choose(ref none, deep, null, new[] { q }, q, ref n))
				return false;

			bool picked = false;
			foreach (var node in rowsOf(levels, deep).Where(item => item.picked == false))
			{
				if (!tryCell(values, node.index, column, out object cell))
					continue;
				string v = cell?.ToString();
				foreach (string term in n ?? new string[0])
				{
					bool show;
					if (choose != null)
					{
						LevelTree<int>.LevelItem parent = null;
						if (node.Parent != null && node.Parent.Parent != null)
						{
							if (node.Parent.values == null)
								node.Parent.values = node.Parent.rowValues();
							parent = new LevelTree<int>.LevelItem(node.Parent.index, node.Parent.values);
						}
						show = choose(ref parent, deep, v, new[] { q, term?.Trim() }, q, ref n);
					}
					else
						show = v != null && term != null && string.Compare(v, term.Trim(), true) == 0;

					if (show)
					{
						node.picked = true;
						picked = true;
						break;
					}
				}
			}
			return picked;
		}

		/// <summary>
		/// Fills the mask where the column of values is empty with fill (null takes such rows back
		/// to undecided): deep for every row up to this node's, otherwise this node's row only. A
		/// missing mask is made with one column.
		/// </summary>
		public void Complement(object[,] values, bool deep, int column, ref bool?[,] mask, bool? fill = true)
		{
			if (values == null)
				return;
			if (mask == null)
				mask = new bool?[values.GetUpperBound(0) + 1, 1];

			int first = deep ? values.GetLowerBound(0) : index;
			int last = Math.Min(values.GetUpperBound(0), Parent == null ? int.MaxValue : index);
			for (int row = first; row <= last; row++)
			{
				if (!tryCell(values, row, column, out object cell) || !(cell == null || cell as string == string.Empty))
					continue;
				int r = mask.GetLowerBound(0) + row - 1, c = mask.GetLowerBound(1) + column - 1;
				if (r <= mask.GetUpperBound(0) && c <= mask.GetUpperBound(1))
					mask[r, c] = fill;
			}
		}

		/// <summary>
		/// Breadth first through levels (deep: all rows, otherwise its direct children): a row of
		/// this level or a lower one (a higher number) that the mask leaves undecided in the column
		/// (counted from 0) takes its parent's mark.
		/// </summary>
		public void Complement(LevelTree<T> levels, bool deep, int level, ref bool?[,] mask, int column)
		{
			if (levels == null || mask == null)
				return;
			int c = mask.GetLowerBound(1) + column;
			if (c < mask.GetLowerBound(1) || c > mask.GetUpperBound(1))
				return;

			var queue = new Queue<LevelTree<T>>(levels.Children);
			while (queue.Count > 0)
			{
				var node = queue.Dequeue();
				int row = mask.GetLowerBound(0) + node.index - 1;
				var parent = node.Parent;
				int parentRow = parent == null ? -1 : mask.GetLowerBound(0) + parent.index - 1;
				if (node.Level >= level && parent != null && parent.Parent != null
					&& row >= mask.GetLowerBound(0) && row <= mask.GetUpperBound(0) && !mask[row, c].HasValue
					&& parentRow >= mask.GetLowerBound(0) && parentRow <= mask.GetUpperBound(0))
					mask[row, c] = mask[parentRow, c];
				if (deep)
					foreach (var child in node.Children)
						queue.Enqueue(child);
			}
		}

		/// <summary>
		/// Ends the mask rules: the rule read last is decided (RuleDecided); the rows below a
		/// decided level-3 row follow it, and a shown one needs its headers: its parent (deep: all
		/// its ancestors) is shown too. False when no rule decided a row: then nothing is to be
		/// applied.
		/// </summary>
		public bool MakeHeaderVisible(bool deep)
		{
			RuleDecided();
			bool decided = false;
			Root.Foreach(row =>
			{
				if (row.Level != Consts.EvenLow - 1 || !row.hidden.HasValue)
					return;
				decided = true;
				bool hide = row.hidden.Value;
				row.Foreach(item => item.hidden = hide);
				for (var node = row.Parent; !hide && node != null && node.Parent != null; node = node.Parent)
				{
					node.hidden = false;
					if (!deep)
						break;
				}
			});
			return decided;
		}

		/// <summary>
		/// Writes the decided visibility of the row's node (deep: and of its block) to the sheet;
		/// undecided rows keep theirs. Nothing happens before the tree knows its sheet.
		/// </summary>
		public void ApplyHidden(int row, bool deep)
		{
			var root = Root;
			var node = root.Find((T)Convert.ChangeType(row, typeof(T)));
			if (node == null || node == root || root.worksheet == null)
				return;

			node.EnumNodes(item =>
			{
				if (item.hidden.HasValue)
				{
					bool hide = item.hidden.Value;
					ExcelHelper.GetEntireRow(root.worksheet, item.index, 1, rows => rows.Hidden = hide);
				}
				return deep;
			});
		}

		/// <summary>
		/// A click on an item row folds or unfolds the rows below it: when any of them is hidden
		/// they are all shown, otherwise they are all hidden. The sheet follows when the tree knows
		/// it.
		/// </summary>
		public void HandleClicked(int row)
		{
			var node = Root.Find((T)Convert.ChangeType(row, typeof(T)));
			if (node == null || !node.HasChildren)
				return;

			bool anyHidden = !node.EnumNodes(item => item == node || item.hidden != true);
			foreach (var child in node.Children)
				child.EnumNodes(item =>
				{
					item.hidden = !anyHidden;
					return true;
				});
			foreach (var child in node.Children)
				ApplyHidden(child.index, true);
		}

		LevelTree<T> Root
		{
			get
			{
				var node = this;
				while (node.Parent != null)
					node = node.Parent;
				return node;
			}
		}

		/// <summary>
		/// Starts a mask rule: the rule read before is decided, then each level-3 row of levels up
		/// to this node's row matches as matches says. True when every one matches.
		/// </summary>
		bool StartRule(LevelTree<T> levels, bool deep, Func<LevelTree<T>, bool> matches)
		{
			RuleDecided();
			bool all = true;
			foreach (var node in rowsOf(levels, deep).Where(item => item.Level == Consts.EvenLow - 1))
			{
				node.picked = matches(node);
				all &= node.picked.Value;
			}
			return all;
		}

		/// <summary>
		/// Decides the mask rule being read: a level-3 row that doesn't match it is hidden, one that
		/// matches is shown unless an earlier rule hid it.
		/// </summary>
		void RuleDecided()
		{
			Root.EnumNodes(node =>
			{
				if (node.picked.HasValue)
					node.hidden = node.hidden == true || !node.picked.Value;
				node.picked = null;
				return true;
			});
		}

		/// <summary>
		/// The item rows of levels (not its root), deep or its direct children only, up to this
		/// node's row.
		/// </summary>
		IEnumerable<LevelTree<T>> rowsOf(LevelTree<T> levels, bool deep)
		{
			var result = new List<LevelTree<T>>();
			if (levels == null)
				return result;
			int lastRow = Parent == null ? int.MaxValue : index;
			if (deep)
				levels.EnumNodes(node =>
				{
					if (node.Parent != null && node.index <= lastRow)
						result.Add(node);
					return true;
				});
			else
				result.AddRange(levels.Children.Where(node => node.index <= lastRow));
			return result;
		}

		static bool tryCell<TV>(TV[,] array, int row, int column, out TV cell)
		{
			cell = default(TV);
			if (array == null)
				return false;
			int r = array.GetLowerBound(0) + row - 1, c = array.GetLowerBound(1) + column - 1;
			if (r < array.GetLowerBound(0) || r > array.GetUpperBound(0) || c < array.GetLowerBound(1) || c > array.GetUpperBound(1))
				return false;
			cell = array[r, c];
			return true;
		}

		/// <summary>
		/// The cells of this node's row on the tree's sheet, from column A to the last used column.
		/// </summary>
		object[] rowValues()
		{
			var sheet = Root.worksheet;
			if (sheet == null || Parent == null)
				return null;

			object[] result = null;
			Excel.Range used = sheet.UsedRange;
			int lastColumn = used.Column + used.Columns.Count - 1;
			Marshal.ReleaseComObject(used);
			ExcelHelper.GetRange(sheet, index, 1, 1, lastColumn, (Excel.Range range) =>
			{
				var cells = ExcelHelper.GetValues(range);
				result = new object[cells.GetLength(1)];
				for (int c = 0; c < result.Length; c++)
					result[c] = cells[cells.GetLowerBound(0), cells.GetLowerBound(1) + c];
			});
			return result;
		}
	}
}
