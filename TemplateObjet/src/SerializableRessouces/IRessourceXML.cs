namespace TemplateObjet.SerializableRessouces
{
    /// <summary>
    /// One entry of an XML resource list read by LecteurXML: entries are indexed by Name.
    /// </summary>
    public interface IRessourceXML
    {
        string Name { get; }
    }
}
