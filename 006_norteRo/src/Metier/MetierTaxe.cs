using System;
using RepGestionBase;
using RepMetier;

namespace norteRo.Metier
{
    /// <summary>
    /// A tax (table taxe) with its rate in force today (table tauxtaxe: the rate whose
    /// period holds today, the newest start first) and its code (the VAT code written on the
    /// invoice lines).
    /// </summary>
    public class MetierTaxe : CMetier
    {
        private class Ref_Taxe : TRefTable
        {
            public Ref_Taxe() : base("taxe") { }
        }

        private TClassTable _Taxe;
        private decimal _Taux;

        public MetierTaxe()
        {
            TransactionClient = false;
        }

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Taxe = new TClassTable(Parent, new Ref_Taxe(), ContexteCMetier);
            return new TClassTable[] { _Taxe };
        }

        /// <summary>The tax of that number (no rate and an empty code when there is none).</summary>
        public static MetierTaxe LoadFromTaxet(ContexteMetier Contexte, string No_Taxe)
        {
            var ret = new MetierTaxe();
            if (!long.TryParse((No_Taxe ?? "").Trim(), out long no)) return ret;
            ret.Load(Contexte, new ChampWhere("taxe", "taxe.no_taxe = " + no));
            var taux = Contexte.SqlList<decimal>("SELECT taux FROM tauxtaxe WHERE no_taxe = {0} AND quarantaine = 0 AND (date_debut IS NULL OR date_debut <= now()) AND (date_fin IS NULL OR date_fin >= now()) ORDER BY date_debut DESC NULLS LAST LIMIT 1", no);
            ret._Taux = taux.Count > 0 ? taux[0] : 0m;
            return ret;
        }

        /// <summary>The rate in force, in percent (20 for 20 %).</summary>
        public decimal GetTaxeTaux() => _Taux;

        /// <summary>The tax's code ("" when none).</summary>
        public string GetTaxeCode() => Convert.ToString(_Taxe["code"]) ?? "";
    }
}
