namespace TemplateObjet.ParamsControl
{
    public partial interface IParamsValues
    {
        /// <summary>(s2mvt) Gives a parameter a value for this user's session (not stored in the base).</summary>
        void SetValue(string Name, object Value);
    }
}
