namespace piu_Ventes
{
    /// <summary>
    /// The kind of a prepaid card (cp_param): whether it can be reloaded, and up to what value.
    /// </summary>
    public partial class MetierCPParam
    {
        /// <summary>Options of a kind of prepaid card.</summary>
        public class COptionCP
        {
            public bool Rechargeable;
            /// <summary>The value of the card is capped at MaxValue.</summary>
            public bool ValeurMax;
            public decimal MaxValue;
        }

        public long No_CP_Param { get; internal set; }
        public string Libelle { get; internal set; } = "";
        public COptionCP OptionCP { get; } = new COptionCP();
    }
}
