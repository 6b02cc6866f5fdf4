namespace RepMetier
{
    public abstract partial class CMetier
    {
        /// <summary>
        /// (h7) True while the main row of the object does not exist in the database (for a list of
        /// rows as main table: while it holds no row read from the database).
        /// </summary>
        public bool IsCreation()
        {
            if (_ClassTables.Length == 0) return true;
            if (_ClassTables[0] is TClassTables l) return l.Count == 0 || l[0].IsCreation;
            return _ClassTables[0].IsCreation;
        }
    }
}
