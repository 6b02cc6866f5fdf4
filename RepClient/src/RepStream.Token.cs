namespace RepClient
{
    public partial class RepStream
    {
        /// <summary>The session of the station (its store).</summary>
        public RepToken CurrentToken { get; set; } = new RepToken();
    }
}
