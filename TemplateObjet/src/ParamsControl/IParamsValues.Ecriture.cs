namespace TemplateObjet.ParamsControl
{
    public partial interface IParamsValues
    {
        /// <summary>Gives a parameter a value for this user's session (not stored in the base).</summary>
        void SetValue(string Name, object Value);
    }
}
