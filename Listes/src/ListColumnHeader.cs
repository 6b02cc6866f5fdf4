using System.Collections.Generic;

namespace Listes
{
    /// <summary>
    /// The columns of a BListView, in display order.
    /// </summary>
    public partial class ListColumnHeader : List<BColumnHeader>
    {
        readonly BListView _Liste;

        public ListColumnHeader(BListView Liste)
        {
            _Liste = Liste;
        }

        public new void AddRange(IEnumerable<BColumnHeader> Colonnes)
        {
            foreach (var c in Colonnes) Add(c);
        }

        public new void Add(BColumnHeader Colonne)
        {
            if (Colonne == null) return;
            Colonne.ListView = _Liste;
            // A column given no position takes its place in the list.
            if (Colonne.PosIndex == 0) Colonne.PosIndex = Count;
            base.Add(Colonne);
            _Liste?.ColonnesChangees();
        }
    }
}
