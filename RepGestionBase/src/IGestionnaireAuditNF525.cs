using System;

namespace RepGestionBase
{
    /// <summary>
    /// Keeper of the NF525 audit trail: records an operation and extracts the trail.
    /// </summary>
    public interface IGestionnaireAuditNF525
    {
        void EnregistrementPiste(OperationAuditNF525 operation, string descriptif, string utilisateur, string terminal, string informations, string notes);
        void Extraction(AuditNF525ExtractEventHandler onExtract, int NUR = -1, DateTime? date_debut = null, DateTime? date_fin = null);
        void Close();
    }
}
