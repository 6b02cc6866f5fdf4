using System.Linq;

namespace PlugIns
{
    // The scheduled tasks of the loaded plug-ins (PluginManager lives below, in Parametre, and
    // cannot see this type).
    public partial class PluginCronTache
    {
        /// <summary>Every scheduled task offered by the loaded plug-ins.</summary>
        public static PluginCronTache[] Toutes => PluginManager.EntriesOf<PluginCronTache>();

        /// <summary>The task of that label (null if none).</summary>
        public static PluginCronTache Trouver(string Label) => Toutes.FirstOrDefault(c => c.Label == Label);
    }
}
