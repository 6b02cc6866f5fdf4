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
    }
}
