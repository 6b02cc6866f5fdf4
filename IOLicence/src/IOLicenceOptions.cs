namespace IOLicence
{
    /// <summary>
    /// Options a licence can grant; a plug-in or screen that needs one stays closed without it.
    /// </summary>
    public enum IOLicenceOptions
    {
        TB_REFERENCER,
        gestioncommerciale,
    }
}
