namespace norteRo.Metier.BaseSetup
{
    /// <summary>Size class of a store (magasin.taille, stored as its number; 0: not given).</summary>
    public enum MagasinTailles
    {
        NonDefinie = 0,
    }
}
