namespace RepMetier
{
    public partial class MetierData
    {
        /// <summary>
        /// The row this object stands over (the same as ClassTable).
        /// </summary>
        protected TClassTable ParentClassTable => _ClassTable;
    }
}
