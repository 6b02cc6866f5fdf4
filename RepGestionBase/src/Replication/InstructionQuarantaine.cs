using System;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Met la ligne de clé No dans l'état de quarantaine donné (colonne quarantaine ; 0 : ligne vivante).
    /// </summary>
    public partial class InstructionQuarantaine : Instruction
    {
        public readonly object No;
        public readonly int Quarantaine;

        public InstructionQuarantaine(string Table, object No, object Quarantaine) : base(Table)
        {
            this.No = No;
            this.Quarantaine = Convert.ToInt32(Quarantaine);
        }

        public override void Appliquer(ExecutionReplication X)
        {
            X.MettreAJour(Table, new[] { new Field("quarantaine", Quarantaine) }, cmd => X.ConditionCle(cmd, Table, No));
        }
    }
}
