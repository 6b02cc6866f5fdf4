namespace torbeZo
{
    /// <summary>
    /// A type of customer card (loyalty programme); TacheFusion keeps them by number while it
    /// merges customers.
    /// </summary>
    public partial class MetierTypeCarteClient
    {
    }
}
