namespace RepMetier
{
    /// <summary>
    /// Typed object over a row whose accessors read the row itself (contacts, links...): a
    /// MetierData that the object which owns the row builds on demand.
    /// </summary>
    public partial class AutoMetierData : MetierData
    {
        public AutoMetierData(TClassTable ClassTable) : base(ClassTable) { }
    }
}
