using System.Windows.Forms;

namespace Listes
{
    /// <summary>
    /// A line of a list: one cell per column (data), plus one cell past the columns that carries
    /// the object the line stands for.
    /// </summary>
    public partial class BListViewItem
    {
        public BListViewModule[] data;

        public BListViewItem() : this(0) { }

        public BListViewItem(int NbColonnes)
        {
            data = new BListViewModule[NbColonnes + 1];
        }
    }

    /// <summary>One cell of a list line: its value, a tag, and its check box state (a value
    /// type: a new line's cells are usable as soon as the array is made).</summary>
    public partial struct BListViewModule
    {
        public object donnee;
        public object Tag;
        public CheckState Check;
    }
}
