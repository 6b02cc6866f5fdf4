namespace torbeZo
{
    /// <summary>The behaviour of a kind of card (what it does at the till).</summary>
    public class OptionCarte
    {
        public TypeCarte ActionCarte { get; set; }
    }
}
