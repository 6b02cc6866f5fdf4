/*
 * Deletes every row of Table that meets a caller-written condition, handing Condition and its
 * field values to X.Condition inside the callback that X.Supprimer runs.
 */
namespace RepGestionBase.Replication
{
    /// <summary>
    /// Suppression des lignes qui vérifient la condition ({0}, {1}... : valeurs des champs).
    /// </summary>
    public partial class InstructionDeleteWithCondition : Instruction
    {
        public readonly string Condition;
        public readonly Field[] Valeurs;

        public InstructionDeleteWithCondition(string Table, string Condition, params Field[] Valeurs) : base(Table)
        {
            this.Condition = Condition;
            // A null Valeurs array becomes empty, so X.Condition always receives an array.
            this.Valeurs = Valeurs ?? new Field[0];
        }

        /// <summary>
        /// This form takes no field values, and false lets an error of this deletion pass without
        /// cancelling the send.
        /// </summary>
        public InstructionDeleteWithCondition(string Table, string Condition, bool ErreurStop) : this(Table, Condition)
        {
            this.ErreurStop = ErreurStop;
        }

        public override void Appliquer(ExecutionReplication X)
        {
            X.Supprimer(Table, cmd => X.Condition(cmd, Table, Condition, Valeurs));
        }
    }
}
