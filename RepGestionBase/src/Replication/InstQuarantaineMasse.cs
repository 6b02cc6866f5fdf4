/*
 * Sets the quarantaine column to one integer state on the rows whose primary key is in a
 * comma-separated list. Each trimmed, non-blank key becomes its own parameter in an IN clause, so
 * " 12, ,13" updates rows 12 and 13, and an empty list runs nothing.
 */
using System;
using System.Linq;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Met les lignes d'une liste de clés ("n1,n2,...") dans l'état de quarantaine donné.
    /// </summary>
    public partial class InstQuarantaineMasse : Instruction
    {
        public readonly string Liste;
        public readonly int Quarantaine;

        public InstQuarantaineMasse(string Table, string Liste, object Quarantaine) : base(Table)
        {
            this.Liste = Liste ?? "";
            this.Quarantaine = Convert.ToInt32(Quarantaine);
        }

        public override void Appliquer(ExecutionReplication X)
        {
            var nos = Liste.Split(',').Select(s => s.Trim()).Where(s => s != "").ToList();
            if (nos.Count == 0) return;
            string pk = X.Schema.ClePrimaire(Table);
            X.MettreAJour(Table, new[] { new Field("quarantaine", Quarantaine) }, cmd => pk + " IN (" + string.Join(", ", nos.Select(n => X.Parametre(cmd, Table, pk, n))) + ")");
        }
    }
}
