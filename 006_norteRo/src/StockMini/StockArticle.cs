using System;
using System.Collections.Generic;
using VirtualObjects;

namespace norteRo.StockMini
{
    /// <summary>
    /// One article line (critmod, size, store) with its stock, its ideal (minimum) stock and the
    /// quantities the restock computes for it. NoArticle is "" for a line that does not exist in
    /// the database yet (built with the number 0): saving it inserts a new article row.
    /// </summary>
    [Serializable]
    public class StockArticle
    {
        public readonly ArticleKey Key;

        /// <summary>Number of the article row ("" while the line is still to be created).</summary>
        public string NoArticle = "";

        public string No_Magasin = "";

        public int Stock;

        /// <summary>Ideal (minimum) stock of the line.</summary>
        public int StockIdeal;

        /// <summary>Ideal stock as loaded: a line is saved only when StockIdeal differs from it.</summary>
        public int StockIdealOrigin;

        public int QteVendue;

        public decimal PA;

        public decimal PAHC;

        public decimal PV;

        public decimal PVHT;

        public string NoMarque = "";

        /// <summary>Quantity still to come from orders already placed.</summary>
        public int QteAlreadyOrdered;

        /// <summary>Safety quantity kept above the ideal stock.</summary>
        public int QteReserve;

        /// <summary>Quantity missing to reach the ideal stock plus the reserve.</summary>
        public int QteNeeded;

        /// <summary>Quantity above the ideal stock plus the reserve, that can be given away.</summary>
        public int QteDispo;

        /// <summary>Article of the same line in the depot store (null when none).</summary>
        public string No_Article_Depot;

        public bool SansMouvement;

        /// <summary>Priority order of the line (size order) in the restock.</summary>
        public int OrdrePrio;

        /// <summary>A line loaded from the database, with its article number.</summary>
        public StockArticle(ArticleKey Key, string NoArticle)
        {
            this.Key = Key;
            this.NoArticle = NoArticle ?? "";
        }

        /// <summary>Data of the article row shared by its lines (null for a line built without it).</summary>
        public readonly DonneeArt Donnee;

        /// <summary>Order of the size of the line in its grid (0 without article data).</summary>
        public int OrdreTaille
        {
            get { return Donnee == null ? 0 : Donnee.OrdreTaille; }
        }

        /// <summary>
        /// A line of the restock: the data of its article row is taken from DicArticle (by article
        /// number), or put there with this size order when the row is met for the first time.
        /// </summary>
        public StockArticle(ArticleKey Key, string NoArticle, Dictionary<string, DonneeArt> DicArticle, int OrdreTaille)
            : this(Key, NoArticle)
        {
            if (DicArticle == null || !DicArticle.TryGetValue(this.NoArticle, out Donnee))
            {
                Donnee = new DonneeArt(this.NoArticle, OrdreTaille);
                if (DicArticle != null)
                    DicArticle[this.NoArticle] = Donnee;
            }
        }

        /// <summary>
        /// A line by article number as a number: 0 is a line still to be created (NoArticle "").
        /// </summary>
        public StockArticle(ArticleKey Key, long NoArticle)
            : this(Key, NoArticle == 0 ? "" : NoArticle.ToString())
        {
        }
    }
}
