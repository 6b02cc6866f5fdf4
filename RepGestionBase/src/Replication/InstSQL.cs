namespace RepGestionBase.Replication
{
    /// <summary>
    /// Requête SQL d'écriture écrite par l'appelant, appliquée telle quelle dans la transaction.
    /// </summary>
    public partial class InstSQL : Instruction
    {
        public readonly string Sql;

        public InstSQL(string Sql)
        {
            this.Sql = Sql;
        }

        public override void Appliquer(ExecutionReplication X)
        {
            if (string.IsNullOrWhiteSpace(Sql)) return;
            using (var cmd = X.Commande(Sql))
                X.Execute(cmd);
        }
    }
}
