using PlugIns;
using AvForm;
using IOLicence;

using LoadResources;

/// <summary>
/// Plugin v3 et plus pour la gestion des stocks idéaux
/// </summary>
namespace StockIdeal
{
    /// <summary>
    /// Toutes les informations de plugin
    /// </summary>
    public class PluginInfos : Plugin
    {
        /// <summary>
        /// This name identifies the plugin.
        /// </summary>
        protected override string GetName()
        {
            return "StockIdeal";
        }

        /// <summary>
        /// Priorité
        /// </summary>
        /// <returns></returns>
        protected override int GetPriority()
        {
            // Priority value given to the plugin host.
            return 210;
        }
        /// <summary>
        /// Crée les entrées de menus
        /// </summary>
        /// <returns></returns>
        protected override PluginEntry[] GetEntries()
        {
            // Shared menu path prefix; the "|" separates menu levels and "&" marks the access key.
            string StatMenu = LoadPack.Translate("&Stock") + "|" + LoadPack.Translate("Stock d'&alerte") + "|";
            // Every entry uses the default right, and the last one also makes the manual entry
            // form available from a model selection.
            return new PluginEntry[]
			{
				new PluginMenuSeparator(LoadPack.Translate("&Stock")+"|", CSTRights.r_Default),
				new VFormPluginEntry("", StatMenu + LoadPack.Translate("Saisie &manuelle"), "", typeof(SaisieManuelle), CSTRights.r_Default),
				new VFormPluginEntry("", StatMenu + LoadPack.Translate("&Réapprovisionnement"), "", typeof(SaisieReappro), CSTRights.r_Default),
				new VFormPluginEntry("", StatMenu + LoadPack.Translate("&Saisie dynamique"), "", typeof(Alertes), CSTRights.r_Default),
				new VFormPluginEntry("", StatMenu + LoadPack.Translate("&Journal des alertes"), "", typeof(StockAlerte.JournalAlertes), CSTRights.r_Default),
				
				new PluginSelectModele(LoadPack.Translate("Saisie manuelle des stocks idéaux"), typeof(SaisieManuelle), CSTRights.r_Default)
			};
        }
    }
}
