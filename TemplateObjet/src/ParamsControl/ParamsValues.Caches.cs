namespace TemplateObjet.ParamsControl
{
    public partial class ParamsValues
    {
        /// <summary>
        /// The reference tables of the session, given by whoever opens it (the environment
        /// built on the program's connection pool); an empty cache when none was given.
        /// </summary>
        public SystemCaches.SystemCache SystemCache
        {
            get => _SystemCache ?? (_SystemCache = new SystemCaches.SystemCache(null));
            set => _SystemCache = value;
        }

        SystemCaches.SystemCache _SystemCache;
    }
}
