using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Listes
{
    /// <summary>
    /// Look of a line of a list (BListViewItem.Style): colours and font of the line, selected or
    /// not, the colour of its frame and the icon shown in its first cell (ImageIndex of
    /// IconPackImg, drawn IconSize pixels wide).
    /// </summary>
    [ToolboxItem(false)]
    public partial class BStyle : Component
    {
        public Color BackColor { get; set; } = SystemColors.Window;
        public Color ForeColor { get; set; } = SystemColors.WindowText;
        public Font Font { get; set; }
        public Color CadreColor { get; set; } = Color.Black;
        public Color SelectBackColor { get; set; } = SystemColors.Highlight;
        public Color SelectForeColor { get; set; } = SystemColors.HighlightText;
        public Font SelectFont { get; set; }
        /// <summary>Images of the icon (none when null).</summary>
        public ImageList IconPackImg { get; set; }
        public int IconSize { get; set; } = 16;
        /// <summary>Index of the icon in IconPackImg (-1: none).</summary>
        public int ImageIndex { get; set; } = -1;
    }
}
