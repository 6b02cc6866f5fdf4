namespace RepCommon
{
    /// <summary>
    /// Accès d'une table ou d'une colonne d'un objet métier : lecture, écriture ou interdit (les noms sont ceux qu'emploient les appelants ; RepMetier.Comportement les classe par leur nom).
    /// </summary>
    public enum TypeRW
    {
        ReadWrite,
        Read,
        Write,
        W,
        RW,
        WRITE,
        READWRITE,
        READ,
        Lecture,
        Ecriture,
        Rien,
        TableLectureSeule,
        TableReadWrite,
        TableLecture,
        Ignore,
        OnlyWrite,
        Insert,
        TR_RW,
        TR_R,
        TR_W,
        RO,
        ReadOnly,
        ForceALLEcrituresFalse,
        KeepClassTables,
        Evt,
        EcritureEvt,
        R,
        Definition,
        Forbidden,
        ECRITURE,
        quarantaine,
        Force,
        READ_ONLY,
    }
}
