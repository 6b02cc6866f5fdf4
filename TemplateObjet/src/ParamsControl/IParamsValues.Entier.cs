namespace TemplateObjet.ParamsControl
{
    public partial interface IParamsValues
    {
        /// <summary>Integer value of a parameter (enumerations give their number).</summary>
        int GetInt32(string Name);
    }
}
