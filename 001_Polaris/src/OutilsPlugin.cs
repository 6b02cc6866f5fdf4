/*
 * Declares a plug-in whose two menu entries, under "&Outils", open the parameters window and the
 * scheduled tasks window; both need the ADMIN right.
 */
using IOLicence;
using LoadResources;
using PlugIns;
using Polaris.Parametres;
using Polaris.Taches;

namespace Polaris
{
    /// <summary>
    /// Les écrans de l'hôte : paramètres de tous les plug-ins et tâches planifiées.
    /// </summary>
    public class OutilsPlugin : Plugin
    {
        protected override string GetName() => "Polaris-Outils";

        protected override int GetPriority() => 990;

        protected override PluginEntry[] GetEntries()
        {
            // The trailing '|' makes each label the second level of an "&Outils|..." path.
            string s = LoadPack.Translate("&Outils") + "|";
            return new PluginEntry[]
            {
                new VFormPluginEntry("", s + LoadPack.Translate("&Paramètres..."), typeof(ParamsWindow), true, CSTRights.ADMIN),
                new VFormPluginEntry("", s + LoadPack.Translate("&Tâches planifiées..."), typeof(TachesWindow), true, CSTRights.ADMIN),
            };
        }
    }
}
