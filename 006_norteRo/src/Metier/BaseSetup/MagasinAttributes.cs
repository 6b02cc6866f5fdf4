using System;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>Attributes of a store (magasin.attrs, a set of flags stored as a number; 0: none).</summary>
    [Flags]
    public enum MagasinAttributes
    {
        Aucun = 0,
    }
}
