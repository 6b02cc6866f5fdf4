namespace RepGestionBase.Replication
{
    public partial class InstructionUpdateWithCondition
    {
        /// <summary>
        /// Apply the update on the master base too (as InsInsertMagic.ForceUpdateMaster); every
        /// write is applied to this base, the flag is kept for the callers that set it.
        /// </summary>
        public bool ForceUpdateMaster;
    }
}
