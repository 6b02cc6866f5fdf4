using System.Collections.Generic;
using IOLicence;
using LoadResources;
using norteRo.Metier.Client;
using PlugIns;
using RepGestionBase.Utilitaire;

namespace norteRo.Utilitaire
{
    public partial class PluginTraitementsStock
    {
        static partial void EntreesMailing(List<PluginEntry> Entrees)
        {
            Entrees.Add(new PluginCronTache(LoadPack.Translate("SMS et Mailing automatique"), typeof(TacheCronSMSAuto), "Mailing.AutoSMS", CSTRights.SMS_AUTO));
        }

        static partial void InscrireMailing()
        {
            // The SMS returns are fetched where an SMS provider is set (SmsApiURL).
            TraitementsPeriodiques.Ajouter("Retours SMS", ctx =>
            {
                if (ralrifen_Systeme.IMail.UMessageSMS.SmsApiURL != null)
                    MetierMailing.AutoRetour(ctx);
            });
        }
    }
}
