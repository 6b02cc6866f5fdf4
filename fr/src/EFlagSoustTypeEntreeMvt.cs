namespace fr.obrora.divers
{
    /// <summary>
    /// Sub-kinds of store movement (mvtmagasin.soustype, the values of MetierMvt.TypeUniversalMvt)
    /// and the kind of the wholesale movements, as the invoicing of transfers tests them.
    /// </summary>
    public enum EFlagSoustTypeEntreeMvt
    {
        /// <summary>Wholesale / retrocession to a member: the movement kind of member invoices (TypeRealMvt.VenteClient)</summary>
        Maj = 192,
        /// <summary>Automatic correction of a transfer (TypeUniversalMvt.EmissionCorrectionAutoTra): not billed as a sale</summary>
        Respo = 4259585,
        /// <summary>Return of stock after a sale to another store, giving a credit note (TypeUniversalMvt.EmissionRet)</summary>
        AvoirRetourMaj = 4202496,
    }
}
