using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using RepCommon;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Barcode computed at the insert of a code row (column "code") from a mask, e.g.
    /// "28&lt;id&gt;______&lt;key&gt;" or "&lt;GTIN prefix&gt;_______&lt;key&gt;":
    /// - digits stand as they are;
    /// - "&lt;id&gt;" is the number of this site (replication number, 4 digits);
    /// - each "_" is a digit of the sequence: the next number after the greatest code of the
    ///   types given that has the same fixed part (codes of a mask count from 1);
    /// - "&lt;key&gt;" is the EAN/UPC check digit of the digits before it.
    /// The mask uses every sequence number once: a full sequence raises an error.
    /// </summary>
    public partial class AutoCodeBarres : AutoCalcul
    {
        public readonly string Masque;
        public readonly TTypeDeCode[] Types;

        public AutoCodeBarres(string Masque, params TTypeDeCode[] Types) : base("code")
        {
            this.Masque = Masque ?? "";
            this.Types = Types == null || Types.Length == 0 ? new[] { TTypeDeCode.Gencod } : Types;
        }

        /// <summary>EAN-8/EAN-13/UPC-A check digit of the digits given (weights 3,1 from the right).</summary>
        public static int CleEAN(string Chiffres)
        {
            int somme = 0;
            bool trois = true;
            for (int i = Chiffres.Length - 1; i >= 0; i--)
            {
                int c = Chiffres[i] - '0';
                somme += trois ? 3 * c : c;
                trois = !trois;
            }
            return (10 - somme % 10) % 10;
        }

        public override object Calculer(ExecutionReplication X, string Table, IList<Field> Champs)
        {
            string site = ((X.NUR % 16384) % 10000).ToString("0000", CultureInfo.InvariantCulture);
            string masque = Masque.Replace("<id>", site);
            bool cle = masque.EndsWith("<key>");
            if (cle) masque = masque.Substring(0, masque.Length - "<key>".Length);
            int debut = masque.IndexOf('_');
            int nb = masque.Count(c => c == '_');
            if (masque.Any(c => c != '_' && !char.IsDigit(c)) || (nb > 0 && masque.LastIndexOf('_') - debut + 1 != nb))
                throw new FormatException("Masque de code barre invalide : " + Masque);
            string avant = nb > 0 ? masque.Substring(0, debut) : masque;
            string apres = nb > 0 ? masque.Substring(debut + nb) : "";
            int longueur = masque.Length + (cle ? 1 : 0);

            long suivant = 1;
            if (nb > 0)
            {
                using (var cmd = X.Commande(""))
                {
                    cmd.CommandText = "SELECT max(substr(code, " + (avant.Length + 1) + ", " + nb + ")) FROM code WHERE length(code) = " + longueur
                        + " AND code LIKE " + X.Parametre(cmd, Table, "code", avant.Replace("_", "\\_") + new string('_', nb) + apres.Replace("_", "\\_") + "%")
                        + " AND type IN (" + string.Join(", ", Types.Select(t => ((int)t).ToString(CultureInfo.InvariantCulture))) + ")";
                    object o = cmd.ExecuteScalar();
                    if (o != null && !(o is DBNull) && long.TryParse(Convert.ToString(o), out long max)) suivant = max + 1;
                }
                if (suivant.ToString(CultureInfo.InvariantCulture).Length > nb)
                    throw new InvalidOperationException("Plus de code libre pour le masque " + Masque);
            }
            var sb = new StringBuilder(avant);
            if (nb > 0) sb.Append(suivant.ToString(new string('0', nb), CultureInfo.InvariantCulture));
            sb.Append(apres);
            if (cle) sb.Append(CleEAN(sb.ToString()));
            return Calcule = sb.ToString();
        }
    }
}
