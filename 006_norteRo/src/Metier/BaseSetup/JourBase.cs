using System;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Opening days of a store (magasin.jourouverture): one bit per weekday, bit 0 being Sunday as
    /// DayOfWeek counts them (MetierMagasin.NextOpenDay tests 1 &lt;&lt; DayOfWeek). JAMAIS: no day
    /// (days are then counted as calendar days); OUVERT: every day.
    /// </summary>
    [Flags]
    public enum JourBase
    {
        JAMAIS = 0,
        DIMANCHE = 1,
        LUNDI = 2,
        MARDI = 4,
        MERCREDI = 8,
        JEUDI = 16,
        VENDREDI = 32,
        SAMEDI = 64,
        OUVERT = 127,
    }
}
