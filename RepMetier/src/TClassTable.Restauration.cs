namespace RepMetier
{
    public partial class TClassTable
    {
        /// <summary>
        /// Base of a list of rows (TClassTables), which keeps its own table and parent.
        /// </summary>
        protected TClassTable() { }

        /// <summary>
        /// Takes back a row marked to delete: it is kept (and written) again.
        /// </summary>
        public void Restore()
        {
            IsDeleted = false;
        }
    }
}
