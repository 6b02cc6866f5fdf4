using System;

namespace ImpressionDirect.ParamIDirect
{
    /// <summary>
    /// Réglages de l'impression directe du poste : ports des périphériques et caractéristiques de
    /// l'imprimante de tickets. Un port est un nom de port série ou, pour les stand-ins (stubs/),
    /// un chemin de fichier où les octets envoyés à l'imprimante sont ajoutés ; le port du ticket
    /// se règle par la variable POLARIS_PORT_TICKET.
    /// </summary>
    public static partial class OptionIDirect
    {
        public static InformationEpson InformationEpson = new InformationEpson();

        /// <summary>Port de l'imprimante de tickets.</summary>
        public static string PortTicket = Environment.GetEnvironmentVariable("POLARIS_PORT_TICKET") ?? "";
    }
}
