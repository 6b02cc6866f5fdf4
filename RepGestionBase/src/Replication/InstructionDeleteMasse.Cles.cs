using System.Collections.Generic;

namespace RepGestionBase.Replication
{
    public partial class InstructionDeleteMasse
    {
        /// <summary>Deletes the rows of the table whose keys (no_table) are in the list.</summary>
        public InstructionDeleteMasse(string Table, IEnumerable<string> Cles)
            : this(Table, Cles, "no_" + Table + " IN ({0})")
        {
        }
    }
}
