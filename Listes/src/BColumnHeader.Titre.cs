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
        string _Text = "";

        /// <summary>Title of the column; a change is shown by its list.</summary>
        public string Text { get { return _Text; } set { _Text = value; ListView?.ColonnesModifiees(); } }

        public int Width { get; set; } = 60;

        /// <summary>The list the column belongs to.</summary>
        public BListView ListView { get; set; }
    }
}
