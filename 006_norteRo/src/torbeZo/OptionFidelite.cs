using System.Collections.Generic;

namespace torbeZo
{
    /// <summary>
    /// Loyalty options of a kind of card (typecarte.optionfidelite, JSON): gifts on or off, how
    /// the gift amount is reckoned and its percentages.
    /// </summary>
    public class OptionFidelite : TDeclancheur
    {
        public Avantage Avantage { get; set; }
        public List<decimal> ListPourcentage { get; set; } = new List<decimal>();
    }
}
