namespace RepClient
{
    public partial class RepToken
    {
        /// <summary>Number of the till (caisse) the station works as (0: none set).</summary>
        public int CodeCaisse { get; set; }
    }
}
