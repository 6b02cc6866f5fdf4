namespace RepGestionBase.Replication
{
    /// <summary>
    /// Puts a store (magasin of key No) in the quarantine state given (0: back in use).
    /// </summary>
    public partial class MagasinQuarantaine : InstructionQuarantaine
    {
        public MagasinQuarantaine(string No_Magasin, RepCommon.TypeQuarantaine Quarantaine) : base("magasin", No_Magasin, Quarantaine) { }
    }
}
