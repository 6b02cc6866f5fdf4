namespace WebServiceCore.SQL
{
    /// <summary>
    /// Paging of a list read by a web service: page size, page index, order, and whether the
    /// total number of rows is counted.
    /// </summary>
    public partial class PagerConfig
    {
        /// <summary>Number of rows of a page (0 or less: every row).</summary>
        public int Nb { get; set; } = 100;

        /// <summary>Index of the page, from 0.</summary>
        public int Page { get; set; }

        /// <summary>Count the total number of rows (TI: total items).</summary>
        public bool TI { get; set; } = true;

        /// <summary>
        /// Order, as a list of property names separated by commas, each one preceded by '+'
        /// (ascending, the default) or '-' (descending): "-CodeId,-Id".
        /// </summary>
        public string Sort { get; set; }
    }
}
