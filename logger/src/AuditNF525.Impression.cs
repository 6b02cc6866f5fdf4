using System;

namespace logger
{
    public partial class AuditNF525
    {
        /// <summary>Event 150: the printer was unavailable (a document was not printed).</summary>
        public void Audit150_ImprimanteIndisponible(string Descriptif, Exception Erreur = null)
        {
            Enregistrer(150, "Imprimante indisponible", Erreur == null ? Descriptif : Descriptif + " : " + Erreur.Message);
        }
    }
}
