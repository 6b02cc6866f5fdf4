namespace SaisieCodeBarres.MajBar
{
    /// <summary>Mise à jour d'une saisie de changement de prix (entprixbar) : les nouveaux prix. Treatment "MAJPRIXBAR".</summary>
    public partial class MAJChangPrix : MiseAJourBar
    {
        public override string NomTraitement => "MAJPRIXBAR";
    }
}
