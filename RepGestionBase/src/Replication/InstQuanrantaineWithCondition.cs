/*
 * Sets the quarantine column, with one update in the run's transaction, on the rows meeting the
 * condition filled with the field values.
 */
using System;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Met les lignes qui vérifient la condition ({0}, {1}... : valeurs des champs) dans l'état de
    /// quarantaine donné.
    /// </summary>
    public partial class InstQuanrantaineWithCondition : Instruction
    {
        public readonly string Condition;
        public readonly int Quarantaine;
        public readonly Field[] Valeurs;

        public InstQuanrantaineWithCondition(string Table, string Condition, object Quarantaine, params Field[] Valeurs) : base(Table)
        {
            this.Condition = Condition;
            // Any object convertible to an integer is accepted; a null Quarantaine becomes 0.
            this.Quarantaine = Convert.ToInt32(Quarantaine);
            // A null array passed explicitly becomes empty, so the condition gets no values.
            this.Valeurs = Valeurs ?? new Field[0];
        }

        public override void Appliquer(ExecutionReplication X)
        {
            X.MettreAJour(Table, new[] { new Field("quarantaine", Quarantaine) }, cmd => X.Condition(cmd, Table, Condition, Valeurs));
        }
    }
}
