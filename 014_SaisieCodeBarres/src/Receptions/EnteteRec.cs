namespace SaisieCodeBarres.Receptions
{
    /// <summary>Header of a barcode receipt entry (entrecbar / reccode).</summary>
    public partial class EnteteRec : EnteteBar
    {
        public override string Table => "entrecbar";
        public override string TableLignes => "reccode";
        public override string Titre => LoadResources.LoadPack.Translate("Saisie de réception");
    }
}
