namespace RepGestionBase.Replication
{
    public abstract partial class Instruction
    {
        /// <summary>
        /// False: an error of this instruction does not stop the batch (same as ErreurStop).
        /// </summary>
        public bool Erreur
        {
            get => ErreurStop;
            set => ErreurStop = value;
        }
    }
}
