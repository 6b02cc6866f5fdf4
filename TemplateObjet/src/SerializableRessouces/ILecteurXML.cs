namespace TemplateObjet.SerializableRessouces
{
    /// <summary>
    /// A reader of XML resource lists, as its events see it.
    /// </summary>
    public interface ILecteurXML
    {
        /// <summary>Message of the last problem met (duplicate entry, unreadable resource).</summary>
        string MessageErr { get; }
    }
}
