using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RepGestionBase;

namespace torbeZo
{
    public partial class MetierTypeCarteClient
    {
        long _No_TypeCarte;
        string _Libelle = "";
        OptionCarte _OptionCarte = new OptionCarte();
        OptionFidelite _OptionFidelite;
        OptionPoint _OptionPoint;
        List<long> _Magasins = new List<long>();

        /// <summary>
        /// Reads a kind of card (typecarte): its label, what it does (actioncarte), its loyalty and
        /// points options (JSON, none when empty) and the stores it is valid in (magasins: numbers
        /// separated by ';', empty: every store). Null when it does not exist.
        /// </summary>
        public static MetierTypeCarteClient LoadFromTypeCarte(ContexteMetier Contexte, long No_TypeCarte)
        {
            MetierTypeCarteClient t = null;
            Contexte.SQLReader("SELECT COALESCE(libelle, ''), COALESCE(actioncarte, 0), COALESCE(optionfidelite, ''), COALESCE(optionpoint, ''), COALESCE(magasins, '') FROM typecarte WHERE no_typecarte = {0}", data =>
            {
                var r = data.DataReader;
                if (!r.Read()) return;
                t = new MetierTypeCarteClient { _No_TypeCarte = No_TypeCarte, _Libelle = r.GetString(0) };
                t._OptionCarte.ActionCarte = (TypeCarte)Convert.ToInt32(r.GetValue(1));
                string f = r.GetString(2), p = r.GetString(3);
                t._OptionFidelite = f.Trim() == "" ? null : JsonConvert.DeserializeObject<OptionFidelite>(f);
                t._OptionPoint = p.Trim() == "" ? null : JsonConvert.DeserializeObject<OptionPoint>(p);
                t._Magasins = r.GetString(4).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => long.Parse(s.Trim())).ToList();
            }, No_TypeCarte);
            return t;
        }

        public long GetTypeCarteNoTypeCarte() => _No_TypeCarte;
        public string GetTypeCarteLibelle() => _Libelle;
        public OptionCarte GetOptionCarte() => _OptionCarte;
        /// <summary>Loyalty options (null: the card has none).</summary>
        public OptionFidelite GetOptionFidelite() => _OptionFidelite;
        /// <summary>Points options (null: the card has none).</summary>
        public OptionPoint GetOptionPoint() => _OptionPoint;

        /// <summary>The card is valid in the store (every store when none is listed).</summary>
        public bool IsMagasin(long No_Magasin) => _Magasins.Count == 0 || _Magasins.Contains(No_Magasin);
    }
}
