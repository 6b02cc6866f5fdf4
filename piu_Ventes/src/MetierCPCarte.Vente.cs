using System;
using LienSGBDM;
using RepGestionBase;
using torbeZo;

namespace piu_Ventes
{
    public partial class MetierCPCarte
    {
        decimal? _VteMontant;
        long? _VteRefCPCarInfoRef;

        /// <summary>The number of the card (null: a card not yet written).</summary>
        public long? GetCPCarteNoCPCarte() => No_CP_Carte == 0 ? (long?)null : No_CP_Carte;

        /// <summary>The value loaded on the card being sold (written with the sale).</summary>
        public void SetCPCarteValeur(decimal Valeur) { _Valeur = Valeur; }

        /// <summary>The code of the card being sold (the code scanned at the till).</summary>
        public void SetCodeCode(string Code) { _Code = Code ?? ""; }

        /// <summary>
        /// Points the object at a card and reads it, in a context of its own: its code and value,
        /// the amount its last sale moved on it (GetVteMontant) and its information reference.
        /// </summary>
        public void InitPk(long No_CP_Carte)
        {
            using (var c = new ContexteFrontEnd())
                InitPk(c, No_CP_Carte);
        }

        public void InitPk(ContexteMetier ContexteMetier, long No_CP_Carte)
        {
            MetierCPCarte lu = LoadFromCPCarte(ContexteMetier, No_CP_Carte);
            this.No_CP_Carte = No_CP_Carte;
            _Code = lu._Code;
            _Valeur = lu._Valeur;
            _VteRefCPCarInfoRef = ContexteMetier.SqlList<long?>("SELECT no_cp_carinforef FROM cp_carte WHERE no_cp_carte = {0}", No_CP_Carte)[0];
            MetierCPParam = lu.MetierCPParam;
            // The payments of the card's latest sale: positive, the card was debited; negative,
            // the sale gave money back onto the card.
            var montants = ContexteMetier.SqlList<decimal?>(
                "SELECT SUM(COALESCE(rg, 0)) FROM modreg WHERE no_cp_carte = {0} AND quarantaine = 0 "
                + "AND no_ligvte = (SELECT MAX(no_ligvte) FROM modreg WHERE no_cp_carte = {0} AND quarantaine = 0) HAVING COUNT(*) > 0", No_CP_Carte);
            _VteMontant = montants.Count == 0 ? null : montants[0];
        }

        /// <summary>The amount the card's latest sale moved on it (null: no sale paid with it).</summary>
        public decimal? GetVteMontant() => _VteMontant;

        /// <summary>The reference of the card's information (its outside terminal), null when none.</summary>
        public long? GetVteRefCPCarInfoRef() => _VteRefCPCarInfoRef;
    }

    /// <summary>The prepaid card object the receipts of a customer's sale read their cards with.</summary>
    public static class MetierCarteClientCPCarte
    {
        public static MetierCPCarte GetMetierCPCarteBaseSynchro(this MetierCarteClient MetierCarteClient) => new MetierCPCarte();
    }
}
