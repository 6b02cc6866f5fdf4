namespace torbeZo
{
    /// <summary>The trigger of a loyalty card's gifts: whether the card gives gifts.</summary>
    public class TDeclancheur
    {
        public bool Cadeau { get; set; }
    }
}
