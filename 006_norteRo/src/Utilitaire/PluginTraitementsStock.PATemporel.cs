using System.Collections.Generic;
using IOLicence;
using LoadResources;
using PlugIns;
using RepGestionBase.Utilitaire;

namespace norteRo.Utilitaire
{
    public partial class PluginTraitementsStock
    {
        static partial void EntreesPATemporel(List<PluginEntry> Entrees)
        {
            Entrees.Add(new PluginCronTache(LoadPack.Translate("Recalcul PAMP temporel"), typeof(TacheCronPATemporel), "CronDesigner.CronTabConfControls.ArgsPaTemporel, CronDesigner", LoadPack.Translate("Système"), CSTRights.ADMIN));
        }
    }
}
