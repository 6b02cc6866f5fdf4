namespace mellaNia.NextGenEDI
{
    /// <summary>
    /// A piece of an EDI message (segment group, segment or element) known by its key: the short
    /// key is its place in the message ("-UNH-BGM-..."), the long key adds the qualifier chosen
    /// for the element (TagOptions).
    /// </summary>
    public interface IBloque
    {
        string GetKeyShort();

        string GetKeyLong();
    }
}
