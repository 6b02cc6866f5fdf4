/*
 * Lazily builds the save context handed to rows written apart, unless a caller has set one first.
 */
namespace RepMetier
{
    public partial class ContexteMetierNoReturnsEnTransactionEventArgs
    {
        ContexteDeSauvegarde _ContexteDeSauvegarde;

        /// <summary>The save in progress, for rows written apart (TClassTable.Write).</summary>
        public ContexteDeSauvegarde ContexteDeSauvegarde
        {
            // Built once on first read and then reused; a null Metier gives a block size of 0.
            get => _ContexteDeSauvegarde ?? (_ContexteDeSauvegarde = new ContexteDeSauvegarde(ContexteMetier, Metier?.TailleBlockInstructions ?? 0));
            set => _ContexteDeSauvegarde = value;
        }
    }
}
