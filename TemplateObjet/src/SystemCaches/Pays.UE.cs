namespace TemplateObjet.SystemCaches
{
    public partial class Pays
    {
        /// <summary>True for a country of the European Union (pays.ue).</summary>
        public bool UE;
    }
}
