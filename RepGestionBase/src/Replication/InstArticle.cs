using System.Collections.Generic;
using System.Linq;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Write of an article (a size of a criterion in a store): an article is one row per
    /// (no_critmod, no_libtaille, no_magasin); when that row already exists (written meanwhile by
    /// another movement), it is updated and its key given to the caller's row, else inserted.
    /// </summary>
    public partial class InstArticle : InsInsertMagic
    {
        static readonly string[] Unicite = { "no_critmod", "no_libtaille", "no_magasin" };

        public InstArticle(IEnumerable<Field> Fields) : base("article", Fields) { }

        public override void Appliquer(ExecutionReplication X)
        {
            AlloueDispoTaille(X);
            var cles = Unicite.Select(c => Fields.FirstOrDefault(f => f.Name == c)).ToList();
            if (cles.All(f => f != null && !(f is MagicField mf && mf.IsNew) && Field.Resoudre(f.Value is MagicNumber ? f.Value : f.GetValeur()) != null))
            {
                long? existant = null;
                using (var cmd = X.Commande(""))
                {
                    cmd.CommandText = "SELECT no_article FROM article WHERE " + string.Join(" AND ", cles.Select(f => f.Name + " = " + X.Parametre(cmd, Table, f.Name, f.GetValeur()))) + " LIMIT 1";
                    object o = cmd.ExecuteScalar();
                    if (o != null && !(o is System.DBNull)) existant = System.Convert.ToInt64(o);
                }
                if (existant != null)
                {
                    var cle = Fields.OfType<MagicField>().FirstOrDefault(f => f.Name == "no_article");
                    if (cle != null && !cle.GetMagicNumber().IsAlloue) cle.GetMagicNumber().Valeur = existant.ToString();
                    var maj = Fields.Where(f => f.Name != "no_article" && !Unicite.Contains(f.Name) && !(f is AutoCalcul)).ToList();
                    if (maj.Count > 0) X.MettreAJour(Table, maj, cmd => "no_article = " + X.Parametre(cmd, Table, "no_article", existant.Value));
                    X.Retour.ListMagic.Add(cle ?? new MagicField("no_article", existant.Value.ToString()));
                    return;
                }
            }
            base.Appliquer(X);
        }
    }
}
