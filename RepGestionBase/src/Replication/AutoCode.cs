/*
 * Computes the next number of a column when an insert is applied. It reads the column's type from
 * the schema and takes the group values from the inserted fields. It then asks the database for
 * the largest existing value among matching rows, adds one, and keeps the result in Calcule.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Numéro suivant d'une colonne parmi les lignes de la table qui ont les mêmes valeurs sur les
    /// colonnes de groupe (ex. code_ent par no_collection) : plus grand numéro + 1, 1 pour le premier.
    /// </summary>
    public partial class AutoCode : AutoCalcul
    {
        public readonly string[] Groupes;

        public AutoCode(string Name, params string[] Groupes) : base(Name)
        {
            // Null or empty group names are dropped; with none left the query has no WHERE.
            this.Groupes = (Groupes ?? new string[0]).Where(g => !string.IsNullOrEmpty(g)).ToArray();
        }

        public override object Calculer(ExecutionReplication X, string Table, IList<Field> Champs)
        {
            string type = X.Schema.Type(Table, Name);
            bool texte = type == "text" || type == "character varying" || type == "character";
            // For text columns only the digits count: "A12B3" reads as 123, and a value without
            // digits becomes NULL, which MAX ignores.
            string max = texte ? "MAX(NULLIF(regexp_replace(" + Name + ", '\\D', '', 'g'), '')::bigint)" : "MAX(" + Name + ")";
            using (var cmd = X.Commande(""))
            {
                var cond = new List<string>();
                foreach (string g in Groupes)
                {
                    // Computed fields are skipped because their value may not be known yet.
                    Field f = Champs.FirstOrDefault(c => c.Name == g && !(c is AutoCalcul));
                    object v = f?.GetValeur();
                    // A missing or null group value matches rows where that column IS NULL, since
                    // "= NULL" matches nothing.
                    cond.Add(v == null ? g + " IS NULL" : g + " = " + X.Parametre(cmd, Table, g, v));
                }
                // COALESCE makes an empty group start at 1.
                cmd.CommandText = "SELECT COALESCE(" + max + ", 0) + 1 FROM " + Table + (cond.Count > 0 ? " WHERE " + string.Join(" AND ", cond) : "");
                long n = Convert.ToInt64(cmd.ExecuteScalar());
                Calcule = texte ? (object)n.ToString() : n;
            }
            return Calcule;
        }
    }
}
