namespace quaveZa
{
    public partial class ParamVente
    {
        /// <summary>Font of the receipts of the prepaid cards printed by the till.</summary>
        public static string PoliceCarte = "Arial";

        /// <summary>Heading of the voucher of a service paid (printed before its label and amount).</summary>
        public string TicketBonPresationService = "BON DE PRESTATION DE SERVICE";
    }
}
