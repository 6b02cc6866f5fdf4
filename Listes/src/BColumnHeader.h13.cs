using System.Drawing;
using RepCommon;

namespace Listes
{
    /// <summary>
    /// Look of a column as the designers set it: fonts and colours of the header and cells, how
    /// the cell text is formatted (FormatChamp), the header icon and the cell margins.
    /// </summary>
    public partial class BColumnHeader
    {
        public Font Font { get; set; }

        /// <summary>Font of the cells.</summary>
        public Font ColFont { get; set; }

        /// <summary>Font of the header when the list is sorted on this column.</summary>
        public Font SFont { get; set; }

        public Color ForeColor { get; set; } = SystemColors.ControlText;

        /// <summary>Colour of the cells.</summary>
        public Color ColForeColor { get; set; } = Color.Black;

        /// <summary>How a cell value is written (upper case, decimal, percent...).</summary>
        public ColumnCasing FormatChamp { get; set; } = ColumnCasing.None;

        public Image IconPackImg { get; set; }

        /// <summary>Inner margins of the cells.</summary>
        public Rectangle MargeColumn { get; set; }
    }
}
