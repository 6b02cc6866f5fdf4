using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RepCommon;

namespace RepGestionBase.Replication
{
    // The codes of a criterion made in one go.
    public partial class InstArticle
    {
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
        /// The size availability row (dispotaille) of the article's criterion and size, shared by
        /// the articles of that size in every store: when the article's no_dispotaille is a key
        /// not allotted yet, it takes the row of the same no_critmod and no_libtaille, or a new one.
        /// </summary>
        void AlloueDispoTaille(ExecutionReplication X)
        {
            Field champ = Fields["no_dispotaille"];
            MagicField dispo = champ as MagicField ?? champ?.Value as MagicField;
            if (dispo == null || !dispo.IsNew) return;
            object critmod = Cle(Fields["no_critmod"]);
            object taille = Cle(Fields["no_libtaille"]);
            if (critmod == null || taille == null) return;
            using (var cmd = X.Commande(""))
            {
                cmd.CommandText = "SELECT no_dispotaille FROM dispotaille WHERE no_critmod = " + X.Parametre(cmd, "dispotaille", "no_critmod", critmod)
                    + " AND no_libtaille = " + X.Parametre(cmd, "dispotaille", "no_libtaille", taille) + " ORDER BY no_dispotaille LIMIT 1";
                object o = cmd.ExecuteScalar();
                if (o != null && !(o is DBNull))
                {
                    dispo.GetMagicNumber().Valeur = Convert.ToString(o, CultureInfo.InvariantCulture);
                    return;
                }
            }
            X.Inserer("dispotaille", new Field[] { new MagicField("no_dispotaille", "", dispo.GetMagicNumber()), new Field("no_critmod", critmod), new Field("no_libtaille", taille) });
        }

        /// <summary>Value of a key field (a key linked to another row: that row's key); null when empty.</summary>
        static object Cle(Field Champ)
        {
            object v = Champ?.GetValeur();
            return v == null || (v is string t && (t == "" || t == Field.Nil)) ? null : v;
        }
    }
}
