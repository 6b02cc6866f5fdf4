using System;

namespace VirtualObjects
{
    /// <summary>
    /// What the restock knows of one article row that does not change while it runs: its number
    /// and the order of its size in the size grid. One is kept per article number in the
    /// dictionary the restock passes to its article lines (norteRo.StockMini.StockArticle), so
    /// that the lines of one article read in several passes share it.
    /// </summary>
    [Serializable]
    public class DonneeArt
    {
        public readonly string NoArticle;

        /// <summary>Order of the size in its grid (libtaille.ordre).</summary>
        public int OrdreTaille;

        public DonneeArt(string NoArticle, int OrdreTaille)
        {
            this.NoArticle = NoArticle ?? "";
            this.OrdreTaille = OrdreTaille;
        }
    }
}
