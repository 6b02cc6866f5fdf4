namespace piu_Ventes
{
    /// <summary>What a check of the end of the sale concerns: the receipt as a whole.</summary>
    public class VueTicketDeCaisse
    {
    }

    /// <summary>What a check of the end of the sale concerns: a line of the sale (Champs: ChampsVueVente).</summary>
    public class VueVente
    {
        /// <summary>The ticket and the line concerned.</summary>
        public class ChampsVueVente
        {
            public long? No_Ligvte;
            public long? No_DetVte;
        }
    }
}
