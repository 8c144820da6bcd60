// Stand-in for the Excel object model: as in Excel, a Range follows its cells when rows or columns
// are inserted or deleted before it (or inside it, which widens or narrows it).
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public partial class _Worksheet
    {
        /// <summary>One insert (Count &gt; 0) or delete (Count &lt; 0) of rows (Rows) or columns at At,
        /// across the span From..To of the other direction (the whole sheet for entire rows or columns).</summary>
        internal struct Shift
        {
            public bool Rows;
            public int At, Count, From, To;
        }

        /// <summary>The sheet's inserts and deletes in order; a Range applies those made after it.</summary>
        internal readonly List<Shift> Shifts = new List<Shift>();

        internal void AddShift(bool rows, int at, int count, int from, int to) =>
            Shifts.Add(new Shift { Rows = rows, At = at, Count = count, From = from, To = to });

        /// <summary>The areas as they are after the shifts from index first on.</summary>
        internal Area[] Follow(Area[] areas, int first)
        {
            var result = (Area[])areas.Clone();
            for (int s = first; s < Shifts.Count; s++)
                for (int i = 0; i < result.Length; i++)
                    result[i] = Follow(result[i], Shifts[s]);
            return result;
        }

        private static Area Follow(Area a, Shift s)
        {
            if (s.Rows)
            {
                if (a.C1 < s.From || a.C2 > s.To) return a;
                Move(a.R1, a.R2, Area.MaxRows, s, out int r1, out int r2);
                return new Area(r1, a.C1, r2, a.C2);
            }
            if (a.R1 < s.From || a.R2 > s.To) return a;
            Move(a.C1, a.C2, Area.MaxCols, s, out int c1, out int c2);
            return new Area(a.R1, c1, a.R2, c2);
        }

        /// <summary>Moves the span lo..hi of one direction (max its sheet's last row or column, which
        /// stays the last).</summary>
        private static void Move(int lo, int hi, int max, Shift s, out int newLo, out int newHi)
        {
            newLo = lo; newHi = hi;
            if (s.Count > 0)
            {
                if (lo >= s.At) newLo = lo + s.Count;
                if (hi >= s.At && hi < max) newHi = hi + s.Count;
            }
            else
            {
                int n = -s.Count, last = s.At + n - 1;
                newLo = lo > last ? lo - n : (lo >= s.At ? s.At : lo);
                if (hi < max) newHi = hi > last ? hi - n : (hi >= s.At ? s.At - 1 : hi);
                // A range whose cells were all deleted stays on the first row (column) after them.
                if (newHi < newLo) newHi = newLo;
            }
            newLo = System.Math.Min(newLo, max);
            newHi = System.Math.Min(newHi, max);
        }
    }
}
