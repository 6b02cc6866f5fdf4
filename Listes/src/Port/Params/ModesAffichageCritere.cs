namespace Port.Params
{
    /// <summary>
    /// Ce qui est imprimé sous l'en-tête de modèle d'une édition de codes barres : le libellé du
    /// critère, les niveaux de classement, les deux (dans un ordre ou l'autre) ou rien.
    /// Déclaré ici (sous 006, qui s'en sert pour ses options de déclinaison) plutôt que dans Port.
    /// </summary>
    public enum ModesAffichageCritere
    {
        Aucun = 0,
        CriteresSeul = 1,
        NiveauxSeul = 2,
        CriteresPlusNiveaux = 3,
        NiveauxPlusCriteres = 4,
        /// <summary>Nom que 006 (PluginGestionStock) donne à « rien ».</summary>
        Nothing = Aucun,
    }
}
