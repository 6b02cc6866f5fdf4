namespace RepClient
{
    /// <summary>The session of the station on the replication server: the store it works for.</summary>
    public partial class RepToken
    {
        /// <summary>Store of the session (16384: the default store).</summary>
        public long NoMagasin { get; set; } = 16384;
    }
}
