namespace RepGestionBase.Replication
{
    /// <summary>
    /// Suppression par liste : la condition reçoit la liste en {0} et les valeurs des champs en
    /// {1}, {2}...
    /// </summary>
    public partial class InstructionDeleteMasse : Instruction
    {
        public readonly string Liste;
        public readonly string Condition;
        public readonly Field[] Valeurs;

        public InstructionDeleteMasse(string Table, string Liste, string Condition, params Field[] Valeurs) : base(Table)
        {
            this.Liste = Liste;
            this.Condition = Condition;
            this.Valeurs = Valeurs ?? new Field[0];
        }

        public override void Appliquer(ExecutionReplication X)
        {
            if (string.IsNullOrWhiteSpace(Liste)) return;
            X.Supprimer(Table, cmd => X.Condition(cmd, Table, Condition, Valeurs, 1, Liste));
        }
    }
}
