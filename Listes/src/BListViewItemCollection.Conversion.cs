using System.Collections;

namespace Listes
{
    public partial class BListViewItemCollection
    {
        /// <summary>The lines as the untyped list older callers read (a copy).</summary>
        public static explicit operator ArrayList(BListViewItemCollection Lignes) => new ArrayList(Lignes);
    }
}
