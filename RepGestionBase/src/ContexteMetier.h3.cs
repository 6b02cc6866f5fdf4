using Filters;
using TemplateObjet;

namespace RepGestionBase
{
    // h3 part: the data filters of the context (008_Filters).
    public partial class ContexteMetier : IContexteMetier
    {
        /// <summary>
        /// A filter component on the context's pool and user parameters. XMLSessionFilters: the
        /// filters forced on the session; null takes those of the user (UserParams.XmlFilter),
        /// "" applies none.
        /// </summary>
        public UserFilterComponent CreateFilter(string XMLSessionFilters = null)
        {
            return new UserFilterComponent(this, XMLSessionFilters);
        }
    }
}
