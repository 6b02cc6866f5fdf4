namespace logger
{
    public partial class AuditNF525
    {
        /// <summary>
        /// Records an event the program defines itself (FonctionEditeurAuditNF525): its
        /// number and name, with the description.
        /// </summary>
        public void AuditFonctionEditeur(FonctionEditeurAuditNF525 Fonction, string Descriptif)
        {
            Enregistrer((int)Fonction, Fonction.ToString(), Descriptif);
        }
    }
}
