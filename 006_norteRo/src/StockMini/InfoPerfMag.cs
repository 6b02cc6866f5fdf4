using System;

namespace norteRo.StockMini
{
    /// <summary>
    /// Figures of one model in one store over the reference period, from which its replenishment
    /// priority is deduced (CalculPrioReapro): quantities sold and delivered since the dates,
    /// stock and orders in progress, mean prices, the sales index and the store's share of the
    /// brand's sales.
    /// </summary>
    [Serializable]
    public class InfoPerfMag
    {
        public Magasin Magasin;

        /// <summary>Sales index: sold / delivered over the period (sold / (stock + sold) with nothing delivered).</summary>
        public decimal IndVte;

        public decimal PA;

        public decimal PV;

        public int Stock;

        /// <summary>Quantity sold since the sales date.</summary>
        public int Ventes;

        /// <summary>Quantity delivered into the store since the moves date.</summary>
        public int Livres;

        /// <summary>Quantity on order.</summary>
        public int Commandes;

        /// <summary>Share (in %) of the brand's sales made by this store over the period.</summary>
        public decimal PourcentMarque;

        public InfoPerfMag(Magasin Magasin)
        {
            this.Magasin = Magasin;
        }
    }
}
