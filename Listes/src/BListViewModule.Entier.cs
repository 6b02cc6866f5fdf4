using System;

namespace Listes
{
    public partial struct BListViewModule
    {
        /// <summary>The value of the cell (an object[] for a cell of several values).</summary>
        public object Donnees => donnee;

        /// <summary>The value as a whole number (0 when empty, the first value of several).</summary>
        public long Int64
        {
            get
            {
                object v = donnee is object[] a ? (a.Length > 0 ? a[0] : null) : donnee;
                return v == null || v is DBNull ? 0 : Convert.ToInt64(v);
            }
        }
    }
}
