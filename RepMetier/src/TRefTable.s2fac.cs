using System;

namespace RepMetier
{
    public partial class TRefTable
    {
        /// <summary>(s2fac) A row added with values (TClassTables.AddNewClassTable(Champs)).</summary>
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

        /// <summary>(s2fac) Raised for a row added with values: the handler fills the row from them.</summary>
        public event EventHandler<EventArgsAddNewClassTable> EvAddNewClassTable;

        internal void RaiseAddNewClassTable(TClassTable Ligne, object Champs)
        {
            EvAddNewClassTable?.Invoke(this, new EventArgsAddNewClassTable(Ligne, Champs));
        }
    }
}
