using System.Collections.Generic;

namespace StockIdeal
{
    /// <summary>
    /// Reference levels of one store taken from the grid of the manual entry (BrowseStockIdeal.
    /// SauveRef): ideal stock by size order, so that they can be applied to the other models of a
    /// group whose size numbers differ but whose size orders match.
    /// </summary>
    internal class _Donnee_Ref
    {
        public string No_Magasin = "";

        /// <summary>Size order -> ideal stock.</summary>
        public Dictionary<int, int> DicTaille = new Dictionary<int, int>();
    }
}
