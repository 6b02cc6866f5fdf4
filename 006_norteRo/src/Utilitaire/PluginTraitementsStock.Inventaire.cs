using System.Collections.Generic;
using IOLicence;
using LoadResources;
using PlugIns;
using RepGestionBase.Utilitaire;

namespace norteRo.Utilitaire
{
    public partial class PluginTraitementsStock
    {
        static partial void EntreesInventaire(List<PluginEntry> Entrees)
        {
            Entrees.Add(new PluginCronTache(LoadPack.Translate("Préparation d'inventaire"), typeof(norteRo.Utilitaire.Inventaires.TacheCronPrepInv), "Inventaires.InvPreparationCtrl", CSTRights.PREPARATION_INVENTAIRE));
            Entrees.Add(new PluginMAJTraitment("MAJINVBAR", typeof(RepGestionBase.Utilitaire.MAJInvBar), CSTRights.ADMIN));
        }
    }
}
