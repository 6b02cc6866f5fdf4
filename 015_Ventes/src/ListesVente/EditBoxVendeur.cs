using System;
using System.Globalization;
using LienSGBDM;
using Listes;

namespace Ventes
{
    /// <summary>
    /// Editor of the salesperson of a sale line: the cashier types the salesperson's code; the
    /// code is valid when a salesperson not in quarantine holds it. Donnee is { code, name,
    /// first name, salesperson number } (the number 0 while the code is not found).
    /// </summary>
    public partial class EditBoxVendeur : BControlSaisieUnite
    {
        object[] _Vendeur = { 0, "", "", 0L };

        public override object Donnee
        {
            get
            {
                if (EstAbandon) return new object[] { Texte, Texte, "", 0L };
                if (!int.TryParse(Texte, NumberStyles.None, CultureInfo.CurrentCulture, out int code)) return new object[] { Texte, "", "", 0L };
                if (Convert.ToInt32(_Vendeur[0]) != code || Convert.ToInt64(_Vendeur[3]) == 0) _Vendeur = Lire(code);
                return _Vendeur;
            }
            set
            {
                if (value is object[] a && a.Length > 3)
                {
                    _Vendeur = new object[] { a[0] ?? 0, a[1] ?? "", a[2] ?? "", a[3] ?? 0L };
                    Texte = Convert.ToString(a[0], CultureInfo.CurrentCulture);
                }
                else
                    Texte = TexteDe(value);
            }
        }

        /// <summary>A code held by a salesperson.</summary>
        public override bool OnValidating()
        {
            if (EstAbandon) return true;
            object[] v = (object[])Donnee;
            return Convert.ToInt64(v[3]) != 0;
        }

        /// <summary>The salesperson holding the code (number 0 when none).</summary>
        static object[] Lire(int Code)
        {
            var v = new object[] { Code, "", "", 0L };
            using (var c = new ContexteFrontEnd())
            {
                c.SQLReader("SELECT no_vendeur, COALESCE(nom, ''), COALESCE(prenom, '') FROM vendeur WHERE code_vendeur = {0} AND quarantaine = 0 ORDER BY no_vendeur", r =>
                {
                    if (!r.DataReader.Read()) return;
                    v = new object[] { Code, r.DataReader.GetString(1), r.DataReader.GetString(2), Convert.ToInt64(r.DataReader.GetValue(0)) };
                }, Code);
            }
            return v;
        }
    }
}
