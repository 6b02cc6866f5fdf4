namespace TemplateObjet.SystemCaches
{
    public partial class Magasin
    {
        /// <summary>Currency of the store (magasin.no_monnaies; 0: none set).</summary>
        public long NoMonnaie;
    }
}
