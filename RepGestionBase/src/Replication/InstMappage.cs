using System.Collections.Generic;
using System.Linq;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Records in table mappage that the number vno_interne of the table nomtable now stands for
    /// rno_interne (a row merged into another): the row of the same table and old number is
    /// updated, or a row is inserted.
    /// </summary>
    public partial class InstMappage : Instruction
    {
        public readonly Fields Fields;

        public InstMappage(params Field[] Fields) : base("mappage")
        {
            this.Fields = new Fields(Fields.Where(f => f != null));
        }

        public override void Appliquer(ExecutionReplication X)
        {
            var vieux = Fields["vno_interne"];
            var table = Fields["nomtable"];
            var autres = Fields.Where(f => f.Name != "vno_interne" && f.Name != "nomtable").ToList();
            int n = 0;
            if (vieux != null && table != null && autres.Count > 0)
                n = X.MettreAJour(Table, autres, cmd => "vno_interne = " + X.Parametre(cmd, Table, "vno_interne", vieux.GetValeur())
                    + " AND nomtable = " + X.Parametre(cmd, Table, "nomtable", table.GetValeur()));
            if (n == 0) X.Inserer(Table, Fields);
        }
    }
}
