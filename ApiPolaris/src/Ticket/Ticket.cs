namespace ApiPolaris.Ticket
{
    /// <summary>The dematerialised receipt of the web API (route /api/Ticket).</summary>
    public partial class Ticket
    {
        /// <summary>
        /// A receipt offered for download: the till sends its number, NF525 signature and amount;
        /// the API answers the PIN the customer types (or scans) to fetch it, and whether the
        /// customer has fetched it (Activer).
        /// </summary>
        public class TicketInfo
        {
            public long noTicket { get; set; }
            public string Signature { get; set; } = "";
            public decimal Montant { get; set; }
            public int CodePin { get; set; }
            public bool Activer { get; set; }
        }
    }
}
