using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// New revision of a legal entity (company or store) whose identity or legal fields changed:
    /// a rev_entite row is written with a copy of the entity's fields (the columns rev_entite and
    /// the entity's table share; raisonsociale takes the name), and the entity points at it
    /// (no_rev_entite), so that the documents made from now on (invoices) carry the new legal
    /// mentions and the older ones keep theirs. The field gives the key column of the entity
    /// (no_societe, no_magasin...) and its number (a magic field is resolved once its row is written).
    /// </summary>
    public partial class InsRevEntite : Instruction
    {
        public readonly Field Cle;

        public InsRevEntite(Field Cle) : base("rev_entite")
        {
            this.Cle = Cle;
        }

        /// <summary>Table of the entity: the key column without its "no_".</summary>
        protected virtual string TableEntite => Cle.Name.StartsWith("no_") ? Cle.Name.Substring(3) : Cle.Name;

        public override void Appliquer(ExecutionReplication X)
        {
            object no = Cle?.GetValeur();
            if (no == null || !X.Schema.ExisteTable(Table) || !X.Schema.ExisteTable(TableEntite))
                return;
            long noRev = X.AlloueCle();
            var exclues = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "no_rev_entite", "quarantaine", "t_lastmodif", Cle.Name };
            List<string> communes = X.Schema.Tables[Table].Keys
                .Where(c => !exclues.Contains(c) && X.Schema.ExisteColonne(TableEntite, c)).ToList();
            var cols = new List<string> { "no_rev_entite", Cle.Name };
            var vals = new List<string> { "@rev", "e." + Cle.Name };
            cols.AddRange(communes);
            vals.AddRange(communes.Select(c => "e." + c));
            if (!communes.Contains("raisonsociale", StringComparer.OrdinalIgnoreCase) && X.Schema.ExisteColonne(Table, "raisonsociale") && X.Schema.ExisteColonne(TableEntite, "nom"))
            {
                cols.Add("raisonsociale");
                vals.Add("e.nom");
            }
            using (DbCommand cmd = X.Commande("INSERT INTO " + Table + " (" + string.Join(", ", cols) + ") SELECT " + string.Join(", ", vals)
                + " FROM " + TableEntite + " e WHERE e." + Cle.Name + " = @no"))
            {
                Ajoute(cmd, "rev", noRev);
                Ajoute(cmd, "no", Convert.ToInt64(no));
                if (X.Execute(cmd) == 0)
                    return;
            }
            if (X.Schema.ExisteColonne(TableEntite, "no_rev_entite"))
                using (DbCommand cmd = X.Commande("UPDATE " + TableEntite + " SET no_rev_entite = @rev WHERE " + Cle.Name + " = @no"))
                {
                    Ajoute(cmd, "rev", noRev);
                    Ajoute(cmd, "no", Convert.ToInt64(no));
                    X.Execute(cmd);
                }
        }

        static void Ajoute(DbCommand Cmd, string Nom, object Valeur)
        {
            DbParameter p = Cmd.CreateParameter();
            p.ParameterName = Nom;
            p.Value = Valeur;
            Cmd.Parameters.Add(p);
        }
    }
}
