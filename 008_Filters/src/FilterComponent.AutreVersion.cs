using RepGestionSQL;
using LoadResources;
using System.Data.Common;
using RepClient;
using Parametre;
using RepCommon;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using TemplateObjet.Interfaces.v10;
using TemplateObjet.Templating;
using TemplateObjet.Templating.Attributes;

namespace Filters
{
    /// <summary>
    /// filtre les données du parc entré en entrée:
    ///     en faisant apparaitre/disparaitre ou non les données du parc grâce au filtre
    ///     supprime les élements des catégories avec le filtre off
    ///     grise les élements avec filtre on
    /// recherche les données qui remplissent l'ensemble des filtres actifs d'un parc (les autres sont exclus)
    /// </summary>
    public partial class FilterComponent : SerializableXml<FilterComponent>
    {
        /// <summary>
        /// Libère toutes les ressources utilisées par le composant.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The data set is cleared only on an explicit dispose, while the extractor is cleared
            // on both paths, finalizer included.
            if (disposing)
                _DataSet.Clear();

            Extractor.Clear();

            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            // The base dispose runs last, after the component's own members have been released.
            base.Dispose(disposing);
        }
    }
}
