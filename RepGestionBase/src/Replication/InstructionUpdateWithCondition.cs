using System.Collections.Generic;
using System.Linq;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Mise à jour des lignes qui vérifient la condition ({0}, {1}... : valeurs des champs de condition).
    /// </summary>
    public partial class InstructionUpdateWithCondition : Instruction
    {
        public readonly Fields Fields;
        public readonly string Condition;
        public readonly Field[] Valeurs;

        public InstructionUpdateWithCondition(string Table, IEnumerable<Field> Fields, string Condition, params Field[] Valeurs) : base(Table)
        {
            this.Fields = new Fields(Fields.Where(f => f != null));
            this.Condition = Condition;
            this.Valeurs = Valeurs ?? new Field[0];
        }

        public InstructionUpdateWithCondition(string Table, Field Field, string Condition, params Field[] Valeurs) : this(Table, new[] { Field }, Condition, Valeurs) { }

        public override void Appliquer(ExecutionReplication X)
        {
            X.MettreAJour(Table, Fields, cmd => X.Condition(cmd, Table, Condition, Valeurs));
        }
    }
}
