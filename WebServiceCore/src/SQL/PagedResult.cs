using System.Collections.Generic;

namespace WebServiceCore.SQL
{
    /// <summary>
    /// One page of rows read by PagedQuery, with the paging it was read with.
    /// </summary>
    public partial class PagedResult<T>
    {
        /// <summary>Rows of the page.</summary>
        public List<T> Items { get; set; } = new List<T>();

        /// <summary>Total number of rows of the query (null when not counted, PagerConfig.TI false).</summary>
        public long? TotalItems { get; set; }

        /// <summary>Index of the page, from 0.</summary>
        public int Page { get; set; }

        /// <summary>Size of a page (0: every row).</summary>
        public int Nb { get; set; }

        /// <summary>True when rows follow this page.</summary>
        public bool HasMore { get; set; }
    }
}
