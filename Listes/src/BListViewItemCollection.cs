using System.Collections.Generic;

namespace Listes
{
    /// <summary>
    /// The lines of a BListView, filled between BeginUpdate and EndUpdate; EndUpdate shows them.
    /// </summary>
    public partial class BListViewItemCollection : List<BListViewItem>
    {
    }
}
