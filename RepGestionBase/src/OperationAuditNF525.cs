namespace RepGestionBase
{
    /// <summary>
    /// Operations the NF525 audit trail records (sent as their number).
    /// </summary>
    public enum OperationAuditNF525
    {
        Connexion = 1,
        Deconnexion = 2,
        Demarrage = 3,
        Arret = 4,
        Archivage = 5,
        Purge = 6,
        Restauration = 7,
        ExportDonnees = 8,
        ModificationParametres = 9,
        Erreur = 10,
    }
}
