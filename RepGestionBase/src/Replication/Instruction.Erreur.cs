namespace RepGestionBase.Replication
{
    public abstract partial class Instruction
    {
        /// <summary>Same as ErreurStop: false lets an error of this instruction pass.</summary>
        public bool Erreur
        {
            get => ErreurStop;
            set => ErreurStop = value;
        }
    }
}
