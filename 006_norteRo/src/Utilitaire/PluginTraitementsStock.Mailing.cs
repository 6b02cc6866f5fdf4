using norteRo.Metier.Client;
using RepGestionBase.Utilitaire;

namespace norteRo.Utilitaire
{
    public partial class PluginTraitementsStock
    {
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
