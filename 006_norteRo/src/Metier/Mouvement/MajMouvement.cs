namespace norteRo.Metier.Mouvement
{
    /// <summary>
    /// State of a movement header (mvtmagasin.maj) as the movement validation writes it
    /// (MetierMvt.ImportationTransfertAJour): a validated movement with quantities still to deliver (ordered - moved -
    /// cancelled &gt; 0) stays in progress (1); one delivered in full is done (2); drafts are -1.
    /// </summary>
    public enum MajMouvement
    {
        Brouillon = -1,
        Cree = 0,
        EnCours = 1,
        Termine = 2,
    }
}
