using System.ComponentModel;
using System.Windows.Forms;
using RepGestionSQL;
using LoadResources;
using System.Data.Common;
using RepClient;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace Filters
{
    /// <summary>
    /// composant utilisateur des filtres
    /// </summary>
    public class UserFilterComponent : FilterComponent
    {

        #region Properties et get

        readonly ISqlConnectionsPool _Lieur;
        public override ISqlConnectionsPool GetLieur()
        {
            return (_Lieur);
        }

        /// <summary>
        /// This component has no RepStream link, so callers must accept null here.
        /// </summary>
        public override RepStream GetRepLink()
        {
            return (null);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// A null session XML falls back to the filter stored in the user parameters. An empty
        /// string means no session filters at all.
        /// </summary>
        public UserFilterComponent(ISqlConnectionsPool DbLinker, IParamsValues UserParams, string XMLSessionFilters = null) : this(DbLinker, UserParams, XMLSessionFilters != null ? XMLSessionFilters : UserParams.XmlFilter, Container: null) { }
        public UserFilterComponent(IContexteMetier ContexteMetier, string XMLSessionFilters = null) : this(ContexteMetier.PoolPrimaire as ISqlConnectionsPool, ContexteMetier.UserParams, XMLSessionFilters != null ? XMLSessionFilters : ContexteMetier.UserParams.XmlFilter, Container: null) { }

        /// <summary>
        /// Passing "" to the inner component stops it from applying forced filters again, which
        /// ends the recursion.
        /// </summary>
        public UserFilterComponent(ISqlConnectionsPool DbLinker, IParamsValues UserParams, string XMLSessionFilters, IContainer Container) : base(Container)
        {
            _Lieur = DbLinker;

            //on récupère les paramètres utilisateurs
            this.UserParams = UserParams;

            // Si on est sur un profil pas d'interférence
            if (XMLSessionFilters != "") ApplyForcedDataFilters(new UserFilterComponent(DbLinker, UserParams, ""), XMLSessionFilters);
        }

        /// <summary>
        /// The SQL query is applied before the forced session filters, so those filters act on top
        /// of the query.
        /// </summary>
        public UserFilterComponent(ISqlConnectionsPool DbLinker, IParamsValues UserParams, string XMLSessionFilters, string SqlQuery)
        {
            _Lieur = DbLinker;

            //on récupère les paramètres utilisateurs
            this.UserParams = UserParams;

            //la query de filtrage
            FilterQuery(SqlQuery);

            // Si on est sur un profil pas d'interférence
            if (XMLSessionFilters != "") ApplyForcedDataFilters(new UserFilterComponent(DbLinker, UserParams, ""), XMLSessionFilters);
        }

        /// <summary>
        /// Same order as the constructor above, but the pool and parameters come from the business
        /// context.
        /// </summary>
        public UserFilterComponent(IContexteMetier ContexteMetier, string XMLSessionFilters, string SqlQuery)
        {
            _Lieur = ContexteMetier.PoolPrimaire as ISqlConnectionsPool;

            //on récupère les paramètres utilisateurs
            UserParams = ContexteMetier.UserParams;

            //la query de filtrage
            FilterQuery(SqlQuery);

            // Si on est sur un profil pas d'interférence
            if (XMLSessionFilters != "") ApplyForcedDataFilters(new UserFilterComponent(ContexteMetier, ""), XMLSessionFilters);
        }

        #endregion
    }
}
