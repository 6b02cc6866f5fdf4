namespace SaisieCodeBarres.MajBar
{
    /// <summary>Mise à jour d'une saisie de mouvement (entmvtbar, retour fournisseur) : l'ajustement du stock. Treatment "MAJMVTBAR".</summary>
    public partial class MAJAjustement : MiseAJourBar
    {
        public override string NomTraitement => "MAJMVTBAR";
    }
}
