namespace RepCommon.Formats
{
    /// <summary>How the lists show a store (parameter "TypeMagasin" of the list options): CodeId, by its code.</summary>
    public enum TypeMagasin
    {
        CodeId,
    }
}
