/*
 * Defines the marker kinds found in a merge area and what each does to the master context using
 * the lookup context. Parse maps marker text to a subclass, and the caller sets Row and Column to
 * the marker's position. Apply uses them as 1-based indices into the value array or, for copy, to
 * find sheet rows.
 */
using System;
using System.Text.RegularExpressions;

namespace SelteTra {
    /// <summary>
    /// One marker of a merge area: its kind and its 1-based position inside the area.
    /// </summary>
    abstract class MergeMethod {
        public MergeMode Mode { get; protected set; }
        public int Row { get; set; }
        public int Column { get; set; }

        public abstract void Apply(MergeContext master, MergeContext lookup);

        /// <summary>
        /// "##sum", "##copy" and "##criteria[id]" give their method; any other text gives null.
        /// </summary>
        public static MergeMethod Parse(string text) {
            if (string.IsNullOrEmpty(text) || !text.StartsWith(Consts.MethodPrefix)) return null;
            string macro = text.Substring(Consts.MethodPrefix.Length).Trim();
            // Sum and copy need the whole remainder to match, ignoring case and surrounding
            // spaces; criteria needs only the start, and its constructor reads the bracket part.
            if (string.Compare(macro, "sum", true) == 0) return new MergeMethodSum();
            if (string.Compare(macro, "copy", true) == 0) return new MergeMethodCopy();
            if (macro.StartsWith("criteria", StringComparison.OrdinalIgnoreCase)) return new MergeMethodCriteria(macro);
            return null;
        }
    }

    class MergeMethodSum : MergeMethod {
        public MergeMethodSum() {
            Mode = MergeMode.sum;
        }

        public override void Apply(MergeContext master, MergeContext lookup) {
            object[,] a = master.GetValues();
            object[,] b = lookup.GetValues();
            if (Row < 1 || Column < 1 ||
                Row > a.GetLength(0) ||
                Column > a.GetLength(1)) return;

            double v = 0;
            try {
                v = Convert.ToDouble(a[Row, Column]) + Convert.ToDouble(b[Row, Column]);
                // A sum that rounds to zero empties the cell: 0.3 + 0.1 gives 0.4, which rounds to
                // 0, so the cell becomes null.
                a[Row, Column] = Math.Round(v) == 0 ? (double?)null : v;
            }
            catch (Exception) { }
        }
    }

    class MergeMethodCriteria : MergeMethod {
        /// <summary>
        /// The pattern is case-sensitive and captures the word characters inside the brackets, so
        /// "criteria [pb_city]" yields the id pb_city; without a match id stays null.
        /// </summary>
        private static Regex rx = new Regex(@"criteria\s*\[(\w+)\]");

        private string id;

        public MergeMethodCriteria(string macro) {
            Mode = MergeMode.criteria;
            Match match = rx.Match(macro);
            if (match != null && match.Success) {
                GroupCollection groups = match.Groups;
                if (groups != null && groups.Count > 1) id = groups[1].Value;
            }
        }

        public override void Apply(MergeContext master, MergeContext lookup) {
            if (string.Compare(id, "newline", true) == 0) {
                // For newline the pending master values are written with the text number format
                // "@", and the master moves one row down for the next writes.
                master.Update(1, "@");
                return;
            }

            object value = lookup.GetDetails(id);
            object[,] a = master.GetValues();
            if (Row < 1 || Column < 1 ||
                Row > a.GetLength(0) ||
                Column > a.GetLength(1)) return;

            a[Row, Column] = value;
        }
    }
    class MergeMethodCopy : MergeMethod {
        public MergeMethodCopy() {
            Mode = MergeMode.copy;
        }

        public override void Apply(MergeContext master, MergeContext lookup) {
            // The marker row is relative to the area; adding the area's first sheet row and
            // subtracting one gives the sheet row, so row 3 of an area starting at row 10 is row
            // 12.
            master.CopyRows(lookup, Row + lookup.Area.Row - 1, 0);
        }
    }
}
