namespace norteRo.Utilitaire.Inventaires
{
    /// <summary>
    /// State of a stock count, in the order of its life: created, prepared (the stock of its
    /// articles taken at its date by PreparationInventaire), validated (its differences booked).
    /// Kept in invent.state.
    /// </summary>
    public enum InventaireStates
    {
        Creation = 0,
        Prepare = 1,
        Valide = 2,
    }

    /// <summary>
    /// Options of the stock-count tasks (Inventaire.cs imports its members statically; the states
    /// of a count stand beside it in the namespace, where MetierInventaire and MetierBarre read them).
    /// </summary>
    public static class TacheCronOptions
    {
    }
}
