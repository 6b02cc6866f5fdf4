namespace SaisieCodeBarres.MajBar
{
    /// <summary>Mise à jour d'une saisie de réception (entrecbar) : l'entrée en stock des codes reçus. Treatment "MAJRECBAR".</summary>
    public partial class MAJReceptionX : MiseAJourBar
    {
        public override string NomTraitement => "MAJRECBAR";
    }
}
