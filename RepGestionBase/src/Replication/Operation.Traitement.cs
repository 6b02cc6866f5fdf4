namespace RepGestionBase.Replication
{
    public partial class Operation
    {
        /// <summary>
        /// Processes the operation on this replicator: its instructions are applied to this site's
        /// database in one transaction (the context's own, or a new one). Job: the replication job
        /// the operation belongs to (null: none). Pushing to other sites is the replication
        /// server's work, which is not part of this program.
        /// </summary>
        public NoReturns TraitementOperation(ContexteMetier Contexte, RepJob Job, RepJob.OperationWay Way)
        {
            return TraitementOperation(Contexte);
        }
    }
}
