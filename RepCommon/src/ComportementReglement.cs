using System;

namespace RepCommon
{
    /// <summary>
    /// Behaviour of a payment mode. Single-bit flags, plus a field masked by
    /// <see cref="Regl_Type"/> holding which kind of voucher the payment issues.
    /// </summary>
    [Flags]
    public enum ComportementReglement
    {
        Aucun = 0,
        Sortie = 1 << 0,
        Libre = 1 << 1,
        Carte = 1 << 2,
        Defaut = 1 << 3,
        Detaxe = 1 << 4,
        Devise = 1 << 5,
        DevisePleinBillet = 1 << 6,
        Echeance = 1 << 7,
        Facture = 1 << 8,
        Fidelite = 1 << 9,
        Generation = 1 << 10,
        GenerationOffreFid = 1 << 11,
        Materiel = 1 << 12,
        ModeReglementTraceFactureDette = 1 << 13,
        Numerotation = 1 << 14,
        PresationService = 1 << 15,
        Regulation = 1 << 16,
        Remise = 1 << 17,
        RemiseAuto = 1 << 18,
        RemiseCarte = 1 << 19,
        SaisieDonnee = 1 << 20,
        TraceTypeValeurReg = 1 << 21,
        Verrou = 1 << 22,
        AchatClient = 1 << 23,
        AchatPCarte = 1 << 24,
        Autre = 1 << 25,
        /// <summary>Mask of the issued-voucher field (values below)</summary>
        Regl_Type = 7 << 28,
        ReglAvoirClientEmis = 1 << 28,
        ReglAcompteClientEmis = 2 << 28,
        ReglcfFournisseurEmis = 3 << 28,
        ReglChequeCadeauEmis = 4 << 28,
        ParamReglCfFournisseur = 5 << 28
    }
}
