namespace mellaNia.Common
{
    /// <summary>
    /// Settings window opened by an option of type Bouton: rounding of prices, EDI settings, or the
    /// table of supplier codes of a reference (store, collection, season, brand, categories,
    /// classification) mapped to the program's own (ref_* tables).
    /// </summary>
    public enum TBouton
    {
        Arrondi,
        ParamEDI,
        Ref_Magasin,
        Ref_Collection,
        Ref_Saison,
        Ref_Marque,
        Ref_Categorie1,
        Ref_Categorie2,
        Ref_Categorie3,
        Ref_Categorie4,
        Ref_Sous_Famille,
    }
}
