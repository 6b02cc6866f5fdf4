using System;
using NetworkLayer.Comm;
using TemplateObjet;

namespace RepClient
{
    /// <summary>
    /// The link of the program with the replication server (which commands the other sites). That
    /// server is not part of this program: a link is made only when a server address is set, and
    /// without one every request is refused with an error.
    /// </summary>
    public partial class RepStream
    {
        /// <summary>When the link was made (local time)</summary>
        public DateTime ConnectionDate { get; protected set; } = DateTime.Now;

        /// <summary>Adresse du serveur de réplication ("" : aucun)</summary>
        public string ServerAddress { get; set; } = "";

        /// <summary>
        /// Sends a request to the replication server and returns its answer. No server is reachable
        /// from this program, so the request fails with UEG_Exception (server unavailable).
        /// </summary>
        public virtual RepMessage Send(ProgressTraitment Traitment, VNWPacket Packet)
        {
            Traitment?.CancelCheck();
            throw new logger.UEG_Exception(logger.ErrorsLibrary.ReplicateurIndisponible,
                LoadResources.LoadPack.StringFormat("Serveur de réplication injoignable ({0})", Packet?.Command ?? ""));
        }
    }
}
