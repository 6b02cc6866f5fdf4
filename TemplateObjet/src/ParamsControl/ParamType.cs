namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// Type d'un paramètre : fixe la façon de le saisir dans l'écran des paramètres et de lire sa valeur.
    /// </summary>
    public enum ParamType
    {
        Boolean,
        BoolCheck,
        String,
        Text,
        Texte = Text,
        Password,
        Nom,
        Int,
        Integer = Int,
        Decimal,
        Coefficient,
        Arrondi,
        Enum,
        Color,
        DATE,
        DateTime,
        Filter,
        ListeChamps,
        Taxe,
        GrilleTaille,
        ClavTact,
        Caissier,
        TypeCarte,
        SousFamille,
        Societe,
        Saison,
        Pays,
        Monnaie,
        Imprimante,
        Etiquettes,
        EtiquetteClient,
        Etiquette,
        Depot,
        Collection,
    }
}
