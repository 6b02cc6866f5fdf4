namespace norteRo.Utilitaire
{
    /// <summary>
    /// Kind of a line of a difference report (MetierMvt.MetierDiff: barcode batches checked
    /// against movements): an error stops the batch, a warning or an information does not.
    /// </summary>
    public enum Typeligne
    {
        Information = 0,
        Avertissement = 1,
        Erreur = 2,
    }
}
