namespace TemplateObjet
{
    /// <summary>An attribute put on enum values that carries a value (read by AttributeEnum&lt;T&gt;).</summary>
    public interface IAttributeEnum
    {
        object Tag { get; }
    }
}
