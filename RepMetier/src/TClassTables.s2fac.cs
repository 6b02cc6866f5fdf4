using System;

namespace RepMetier
{
    public partial class TClassTables
    {
        /// <summary>(s2fac) Sorts the rows of the list (their order of writing and showing).</summary>
        public void Sort(Comparison<TClassTable> Comparaison)
        {
            _Lignes.Sort(Comparaison);
        }

        /// <summary>
        /// (s2fac) Adds a new row and passes it, with the given values, to the table's
        /// EvAddNewClassTable handlers, which fill it.
        /// </summary>
        public TClassTable AddNewClassTable(object Champs)
        {
            var l = AddNewClassTable();
            _RefTable.RaiseAddNewClassTable(l, Champs);
            return l;
        }
    }
}
