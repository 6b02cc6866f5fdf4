using System;

namespace fr.obrora.reglement
{
    /// <summary>Flags of a payment type (reglement.flag).</summary>
    [Flags]
    public enum EFlagReglement
    {
        Aucun = 0,
        /// <summary>Payment on account of a group (club, school...): its sales are billed to the client family</summary>
        AccueilCollectif = 0x01,
    }
}
