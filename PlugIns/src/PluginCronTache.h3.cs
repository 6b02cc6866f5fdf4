using System.Linq;

namespace PlugIns
{
    // The tasks of the loaded plug-ins (PluginManager lies under 008_Filters, in Parametre, and
    // cannot name this class: these lookups stand here).
    public partial class PluginCronTache
    {
        /// <summary>Every scheduled task offered by the plug-ins.</summary>
        public static PluginCronTache[] CronTaches => PluginManager.Entries.OfType<PluginCronTache>().ToArray();

        /// <summary>The task of that label (null if none).</summary>
        public static PluginCronTache FindCronTache(string Label) => CronTaches.FirstOrDefault(c => c.Label == Label);
    }
}
