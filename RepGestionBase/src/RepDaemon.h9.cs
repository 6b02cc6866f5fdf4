using RepGestionSQL;

namespace RepGestionBase
{
    public partial class RepDaemon
    {
        /// <summary>
        /// Connection pool of the base the daemon serves (its treatments take their connections
        /// there); set by ReplicationDaemon.CreateEnvironment.
        /// </summary>
        public ISqlConnectionsPool SqlPool { get; set; }
    }
}
