using System;

namespace ProtConcert
{
    /// <summary>End of a payment on the terminal: its outcome and the terminal's answer.</summary>
    public class EventArgsTPE : EventArgs
    {
        public StatTpe CodeTpe;
        /// <summary>Amount the terminal answered (0 when it did not answer).</summary>
        public decimal Montant;
        /// <summary>The answer message as received (empty when none).</summary>
        public string Reponse = "";
    }
}
