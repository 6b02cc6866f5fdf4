namespace norteRo.Metier.BaseSetup
{
    /// <summary>Location of a store (magasin.situationgeo, stored as its number; 0: not given).</summary>
    public enum MagasinSituationsGeo
    {
        NonDefinie = 0,
    }
}
