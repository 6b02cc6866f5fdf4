namespace RepCommon
{
    /// <summary>
    /// Type of a stock movement document (column flag_type of entmvt, copied as t_flag_type on
    /// the details). The value ranges carry meaning for the callers:
    /// below 63 an entry with purchase prices (reception), up to 127 a stock adjustment that
    /// still carries purchase prices (PAMP), up to 255 a price or label change that moves no
    /// stock, from 256 the stock-overlay movements (entries, exits, transfers, batches...), from
    /// 512 the specific movements of the stock-count and control tools. A cancelled document
    /// takes the top value of its range (ReceptionAnnule, ReceptionPartielleAnnule). AE and
    /// Optimise are bits added to a reception type.
    /// </summary>
    public enum TypeMvt
    {
        // Receptions (0..62)
        Reception = 0,
        ReceptionCde = 1,
        RecCde = 1,
        Commande = 2,
        /// <summary>
        /// A reception written as a stock entry (StockEntre): the price-change documents of the
        /// imports (IPrix), whose details carry no quantity and are kept when a price changes.
        /// </summary>
        ReceptionMvt = 256,
        Entree = 4,
        EntreeAchat = 5,
        EntreeDClient = 6,
        EntreeSAV = 7,
        EntreeDivers = 8,
        EntreeCommercial = 9,
        Reprise = 11,
        ReprisesInitiales = 12,
        Reception2 = 13,
        InventaireOuverture = 14,
        /// <summary>Bit: entry made from an "AE" dictionary import.</summary>
        AE = 16,
        /// <summary>Bit: reception written by the optimised import.</summary>
        Optimise = 32,
        Avoir = 15,
        ReceptionAnnule = 63,

        // Stock adjustments with purchase prices (64..127)
        RetourFournisseur = 64,
        Ajustement = 65,
        Ajustement2 = 66,
        CorrectionStock = 67,
        CorrectionPlus = 68,
        CorrectionMoins = 69,
        CorrectionNeutre = 70,
        CorrectionNegatif = 71,
        CorrUnitaire = 72,
        CorrJamais = 73,
        CorrError = 74,
        RetourFourOK = 75,
        /// <summary>
        /// A barcode movement batch of flag 0 (MetierEntrer.addenteteMAJBar), which the terminal
        /// downloads as a supplier return: MAJBar updates it as one.
        /// </summary>
        MvtEntree = RetourFourOK,
        RetourFourErr = 76,
        RetourFour = 77,
        RetourFourDefecteux = 78,
        Retour = 79,
        FactureInverse = 80,
        Pertes = 81,
        ModifPerime = 82,
        MoinsPerime = 83,
        Sortie = 84,
        MvtSortie = 85,
        Transfert = 86,
        STOCK_DEFECTUEUX = 87,
        RETOUR_VERS_FOURNISSEUR_DEFECTUEUX = 88,

        // Price and label changes (128..255)
        ChangementPrix = 128,
        ChangementTarif = 129,
        DemandeEtiquette = 130,
        Tarification = 131,
        AjustementPrix = 132,
        Historique = 133,
        Historique2 = 134,
        ReceptionPartielleAnnule = 255,

        // Stock overlay (256..511)
        StockEntre = 256,
        StockSortie = 257,
        StockTransfert = 258,
        StockRetour = 259,
        StockLot = 260,
        StockBouillon = 261,
        StockInventaireBouillon = 262,
        StockEnCoursTransfoOF = 263,
        StockEnCoursTransfoOFInventaire = 264,
        MvtFabricationOF = 265,
        MvtTellierTransfertOF = 266,
        MvtTellierStockOFPrevisionnel = 267,
        OFCreationOuModif = 268,
        TransfertStockOFTransfo = 269,
        MvtMetaCentral = 270,

        // Stock-count and control movements (512..)
        CUMUL_MVT_DEPRECIATION = 512,
        CUMUL_OR_MENS_VENTES = 513,
        VALIDATION = 514,
        CONTROLE_CEA = 515,
        CONTROLE_CEA_OR_VALID = 516,
        CONTROLE_CADEAU = 517,
        INV_DEP_PDT_VENU = 518,
        INVENTAIRE_EDS = 519,
        INV_DEP_VENTE = 520,

        // Selectors of a partial load (not stored as a document type)
        CritMod = 1024,
        MvtLig = 1025,
    }
}
