using System;
using System.Data.Common;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Notes a revision of an entity (company, store...) whose identity or legal fields changed:
    /// the revision number of (key column, number) in rev_entite goes up by one, with its date,
    /// which is how the copies of the other sites learn that they must read the entity again.
    /// The field gives the key column and the number (a magic field is resolved once its row is
    /// written).
    /// </summary>
    public partial class InsRevEntite : Instruction
    {
        public readonly Field Cle;

        public InsRevEntite(Field Cle) : base("rev_entite")
        {
            this.Cle = Cle;
        }

        public override void Appliquer(ExecutionReplication X)
        {
            object no = Cle?.GetValeur();
            if (no == null)
                return;
            using (DbCommand cmd = X.Commande(@"INSERT INTO rev_entite (champ, no, no_rev, date_rev) VALUES (@champ, @no, 1, now())
ON CONFLICT (champ, no) DO UPDATE SET no_rev = rev_entite.no_rev + 1, date_rev = now()"))
            {
                DbParameter p = cmd.CreateParameter();
                p.ParameterName = "champ";
                p.Value = Cle.Name;
                cmd.Parameters.Add(p);
                p = cmd.CreateParameter();
                p.ParameterName = "no";
                p.Value = Convert.ToInt64(no);
                cmd.Parameters.Add(p);
                X.Execute(cmd);
            }
        }
    }
}
