using RepGestionBase;

namespace piu_Ventes
{
    /// <summary>The prepaid cards as the receipts of the sale screen read them.</summary>
    public static class CartePrePayeeBis
    {
        /// <summary>What a receipt reads of a card, and of its information reference.</summary>
        public static class MetierCarteHelper
        {
            /// <summary>Code, kind and holder of the card No_CP_Carte.</summary>
            public static MetierCPCarQueryDispatcher GetMetierCPCarQueryDispatcher(ContexteMetier ContexteMetier, long No_CP_Carte)
            {
                return new MetierCPCarQueryDispatcher(ContexteMetier, No_CP_Carte);
            }

            /// <summary>The information reference No_CP_CarInfoRef (the terminal of the card).</summary>
            public static MetierCPCarInfoRefQueryDispatcher GetMetierCPCarInfoRefQueryDispatcher(ContexteMetier ContexteMetier, long No_CP_CarInfoRef)
            {
                return new MetierCPCarInfoRefQueryDispatcher(ContexteMetier, No_CP_CarInfoRef);
            }
        }
    }
}
