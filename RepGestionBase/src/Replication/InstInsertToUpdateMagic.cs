using System.Collections.Generic;
using System.Linq;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Mise à jour de la ligne qui a les mêmes valeurs sur les colonnes clés (par défaut la clé
    /// primaire), insertion si aucune ligne ne correspond.
    /// </summary>
    public partial class InstInsertToUpdateMagic : Instruction
    {
        public readonly Fields Fields;
        public readonly string[] Cles;

        public InstInsertToUpdateMagic(string Table, string[] Cles, IEnumerable<Field> Fields) : base(Table)
        {
            this.Cles = Cles;
            this.Fields = new Fields(Fields.Where(f => f != null));
        }

        public InstInsertToUpdateMagic(string Table, IEnumerable<Field> Fields) : this(Table, null, Fields) { }

        public InstInsertToUpdateMagic(string Table, params Field[] Fields) : this(Table, null, Fields) { }

        public override void Appliquer(ExecutionReplication X)
        {
            string pk = X.Schema.ClePrimaire(Table);
            string[] cles = Cles ?? X.Schema.ColonnesClePrimaire(Table) ?? new[] { pk };
            var champsCles = cles.Select(c => Fields[c]).ToList();
            bool cleNouvelle = champsCles.Any(f => f == null || (f is MagicField mf && mf.IsNew) || f.Value == null || (f.Value is string s && (s == "" || s == Field.Nil)));
            if (!cleNouvelle)
            {
                // A key not yet allotted (the row's own new key beside its match keys) is only inserted.
                var maj = Fields.Where(f => !cles.Contains(f.Name) && !(f is MagicField mf && mf.IsNew));
                int n;
                if (!maj.Any())
                {
                    using (var cmd = X.Commande(""))
                    {
                        cmd.CommandText = "SELECT count(*) FROM " + Table + " WHERE " + string.Join(" AND ", champsCles.Select(f => f.Name + " = " + X.Parametre(cmd, Table, f.Name, f.GetValeur())));
                        n = System.Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
                else
                    n = X.MettreAJour(Table, maj, cmd => string.Join(" AND ", champsCles.Select(f => f.Name + " = " + X.Parametre(cmd, Table, f.Name, f.GetValeur()))));
                if (n > 0) return;
            }
            X.Inserer(Table, Fields);
        }
    }
}
