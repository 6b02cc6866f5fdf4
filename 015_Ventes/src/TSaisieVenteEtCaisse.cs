using piu_Ventes;

namespace Ventes
{
    /// <summary>
    /// What the printing of a closed sale needs (OVentesNF525.PrintTicket / PrintTicketExterne):
    /// the screen (tl), the sale as saved and as it was before editing, the customer's address,
    /// the kind of receipt chosen (0 none, 1 paper, 2 e-mail, 3 dematerialised) and whether an
    /// invoice is to be made.
    /// </summary>
    public class TSaisieVenteEtCaisse
    {
        public OVentesNF525 tl;
        public MetierDebit metierdebit;
        public MetierDebit metierdebitold;
        public string email = "";
        public int typedeImpressionTicket;
        /// <summary>The sale already has its invoice.</summary>
        public bool isFacture;
        /// <summary>The customer asked for an invoice (one is made after the receipt).</summary>
        public bool isFactureFortPlusLigne;
    }
}
