using System.Windows.Forms;

namespace Listes
{
    /// <summary>
    /// A line of a list: one cell per column (data), plus one cell past the columns that carries
    /// the object the line stands for.
    /// </summary>
    public partial class BListViewItem
    {
        public BListViewItemData[] data;

        public BListViewItem() : this(0) { }

        public BListViewItem(int NbColonnes)
        {
            data = new BListViewItemData[NbColonnes + 1];
            for (int i = 0; i < data.Length; i++) data[i] = new BListViewItemData();
        }
    }

    /// <summary>One cell of a list line: its value, a tag, and its check box state.</summary>
    public partial class BListViewItemData
    {
        public object donnee;
        public object Tag;
        public CheckState Check = CheckState.Unchecked;
    }
}
