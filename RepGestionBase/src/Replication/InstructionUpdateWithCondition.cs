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
            // ForceUpdateMaster: the rows of the other tables tied to the master rows updated (by the
            // master's key column, or with it NULL and meeting the condition: a typed code's critcode)
            // that carry the columns updated take the same values, first.
            string cle = X.Schema.ClePrimaire(Table);
            if (ForceUpdateMaster)
                foreach (string t in X.Schema.ClesPrimaires.Keys.Where(t => !string.Equals(t, Table, System.StringComparison.OrdinalIgnoreCase) && X.Schema.ExisteColonne(t, cle) && Fields.All(f => X.Schema.ExisteColonne(t, f.Name))).ToList())
                    X.MettreAJour(t, Fields, cmd => { string c = X.Condition(cmd, Table, Condition, Valeurs); return "(" + cle + " IN (SELECT " + cle + " FROM " + Table + " WHERE " + c + ") OR " + cle + " IS NULL AND " + c + ")"; });
            X.MettreAJour(Table, Fields, cmd => X.Condition(cmd, Table, Condition, Valeurs));
        }
    }
}
