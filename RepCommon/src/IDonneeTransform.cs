namespace RepCommon
{
    /// <summary>
    /// A transformation of the data read, that the formatting procedures (ProcedureFormatage) may
    /// be given; the callers pass null when there is none.
    /// </summary>
    public interface IDonneeTransform
    {
    }
}
