using System.Collections.Generic;

namespace RepCommon
{
    /// <summary>
    /// Settings of a "WebConnect" partner access (one per API token): the prefix put before the
    /// partner's own references (tags of the documents it creates) and the stores whose clients
    /// the partner may reach (empty or null: no restriction).
    /// </summary>
    public class WebConnectConfig
    {
        public string Prefix { get; set; } = "";
        public List<long> NoMagasinsClients { get; set; } = new List<long>();
    }
}
