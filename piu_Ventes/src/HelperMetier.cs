namespace piu_Ventes
{
    /// <summary>The helpers of the sale's business objects (codes of the kinds stored...).</summary>
    public partial class HelperMetier
    {
        public MetierNomenclature MetierNomenclature { get; } = new MetierNomenclature();
    }
}
