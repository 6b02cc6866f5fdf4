namespace RepCommon
{
    /// <summary>
    /// Update state kept in the "maj" column of the document headers (mvtmagasin, entcde, entmvt,
    /// enttrabar, barreent, code, lotplan, facture...). The callers name the same states in several
    /// ways, hence the aliases. Values read from the SQL of the parts: -1 selects drafts
    /// ("maj = -1"), a state below 1 is a draft or a document in error, 1 is pending (awaiting
    /// validation, reception to update), 2 is validated/updated ("maj = 2" for open orders and
    /// validated movements, exported when maj &gt;= 1 or 2).
    /// A header made by MetierEntrer.AddEntete (maj 0) reads None, so a document being made takes
    /// more stores; a store movement cancelled (MetierMvt) reads None at 0 and Creation when it
    /// is still a draft, the two being separate cases. A validated reception reads Reliquat, so
    /// MetierEntrer.Annulation cancels it by a cancelling clone.
    /// The values above 2 are in-memory update flags of MetierEntrer (what a save writes).
    /// </summary>
    public enum OpMaj
    {
        /// <summary>State not known yet (-2 is also the "nothing read" sentinel of the readers).</summary>
        NonDefini = -2,

        /// <summary>Draft (maj = -1).</summary>
        Brouillon = -1,
        Brouillion = -1,
        A_RELIRE = -1,
        Creation = -1,

        /// <summary>Just created, nothing applied yet (default of a new row).</summary>
        Cree = 0,
        AucuneAction = 0,
        Aucun = 0,
        Aucune = 0,
        _Initial = 0,
        OpAucun = 0,
        NoChange = 0,
        None = 0,

        /// <summary>Pending: awaiting validation / reception to update, no error.</summary>
        PasEnErreur = 1,
        Encours = 1,
        AttenteValidation = 1,
        Reception = 1,
        AjourTransfert = 1,
        PRET = 1,
        ToInsert = 1,
        Insert = 1,
        OpModif = 1,
        YesCreate = 1,

        /// <summary>Validated / updated.</summary>
        MaJ = 2,
        Validee = 2,
        Validée = 2,
        Modifiée = 2,
        Modification = 2,
        Commande = 2,
        Reliquat = 2,

        /// <summary>Code kept as it is by a stock count.</summary>
        Conservation = 4,

        /// <summary>Update flags of a save (additions, changes, deletions of rows and details).</summary>
        Add = 8,
        Update = 16,
        Delete = 32,
        DeleteDetail = 64,
        All = Add | Update | Delete | DeleteDetail,
        Tout = All,
    }
}
