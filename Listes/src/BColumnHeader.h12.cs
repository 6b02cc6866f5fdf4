using System.Drawing;
using System.Windows.Forms;

namespace Listes
{
    /// <summary>
    /// A column of a list: its header text and width, the font and colour of its cells, whether a
    /// click on it sorts the list, its position and the margins of its cells.
    /// </summary>
    public partial class BColumnHeader : ColumnHeader
    {
        private ListView _ListView;

        /// <summary>A click on the header sorts the list on this column.</summary>
        public bool AutoTrie { get; set; }
        /// <summary>Font and colour of the cells of the column.</summary>
        public Font ColFont { get; set; }
        public Color ColForeColor { get; set; } = Color.Black;
        /// <summary>Font and colour of the header.</summary>
        public Font Font { get; set; }
        public Color ForeColor { get; set; } = SystemColors.ControlText;
        /// <summary>Images the cells can show (none when null).</summary>
        public ImageList IconPackImg { get; set; }
        /// <summary>Margins of the cells (left, top, right, bottom).</summary>
        public Rectangle MargeColumn { get; set; }
        /// <summary>Position of the column in the list.</summary>
        public int PosIndex { get; set; }

        /// <summary>The list the column belongs to (given by the designer before it is added).</summary>
        public new ListView ListView
        {
            get { return _ListView ?? base.ListView; }
            set { _ListView = value; }
        }
    }
}
