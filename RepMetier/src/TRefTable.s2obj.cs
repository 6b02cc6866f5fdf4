using System;

namespace RepMetier
{
    public partial class TRefTable
    {
        /// <summary>
        /// Arguments of EvAddNewClassTable: the new row and the values given with it
        /// (TClassTables.AddNewClassTable(Champs)), which the table's handler puts in its columns.
        /// </summary>
        public partial class EventArgsAddNewClassTable : EventArgs
        {
            public readonly TClassTable ClassTable;
            public readonly object Champs;

            public EventArgsAddNewClassTable(TClassTable ClassTable, object Champs)
            {
                this.ClassTable = ClassTable;
                this.Champs = Champs;
            }
        }

        /// <summary>
        /// Raised when a row of this table is added to a list with values (AddNewClassTable(Champs)).
        /// </summary>
        public event EventHandler<EventArgsAddNewClassTable> EvAddNewClassTable;

        internal void RaiseAddNewClassTable(TClassTable Ligne, object Champs)
        {
            EvAddNewClassTable?.Invoke(this, new EventArgsAddNewClassTable(Ligne, Champs));
        }
    }
}
