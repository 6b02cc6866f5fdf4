namespace RepGestionBase.Replication
{
    /// <summary>
    /// Revision of a payment mode (label, short label, type, flag or currency changed): its
    /// revision date t_lastmodif is set, which is how the sites that copy the payment modes
    /// (tills, web sites) see that they must read it again.
    /// </summary>
    public partial class InsRevReglement : Instruction
    {
        public readonly Field Cle;

        public InsRevReglement(Field Cle) : base("reglement")
        {
            this.Cle = Cle;
        }

        public override void Appliquer(ExecutionReplication X)
        {
            object no = Cle?.GetValeur();
            if (no == null || !X.Schema.ExisteColonne(Table, "t_lastmodif"))
                return;
            using (var cmd = X.Commande("UPDATE reglement SET t_lastmodif = now() WHERE no_reglement = @no"))
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "no";
                p.Value = System.Convert.ToInt64(no);
                cmd.Parameters.Add(p);
                X.Execute(cmd);
            }
        }
    }
}
