/*
 * Deletes the single row of Table whose key is No: X.Supprimer receives a callback that builds the
 * key condition through X.ConditionCle on the command X supplies.
 */
namespace RepGestionBase.Replication
{
    /// <summary>
    /// Suppression de la ligne de clé No.
    /// </summary>
    public partial class InstructionDelete : Instruction
    {
        /// <summary>
        /// Holds a string, long, MagicNumber or MagicField, depending on which constructor was
        /// called.
        /// </summary>
        public readonly object No;

        public InstructionDelete(string Table, string No) : base(Table) { this.No = No; }

        public InstructionDelete(string Table, long No) : base(Table) { this.No = No; }

        public InstructionDelete(string Table, MagicNumber No) : base(Table) { this.No = No; }

        public InstructionDelete(string Table, MagicField No) : base(Table) { this.No = No; }

        public override void Appliquer(ExecutionReplication X)
        {
            X.Supprimer(Table, cmd => X.ConditionCle(cmd, Table, No));
        }
    }
}
