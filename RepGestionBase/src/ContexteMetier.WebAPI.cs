namespace RepGestionBase
{
    public partial class ContexteMetier
    {
        /// <summary>The server's web API of the environment (links given to the web clients).</summary>
        public RepClient.WebAPI WebAPI => RepEnvironment.WebAPI;
    }
}
