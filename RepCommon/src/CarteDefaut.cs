namespace RepCommon
{
    /// <summary>
    /// State of an article sold, as the Défectueux column of the sale lists it: in good order, or
    /// defective (sold as it is; DetVte.Defectueux).
    /// </summary>
    public enum CarteDefaut
    {
        CarteNORMAL = 0,
        CarteOBSELEC = 1,
    }
}
