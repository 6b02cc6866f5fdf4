namespace SaisieCodeBarres.ChangementPrix
{
    /// <summary>Header of a barcode price-change entry (entprixbar / prixcode).</summary>
    public partial class EnteteChg : EnteteBar
    {
        public override string Table => "entprixbar";
        public override string TableLignes => "prixcode";
        public override string Titre => LoadResources.LoadPack.Translate("Saisie de changement de prix");
    }
}
