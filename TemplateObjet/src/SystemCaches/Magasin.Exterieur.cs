namespace TemplateObjet.SystemCaches
{
    public partial class Magasin
    {
        /// <summary>The store is an outside point of sale (magasin.exterieur): its prices may be typed freely.</summary>
        public bool Exterieur;
    }
}
