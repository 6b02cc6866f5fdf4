namespace RepGestionBase.Replication
{
    /// <summary>Update of the rows its filter gives (AddFilter: their keys).</summary>
    public partial class InsUpdate : InsUpdateMagic
    {
        public InsUpdate(string Table, params Field[] Fields) : base(Table, Fields) { }
    }
}
