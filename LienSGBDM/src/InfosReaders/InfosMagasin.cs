namespace InfosReaders
{
    /// <summary>A store as read from table magasin, with its currency.</summary>
    public partial class InfosMagasin
    {
        public string No;
        public string Code;
        public string Nom;
        public InfosMonnaie Monnaie = new InfosMonnaie();
    }
}
