namespace RepClient
{
    public partial class RepStream
    {
        /// <summary>The site the program works for (its replication unit number).</summary>
        public RepService CurrentService { get; set; } = new RepService();
    }
}
