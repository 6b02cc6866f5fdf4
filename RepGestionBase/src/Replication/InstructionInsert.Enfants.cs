namespace RepGestionBase.Replication
{
    public partial class InstructionInsert
    {
        /// <summary>
        /// Rows inserted after this one, each given this row's key (the key column of this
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
                if (pk != null) Instructions.DonneCle(X, i, pk, Cle);
                i.Appliquer(X);
            }
        }

        public override int NbInstructions => 1 + Instructions.NbInstructions;
    }
}
