namespace SaisieCodeBarres.Inventaire
{
    /// <summary>Header of a barcode inventory entry (entinvbar / invcode).</summary>
    public partial class EnteteInv : EnteteBar
    {
        public override string Table => "entinvbar";
        public override string TableLignes => "invcode";
        public override string Titre => LoadResources.LoadPack.Translate("Saisie d'inventaire");
    }
}
