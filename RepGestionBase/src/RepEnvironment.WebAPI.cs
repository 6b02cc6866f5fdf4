namespace RepGestionBase
{
    public partial class RepEnvironment
    {
        /// <summary>The server's web API (its address is a setting of the program).</summary>
        public RepClient.WebAPI WebAPI { get; set; } = new RepClient.WebAPI();
    }
}
