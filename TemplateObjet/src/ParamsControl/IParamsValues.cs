namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// The stored values of the parameters, handed to each plug-in's ApplyParams.
    /// </summary>
    public interface IParamsValues
    {
    }
}
