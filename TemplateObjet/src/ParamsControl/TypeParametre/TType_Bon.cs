/*
 * Voucher kinds with fixed integer values, so each member keeps its number if members are
 * reordered or added.
 */
namespace TemplateObjet.ParamsControl.TypeParametre
{
    /// <summary>Kind of a voucher (bon.type_bon).</summary>
    public enum TType_Bon
    {
        Bon_Achat_Validite = 0,
        BonAchat = 1,
        BonAvoir = 2,
        BonAcompte = 3,
        BonRistourne = 4,
        BonDecaissement = 5,
        CadeauValeur = 6,
        BonCadeau = 7,
        Avoir = 8,
        Arrhes = 9,
        AcompteEnAttente = 10,
        MAILING = 11,
    }
}
