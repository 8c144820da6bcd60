namespace SelteTra
{
    /// <summary>
    /// Cells of an assessment's "ProgramData" sheet that the add-in reads and writes. A1 holds the
    /// version the workbook was made for (GRCTools.PrrogamVersion); the lists the filter and the
    /// heatmap use sit in B3:B21, D3:D24 and the names TOD, TOE, Impact and Likelihood.
    /// </summary>
    static class ProgramData
    {
        /// <summary>
        /// The work mode shown in the page header and set by the Work Mode dialog.
        /// </summary>
        public static readonly CellAddress ViewMode = new CellAddress(1, 2);

        /// <summary>
        /// "Letter" or "Name": whether the link table (GetLinksSettings) starts at G3 or H3.
        /// </summary>
        public static readonly CellAddress SelectColumnMode = new CellAddress(1, 3);

        /// <summary>
        /// The address of the "Filter On" marker on the Assessment sheet; the cell below keeps the
        /// marker cell's original content.
        /// </summary>
        public static readonly CellAddress FilterRow = new CellAddress(1, 5);
    }
}
