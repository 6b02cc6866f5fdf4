using RepCommon;

namespace piu_Ventes
{
    /// <summary>
    /// Kinds of payment the sale screen treats apart (card terminal, cheque printer, account
    /// payments, vouchers issued, tax-free, prepaid card), read from the code of the kind of
    /// payment (reglement.type_reg) and its behaviour (reglement.flag): see MetierDebit.ModReg.TypeReglement.
    /// </summary>
    public enum TypeReglement
    {
        /// <summary>Any other kind.</summary>
        Autre,
        /// <summary>Bank card (code "cb"): paid on the card terminal.</summary>
        CB,
        /// <summary>Cheque (code "ch"): filled by the cheque printer when there is one.</summary>
        TRCheque,
        /// <summary>Cheque paying the customer's account (code "chq").</summary>
        Chq,
        /// <summary>Deferred cheque paying the customer's account (code "chd").</summary>
        ChqDif,
        /// <summary>Unpaid cheque taken back (code "chi").</summary>
        CheqIMP,
        /// <summary>Transfer settling the customer's account (code "vir").</summary>
        VirSolde,
        /// <summary>Cheque checked by the cheque-check service (code "ver").</summary>
        Verif,
        /// <summary>Credit note issued to the customer (behaviour ReglAvoirClientEmis).</summary>
        Avoir,
        /// <summary>Deposit issued to the customer (behaviour ReglAcompteClientEmis).</summary>
        Acompte,
        /// <summary>Tax-free sale (behaviour Detaxe).</summary>
        Detaxe,
        /// <summary>Prepaid card of the till (code "cp", or the behaviour of a prepaid card bought).</summary>
        Carte,
    }

    public static class TypeReglementExtensions
    {
        /// <summary>The kind of a payment from its code and behaviour (the behaviour first).</summary>
        public static TypeReglement De(string Type_Reg, ComportementReglement Comportement)
        {
            if ((Comportement & ComportementReglement.Detaxe) != 0) return TypeReglement.Detaxe;
            if ((Comportement & ComportementReglement.Regl_Type) == ComportementReglement.ReglAvoirClientEmis) return TypeReglement.Avoir;
            if ((Comportement & ComportementReglement.Regl_Type) == ComportementReglement.ReglAcompteClientEmis) return TypeReglement.Acompte;
            if ((Comportement & ComportementReglement.AchatPCarte) != 0) return TypeReglement.Carte;
            switch ((Type_Reg ?? "").Trim().ToLowerInvariant())
            {
                case "cb": return TypeReglement.CB;
                case "ch": return TypeReglement.TRCheque;
                case "chq": return TypeReglement.Chq;
                case "chd": return TypeReglement.ChqDif;
                case "chi": return TypeReglement.CheqIMP;
                case "vir": return TypeReglement.VirSolde;
                case "ver": return TypeReglement.Verif;
                case MetierDebit.TypeRegCPCarte: return TypeReglement.Carte;
                default: return TypeReglement.Autre;
            }
        }
    }
}
