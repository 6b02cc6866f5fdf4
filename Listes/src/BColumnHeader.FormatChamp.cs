using System.Drawing;
using RepCommon;

namespace Listes
{
    /// <summary>
    /// Header font when the list is sorted on the column, and how the cell text is formatted
    /// (FormatChamp: upper case, decimal, percent...).
    /// </summary>
    public partial class BColumnHeader
    {
        /// <summary>Font of the header when the list is sorted on this column.</summary>
        public Font SFont { get; set; }

        /// <summary>How a cell value is written (upper case, decimal, percent...).</summary>
        public ColumnCasing FormatChamp { get; set; } = ColumnCasing.None;
    }
}
