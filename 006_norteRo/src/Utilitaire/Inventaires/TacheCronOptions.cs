namespace norteRo.Utilitaire.Inventaires
{
    /// <summary>
    /// Options of the stock-count tasks (TacheCronPrepInv): the states of a stock count kept in
    /// invent.state.
    /// </summary>
    public static class TacheCronOptions
    {
        /// <summary>
        /// State of a stock count, in the order of its life: created, prepared (the stock of its
        /// articles taken at its date by PreparationInventaire), validated (its differences booked).
        /// </summary>
        public enum InventaireStates
        {
            Creation = 0,
            Prepare = 1,
            Valide = 2,
        }
    }
}
