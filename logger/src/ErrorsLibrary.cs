namespace logger
{
    /// <summary>
    /// Named ids of the errors that the framework raises itself (the ids the pools also write as
    /// numbers: 16777251 for an unavailable database, 33554570 for an empty address).
    /// </summary>
    public static partial class ErrorsLibrary
    {
        /// <summary>Connexion au serveur SQL impossible (argument : hôte[:port])</summary>
        public const int DbCnxUnavailable = 16777251;
        /// <summary>Aucune connexion de secours n'a pu être obtenue</summary>
        public const int DbCnxFailure = 16777250;
        /// <summary>Adresse du serveur SQL non renseignée</summary>
        public const int InvalidURL = 33554570;
        /// <summary>Archive de l'éditeur dont la signature ne peut être vérifiée (refusée)</summary>
        public const int ArchiveNonAuthentifiee = 33554571;
        /// <summary>Serveur de réplication injoignable (argument : la requête)</summary>
        public const int ReplicateurIndisponible = 16777254;
        /// <summary>Document de vente non signé (clé de signature NF525 absente...) : refusé</summary>
        public const int SignatureNF525Impossible = 33554572;
    }
}
