using System;

namespace ImpressionDirect
{
    /// <summary>What is printed on a cheque: date, amount, payee (OrdreCheque) and place.</summary>
    public class OptionCheque
    {
        public DateTime Date = DateTime.Today;
        public decimal Montant;
        public string OrdreCheque = "";
        public string Ville = "";
    }
}
