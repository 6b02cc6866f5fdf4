using System.Linq;

namespace RepGestionBase.Replication
{
    public partial class InstructionInsert
    {
        /// <summary>
        /// (s2mvt) Rows inserted after this one, each given this row's key (the key column of this
        /// table) when its table has that column and it is not given.
        /// </summary>
        public Instructions Instructions { get; } = new Instructions();

        public override void Appliquer(ExecutionReplication X)
        {
            base.Appliquer(X);
            string pk = X.Schema.ClePrimaire(Table);
            foreach (var i in Instructions)
            {
                if (i is InsInsertMagic fille && pk != null && X.Schema.ExisteColonne(fille.Table, pk) && !fille.Fields.Any(f => f.Name == pk))
                    fille.Fields.Add(new MagicField(pk, "", Cle.GetMagicNumber()));
                i.Appliquer(X);
            }
        }

        public override int NbInstructions => 1 + Instructions.NbInstructions;
    }
}
