using System;

namespace RepMetier
{
    public partial class TClassTables
    {
        /// <summary>Sorts the rows of the list (their order of writing and showing).</summary>
        public void Sort(Comparison<TClassTable> Comparaison)
        {
            _Lignes.Sort(Comparaison);
        }

        /// <summary>Takes back into the list the row of that number taken out (deleted) before the save.</summary>
        internal bool RestoreSupprimee(RepGestionBase.Replication.MagicNumber Magic)
        {
            var l = _Supprimees.Find(x => SameMagic(x.MagicNumber, Magic));
            if (l == null) return false;
            _Supprimees.Remove(l);
            _Lignes.Add(l);
            l.Restore();
            return true;
        }
    }
}
