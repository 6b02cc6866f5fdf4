namespace logger
{
    /// <summary>
    /// Errors of the framework itself raised by the parts (UEG_Exception(UErreur.X, args)). The
    /// maker's id of these is not known: they take values outside the maker's ranges, and the
    /// message shows that value followed by the arguments.
    /// </summary>
    public enum UErreur
    {
        /// <summary>An enum value lacks the attribute asked for (argument: attribute and value).</summary>
        PasDAttribut = -1,
    }
}
