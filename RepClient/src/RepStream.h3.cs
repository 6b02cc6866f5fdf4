using System;
using NetworkLayer.Comm;
using TemplateObjet;

namespace RepClient
{
    // h3 part: the query link to the replication server, as the filter caches of 008 use it.
    public partial class RepStream
    {
        /// <summary>Instant the link to the replication server was opened (MinValue: never).</summary>
        public DateTime ConnectionDate { get; protected set; } = DateTime.MinValue;

        /// <summary>
        /// Sends a packet to the replication server and returns its answer. The replication server
        /// is not part of this program (PLAN §3): without an open link, this throws, and the
        /// callers fall back to the database (FilterComponent: GetRepLink() null).
        /// </summary>
        public virtual RepMessage Send(ProgressTraitment Traitment, VNWPacket Packet)
        {
            throw new InvalidOperationException("Aucun lien ouvert vers le serveur de réplication (" + Packet.Command + ").");
        }
    }
}
