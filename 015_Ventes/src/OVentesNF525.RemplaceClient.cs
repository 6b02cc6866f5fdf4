namespace Ventes
{
    public partial class OVentesNF525
    {
        /// <summary>
        /// Takes a customer for the debit (his cards are loaded and one is chosen). With Remplace
        /// false, a debit that already has a customer keeps it; with true the customer replaces it.
        /// </summary>
        public void ChangeClient(long No_Membre, bool Remplace)
        {
            if (!Remplace && _MetierDebit != null && _MetierDebit.IsMembre())
                return;
            ChangeClient((long?)No_Membre);
        }
    }
}
