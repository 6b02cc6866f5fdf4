using System.Linq;

namespace RepGestionBase.Replication
{
    public partial class InstructionInsert
    {
        /// <summary>
        /// (s2mvt) Rows inserted after this one, each given this row's key (the key column of this
        /// table) when its table has that column and it is not given (in any case of the column
        /// name) or given empty ("").
        /// </summary>
        public Instructions Instructions { get; } = new Instructions();

        public override void Appliquer(ExecutionReplication X)
        {
            base.Appliquer(X);
            string pk = X.Schema.ClePrimaire(Table);
            foreach (var i in Instructions)
            {
                if (i is InsInsertMagic fille && pk != null && X.Schema.ExisteColonne(fille.Table, pk))
                {
                    var fk = fille.Fields.FirstOrDefault(f => string.Equals(f.Name, pk, System.StringComparison.OrdinalIgnoreCase));
                    if (fk == null) fille.Fields.Add(new MagicField(pk, "", Cle.GetMagicNumber()));
                    else if (!(fk is MagicField) && "".Equals(fk.Value)) fk.Value = Cle.GetMagicNumber();
                }
                i.Appliquer(X);
            }
        }

        public override int NbInstructions => 1 + Instructions.NbInstructions;
    }
}
