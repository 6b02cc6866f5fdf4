using System;

namespace piu_Ventes
{
    /// <summary>
    /// How a prepaid card is printed: whether it prints as a ticket of its own (CA_Ticket: the
    /// number of copies, 0: the card is followed on the club's web site), its designation, the
    /// first and last numbers of its series, its end of validity, the shelf it is sold from
    /// (CA_Rayon) and the address printed on it.
    /// </summary>
    public class CpCarte
    {
        public int CA_Ticket = 0;
        public string Designation = "";
        public string NumeroDebut = "";
        public string NumeroFin = "";
        public DateTime? DateFinValidite;
        public int CA_Rayon = 0;
        public string Url = "";
    }
}
