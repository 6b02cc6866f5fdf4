namespace RepGestionBase.Replication
{
    /// <summary>
    /// A replication job: a batch of operations exchanged with the server.
    /// </summary>
    public partial class RepJob
    {
        /// <summary>Way of an operation: data of this site pushed to the server, or pulled from it.</summary>
        public enum OperationWay
        {
            PushDatasToServer,
            PullDatasFromServer,
        }
    }
}
