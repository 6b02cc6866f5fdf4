namespace InfosReaders
{
    /// <summary>A currency as read from table monnaies (NoMonnaie: its number as text).</summary>
    public partial class InfosMonnaie
    {
        public string NoMonnaie = "";
        public string Nom = "";
        public string Symbole = "";
    }
}
