namespace TemplateObjet.SystemCaches
{
    public partial class Magasin
    {
        /// <summary>Town of the store (magasin.ville).</summary>
        public string Ville = "";

        /// <summary>Name of the store's company (societe.nom).</summary>
        public string NomSociete = "";

        /// <summary>Place of the store in the lists: stores are listed by their code.</summary>
        public int OrdreMagasin => Code;
    }

    public static class MagasinsExtensions
    {
        /// <summary>The store of a number that may be unknown (null: no store).</summary>
        public static Magasin GetByNo(this CacheItemList<Magasin> Liste, long? No, bool Recharger = false) => No.HasValue ? Liste.GetByNo(No.Value, Recharger) : null;
    }
}
