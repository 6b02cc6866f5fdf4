using System;
using System.Collections.Generic;

namespace NetworkLayer.Comm
{
    /// <summary>
    /// A packet of the protocol spoken with the replication server: a command word and its
    /// string arguments.
    /// </summary>
    public partial class VNWPacket
    {
        public readonly string Command;
        public readonly string[] Arguments;

        public VNWPacket(string Command, params string[] Arguments)
        {
            this.Command = Command ?? throw new ArgumentNullException(nameof(Command));
            this.Arguments = Arguments ?? new string[0];
        }

        /// <summary>
        /// A query packet: the server answers the query named Query with the given arguments
        /// ("querycache" with a list of tables answers their last change dates).
        /// </summary>
        public static VNWPacket BuildQuery(string Query, params string[] Arguments)
        {
            List<string> Args = new List<string>();
            Args.Add(Query);
            Args.AddRange(Arguments ?? new string[0]);
            return new VNWPacket("query", Args.ToArray());
        }
    }
}
