using System.Collections.Generic;
using IOLicence;
using LoadResources;
using PlugIns;
using RepGestionBase.Utilitaire;

namespace norteRo.Utilitaire
{
    public partial class PluginTraitementsStock
    {
        static partial void EntreesDefectueux(List<PluginEntry> Entrees)
        {
            Entrees.Add(new PluginCronTache(LoadPack.Translate("Gestion des défectueux"), typeof(TacheCronGDefectueux), "CronDesigner.CronTabConfControls.ArgsGDefectueux, CronDesigner", LoadPack.Translate("Système"), CSTRights.GESTION_DEFECTUEUX));
        }
    }
}
