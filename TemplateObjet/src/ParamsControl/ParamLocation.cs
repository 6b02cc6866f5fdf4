namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// Où la valeur d'un paramètre est gardée : pour toute la base, par magasin, par poste...
    /// </summary>
    public enum ParamLocation
    {
        global,
        magasin,
        poste,
        Console = poste,
        Location = poste,
        HarWork,
        ServeurPoste,
        Vente,
        MasqueVente,
        Inherit,
    }
}
