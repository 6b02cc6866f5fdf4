using System;

namespace piu_Ventes
{
    public partial class MetierDebit
    {
        /// <summary>A prepaid card as the receipt of the sale prints it (the fields of CpCarte).</summary>
        public class CartePrepayeZ : CpCarte
        {
        }
    }
}
