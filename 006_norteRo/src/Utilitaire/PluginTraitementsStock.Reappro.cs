using System.Collections.Generic;
using IOLicence;
using LoadResources;
using PlugIns;
using RepGestionBase.Utilitaire;

namespace norteRo.Utilitaire
{
    public partial class PluginTraitementsStock
    {
        static partial void EntreesReappro(List<PluginEntry> Entrees)
        {
            Entrees.Add(new PluginCronTache(LoadPack.Translate("Réapprovisionnement par stocks d'alerte"), typeof(norteRo.StockMini.TacheCronReappro), "StockIdeal.Reappro,StockIdeal"));
        }
    }
}
