namespace SaisieCodeBarres.Retours
{
    /// <summary>Header of a barcode supplier-return entry (entmvtbar / mvtcode).</summary>
    public partial class EnteteRet : EnteteBar
    {
        public override string Table => "entmvtbar";
        public override string TableLignes => "mvtcode";
        public override string Titre => LoadResources.LoadPack.Translate("Saisie de retour fournisseur");
    }
}
