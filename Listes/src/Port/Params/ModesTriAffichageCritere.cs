namespace Port.Params
{
    /// <summary>
    /// Ordre des lignes d'une édition de codes barres : par code modèle, par marque ou par code
    /// RFS (ReflectoStock) de la sous-famille ; la taille vient toujours en dernier.
    /// </summary>
    public enum ModesTriAffichageCritere
    {
        NoModele = 0,
        Marque = 1,
        ReflectoStock = 2,
    }
}
