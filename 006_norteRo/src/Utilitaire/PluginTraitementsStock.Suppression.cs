using System.Collections.Generic;
using IOLicence;
using LoadResources;
using PlugIns;
using RepGestionBase.Utilitaire;

namespace norteRo.Utilitaire
{
    public partial class PluginTraitementsStock
    {
        static partial void InscrireSuppression()
        {
            // The purge of the rows quarantined more than a month ago (central server only).
            TraitementsPeriodiques.Ajouter("Suppression des données inutiles", ctx => MetierSuppressionBASE.Delete(ctx));
        }
    }
}
