using RepGestionBase;
using RepGestionBase.Replication;

namespace RepMetier
{
    /// <summary>
    /// Arguments de EvApresSauvegardeAvantCommit : levé dans la transaction de la sauvegarde, avant
    /// sa validation ; ce que le gestionnaire envoie (ajouté à NoReturns) est dans la même transaction.
    /// </summary>
    public partial class ContexteMetierNoReturnsEnTransactionEventArgs : ContexteMetierNoReturnsEventArgs
    {
        /// <summary>
        /// La transaction de la sauvegarde.
        /// </summary>
        public ContextTransaction ContextTransaction { get; set; }

        public ContexteMetierNoReturnsEnTransactionEventArgs(ContexteMetier ContexteMetier, CMetier Metier, NoReturns NoReturns) : base(ContexteMetier, Metier, NoReturns) { }
    }
}
