namespace TemplateObjet.ParamsControl
{
    public partial interface IParamsValues
    {
        /// <summary>Value of an integer parameter (0 when empty).</summary>
        int GetInt32(string Name);
    }
}
