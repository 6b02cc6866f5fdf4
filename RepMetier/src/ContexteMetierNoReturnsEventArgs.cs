using RepGestionBase;
using RepGestionBase.Replication;

namespace RepMetier
{
    /// <summary>
    /// Arguments de EvApresSauvegarde : les réponses du réplicateur (clés allouées).
    /// </summary>
    public partial class ContexteMetierNoReturnsEventArgs : ContexteMetierEventArgs
    {
        public readonly NoReturns NoReturns;

        public ContexteMetierNoReturnsEventArgs(ContexteMetier ContexteMetier, CMetier Metier, NoReturns NoReturns) : base(ContexteMetier, Metier)
        {
            this.NoReturns = NoReturns ?? new NoReturns();
        }
    }
}
