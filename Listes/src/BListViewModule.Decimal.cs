using System;

namespace Listes
{
    public partial struct BListViewModule
    {
        /// <summary>The value as an amount (0 when empty, the first value of several); setting
        /// it replaces the value (keeping the others of a cell of several values).</summary>
        public decimal Decimal
        {
            get
            {
                object v = donnee is object[] a ? (a.Length > 0 ? a[0] : null) : donnee;
                return v == null || v is DBNull ? 0m : Convert.ToDecimal(v);
            }
            set
            {
                if (donnee is object[] a && a.Length > 0) a[0] = value;
                else donnee = value;
            }
        }
    }
}
