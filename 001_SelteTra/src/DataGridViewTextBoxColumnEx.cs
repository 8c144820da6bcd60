/*
 * A text box column whose headers are DataGridViewColumnHeaderCellEx and whose sorting is
 * programmatic, so clicking a header does not sort by itself.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SelteTra
{
    public class DataGridViewTextBoxColumnEx : DataGridViewTextBoxColumn
    {
        public DataGridViewTextBoxColumnEx()
        {
            base.DefaultHeaderCellType = typeof(DataGridViewColumnHeaderCellEx);
            this.SortMode = DataGridViewColumnSortMode.Programmatic;
        }

        /// <summary>
        /// Hides the base property as read-only, always reporting the extended header type and kept
        /// out of the designer and serialization.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Type DefaultHeaderCellType
        {
            get
            {
                return typeof(DataGridViewColumnHeaderCellEx);
            }
        }
    }


}
