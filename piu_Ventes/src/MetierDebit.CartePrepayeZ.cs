using System;

namespace piu_Ventes
{
    public partial class MetierDebit
    {
        /// <summary>A prepaid card as the receipt of the sale prints it (the fields of CpCarte).</summary>
        public class CartePrepayeZ
        {
            public int CA_Ticket = 0;
            public string Designation = "";
            public string NumeroDebut = "";
            public string NumeroFin = "";
            public DateTime? DateFinValidite;
            public int CA_Rayon = 0;
        }
    }
}
