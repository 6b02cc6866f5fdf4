namespace Port.Params
{
    /// <summary>
    /// Mise en forme d'une édition de codes barres saisis : tri, critères affichés, code et
    /// libellé du modèle.
    /// </summary>
    public partial class OptionsEditionSaisieBarre
    {
        public ModesTriAffichageCritere TriCriteres = ModesTriAffichageCritere.NoModele;
        public ModesAffichageCritere AffichageCriteres = ModesAffichageCritere.Aucun;
        public bool AfficherCodeModele = true;
        public bool AfficherLibelleModele = true;
    }
}
