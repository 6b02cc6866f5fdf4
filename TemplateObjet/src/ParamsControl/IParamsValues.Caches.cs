namespace TemplateObjet.ParamsControl
{
    public partial interface IParamsValues
    {
        /// <summary>(h7) The reference tables kept in memory for the session (stores, profiles...).</summary>
        SystemCaches.SystemCache SystemCache { get; }
    }
}
