/*
 * Registers the plugin as ECompta with one cron task that runs TacheCompta for the accounting
 * export, tied to the combined compta, import-export and management right flags.
 */
using PlugIns;
using LoadResources;
using IOLicence;

namespace valsaNo
{
    public class PlugInfos : Plugin
    {
        protected override string GetName()
        {
            return "ECompta";
        }

        protected override PluginEntry[] GetEntries()
        {
            return new PluginEntry[] { 
				new PluginCronTache(LoadPack.Translate("Exportation comptabilité"),
				typeof(valsaNo.TacheCompta), "ECompta.ComptaOptions, ECompta", LoadPack.Translate("Import - Export"),
                new CSTRights[] { CSTRights.Compta | CSTRights.Import_Export | CSTRights.Gestion })};
        }
    }
}
