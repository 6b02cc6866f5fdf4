using RepGestionSQL;

namespace RepGestionBase
{
    public partial class RepDaemon
    {
        ISqlConnectionsPool _SqlPool;

        /// <summary>
        /// Connection pool of the base the daemon serves (its treatments take their connections
        /// there); set by ReplicationDaemon.CreateEnvironment. A daemon given none is the program
        /// itself running its tasks (--tache, --daemon, the tasks screen): it serves the program's
        /// base, the pool of the current environment.
        /// </summary>
        public ISqlConnectionsPool SqlPool
        {
            get { return _SqlPool ?? RepEnvironment.Current?.Pool; }
            set { _SqlPool = value; }
        }
    }
}
