using System;
using RepGestionBase;
using RepMetier;

namespace ralrifen_Systeme
{
    /// <summary>
    /// A country (table pays): its name, as written on documents, and ISO code. Declared in
    /// RepMetier (the lowest assembly with CMetier) in its namespace ralrifen_Systeme.
    /// </summary>
    public partial class MetierPays : CMetier
    {
        private class Ref_Pays : TRefTable
        {
            public Ref_Pays() : base("pays") { }
        }

        private TClassTable _Pays;

        public MetierPays()
        {
            TransactionClient = false;
        }

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Pays = new TClassTable(Parent, new Ref_Pays(), ContexteCMetier);
            return new TClassTable[] { _Pays };
        }

        /// <summary>The country of that number (an empty one when the number is not a known country).</summary>
        public static MetierPays LoadFromPays(ContexteMetier Contexte, long No_Pays)
        {
            var ret = new MetierPays();
            ret.Load(Contexte, new ChampWhere("pays", "pays.no_pays = " + No_Pays));
            return ret;
        }

        public static MetierPays LoadFromPays(ContexteMetier Contexte, string No_Pays)
        {
            long.TryParse((No_Pays ?? "").Trim(), out long no);
            return LoadFromPays(Contexte, no);
        }

        public long GetNoPays() => _Pays["no_pays"] == null ? 0L : Convert.ToInt64(_Pays["no_pays"]);

        /// <summary>The name of the country ("" when unknown).</summary>
        public string GetPaysPays() => Convert.ToString(_Pays["pays"]) ?? "";

        public string GetPaysCodeISO() => Convert.ToString(_Pays["codeiso"]) ?? "";
    }
}
