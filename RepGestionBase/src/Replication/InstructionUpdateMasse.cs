/*
 * Applies one set of field values to every row whose primary key is in a list, through a single IN
 * condition holding one X.Parametre result per key.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Même mise à jour sur une liste de clés.
    /// </summary>
    public partial class InstructionUpdateMasse : Instruction
    {
        public readonly Fields Fields;
        public readonly List<object> Nos;

        public InstructionUpdateMasse(string Table, IEnumerable<Field> Fields, IEnumerable Nos) : base(Table)
        {
            this.Fields = new Fields(Fields.Where(f => f != null));
            // A string is split on commas, trimmed and emptied of blanks, so "12, ,15" gives "12"
            // and "15"; any other sequence is kept item by item.
            this.Nos = Nos is string s ? s.Split(',').Select(x => (object)x.Trim()).Where(x => (string)x != "").ToList() : Nos.Cast<object>().ToList();
        }

        public override void Appliquer(ExecutionReplication X)
        {
            // An empty list returns before any update, so the IN list never comes out empty.
            if (Nos.Count == 0) return;
            string pk = X.Schema.ClePrimaire(Table);
            X.MettreAJour(Table, Fields, cmd => pk + " IN (" + string.Join(", ", Nos.Select(n => X.Parametre(cmd, Table, pk, Field.Resoudre(n)))) + ")");
        }
    }
}
