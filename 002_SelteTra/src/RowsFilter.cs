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
    /// What the row filter takes for an unanswered cell.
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
    /// The Assessment columns whose answers the mask tests, in the mask's column order: in scope,
    /// key control, control process maturity, control question response.
    /// </summary>
    static class CellRef
    {
        public static readonly string[] ColRange = { "M", "N", "Q", "R" };
    }

    /// <summary>
    /// The column that carries each item row's reference number.
    /// </summary>
    static class ColDef
    {
        public const string ColRef = "H";
    }
}
