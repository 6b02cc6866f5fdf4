using RepClient;

namespace LienSGBDM
{
    /// <summary>
    /// The program's link to its server and database: the connection to the server
    /// (Replicateur: user, rights, licence, web API) set by the program's start.
    /// </summary>
    public static partial class SGBDM
    {
        private static RepStream _Replicateur = new RepStream();

        /// <summary>The connection to the server of the connected user.</summary>
        public static RepStream Replicateur
        {
            get { return _Replicateur; }
            set { _Replicateur = value ?? new RepStream(); }
        }
    }
}
