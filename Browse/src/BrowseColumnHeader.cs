using System.ComponentModel;
using System.Drawing;
using RepCommon;

namespace Browse
{
    /// <summary>
    /// A column of a Browse list as the designers declare it: its SQL expression (ChampSQL), its
    /// width, fonts and colours, how its text is formatted (FormatChamp), whether it sorts on a
    /// click (AutoTrie), sums (AutoGt) or is editable (ColonneEdit).
    /// </summary>
    [ToolboxItem(false)]
    public partial class BrowseColumnHeader : Listes.BColumnHeader
    {

        public string ChampSQL { get; set; } = "";


        public int ImageIndex { get; set; } = -1;

        public string IconPackImg { get; set; }

        public bool AutoGt { get; set; }

        public bool AutoTrie { get; set; } = true;

        public bool ColonneEdit { get; set; }

        public ColumnCasing FormatChamp { get; set; } = ColumnCasing.None;

        public Font Font { get; set; }

        /// <summary>Font of the cells.</summary>
        public Font ColFont { get; set; }

        /// <summary>Font of the sorted column's header.</summary>
        public Font SFont { get; set; }

        public Color ForeColor { get; set; } = SystemColors.ControlText;

        /// <summary>Colour of the cells.</summary>
        public Color ColForeColor { get; set; } = Color.Black;

        /// <summary>Inner margins of the cells.</summary>
        public Rectangle MargeColumn { get; set; }
    }
}
