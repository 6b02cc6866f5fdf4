using System;
using System.Collections.Generic;

namespace piu_Ventes
{
    /// <summary>
    /// Order of the lines on a grouped receipt: by edit group, then by the label the receipt
    /// groups on (brand, or the RFS label for lines sold by sub-family; or the RFS label), then in
    /// the order they were rung up, so that the lines of one heading stand together.
    /// </summary>
    public class TDetVteComparerNF525 : IComparer<MetierDebit.DetVte>
    {
        readonly TypeRegroupementTicket _Type;

        public TDetVteComparerNF525(TypeRegroupementTicket Type)
        {
            _Type = Type;
        }

        /// <summary>The heading of the line under the grouping.</summary>
        public string Groupe(MetierDebit.DetVte d)
        {
            switch (_Type)
            {
                case TypeRegroupementTicket.Marque:
                    return (d.IsVteRFS ? d.LibelleRFS : d.LibMarque) ?? "";
                case TypeRegroupementTicket.RFS:
                    return d.LibelleRFS ?? "";
                default:
                    return "";
            }
        }

        public int Compare(MetierDebit.DetVte x, MetierDebit.DetVte y)
        {
            int c = x.GroupeEdit.CompareTo(y.GroupeEdit);
            if (c != 0) return c;
            c = string.Compare(Groupe(x), Groupe(y), StringComparison.CurrentCultureIgnoreCase);
            if (c != 0) return c;
            return x.Ordre.CompareTo(y.Ordre);
        }
    }
}
