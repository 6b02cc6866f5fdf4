using TemplateObjet.SystemCaches;

namespace Ventes
{
    /// <summary>The sale screen's lookups of the session's stores (the screen does not import TemplateObjet.SystemCaches).</summary>
    internal static class MagasinsExtensionsVentes
    {
        /// <summary>The store of this code (null: none): CacheItemListExtensions.GetByCode.</summary>
        public static Magasin GetByCode(this CacheItemList<Magasin> Liste, int Code, bool Recharger) => CacheItemListExtensions.GetByCode(Liste, Code, Recharger);
    }
}
