namespace RepGestionBase.Replication
{
    public abstract partial class Instruction
    {
        Instructions _Enfants;

        /// <summary>
        /// Instructions applied just after this one (the lines of a header, for example):
        /// an inserted row gives its key to the inserts that follow it here when their table has
        /// that key column and they do not give it (see Instructions.Appliquer).
        /// </summary>
        public Instructions Instructions => _Enfants ?? (_Enfants = new Instructions());

        /// <summary>The instructions attached to this one, or null when there are none.</summary>
        internal Instructions InstructionsSuivantes => _Enfants;
    }
}
