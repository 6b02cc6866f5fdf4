using System.Collections.Generic;
using System.Linq;

namespace PlugIns
{
    // h4 part: the scheduled tasks and update treatments of the loaded plug-ins.
    public static partial class PluginManager
    {
        /// <summary>Adds a plug-in built by the caller (after LoadFromFolder).</summary>
        public static void Register(Plugin Plugin)
        {
            lock (_Plugins)
                if (!_Plugins.Contains(Plugin)) _Plugins.Add(Plugin);
            PluginEntry[] unused = Plugin.Entries;
        }

        /// <summary>Every scheduled task offered by the plug-ins.</summary>
        public static PluginCronTache[] CronTaches => Entries.OfType<PluginCronTache>().ToArray();

        /// <summary>Every update treatment offered by the plug-ins.</summary>
        public static PluginMAJTraitment[] MAJTraitments => Entries.OfType<PluginMAJTraitment>().ToArray();

        /// <summary>The task of that label (null if none).</summary>
        public static PluginCronTache FindCronTache(string Label) => CronTaches.FirstOrDefault(c => c.Label == Label);

        /// <summary>The update treatment of that name (case ignored; null if none).</summary>
        public static PluginMAJTraitment FindMAJTraitment(string Nom) => MAJTraitments.FirstOrDefault(c => string.Equals(c.Nom, Nom, System.StringComparison.OrdinalIgnoreCase));
    }
}
