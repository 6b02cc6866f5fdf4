using System.Drawing;
using System.Windows.Forms;

namespace Listes
{
    /// <summary>
    /// Look of a column: the font and colour of its cells and header, whether a click on it sorts
    /// the list, the images its cells can show, its position and the margins of its cells.
    /// </summary>
    public partial class BColumnHeader
    {
        /// <summary>A click on the header sorts the list on this column.</summary>
        public bool AutoTrie { get; set; }
        public Font ColFont { get; set; }
        public Color ColForeColor { get; set; } = Color.Black;
        public Font Font { get; set; }
        public Color ForeColor { get; set; } = SystemColors.ControlText;
        /// <summary>Images the cells can show (none when null).</summary>
        public ImageList IconPackImg { get; set; }
        /// <summary>Margins of the cells (left, top, right, bottom).</summary>
        public Rectangle MargeColumn { get; set; }
        /// <summary>Position of the column in the list.</summary>
        public int PosIndex { get; set; }
    }
}
