using System.ComponentModel;

namespace Listes
{
    /// <summary>
    /// A column of a BListView as the designers declare it: its title, width and the list that
    /// shows it.
    /// </summary>
    [ToolboxItem(false)]
    public partial class BColumnHeader : Component
    {
        public string Text { get; set; } = "";

        public int Width { get; set; } = 60;

        /// <summary>The list the column belongs to.</summary>
        public BListView ListView { get; set; }
    }
}
