/*
 * Pairs a column ID with a level, 5 unless given, and prints as the ID, or as the full type name
 * when the ID is null or empty.
 */
namespace SelteTra
{
    class FilterParam
    {
        public readonly string ColumnID;
        public readonly int Level;
        public FilterParam(string colID, int level = 5)
        {
            ColumnID = colID;
            Level = level;
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(ColumnID) ? base.ToString() : ColumnID;
        }
    }
}
