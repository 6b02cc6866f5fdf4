namespace TemplateObjet.ParamsControl
{
    public partial interface IParamsValues
    {
        /// <summary>The reference tables kept in memory for the session (stores, profiles...).</summary>
        SystemCaches.SystemCache SystemCache { get; }
    }
}
