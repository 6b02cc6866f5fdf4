using System;
using System.Globalization;
using LoadResources;
using RepGestionBase;

namespace piu_Ventes
{
    /// <summary>
    /// The sales day of a till (entvte): its store, till number and date, and the currencies the
    /// store sells in (magasin.no_monnaies, second currency magasin.no_double_monnaie).
    /// </summary>
    public partial class MetierJourneeVente
    {
        long _No_EntVte;
        long _No_Magasin;
        int _Caisse;
        DateTime _DateVte;
        int _CodeMagasin;
        long? _No_Monnaies;
        string _Symbole = "";
        string _NomMonnaie = "";
        long? _No_SecondeMonnaie;
        string _SecondeSymbole = "";
        string _SecondeNom = "";
        internal ContexteMetier _Contexte;

        /// <summary>Reads the sales day and its store's currencies.</summary>
        public static MetierJourneeVente LoadFromEntVte(ContexteMetier ContexteMetier, long No_EntVte)
        {
            var j = new MetierJourneeVente { _No_EntVte = No_EntVte, _Contexte = ContexteMetier };
            bool lu = false;
            ContexteMetier.SQLReader("SELECT e.no_magasin, e.caisse, e.date_vte, COALESCE(m.code_magasin, 0), m.no_monnaies, mo.symbole, mo.nom, m.no_double_monnaie, m2.symbole, m2.nom "
                + "FROM entvte AS e LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) LEFT JOIN monnaies AS mo ON(mo.no_monnaies = m.no_monnaies) "
                + "LEFT JOIN monnaies AS m2 ON(m2.no_monnaies = m.no_double_monnaie) WHERE e.no_entvte = {0}", data =>
                {
                    if (!data.DataReader.Read()) return;
                    lu = true;
                    var r = data.DataReader;
                    j._No_Magasin = r.IsDBNull(0) ? 0 : Convert.ToInt64(r.GetValue(0));
                    j._Caisse = r.GetInt32(1);
                    j._DateVte = r.IsDBNull(2) ? DateTime.MinValue : Convert.ToDateTime(r.GetValue(2));
                    j._CodeMagasin = r.GetInt32(3);
                    j._No_Monnaies = r.IsDBNull(4) ? (long?)null : Convert.ToInt64(r.GetValue(4));
                    j._Symbole = r.GetString(5) ?? "";
                    j._NomMonnaie = r.GetString(6) ?? "";
                    j._No_SecondeMonnaie = r.IsDBNull(7) ? (long?)null : Convert.ToInt64(r.GetValue(7));
                    j._SecondeSymbole = r.GetString(8) ?? "";
                    j._SecondeNom = r.GetString(9) ?? "";
                }, No_EntVte);
            if (!lu)
                throw new logger.UEG_Exception(150994989, LoadPack.Translate("Journée de vente introuvable : ") + No_EntVte);
            return j;
        }

        public long GetEntVteNoEntVte() => _No_EntVte;
        public long GetEntVteNoMagasin() => _No_Magasin;
        public int GetEntVteCaisse() => _Caisse;
        public DateTime GetEntVteDateVte() => _DateVte;
        /// <summary>Code of the store of the day.</summary>
        public int? GetCodeMagasin() => _CodeMagasin;

        /// <summary>Symbol of the store's currency ("€" when the store has none).</summary>
        public string GetSymboleMonnaire() => _Symbole != "" ? _Symbole : "€";

        /// <summary>Symbol of a currency (the store's when none is given or it is the store's).</summary>
        public string GetSymboleMonnaire(long? No_Monnaies)
        {
            if (No_Monnaies == null || No_Monnaies == _No_Monnaies || _Contexte == null)
                return GetSymboleMonnaire();
            object s = _Contexte.SQLReader("SELECT symbole FROM monnaies WHERE no_monnaies = " + No_Monnaies.Value.ToString(CultureInfo.InvariantCulture));
            return s == null ? "" : s.ToString();
        }

        /// <summary>Symbol of the store's second currency (the first when it has none).</summary>
        public string GetSecondeSymboleMonnaire() => _No_SecondeMonnaie != null ? _SecondeSymbole : GetSymboleMonnaire();

        /// <summary>Name of the store's second currency (the first's when it has none).</summary>
        public string GetSecondeNomMonnaire() => _No_SecondeMonnaie != null ? _SecondeNom : _NomMonnaie;

        /// <summary>
        /// Format of the amounts of the day: the program's culture with the store's currency
        /// symbol and the decimals of the user's parameters.
        /// </summary>
        public NumberFormatInfo GetNumberFormatInfo()
        {
            var n = (NumberFormatInfo)LoadPack.CurrentCulture.NumberFormat.Clone();
            n.CurrencySymbol = GetSymboleMonnaire().Trim();
            n.CurrencyGroupSeparator = "";
            n.CurrencyDecimalDigits = Parametre.CurrentUser.Params.LocalComportement.TailleDecimal;
            return n;
        }
    }
}
