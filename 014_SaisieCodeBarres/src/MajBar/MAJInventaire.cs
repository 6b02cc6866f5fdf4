namespace SaisieCodeBarres.MajBar
{
    /// <summary>Mise à jour d'une saisie d'inventaire (entinvbar) : le stock compté du magasin. Treatment "MAJINVBAR".</summary>
    public partial class MAJInventaire : MiseAJourBar
    {
        public override string NomTraitement => "MAJINVBAR";
    }
}
