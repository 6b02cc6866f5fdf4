namespace RepGestionBase
{
    /// <summary>
    /// The replicator's daemon as its periodic treatments see it (ScanStockIdealAlerts...): it
    /// serves one base and hands each treatment an environment of its own on that base, whose
    /// Daemon knows the connection pool.
    /// </summary>
    public partial class ReplicationDaemon
    {
        readonly RepEnvironment _Environment;

        public ReplicationDaemon(RepEnvironment Environment)
        {
            _Environment = Environment ?? RepEnvironment.Current;
        }

        /// <summary>A copy of the daemon's environment, its Daemon on the same connection pool.</summary>
        public RepEnvironment CreateEnvironment()
        {
            RepEnvironment e = _Environment.Clone();
            e.Daemon = new RepDaemon { SqlPool = e.Pool };
            return e;
        }
    }
}
