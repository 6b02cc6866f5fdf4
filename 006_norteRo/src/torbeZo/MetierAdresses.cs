/*
 * Reads one row of table adresses by its number and exposes its columns to callers that copy an
 * address. LoadFromAdresses builds the object and loads it with a where clause on no_adresses;
 * Load goes through the CMetier base, whose NewClass override binds the single table. The getters
 * then read that loaded row.
 */
using System;
using RepGestionBase;
using RepMetier;

namespace torbeZo
{
    /// <summary>
    /// A postal address (table adresses), read to copy it onto a document (invoice buyer address:
    /// MetierFacture.SetAcFromAdresses).
    /// </summary>
    public partial class MetierAdresses : CMetier
    {
        private class Ref_Adresses : TRefTable
        {
            public Ref_Adresses() : base("adresses") { }
        }

        private TClassTable _Adresses;

        public MetierAdresses()
        {
            TransactionClient = false;
        }

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Adresses = new TClassTable(Parent, new Ref_Adresses(), ContexteCMetier);
            return new TClassTable[] { _Adresses };
        }

        /// <summary>The address of that number (an empty one when there is none).</summary>
        public static MetierAdresses LoadFromAdresses(ContexteMetier Contexte, long No_Adresses)
        {
            var ret = new MetierAdresses();
            // No_Adresses is a long, so only digits and a sign go into the where clause.
            ret.Load(Contexte, new ChampWhere("adresses", "adresses.no_adresses = " + No_Adresses));
            return ret;
        }

        /// <summary>
        /// A null column reads as "", so the text getters never return null.
        /// </summary>
        string Texte(string c) => Convert.ToString(_Adresses[c]) ?? "";

        public string GetAdressesAdresse1() => Texte("adresse1");
        public string GetAdressesAdresse2() => Texte("adresse2");
        public string GetAdressesAdresse3() => Texte("adresse3");
        public string GetAdressesCodePostal() => Texte("code_postal");
        public string GetAdressesVille() => Texte("ville");
        /// <summary>
        /// A null no_pays reads as 0, so an address without a country gives 0.
        /// </summary>
        public long GetAdressesNoPays() => _Adresses["no_pays"] == null ? 0L : Convert.ToInt64(_Adresses["no_pays"]);
    }
}
