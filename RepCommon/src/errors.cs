namespace RepCommon
{
    /// <summary>Error ids of general use: GeneralError shows the message given as its argument.</summary>
    public enum errors
    {
        GeneralError = 16777216,
    }
}
