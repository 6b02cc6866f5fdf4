namespace RepMetier
{
    public partial class TClassTables
    {
        /// <summary>
        /// Adds a new row to the list and hands it the values given (Champs) through the table's
        /// EvAddNewClassTable, which fills its columns.
        /// </summary>
        public TClassTable AddNewClassTable(object Champs)
        {
            var l = AddNewClassTable();
            _RefTable.RaiseAddNewClassTable(l, Champs);
            return l;
        }
    }
}
