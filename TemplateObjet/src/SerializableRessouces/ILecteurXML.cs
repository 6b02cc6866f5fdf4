namespace TemplateObjet.SerializableRessouces
{
    /// <summary>A reader of XML resources, with the message of its last rejected entry.</summary>
    public interface ILecteurXML
    {
        string MessageErr { get; }
    }
}
