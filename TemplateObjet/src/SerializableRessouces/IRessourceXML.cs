namespace TemplateObjet.SerializableRessouces
{
    /// <summary>One entry of an XML resource read by LecteurXML: its name is its key.</summary>
    public interface IRessourceXML
    {
        string Name { get; }
    }
}
