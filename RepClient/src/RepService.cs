namespace RepClient
{
    /// <summary>
    /// The replication unit (site) the program works for: BaseNUR is its number, the low 14 bits
    /// of every key the site allots (key = n * 16384 + BaseNUR).
    /// </summary>
    public partial class RepService
    {
        public long BaseNUR { get; set; }
    }
}
