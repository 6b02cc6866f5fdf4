using System;
using RepGestionBase.Replication;

namespace RepMetier
{
    /// <summary>
    /// Arguments of TClassTable.EvConstructionInstructions: the instructions of the save being
    /// built, which the handler may complete (insert before, add after).
    /// </summary>
    public partial class InstructionsEventArgs : EventArgs
    {
        public readonly Instructions Instructions;
        public readonly TClassTable ClassTable;

        public InstructionsEventArgs(TClassTable ClassTable, Instructions Instructions)
        {
            this.ClassTable = ClassTable;
            this.Instructions = Instructions;
        }
    }
}
