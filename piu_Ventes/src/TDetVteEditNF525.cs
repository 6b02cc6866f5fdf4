using System.Collections.Generic;

namespace piu_Ventes
{
    /// <summary>
    /// Order of the lines on a receipt without grouping: by edit group (sales before returns),
    /// then in the order they were rung up.
    /// </summary>
    public class TDetVteEditNF525 : IComparer<MetierDebit.DetVte>
    {
        public int Compare(MetierDebit.DetVte x, MetierDebit.DetVte y)
        {
            int c = x.GroupeEdit.CompareTo(y.GroupeEdit);
            if (c != 0) return c;
            return x.Ordre.CompareTo(y.Ordre);
        }
    }
}
