namespace RepClient
{
    /// <summary>
    /// The connected user as the start reads it from the database (table utilisateur).
    /// </summary>
    public partial class RepUser
    {
        public long No { get; set; }
        public string Login { get; set; } = "";
        public string Nom { get; set; } = "";
        public long NoProfil { get; set; }
        public string ProfilToken { get; set; } = "";
    }
}
