using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RepCommon;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Writes the article (stock row) of a criterion, store and size: the row of key no_article
    /// when that key is known, else the row of the same no_critmod / no_magasin / no_libtaille
    /// when there is one (an article is unique for these three), else a new row. The key field
    /// (MagicField "no_article", added when absent) receives the key of the row written, so the
    /// instructions after this one can refer to it.
    /// </summary>
    public partial class InstArticle : Instruction
    {
        public readonly Fields Fields;

        public InstArticle(IEnumerable<Field> Fields) : base("article")
        {
            this.Fields = new Fields(Fields.Where(f => f != null));
        }

        public InstArticle(params Field[] Fields) : this((IEnumerable<Field>)Fields) { }

        static object Valeur(Field f)
        {
            if (f == null) return null;
            if (f is MagicField mf) return mf.IsNew ? null : mf.Valeur;
            object v = f.Value is MagicNumber mn ? mn.Valeur : f.Value;
            if (v == null || v is DBNull) return null;
            string s = Convert.ToString(v, CultureInfo.InvariantCulture);
            return s == "" || s == Field.Nil ? null : v;
        }

        public override void Appliquer(ExecutionReplication X)
        {
            Field cleChamp = Fields["no_article"];
            MagicField cle = cleChamp as MagicField;
            if (cle == null)
            {
                object v = Valeur(cleChamp);
                cle = new MagicField("no_article", v == null ? "" : Convert.ToString(v, CultureInfo.InvariantCulture));
                if (cleChamp != null) Fields.Remove(cleChamp);
                Fields.Insert(0, cle);
            }
            if (cle.IsNew)
            {
                object critmod = Field.Resoudre(Fields["no_critmod"]?.Value);
                object magasin = Field.Resoudre(Fields["no_magasin"]?.Value);
                object taille = Field.Resoudre(Fields["no_libtaille"]?.Value);
                if (critmod != null && magasin != null && taille != null)
                    using (var cmd = X.Commande(""))
                    {
                        cmd.CommandText = "SELECT no_article FROM article WHERE no_critmod = " + X.Parametre(cmd, Table, "no_critmod", critmod)
                            + " AND no_magasin = " + X.Parametre(cmd, Table, "no_magasin", magasin)
                            + " AND no_libtaille = " + X.Parametre(cmd, Table, "no_libtaille", taille) + " ORDER BY no_article LIMIT 1";
                        object o = cmd.ExecuteScalar();
                        if (o != null && !(o is DBNull)) cle.GetMagicNumber().Valeur = Convert.ToString(o, CultureInfo.InvariantCulture);
                    }
            }
            if (cle.IsNew)
            {
                X.Inserer(Table, Fields);
                return;
            }
            var maj = Fields.Where(f => f.Name != "no_article" && !(f is AutoCalcul)).ToList();
            int n = maj.Count == 0 ? 1 : X.MettreAJour(Table, maj, cmd => X.ConditionCle(cmd, Table, cle.Valeur));
            if (n == 0) X.Inserer(Table, Fields);
            X.Retour.ListMagic.Add(cle);
        }

        /// <summary>
        /// Instructions that give the criterion a code of the type (its value computed by Auto at
        /// the insert) for the size: a code row and the critcode row that ties it to the criterion
        /// and size (plus the Autres columns of critcode, e.g. no_dispotaille).
        /// </summary>
        public static Instructions CreateCritCode(string No_CritMod, string No_LibTaille, TTypeDeCode Type, Field Autre, AutoCalcul Auto)
        {
            var magicCode = new MagicNumber();
            var code = new List<Field> { new MagicField("no_code", "", magicCode), new Field("type", (int)Type) };
            if (Auto != null) code.Add(Auto);
            var critcode = new List<Field>
            {
                new MagicField("no_critcode"),
                new MagicField("no_code", "", magicCode),
                new Field("no_critmod", No_CritMod),
                new Field("no_libtaille", No_LibTaille),
            };
            if (Autre != null) critcode.Add(Autre);
            return new Instructions(new Instruction[] { new InsInsertMagic("code", code.ToArray()), new InsInsertMagic("critcode", critcode.ToArray()) });
        }

        /// <summary>
        /// The prices a new article takes (purchase, cost, the six sale prices, weighted average
        /// cost), found on the articles of the same criterion: same store first (same size when
        /// the criterion has a price per size, Pm), then the same size in another store, then any
        /// article of the criterion; prices of a store of another currency are converted by the
        /// currencies' rates (monnaies.parite), then rounded.
        /// </summary>
        public partial class GuessPrice
        {
            public decimal PA, PCF, PVA, PVB, PVC, PVD, PVE, PVF, Pamp;

            /// <summary>True when an article gave the prices (otherwise they stay 0).</summary>
            public bool Trouve;

            public bool FindPrice(ContexteMetier ContexteMetier, bool Pm, string No_CritMod, string No_Magasin, string No_LibTaille, object No_Monnaies, string MonnaieDefaut, int Arrondi)
            {
                PA = PCF = PVA = PVB = PVC = PVD = PVE = PVF = Pamp = 0m;
                Trouve = false;
                if (!long.TryParse(No_CritMod, out long critmod)) return false;
                long.TryParse(No_Magasin, out long magasin);
                long.TryParse(No_LibTaille, out long taille);
                long monnaie;
                if (!long.TryParse(Convert.ToString(No_Monnaies, CultureInfo.InvariantCulture), out monnaie))
                    long.TryParse(MonnaieDefaut, out monnaie);

                // Order of preference of the source article (the lower the better).
                string ordre = Pm
                    ? "(a.no_magasin = {1} AND a.no_libtaille = {2}) DESC, (a.no_libtaille = {2}) DESC, (a.no_magasin = {1}) DESC"
                    : "(a.no_magasin = {1}) DESC, (a.no_libtaille = {2}) DESC";
                string sql = "SELECT a.pa, a.pa_hc, a.pva, a.pvb, a.pvc, a.pvd, a.pve, a.pvf, a.pamp, m.no_monnaies, "
                    + "COALESCE((SELECT parite FROM monnaies WHERE no_monnaies = m.no_monnaies), 0), "
                    + "COALESCE((SELECT parite FROM monnaies WHERE no_monnaies = {3}), 0) "
                    + "FROM article AS a LEFT JOIN magasin AS m ON (m.no_magasin = a.no_magasin) "
                    + "WHERE a.no_critmod = {0} ORDER BY (COALESCE(m.no_monnaies, {3}) = {3}) DESC, " + ordre + ", a.no_article LIMIT 1";
                bool trouve = false;
                ContexteMetier.SQLReader(sql, data =>
                {
                    var r = data.DataReader;
                    if (!r.Read()) return;
                    trouve = true;
                    decimal[] p = new decimal[9];
                    for (int i = 0; i < 9; i++) p[i] = r.IsDBNull(i) ? 0m : Convert.ToDecimal(r.GetValue(i));
                    long? source = r.IsDBNull(9) ? (long?)null : Convert.ToInt64(r.GetValue(9));
                    decimal pariteSource = Convert.ToDecimal(r.GetValue(10));
                    decimal pariteCible = Convert.ToDecimal(r.GetValue(11));
                    decimal taux = 1m;
                    if (source.HasValue && source.Value != monnaie && pariteSource != 0 && pariteCible != 0)
                        taux = pariteCible / pariteSource;
                    int dec = Math.Max(0, Arrondi);
                    Func<decimal, decimal> c = v => Math.Round(v * taux, dec, MidpointRounding.AwayFromZero);
                    PA = c(p[0]); PCF = c(p[1]); PVA = c(p[2]); PVB = c(p[3]); PVC = c(p[4]);
                    PVD = c(p[5]); PVE = c(p[6]); PVF = c(p[7]); Pamp = c(p[8]);
                }, critmod, magasin, taille, monnaie);
                Trouve = trouve;
                return trouve;
            }
        }
    }
}
