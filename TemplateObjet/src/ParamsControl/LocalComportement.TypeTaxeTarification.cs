namespace TemplateObjet.ParamsControl
{
    public partial class LocalComportement
    {
        /// <summary>
        /// Tax of a price tier (parameters "ParamsClassTaxePV{B..F}"): Participante, the tier's
        /// prices count the tax in.
        /// </summary>
        public enum TypeTaxeTarification
        {
            Participante,
        }
    }
}
