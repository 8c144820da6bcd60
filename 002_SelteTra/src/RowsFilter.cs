namespace SelteTra
{
    /// <summary>
    /// The syntax of the row filter's mask (MaskLevel3.txt, else Consts.DefaultForMask), one rule a
    /// line: "question=term|term&amp;term". A line that starts with white space, or is only "-",
    /// is not in scope. A term that starts with CheckPrefix names a check mark.
    /// </summary>
    static class ChecksplanConsts
    {
        public const char ChecksDelimiter = '-';
        public const char ListSep = '=';
        public const char OrDelimiter = '|';
        public const char AndDelimiter = '&';
        public const string CheckPrefix = "#";
    }

    /// <summary>
    /// What the row filter takes for an unanswered cell, or for a rule without a term (which
    /// then matches the unanswered rows).
    /// </summary>
    static class ColID
    {
        /// <summary>
        /// True for no value, an empty text or white space.
        /// </summary>
        public static bool IsNull(object value)
        {
            return value == null || (value is string text && string.IsNullOrWhiteSpace(text));
        }
    }

    /// <summary>
    /// The columns that each rule of the mask reads, by the rule's place among the rules in scope:
    /// its answer column (M, in scope, for the first rule, the next column for each further rule)
    /// and the three after it, so the first rule's block also holds the answers of the next three.
    /// </summary>
    static class CellRef
    {
        public static readonly RuleColumns ColRange = new RuleColumns();

        public class RuleColumns
        {
            public string this[int rule] => ExcelHelper.Col2Ref(13 + rule) + ":" + ExcelHelper.Col2Ref(16 + rule);
        }
    }

    /// <summary>
    /// The column that carries each item row's reference number.
    /// </summary>
    static class ColDef
    {
        public const string ColRef = "H";
    }
}
