using RepGestionBase;

namespace RepMetier
{
    /// <summary>
    /// What a save in progress hands to the rows it writes (TClassTable.Write): the context and the
    /// size of the blocks of instructions.
    /// </summary>
    public partial class ContexteDeSauvegarde
    {
        public readonly ContexteMetier ContexteMetier;
        public readonly int TailleBloc;

        public ContexteDeSauvegarde(ContexteMetier ContexteMetier, int TailleBloc = 0)
        {
            this.ContexteMetier = ContexteMetier;
            this.TailleBloc = TailleBloc;
        }
    }
}
