using System.ComponentModel;

namespace norteRo.StockMini
{
    /// <summary>
    /// How restocking priority is computed; only one mode exists.
    /// </summary>
    public enum ModeCalculPrioReappro
    {
        [Description("Proportion des ventes de l'article par magasin puis par marque")] VentesSurLivr = 0
    }

    /// <summary>Type d'alertes de stock mini / maxi.</summary>
    public enum TypeAlerte
    {
        /// <summary>Si X% des articles ont été vendu par rapport au stock.</summary>
        [Description( "Atteindre un % de ventes par rapport au stock" )]
        PourcentVentesStock = 0,
        /// <summary>Si X% des articles n'ont pas été vendu par rapport au stock.</summary>
        [Description( "Ne pas atteindre un % de ventes par rapport au stock" )]
        PourcentNonVentesStock
    }

    /// <summary>
    /// Where a priority comes from: saved, computed automatically or forced by hand.
    /// </summary>
    public enum TypePrio
    {
        SavedPrio = 0,
        AutoPrio = 1,
        ForcedPrio = 2
    }
}
