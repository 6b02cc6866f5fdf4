using System.Linq;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Creates the article (stock row) of a criterion, store and size when it does not exist yet,
    /// without any price (a count or a scan met a size the store never had). The key field of
    /// the article (MagicField "no_article") is given in Fields: it receives the key of the
    /// article found or created, so that the instructions after this one can refer to it.
    /// </summary>
    public partial class InstArticleSansPrix : InsUpdateMagic
    {
        public readonly string No_CritMod;
        public readonly string No_Magasin;
        public readonly string No_LibTaille;

        public InstArticleSansPrix(string No_CritMod, string No_Magasin, string No_LibTaille) : base("article")
        {
            this.No_CritMod = No_CritMod;
            this.No_Magasin = No_Magasin;
            this.No_LibTaille = No_LibTaille;
        }

        public override void Appliquer(ExecutionReplication X)
        {
            MagicField cle = Fields.OfType<MagicField>().FirstOrDefault(f => f.Name == "no_article");
            object existant;
            using (var cmd = X.Commande(""))
            {
                cmd.CommandText = "SELECT no_article FROM article WHERE no_critmod = "
                    + X.Parametre(cmd, "article", "no_critmod", No_CritMod) + " AND no_magasin = "
                    + X.Parametre(cmd, "article", "no_magasin", No_Magasin) + " AND no_libtaille = "
                    + X.Parametre(cmd, "article", "no_libtaille", No_LibTaille) + " LIMIT 1";
                existant = cmd.ExecuteScalar();
            }
            if (existant != null && !(existant is System.DBNull))
            {
                if (cle != null && cle.IsNew)
                    cle.GetMagicNumber().Valeur = System.Convert.ToString(existant, System.Globalization.CultureInfo.InvariantCulture);
                var autres = Fields.Where(f => f.Name != "no_article");
                X.MettreAJour(Table, autres, cmd => X.ConditionCle(cmd, Table, existant));
                return;
            }
            var champs = Fields.Where(f => f.Name != "no_critmod" && f.Name != "no_magasin" && f.Name != "no_libtaille").ToList();
            champs.Add(new Field("no_critmod", No_CritMod));
            champs.Add(new Field("no_magasin", No_Magasin));
            champs.Add(new Field("no_libtaille", No_LibTaille));
            X.Inserer(Table, champs);
        }
    }
}
