using TemplateObjet;

namespace norteRo.StockMini
{
    /// <summary>
    /// Informations (spécieales) supplémentaires relatifes aux alertes
    /// </summary>
    public class ParamsAlerte : SerializableXml<ParamsAlerte>
    {
        /// <summary>
        /// Coefficient de comparaison
        /// </summary>
        public decimal Coefficient;

        /// <summary>
        /// Type d'alerte
        /// </summary>
        public int TypeAlerte;
    }
}
