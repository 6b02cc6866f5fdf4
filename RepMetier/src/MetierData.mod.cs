namespace RepMetier
{
    public partial class MetierData
    {
        /// <summary>The row this data object stands on.</summary>
        protected TClassTable ParentClassTable => _ClassTable;
    }
}
