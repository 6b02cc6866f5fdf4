namespace RepGestionBase.Replication
{
    /// <summary>
    /// Une instruction d'écriture envoyée au réplicateur, appliquée à la base par Appliquer.
    /// </summary>
    public abstract partial class Instruction
    {
        /// <summary>
        /// La table écrite.
        /// </summary>
        public string Table;

        /// <summary>
        /// Vrai : une erreur de cette instruction annule tout l'envoi.
        /// </summary>
        public bool ErreurStop = true;

        protected Instruction() { }

        protected Instruction(string Table)
        {
            // Callers may write the name with a trailing blank ("invnewcritmod "): the table is the trimmed name.
            this.Table = Table?.Trim();
        }

        /// <summary>
        /// Applique l'instruction dans la transaction de X.
        /// </summary>
        public abstract void Appliquer(ExecutionReplication X);

        /// <summary>
        /// Nombre d'instructions élémentaires.
        /// </summary>
        public virtual int NbInstructions => 1;
    }
}
