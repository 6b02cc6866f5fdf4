namespace torbeZo
{
    /// <summary>
    /// Points options of a kind of card (typecarte.optionpoint, JSON): the points needed before
    /// the customer may use them.
    /// </summary>
    public class OptionPoint
    {
        public int MinPoint { get; set; }
    }
}
