namespace RepCommon
{
    public static partial class Constantes
    {
        /// <summary>
        /// Update state ("maj") that the close of a stock document writes: a document closed for
        /// good is validated (2, the whole company sees it), a temporary close leaves it pending
        /// (1, awaiting its final close).
        /// </summary>
        public enum MagicMajType
        {
            Temporaire = 1,
            SousSociété = 2,
        }
    }
}
